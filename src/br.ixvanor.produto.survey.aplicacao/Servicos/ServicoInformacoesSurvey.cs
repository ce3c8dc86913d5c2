/*
 * Builds per-user progress information for a set of survey evaluations by combining two repository
 * queries in memory. One query totals question counts per evaluation across its steps. The other
 * averages step progress and collects scores for the user's responses within one context type. A
 * left outer join then yields at least one row per requested evaluation that has steps, filling
 * defaults when the user has no matching response.
 */
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    /// <summary>
    /// Serviço com as funcionalidades necessárias, usado para obter informações de Surveys.
    /// </summary>
    public class ServicoInformacoesSurvey : IServicoInformacoesSurvey
    {
        private readonly IRepositorioAvaliacaoPesquisaResposta _repositorioAvaliacaoPesquisaResposta;
        private readonly IRepositorioAvaliacaoPesquisa _repositorioAvaliacaoPesquisa;

        /// <summary>
        /// Construtor da classe
        /// </summary>
        /// <param name="repositorioAvaliacaoPesquisaResposta">Repositorio de Respostas das avaliações.</param>
        /// <param name="repositorioAvaliacaoPesquisa">Repositorio de Avaliacao de Pesquisa.</param>
        public ServicoInformacoesSurvey(IRepositorioAvaliacaoPesquisaResposta repositorioAvaliacaoPesquisaResposta, IRepositorioAvaliacaoPesquisa repositorioAvaliacaoPesquisa)
        {
            _repositorioAvaliacaoPesquisaResposta = repositorioAvaliacaoPesquisaResposta;
            _repositorioAvaliacaoPesquisa = repositorioAvaliacaoPesquisa;
        }
        /// <summary>
        /// Obtém as informações das pesquisas
        /// </summary>
        /// <param name="idUsuario">Id do usuário a que as respostas pertencem</param>
        /// <param name="ids">Id das avaliações</param>
        /// <param name="contextoTipo">Tipo do contexto usado.</param>
        public IEnumerable<InformacoesConteudo> Obter(int idUsuario, int[] ids, AvaliacaoPesquisaContextoTipo contextoTipo)
        {   
            // ToList runs the repository query immediately, so the grouping that follows happens
            // in memory. Evaluations without steps drop out in SelectMany, and question counts add
            // up across steps: steps with 5 and 3 questions give QtdQuestoes 8. An empty ids array
            // yields no rows.
            var qAvaliacaoPesquisa = _repositorioAvaliacaoPesquisa.ObterTodosLazy()
                                        .SelectMany(avaliacao => avaliacao.Etapas, (avaliacao, etapa) => new { avaliacao, etapa })
                                        .Where(c => ids.Contains(c.avaliacao.Id))
                                        .Select(c => new { c.avaliacao.Id, c.avaliacao.Tipo, QtdQuestoes = c.etapa.QuantidadeDeQuestoes }).ToList()
                                        .GroupBy(a => new { a.Id, a.Tipo })
                                        .Select(a => new { Id = a.Key.Id, Tipo = a.Key.Tipo, QtdQuestoes = a.Sum(g => g.QtdQuestoes) });

            // This query also runs here. It groups by evaluation, context, response status, type
            // and publication status, so one evaluation can produce several rows. Progress is the
            // mean over step rows, so progress values of 100 and 50 give 75. Each response's Nota
            // is repeated once per step, so responses with more steps weigh more in the later
            // average.
            var qAvaliacaoPesquisaResposta = _repositorioAvaliacaoPesquisaResposta.ObterTodosLazy()
                                    .SelectMany(resposta => resposta.RespostasDasEtapas, (resposta, etapa) => new { resposta, etapa })
                                    .Where(c => ids.Contains(c.resposta.AvaliacaoPesquisa.Id) && c.resposta.Usuario.Id == idUsuario && c.resposta.Contexto.Tipo == contextoTipo)
                                    .Select(s => new { IdContexto = s.resposta.Contexto.Id, Id = s.resposta.AvaliacaoPesquisa.Id, s.resposta.AvaliacaoPesquisa.Tipo, s.resposta.Status, s.etapa.Progresso, PublicacaoStatus = s.resposta.AvaliacaoPesquisa.Status, s.resposta.Nota }).ToList()
                                    .GroupBy(a => new { a.Id, a.IdContexto, a.Status, a.Tipo, a.PublicacaoStatus })
                                    .Select(a => new { IdContexto = a.Key.IdContexto, IdConteudo = a.Key.Id, IdQuestao = 0, Progresso = a.Average(r => r.Progresso), Status = a.Key.Status.ToString(), Nota = a.Select(r => r.Nota) });
            // GroupJoin followed by DefaultIfEmpty keeps evaluations the user never answered as
            // one row with a null context, progress 0, status "AIniciar" and a null MediaNotas.
            // Only type Avaliacao maps to AvaliacaoDesempenho; every other type maps to
            // AvaliacaoPerformance.
            var queryFinal = qAvaliacaoPesquisa.GroupJoin(qAvaliacaoPesquisaResposta, avaliacao => avaliacao.Id, resposta => resposta.IdConteudo, (avaliacao, respostas) => new { avaliacao, respostas })
                                               .SelectMany(a => a.respostas.DefaultIfEmpty(), (a, resposta) => new InformacoesConteudo
                                               {
                                                   IdConteudo = a.avaliacao.Id,
                                                   IdContexto = resposta?.IdContexto,
                                                   QtdQuestoes = a.avaliacao.QtdQuestoes,
                                                   Tipo = a.avaliacao.Tipo == AvaliacaoPesquisaTipo.Avaliacao ? TipoInformacaoConteudo.AvaliacaoDesempenho : TipoInformacaoConteudo.AvaliacaoPerformance,
                                                   Progresso = resposta?.Progresso ?? 0m,
                                                   Status = resposta?.Status ?? "AIniciar",
                                                   MediaNotas = resposta?.Nota.Average()

                                               });

            // The in-memory grouping and join run here, once, so callers receive a materialized
            // list rather than a deferred query.
            return queryFinal.ToList();
        }
    }
}
