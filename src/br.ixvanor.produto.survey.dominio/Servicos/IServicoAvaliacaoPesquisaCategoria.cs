/*
 * Contract for reading, registering, editing and deleting evaluation categories, with name-based
 * and paged lookups and a check for relationships.
 */
using System.Collections.Generic;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;

namespace br.ixvanor.produto.survey.dominio.Servicos
{
    public interface IServicoAvaliacaoPesquisaCategoria
    {
        IEnumerable<IAvaliacaoPesquisaCategoria> ObterTodas();
        IEnumerable<IAvaliacaoPesquisaCategoria> ObterPelosIds(List<int> ids);
        IAvaliacaoPesquisaCategoria ObterPorId(int id);
        IEnumerable<IAvaliacaoPesquisaCategoria> ObterTodosPorNome(string nome);
        void ExcluirAvaliacaoPesquisaCategoria(int id, int IdUsuarioLogado);
        void CadastrarAlterarAvaliacaoPesquisaCategoria(AvaliacaoPesquisaCategoriaDTO dto, int idUsuarioLogado);
        /// <summary>
        /// Returns one page of categories and reports the total matching count through
        /// quantidadeRegistros. The example program asks for page 1 with 10 rows and a null name.
        /// </summary>
        IEnumerable<IAvaliacaoPesquisaCategoria> ObterPorFiltrosComPaginacao(string nome, int proximaPagina, int registrosPorPagina, out int quantidadeRegistros);
        bool TemRelacionamentos(int id);
    }
}
