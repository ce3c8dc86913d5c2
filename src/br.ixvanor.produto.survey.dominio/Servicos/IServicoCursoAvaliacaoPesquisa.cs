/*
 * Contract for looking up course–evaluation links by one or several course Ids. Results are
 * IQueryable, so more filtering can be added before the query runs.
 */
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades.Interfaces;

namespace br.ixvanor.produto.survey.dominio.Servicos
{
    public interface IServicoCursoAvaliacaoPesquisa
    {
        IQueryable<ICursoAvaliacaoPesquisa> ObterTodosOndeLazy(int idCurso);
        IQueryable<ICursoAvaliacaoPesquisa> ObterTodosOndeLazy(IEnumerable<int> idCursos);
    }
}
