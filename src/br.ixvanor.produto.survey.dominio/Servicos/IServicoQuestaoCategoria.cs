/*
 * Contract for question categories with the same shape as the evaluation category service:
 * lookups, registering and editing through one DTO, deletion, paging with an out total, and a
 * relationship check.
 */
using System.Collections.Generic;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;

namespace br.ixvanor.produto.survey.dominio.Servicos
{
    public interface IServicoQuestaoCategoria
    {
        IEnumerable<IQuestaoCategoria> ObterTodas();
        IEnumerable<IQuestaoCategoria> ObterPelosIds(List<int> ids);
        IEnumerable<IQuestaoCategoria> ObterTodosPorNome(string nome);
        IQuestaoCategoria ObterPorId(int id);
        void ExcluirQuestaoCategoria(int id, int IdUsuarioLogado);
        void CadastrarAlterarQuestaoCategoria(QuestaoCategoriaDTO dto, int idUsuarioLogado);
        IEnumerable<IQuestaoCategoria> ObterPorFiltrosComPaginacao(string nome, int proximaPagina, int registrosPorPagina, out int quantidadeRegistros);
        bool TemRelacionamentos(int id);
    }
}
