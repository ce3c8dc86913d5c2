/*
 * Builds a deferred query of one user's completed NPS responses to the post-course evaluations of
 * one course, limited to one context round. The course's evaluation links come from
 * ServicoCursoAvaliacaoPesquisa and are joined with every stored response, pairing each link's Id
 * with the response's Contexto.Id. Filters then keep only the wanted responses. Nothing is read
 * from storage until the caller enumerates the returned IQueryable.
 */
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;
using System.Linq;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.LMS.ObjetosValor;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public class ServicoAvaliacaoPesquisaResposta : IServicoAvaliacaoPesquisaResposta
    {
        private readonly IRepositorioAvaliacaoPesquisaResposta _repositorioAvaliacaoPesquisaResposta;
        private readonly IServicoCursoAvaliacaoPesquisa _servicoCursoAvaliacaoPesquisa;
        private readonly IServicoAvaliacaoPesquisa _servicoAvaliacaoPesquisa;
        public ServicoAvaliacaoPesquisaResposta(IRepositorioAvaliacaoPesquisaResposta repositorioAvaliacaoPesquisaRespostas, IServicoCursoAvaliacaoPesquisa servicoCursoAvaliacaoPesquisa, IServicoAvaliacaoPesquisa servicoAvaliacaoPesquisa)
        {
            _repositorioAvaliacaoPesquisaResposta = repositorioAvaliacaoPesquisaRespostas;
            _servicoCursoAvaliacaoPesquisa = servicoCursoAvaliacaoPesquisa;
            _servicoAvaliacaoPesquisa = servicoAvaliacaoPesquisa;
        }

        public IQueryable<IAvaliacaoPesquisaResposta> ObterRespostasDasAvaliacoesPosCurso(int rodadaContexto, int idCurso, int idUsuario)
        {
            // Both sources stay IQueryable, so the join and filters below compose into one
            // deferred query and no rows are loaded here.
            var cursoAvaliacoesLazy = _servicoCursoAvaliacaoPesquisa.ObterTodosOndeLazy(idCurso);
            var respostasDaAvaliacoesLazy = _repositorioAvaliacaoPesquisaResposta.ObterTodosLazy();

            // A response survives only if all of these hold: its link is of the
            // after-course-completion type; its context is Curso, EmailURLSoSQ or Turma; its
            // status is Finalizada or FinalizadaForaDoPrazo, so late finishes count; it matches
            // the round and user; it has both a Nota and a DataFinalizacao; and its survey is NPS.
            // For example, a late-finished round-2 response with a score from user 7 is returned
            // for (2, idCurso, 7), but the same response with a null Nota is dropped.
            var avaliacoesRespostadas = from cursoAvaliacao in cursoAvaliacoesLazy
                                                  join avaliacaoResposta in respostasDaAvaliacoesLazy 
                                                   on cursoAvaliacao.Id equals avaliacaoResposta.Contexto.Id                                                   
                                                  where
                                                    cursoAvaliacao.RealizacaoTipo == AvaliacaoPesquisaRealizacaoTipo.DepoisDaConclusaoDoCurso &&
                                                   (avaliacaoResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.Curso || avaliacaoResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.EmailURLSoSQ || avaliacaoResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.Turma) &&
                                                   (avaliacaoResposta.Status == AvaliacaoPesquisaRespostaStatus.Finalizada || avaliacaoResposta.Status == AvaliacaoPesquisaRespostaStatus.FinalizadaForaDoPrazo) &&
                                                   avaliacaoResposta.Contexto.RodadaContexto == rodadaContexto &&
                                                   avaliacaoResposta.Usuario.Id == idUsuario &&
                                                   avaliacaoResposta.Nota != null &&
                                                   avaliacaoResposta.DataFinalizacao != null &&
                                                    avaliacaoResposta.AvaliacaoPesquisa.Tipo == AvaliacaoPesquisaTipo.NPS
                                                   select avaliacaoResposta;
            // The query is returned unexecuted. It yields an empty result when the course has no
            // post-course links or the user has no matching responses.
            return avaliacoesRespostadas;
        }
    }
}
