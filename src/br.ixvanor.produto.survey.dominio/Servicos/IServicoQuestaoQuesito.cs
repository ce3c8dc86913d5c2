/*
 * Contract for question criteria: lookups and text search, plus register and change overloads that
 * take the language either as an Id or as an entity.
 */
using System.Collections.Generic;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;

namespace br.ixvanor.produto.survey.dominio.Servicos
{
    public interface IServicoQuestaoQuesito
    {
        IQuestaoQuesito ObterPeloId(int id);
        IEnumerable<IQuestaoQuesito> ObterPelosIds(List<int> ids);
        IEnumerable<IQuestaoQuesito> ObterTodos();
        IEnumerable<IQuestaoQuesito> BuscarPorTexto(string busca);
        IQuestaoQuesito Cadastrar(string texto, int idIdioma, int idUsuarioLogado);
        IQuestaoQuesito Cadastrar(string texto, IIdioma idioma, int idUsuarioLogado);
        IQuestaoQuesito Alterar(int id, string texto, int idIdioma, int idUsuarioLogado);
        IQuestaoQuesito Alterar(int id, string texto, IIdioma idioma, int idUsuarioLogado);
    }
}
