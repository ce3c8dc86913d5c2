/*
 * Exposes the course-to-evaluation links for one course or a set of courses as lazy queries over
 * the link repository. Callers such as ServicoAvaliacaoPesquisaResposta compose further joins and
 * filters before anything runs.
 */
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades.Interfaces;
using br.ixvanor.produto.lms.dominio.Entidades;
using br.ixvanor.produto.lms.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;
using System;
using System.Collections.Generic;
using System.Linq;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public class ServicoCursoAvaliacaoPesquisa : IServicoCursoAvaliacaoPesquisa
    {
        private readonly IRepositorioCursoAvaliacaoPesquisa _repositorioCursoAvaliacaoPesquisa;

        public ServicoCursoAvaliacaoPesquisa(IRepositorioCursoAvaliacaoPesquisa repositorioCursoAvaliacaoPesquisa)
        {
            _repositorioCursoAvaliacaoPesquisa = repositorioCursoAvaliacaoPesquisa;
        }

        public IQueryable<ICursoAvaliacaoPesquisa> ObterTodosOndeLazy(int idCurso)
        {
            // Matches on the link's Curso.Id; the filter is deferred like the rest of the query.
            return _repositorioCursoAvaliacaoPesquisa.ObterTodosOndeLazy(x => x.Curso.Id.Equals(idCurso));

        }

        public IQueryable<ICursoAvaliacaoPesquisa> ObterTodosOndeLazy(IEnumerable<int> idCursos)
        {
            // An empty idCursos gives no rows. The sequence is captured and enumerated only when
            // the query runs, so changes made to it before then change the result.
            return _repositorioCursoAvaliacaoPesquisa.ObterTodosOndeLazy(contexto => idCursos.Contains(contexto.Curso.Id));
        }
    }
}
