/*
 * Handles three kinds of work on evaluation and survey responses for the shared
 * ServicoAvaliacaoPesquisa class. It exempts users and announces that through
 * ObrigarOuDesobrigarAvaliacao domain events, regrades corrected stages and then closes the
 * current stage, and records a complete anonymous survey submission stage by stage. Several
 * members only forward to the evaluation or response repositories. Changes are persisted through
 * the shared _unidadeDeTrabalho, and where a method both saves and then closes a stage or raises
 * an event, the save comes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Produtos.Survey.DTO;
using br.ixvanor.produto.core.eventos.Produtos.Survey;
using static br.ixvanor.produto.core.eventos.Produtos.Survey.ObrigarOuDesobrigarAvaliacao;
using br.ixvanor.produto.survey.dominio.DTO;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.core.infra.Eventos;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.lms.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;
using br.ixvanor.produto.core.dominio.DTO.Produtos.Survey;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public partial class ServicoAvaliacaoPesquisa : IServicoAvaliacaoPesquisa
    {
        /// <summary>
        /// Raises two ObrigarOuDesobrigarAvaliacao events for the same exemptions, passing obrigar
        /// to both. The first carries every entry. The second is raised with the extra true
        /// argument and carries only entries whose response context is Turma, TurmaAplicacao or
        /// Curso. dispensas is enumerated once per event.
        /// </summary>
        private void DispararEventoObrigarDesobrigar(IEnumerable<DispensarDTO> dispensas, bool obrigar)
        {
            var eventos = dispensas.Select(a => new AcaoDetalhe()
            {
                IdUsuarioLogado = a.IdUsuarioLogado,
                AvaliacaoPesquisa = a.AvaliacaoPesquisa,
                CriadoEm = DateTime.Now,
                AvaliacaoPesquisaResposta = a.AvaliacaoPesquisaResposta
            }).ToList();

            // Raised even when dispensas is empty, in which case the event carries an empty list.
            DomainEvents.Raise(new ObrigarOuDesobrigarAvaliacao(obrigar, eventos));

            var eventosCurso = dispensas.Where(x => x.AvaliacaoPesquisaResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.Turma
                                                || x.AvaliacaoPesquisaResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.TurmaAplicacao
                                                || x.AvaliacaoPesquisaResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.Curso
                                                ).Select(a =>
            {
                // Stays 0 for Turma and TurmaAplicacao contexts. Only a Curso context, whose Id is
                // looked up as a CursoAvaliacaoPesquisa record, is resolved to a course id, with
                // one repository lookup per entry; for example, a Curso context with Id 7 yields
                // the Curso.Id of the record returned by ObterPorId(7).
                var idCursoContexto = 0;
                if (a.AvaliacaoPesquisaResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.Curso)
                {
                    idCursoContexto = _repositorioCursoAvaliacaoPesquisa.ObterPorId(a.AvaliacaoPesquisaResposta.Contexto.Id).Curso.Id;
                }

                // The user here is the owner of the response, not the logged-in user used in the
                // first event, and no evaluation or response is attached to the entry.
                return new AcaoDetalhe()
                {
                    IdUsuarioLogado = a.AvaliacaoPesquisaResposta.Usuario.Id,
                    CriadoEm = DateTime.Now,
                    idCursoContexto = idCursoContexto
                };
            }).ToList();

            // Also raised when no entry matched the context filter.
            DomainEvents.Raise(new ObrigarOuDesobrigarAvaliacao(obrigar, eventosCurso), true);
        }

        /// <summary>
        /// Marks each listed response as exempted on the loaded evaluation and sets its status to
        /// Dispensado, then optionally saves and raises a single ObrigarOuDesobrigarAvaliacao event
        /// with obrigar false. With persistirDados false the changes stay in the unit of work until
        /// a later Salvar; executarEvento false suppresses the event.
        /// </summary>
        public void DispensarUsuarioDaAvaliacao(int idUsuarioLogado, int idAvaliacaoPesquisa, List<DispensarDTO> dispensas, bool persistirDados = true, bool executarEvento = true)
        {
            var avaliacaoPesquisa = _repositorioAvaliacaoPesquisa.ObterPorId(idAvaliacaoPesquisa);

            foreach (var dispensa in dispensas)
            {
                // The acting user comes from the idUsuarioLogado parameter, while the event below
                // takes each DTO's own IdUsuarioLogado.
                avaliacaoPesquisa.DispensarUsuario(idUsuarioLogado, dispensa.AvaliacaoPesquisa, dispensa.AvaliacaoPesquisaResposta);
                dispensa.AvaliacaoPesquisaResposta.AtualizarStatusParaDispensado();
            }

            if (persistirDados)
            {
                _unidadeDeTrabalho.Salvar();
            }

            if (executarEvento)
            {
                // Unlike DispararEventoObrigarDesobrigar, entries carry only the user and the
                // response, with no evaluation or CriadoEm, and no second course-filtered event is
                // raised.
                var eventos = dispensas.Select(dispensa => new AcaoDetalhe()
                {
                    IdUsuarioLogado = dispensa.IdUsuarioLogado,
                    AvaliacaoPesquisaResposta = dispensa.AvaliacaoPesquisaResposta
                }).ToList();

                DomainEvents.Raise(new ObrigarOuDesobrigarAvaliacao(false, eventos));
            }
        }

        /// <summary>
        /// Rebuilds in-progress responses whose answered stages no longer all belong to the
        /// evaluation. For example, if the evaluation now has stages 10 and 11 and a response with
        /// status Iniciado has answers for stages 10 and 12, stage 12 is unknown and that response
        /// is recreated; a response with answers only for stage 10 is left alone.
        /// </summary>
        public void RecriarVinculosEtapasRespostaDaAvaliacaoPesquisaResposta(int idAvaliacaoPesquisa)
        {
            var avaliacaoPesquisa = ObterAvaliacaoOuPesquisaPeloId(idAvaliacaoPesquisa);

            // Deferred query, re-enumerated on every Contains call below against the Etapas loaded
            // here.
            var idsEtapaDaAvaliacao = avaliacaoPesquisa.Etapas.Select(etapa => etapa.Id);

            var idsAvaliacaoPesquisa = new List<int>() { idAvaliacaoPesquisa };
            // Responses in any other status are never recreated.
            var filtroStatus = new List<AvaliacaoPesquisaRespostaStatus>()
            {
                AvaliacaoPesquisaRespostaStatus.EmAndamento,
                AvaliacaoPesquisaRespostaStatus.Iniciado
            };

            // ToList materializes the filtered responses before any of them is recreated, so
            // recreation cannot disturb the enumeration.
            foreach (var resposta in ObterRepostasPelosIdsDasAvaliacoesEPesquisasLazy(idsAvaliacaoPesquisa).Where(resposta => filtroStatus.Contains(resposta.Status)).ToList())
            {
                var etapasRespondidas = resposta.RespostasDasEtapas.Select(respostaEtapa => respostaEtapa.Etapa);

                if (etapasRespondidas.Where(etapa => !idsEtapaDaAvaliacao.Contains(etapa.Id)).Any())
                {
                    resposta.RecriarAvaliacaoPesquisaResposta();
                }
            }

            // A single save covers all recreated responses and runs even when none changed.
            _unidadeDeTrabalho.Salvar();
        }

        /// <summary>
        /// Forwards to the repository's stored-procedure query for the given leader and language
        /// ids.
        /// </summary>
        public IEnumerable<UsuarioAvaliacaoDeEficaciaDTO> ObterAvaliacoesDeEficaciaPorUsuarioViaProc(int idLider, int idIdioma)
        {
            return _repositorioAvaliacaoPesquisa.ObterAvaliacoesDeEficaciaPorUsuarioViaProc(idLider, idIdioma);
        }

        public List<UsuarioIniciarAvalicaoPesquisaProc> ObterUsuariosIniciarAvaliacaoPesquisaViaProc()
        {
            return _repositorioAvaliacaoPesquisa.ObterUsuariosIniciarAvaliacaoPesquisaViaProc();
        }

        /// <summary>
        /// Same repository query as the parameterless overload, narrowed to one user id.
        /// </summary>
        public List<UsuarioIniciarAvalicaoPesquisaProc> ObterUsuariosIniciarAvaliacaoPesquisaViaProc(int idUsuario)
        {
            return _repositorioAvaliacaoPesquisa.ObterUsuariosIniciarAvaliacaoPesquisaViaProc(idUsuario);
        }

        /// <summary>
        /// totalRegistros is set by the repository together with the page selected by paginacao.
        /// </summary>
        public List<SubtrilhaConteudoDTO> ObterVinculosEmSubtrilha(int idConteudo, PaginacaoDTO paginacao, out int totalRegistros)
        {
            return _repositorioAvaliacaoPesquisa.ObterVinculosEmSubtrilha(idConteudo, paginacao, out totalRegistros);
        }

        /// <summary>
        /// Regrades one stage answer in a course context. It writes the new grade, finds the user's
        /// response for the course link in round ultimaRodada, recalculates the corrected grade,
        /// saves, and only then closes the current stage. The course link and the matching response
        /// are dereferenced without a null check, so both must exist.
        /// </summary>
        public void CorrecaoAvaliacao(int idAvaliacao, int idAvaliacaoPesquisaEtapaResposta, int idCurso, int idUsuario, double nota, int ultimaRodada)
        {
            // The link's Id, not the course id, is the context id matched in
            // ObtenhaAvaliacaoPesquisaResposta.
            var avaliacaoPesquisaCurso = _repositorioCursoAvaliacaoPesquisa.ObterCursoAvaliacaoPesquisaPorAvalPesquisaECurso(idAvaliacao, idCurso);

            // The stage grade is written before the response is loaded and recalculated.
            _repositorioAvaliacaoPesquisaResposta.AtuaizarNotaPesquisaEtapa(idAvaliacao, idAvaliacaoPesquisaEtapaResposta, idUsuario, nota);

            var avaliacaoPesquisaResposta = ObtenhaAvaliacaoPesquisaResposta(idAvaliacao, idUsuario, avaliacaoPesquisaCurso.Id, ultimaRodada);

            avaliacaoPesquisaResposta.CalcularNotaAvaliacaoCorrigida();
            _unidadeDeTrabalho.Salvar();
            // Receives the response id and runs only after the save.
            EncerrarEtapaAtual(avaliacaoPesquisaResposta.Id);
        }

        /// <summary>
        /// Método utilizado para realizar a correção de avaliação na trilha.
        /// </summary>
        public void CorrecaoAvaliacao(int idAvaliacao, int idAvaliacaoPesquisaEtapaResposta, int idAvaliacaoPesquisaResposta, int idUsuario, double nota)
        {
            // Same steps as the course overload, but the response is loaded directly by id, so no
            // course link or round is needed.
            _repositorioAvaliacaoPesquisaResposta.AtuaizarNotaPesquisaEtapa(idAvaliacao, idAvaliacaoPesquisaEtapaResposta, idUsuario, nota);

            var avaliacaoPesquisaResposta = ObterAvaliacaoPesquisaRespostaPorId(idAvaliacaoPesquisaResposta);
            avaliacaoPesquisaResposta.CalcularNotaAvaliacaoCorrigida();
            _unidadeDeTrabalho.Salvar();
            EncerrarEtapaAtual(avaliacaoPesquisaResposta.Id);
        }

        /// <summary>
        /// Forwards the per-question grade detail, with corrector, question, maximum and given
        /// grade, to the response repository.
        /// </summary>
        public void PreencherDetalhamentoNotaAvaliacaoPesquisaEtapa(int idAvaliacaoPesquisaResposta, int idAvaliacaoPesquisaEtapaResposta, int idCorretor, int IdQuestao, double notaMaxima, double notaPreenchida)
        {
            _repositorioAvaliacaoPesquisaResposta.PreencherDetalhamentoNotaAvaliacaoPesquisa(idAvaliacaoPesquisaResposta, idAvaliacaoPesquisaEtapaResposta, idCorretor, IdQuestao, notaMaxima, notaPreenchida);
        }

        public List<DetalhamentoNotaAvaliacaoPesquisaEtapaRespostaDTO> ObterListaDetalhamentoAvaliacaoPesquisaEtapaResposta()
        {
            // Returns every stored detail record, with no filter.
            return _repositorioAvaliacaoPesquisaResposta.ObterTodosDetalhamentoNotaAvaliacaoPesquisa();
        }

        public bool ExistemAvaliacoesPendentesDeCorrecao(int idAvaliacaoPesquisaEtapa)
        {
            return _repositorioAvaliacaoPesquisaResposta.ExisteAvaliacaoPesquisaEtapaPendenteDeCorrecao(idAvaliacaoPesquisaEtapa);
        }

        /// <summary>
        /// Returns the first response matching evaluation, user and context id whose context
        /// RodadaContexto equals ultimaRodada, or null when none matches.
        /// </summary>
        private IAvaliacaoPesquisaResposta ObtenhaAvaliacaoPesquisaResposta(int idAvaliacaoPesquisa, int idUsuario, int idContexto, int ultimaRodada)
        {
            return _repositorioAvaliacaoPesquisaResposta.ObterTodosOndeLazy(x => x.AvaliacaoPesquisa.Id == idAvaliacaoPesquisa && x.Usuario.Id == idUsuario
                && x.Contexto.Id == idContexto && x.Contexto.RodadaContexto == ultimaRodada).FirstOrDefault();

        }

        /// <summary>
        /// Records a whole anonymous submission in one pass. It builds a new context and a response
        /// for the anonymous user, then walks the evaluation's stages in order: it starts the first
        /// stage or advances to the next, applies the answers belonging to that stage by question
        /// type, and closes the stage. Answers whose question is in no stage are never applied.
        /// This method itself does not call Salvar.
        /// </summary>
        public void ResponderPesquisaAnonima(int idAvaliacaoPesquisa, int idContexto, AvaliacaoPesquisaContextoTipo contextoTipo, IEnumerable<RespostaPesquisaAnonimaDTO> respostas, List<int> idsTurmas)
        {
            var avaliacaoPesquisa = ObterAvaliacaoOuPesquisaPeloId(idAvaliacaoPesquisa);

            // Only Curso contexts get round 1; every other context type keeps a null round.
            int? contextoRodada = null;
            if (contextoTipo == AvaliacaoPesquisaContextoTipo.Curso)
            {
                contextoRodada = 1;
            }

            var contexto = new AvaliacaoPesquisaContexto(idContexto, contextoTipo, avaliacaoPesquisa, contextoRodada);
            var usuario = _servicoUsuario.ObterUsuarioAnonimo();

            var avaliacaoPesquisaResposta = new AvaliacaoPesquisaResposta(avaliacaoPesquisa, contexto, usuario);

            foreach (var etapa in avaliacaoPesquisa.Etapas)
            {
                // The response is started and added to the repository once, at the first stage;
                // each later stage advances it with IniciarProximaEtapa.
                if (etapa.Equals(avaliacaoPesquisa.Etapas.First()))
                {
                    avaliacaoPesquisaResposta.Iniciar(false);
                    _repositorioAvaliacaoPesquisaResposta.Adicionar(avaliacaoPesquisaResposta);
                }
                else
                {
                    avaliacaoPesquisaResposta.IniciarProximaEtapa();
                }

                // Restricts the answers applied in this iteration to questions of the current
                // stage.
                var questoesDaEtapa = etapa.Questoes.Select(a => a.Questao.Id).ToList();

                foreach (var resposta in respostas.Where(a => questoesDaEtapa.Contains(a.IdQuestao)))
                {
                    // Question types not listed in this switch are skipped without error.
                    switch (resposta.Tipo)
                    {
                        case QuestaoTipo.UmaLinha:
                        case QuestaoTipo.MultiplasLinhas:
                            ResponderQuestaoDissertativa(avaliacaoPesquisaResposta, resposta.IdQuestao, resposta.Dissertativa, false);
                            break;
                        case QuestaoTipo.UploadArquivo:

                            // The Base64 payload is decoded into the DTO's Upload before being
                            // passed on. The upload is linked to the response by its Id rather
                            // than by the entity.
                            resposta.Upload = _servicoUploadArquivo.Base64ParaBytes(resposta.ArquivoBase64);

                            ResponderQuestaoUpload(avaliacaoPesquisaResposta.Id, resposta.IdQuestao, resposta.Extensao, resposta.NomeArquivo, resposta.Upload);
                            break;
                        case QuestaoTipo.MultiplaEscolhaUmaResposta:
                        case QuestaoTipo.MultiplaEscolhaVariasRespostas:
                            // An empty or null Outros means a listed alternative was chosen, sent
                            // with its justification; otherwise the free text in Outros is
                            // recorded instead.
                            if (string.IsNullOrEmpty(resposta.Outros))
                            {
                                ResponderQuestaoMultiplaEscolha(avaliacaoPesquisaResposta, resposta.IdQuestao, resposta.IdAlternativa, resposta.Justificativa, true, false);
                            }
                            else
                            {
                                ResponderQuestaoMultiplaEscolha(avaliacaoPesquisaResposta, resposta.IdQuestao, resposta.Outros, false);
                            }
                            break;
                        case QuestaoTipo.MatrizOpcoes:
                        case QuestaoTipo.MatrizOpcoesVariasRespostas:
                            ResponderQuestaoMatrizOpcoes(avaliacaoPesquisaResposta, resposta.IdQuestao, resposta.IdCelula, true, false);
                            break;
                        case QuestaoTipo.MatrizInstrutor:
                            ResponderQuestaMatrizInstrutor(avaliacaoPesquisaResposta, resposta.IdQuestao, resposta.IdQuesito, resposta.IdEscala, resposta.IdInstrutor, resposta.Ordem, false);
                            break;
                    }
                }

                // Closes each stage after its answers, before the next iteration advances the
                // response.
                avaliacaoPesquisaResposta.EncerrarEtapaAtual();
            }
        }

    }
}
