/*
 * Contract for paging, loading, adding, changing and removing questions, and for getting their
 * image URLs.
 */
using System.Collections.Generic;
using br.ixvanor.produto.core.dominio.Produtos.Survey.DTO;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.survey.dominio.Entidades;

namespace br.ixvanor.produto.survey.dominio.Servicos
{
    public interface IServicoQuestao
    {
        IEnumerable<IQuestao> ObterComPaginacao(FiltrosListagemQuestoesDTO filtros, out int quantidadeTotalRegistros);
        Questao ObterPorId(int id);
        /// <summary>
        /// Returns the created question; the example program reads its Id and its alternatives' Ids
        /// from this result.
        /// </summary>
        IQuestao Adicionar(QuestaoDTO questaoDTO, int idUsuarioLogado);
        void Alterar(QuestaoDTO questaoDTO, int idUsuarioLogado);
        void Remover(int id, int idUsuarioLogado);
        string ObterUrlDaImagemAnexadaPeloNome(string nomeDaImagem, int idQuestao);
        string ObterUrlDaImagemPorId(int idQuestao);
    }
}
