/*
 * Read-only contract for question scales: by Id, by several Ids, all of them, or by text search.
 */
using System.Collections.Generic;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;

namespace br.ixvanor.produto.survey.dominio.Servicos
{
    public interface IServicoQuestaoEscala
    {
        IQuestaoEscala ObterPeloId(int id);
        IEnumerable<IQuestaoEscala> ObterPelosIds(List<int> ids);
        IEnumerable<IQuestaoEscala> ObterTodas();
        IEnumerable<IQuestaoEscala> BuscarPorTexto(string busca);
    }
}
