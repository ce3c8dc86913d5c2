/*
 * Restarts, clears and removes survey responses, and records anonymous responses, through
 * repositories and a shared unit of work. Most public methods load an AvaliacaoPesquisaResposta by
 * id, call a domain method on it, may update the related course enrollment, and then call
 * _unidadeDeTrabalho.Salvar() once. Removal starts its own unit of work only when no session with
 * an active transaction exists, and saves only in that case, so a caller with an open transaction
 * decides when to commit. Anonymous answering builds a response under the anonymous user, walks
 * its stages in order, dispatches each answer by question type and saves once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.Extensions;
using br.ixvanor.produto.core.dominio.Core.Infra;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Core.Utils;
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.LMS.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.Survey.DTO;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.lms.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public partial class ServicoAvaliacaoPesquisa : IServicoAvaliacaoPesquisa
    {
        #region IServicoAvaliacaoPesquisa Members
        /// <summary>
        /// Resets the response and, for course contexts, puts the learner's enrollment back into an
        /// in-progress status. It then re-registers the consolidated response, so enrollment
        /// changes and consolidation are persisted by the same final Salvar.
        /// </summary>
        public void ReiniciarAvaliacaoPesquisa(int idAvaliacaoPesquisaResposta)
        {
            AvaliacaoPesquisaResposta avaliacaoPesquisaResposta = _repositorioAvaliacaoPesquisaResposta.ObterPorId(idAvaliacaoPesquisaResposta);
            avaliacaoPesquisaResposta.Reiniciar();

            // Only these three course context types change enrollment; any other context type goes
            // straight to consolidation.
            if (avaliacaoPesquisaResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.CursoOnline || avaliacaoPesquisaResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.CursoPresencial || avaliacaoPesquisaResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.VersaoCursoPresencial)
            {
                var cursoAvaliacaoPesquisa = _repositorioCursoAvaliacaoPesquisa.ObterPorId(avaliacaoPesquisaResposta.Contexto.Id);

                // SingleOrDefault returns null when the user is not a student of the course, and
                // then no enrollment is changed; it throws if the user appears more than once.
                var aluno = cursoAvaliacaoPesquisa.Curso.Alunos.Where(x => x.Usuario.Id == avaliacaoPesquisaResposta.Usuario.Id).SingleOrDefault();

                if (aluno != null)
                {
                    if (avaliacaoPesquisaResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.CursoOnline)
                    {
                        // Picks the learner's online-course round that matches the round stored in
                        // the context, e.g. RodadaContexto 2 selects the round-2 record and
                        // ignores round 1.
                        var cursoOnlineAluno = aluno.ObterRodadasDoAlunoNoCurso(cursoAvaliacaoPesquisa.Curso.Id).Where(x => x.Rodada == avaliacaoPesquisaResposta.Contexto.RodadaContexto).FirstOrDefault();

                        // The status goes back to Cursando only when this check passes on the
                        // matched round.
                        if (cursoOnlineAluno.IsNotNullOrEmpty())
                            cursoOnlineAluno.AlterarCursoOnlineAlunoStatus(CursoOnlineAlunoStatus.Cursando);
                    }
                    else if (avaliacaoPesquisaResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.CursoPresencial)
                    {
                        // For an in-person course the context's IdMatricula is the enrollment id
                        // itself, so the enrollment is looked up directly by it.
                        var matriculaPresencial = aluno.MatriculasCursoPresencial.Where(x => x.Id == avaliacaoPesquisaResposta.Contexto.IdMatricula).FirstOrDefault();
                        matriculaPresencial.AlterarStatusPresencial(CursoUsuarioStatus.Curso);
                    }
                    else
                    {
                        // For a course-version context, IdMatricula holds the id of a
                        // class-session enrollment (an item of MatriculasAulas). This finds the
                        // parent enrollment in this course that contains that session id; a null
                        // IdMatricula becomes 0 here.
                        var matricula = aluno.MatriculasCursoPresencial.Where(x => x.Curso.Id == cursoAvaliacaoPesquisa.Curso.Id && x.MatriculasAulas.Select(a => a.Id).ToList().Contains(avaliacaoPesquisaResposta.Contexto.IdMatricula.GetValueOrDefault())).FirstOrDefault();
                        var matriculaAula = matricula.MatriculasAulas.Where(x => x.Id == avaliacaoPesquisaResposta.Contexto.IdMatricula).FirstOrDefault();

                        // The session enrollment is reset first, then its parent enrollment, so
                        // both return to CursoUsuarioStatus.Curso.
                        matriculaAula.AlterarStatusMatricula(CursoUsuarioStatus.Curso);

                        matricula.AlterarStatusPresencial(CursoUsuarioStatus.Curso);
                    }
                }
            }

            // Runs after the enrollment changes and before Salvar, so both are written together.
            _servicoAvalPesqRespostaConsolidada.RegistrarAvalPesqRespostaConsolidada(idAvaliacaoPesquisaResposta, false);

            _unidadeDeTrabalho.Salvar();
        }
        /// <summary>
        /// Delegates to the entity the handling of unanswered questions in the current stage, then
        /// saves.
        /// </summary>
        public void AlterarQuestoesNaoRespondidasDaEtapaAtual(int idAvaliacaoPesquisaResposta)
        {
            AvaliacaoPesquisaResposta avaliacaoPesquisaResposta = _repositorioAvaliacaoPesquisaResposta.ObterPorId(idAvaliacaoPesquisaResposta);
            avaliacaoPesquisaResposta.AlterarQuestoesNaoRespondidasDaEtapaAtual();

            _unidadeDeTrabalho.Salvar();
        }
        /// <summary>
        /// Delegates the start of a new attempt to the entity, then saves.
        /// </summary>
        public void IniciarProximaTentativa(int idAvaliacaoPesquisaResposta)
        {
            AvaliacaoPesquisaResposta avaliacaoPesquisaResposta = _repositorioAvaliacaoPesquisaResposta.ObterPorId(idAvaliacaoPesquisaResposta);
            avaliacaoPesquisaResposta.IniciarProximaTentativa();

            _unidadeDeTrabalho.Salvar();
        }
        /// <summary>
        /// Removes the responses that match each user/context pair, with their class links and, for
        /// evaluator surveys, the leader's matching response. Online-course responses stay while
        /// the learner still has the matching round.
        /// </summary>
        public void RemoverAsRespostasDosUsuariosNosContextosEspecificados(IEnumerable<UsuarioContextoDTO> usuariosContextos)
        {
            var bAbrirUTInterna = false;
            // When the caller already has an open session with an active transaction, the work
            // joins it and nothing is saved here.
            if (!_unidadeDeTrabalho.ASessaoEstaAberta || !_unidadeDeTrabalho.ATransacaoEstaAtiva)
            {
                _unidadeDeTrabalho.Inicializar();
                bAbrirUTInterna = true;
            }

            // The helper returns a fully built list, so removing entities inside the loop does not
            // disturb the enumeration.
            foreach (var resposta in ObterRespostasDosUsuariosNosContextos(usuariosContextos))
            {
                // Class links of the response are removed before the response itself.
                foreach (var turmaAvaliacaoPesquisaResposta in _servicoTurmaAvaliacaoPesquisaResposta
                    .ObterTodosPorIdResposta(resposta.Id))
                    _servicoTurmaAvaliacaoPesquisaResposta.Remover(turmaAvaliacaoPesquisaResposta);

                // For PesquisaAvaliadores, the leader's response about this user in the same
                // context is removed too, when the user has a leader and such a response exists.
                if (resposta.AvaliacaoPesquisa.Tipo == AvaliacaoPesquisaTipo.PesquisaAvaliadores && resposta.Usuario.Lider != null)
                {
                    var respostaDoLider = ObterAvaliacaoRespostaDoLider(resposta.AvaliacaoPesquisa.Id, resposta.Usuario.Lider.Id, resposta.Usuario.Id, resposta.Contexto);
                    if (respostaDoLider != null)
                        _repositorioAvaliacaoPesquisaResposta.Remover(respostaDoLider);
                }

                // An online-course response is kept while the learner still has a round in this
                // course equal to the context's round. Example: a context with round 2 and a
                // learner with rounds 1 and 2 keeps it; a learner with only round 1, or no longer
                // a student, loses it.
                if (resposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.CursoOnline)
                {
                    var cursoAvaliacaoPesquisa = _repositorioCursoAvaliacaoPesquisa.ObterPorId(resposta.Contexto.Id);

                    var aluno = cursoAvaliacaoPesquisa.Curso.Alunos.Where(x => x.Usuario.Id == resposta.Usuario.Id).SingleOrDefault();

                    if (aluno != null)
                    {
                        if (!aluno.CursosOnlineAluno.Where(y => y.CursoOnline.Id == cursoAvaliacaoPesquisa.Curso.Id)
                                                    .Where(cursoOnlineAluno => cursoOnlineAluno.Rodada == resposta.Contexto.RodadaContexto).Any())
                            _repositorioAvaliacaoPesquisaResposta.Remover(resposta);
                    }
                    else
                        _repositorioAvaliacaoPesquisaResposta.Remover(resposta);
                }
                else
                    _repositorioAvaliacaoPesquisaResposta.Remover(resposta);
            }

            // Saves only the unit of work opened above.
            if (bAbrirUTInterna)
                _unidadeDeTrabalho.Salvar();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Runs one query per user/context pair, matching user id, context id, context type and
        /// IdMatricula, and concatenates the results in input order.
        /// </summary>
        private IEnumerable<AvaliacaoPesquisaResposta> ObterRespostasDosUsuariosNosContextos(IEnumerable<UsuarioContextoDTO> usuariosContextos)
        {
            List<AvaliacaoPesquisaResposta> respostas = new List<AvaliacaoPesquisaResposta>();
            foreach (var usuarioContexto in usuariosContextos)
            {
                respostas.AddRange(_repositorioAvaliacaoPesquisaResposta.ObterTodosLazy().Where(avaliacaoPesquisaResposta => avaliacaoPesquisaResposta.Usuario.Id == usuarioContexto.IdUsuario //idUsuario
                                                                         && avaliacaoPesquisaResposta.Contexto.Id == usuarioContexto.IdContexto
                                                                         && avaliacaoPesquisaResposta.Contexto.Tipo == usuarioContexto.TipoContexto //tipoContexto
                                                                         && avaliacaoPesquisaResposta.Contexto.IdMatricula == usuarioContexto.IdMatricula)
                                                                         .ToList());
            }

            return respostas;
        }

        /// <summary>
        /// Chooses a stored procedure by context type and returns true when it yields at least one
        /// row. Round, enrollment and subordinate ids are passed only for the course procedures;
        /// unlisted context types throw.
        /// </summary>
        private bool UsuarioPodeIniciarAvaliacaoPesquisa(int idAvaliacaoPesquisa, int idContexto, AvaliacaoPesquisaContextoTipo contextoTipo, int? contextoRodada, int? idMatricula, int idUsuario, int? idLiderado)
        {
            switch (contextoTipo)
            {
                case AvaliacaoPesquisaContextoTipo.CursoOnline:
                case AvaliacaoPesquisaContextoTipo.TutoriaPresencialOnline:
                    // Online course and TutoriaPresencialOnline share the online-course procedure.
                    return _repositorioAvaliacaoPesquisaResposta.ExecutarPROC_ObterUsuariosIniciarAvaliacaoPesquisaCursoOnline(idUsuario, idAvaliacaoPesquisa, idContexto, contextoTipo.GetEnumStringName(), contextoRodada, idMatricula, idLiderado).Any();

                case AvaliacaoPesquisaContextoTipo.CursoPresencial:
                    return _repositorioAvaliacaoPesquisaResposta.ExecutarPROC_ObterUsuariosIniciarAvaliacaoPesquisaCursoPresencial(idUsuario, idAvaliacaoPesquisa, idContexto, contextoTipo.GetEnumStringName(), contextoRodada, idMatricula, idLiderado).Any();

                case AvaliacaoPesquisaContextoTipo.GestorLiderado:
                    // GestorLiderado uses the same trail procedure as Trilha.
                    return _repositorioAvaliacaoPesquisaResposta.ExecutarPROC_ObterUsuariosIniciarAvaliacaoPesquisaTrilha(idUsuario, idAvaliacaoPesquisa, idContexto, contextoTipo.GetEnumStringName()).Any();

                case AvaliacaoPesquisaContextoTipo.Trilha:
                    return _repositorioAvaliacaoPesquisaResposta.ExecutarPROC_ObterUsuariosIniciarAvaliacaoPesquisaTrilha(idUsuario, idAvaliacaoPesquisa, idContexto, contextoTipo.GetEnumStringName()).Any();

                case AvaliacaoPesquisaContextoTipo.Usuario:
                    return _repositorioAvaliacaoPesquisaResposta.ExecutarPROC_ObterUsuariosIniciarAvaliacaoPesquisaUsuario(idUsuario, idAvaliacaoPesquisa, idContexto, contextoTipo.GetEnumStringName()).Any();

                default:
                    throw new Exception("Tipo de Avaliacao inválido");
            }
        }

        #endregion

        /// <summary>
        /// Records a complete anonymous response in one pass: it starts the response, answers stage
        /// by stage, closes each stage, then registers classes and saves.
        /// </summary>
        public void ResponderPesquisaAnonima(int idAvaliacaoPesquisa, int idContexto, AvaliacaoPesquisaContextoTipo contextoTipo, IEnumerable<RespostaPesquisaAnonimaDTO> respostas, List<int> idsTurmas, int idUsuario)
        {
            IAvaliacaoPesquisa avaliacaoPesquisa = ObterAvaliacaoOuPesquisaPeloId(idAvaliacaoPesquisa);
            int? rodada = null;
            // An online-course context is always given round 1 here; every other type gets no
            // round.
            if (contextoTipo == AvaliacaoPesquisaContextoTipo.CursoOnline)
                rodada = 1;

            AvaliacaoPesquisaContexto avaliacaoPesquisaContexto = new AvaliacaoPesquisaContexto(
                            idContexto,
                            contextoTipo,
                            avaliacaoPesquisa,
                            rodada);

            IUsuario usuarioAnonimo = _servicoUsuario.ObterUsuarioAnonimo();
            // The response is owned by the anonymous user, with only the encrypted real user id
            // stored alongside it.
            string idUsuarioCriptografado = _criptografia.Criptografar(idUsuario);

            AvaliacaoPesquisaResposta avaliacaoPesquisaResposta = new AvaliacaoPesquisaResposta(avaliacaoPesquisa, avaliacaoPesquisaContexto, usuarioAnonimo, idUsuarioCriptografado);


            foreach (var etapa in avaliacaoPesquisa.Etapas)
            {
                // The first stage starts the response and adds it to the repository; every later
                // stage advances it with IniciarProximaEtapa.
                if (etapa.Equals(avaliacaoPesquisa.Etapas.First()))
                {
                    avaliacaoPesquisaResposta.Iniciar(false);
                    _repositorioAvaliacaoPesquisaResposta.Adicionar(avaliacaoPesquisaResposta);
                }
                else
                {
                    avaliacaoPesquisaResposta.IniciarProximaEtapa();
                }

                //Filtra todas a respostas que pertecem a etapa da vez
                List<int> questoesDaEtapa = etapa.Questoes.Select(a => a.Questao.Id).ToList();
                // Answers whose question belongs to no stage are never processed; answer types not
                // listed in the switch are ignored.
                foreach (var resposta in respostas.Where(a => questoesDaEtapa.Contains(a.IdQuestao)))
                {
                    switch (resposta.Tipo)
                    {
                        case QuestaoTipo.QuestaoDissertativa:
                        case QuestaoTipo.MatrizDissertativa:
                            ResponderQuestaoDissertativa(avaliacaoPesquisaResposta, resposta.IdQuestao, resposta.Dissertativa, false);
                            break;
                        case QuestaoTipo.QuestaoUpload:
                            // The uploaded file arrives as base64 and is converted to bytes before
                            // the upload answer is recorded.
                            resposta.Upload = _servicoUploadArquivo.Base64ParaBytes(resposta.ArquivoBase64);
                            ResponderQuestaoUpload(avaliacaoPesquisaResposta.Id, resposta.IdQuestao, resposta.Extensao, resposta.NomeArquivo, resposta.Upload, true);
                            break;
                        case QuestaoTipo.QuestaoUnicaEscolha:
                        case QuestaoTipo.QuestaoMultiplaEscolha:
                            // When Outros is filled, the free-text overload is used instead of the
                            // chosen alternative.
                            if (string.IsNullOrEmpty(resposta.Outros))
                                ResponderQuestaoMultiplaEscolha(avaliacaoPesquisaResposta, resposta.IdQuestao, resposta.IdAlternativa, resposta.Justificativa, true, false);
                            else
                                ResponderQuestaoMultiplaEscolha(avaliacaoPesquisaResposta, resposta.IdQuestao, resposta.Outros, false);
                            break;
                        case QuestaoTipo.MatrizUnicaEscolha:
                        case QuestaoTipo.MatrizMultiplaEscolha:
                            ResponderQuestaoMatrizOpcoes(avaliacaoPesquisaResposta, resposta.IdQuestao, resposta.IdCelula, true, false);
                            break;
                        case QuestaoTipo.MatrizInstrutor:
                            ResponderQuestaMatrizInstrutor(avaliacaoPesquisaResposta, resposta.IdQuestao, resposta.IdQuesito, resposta.IdEscala, resposta.IdInstrutor, resposta.Ordem, false);
                            break;
                    }
                }

                // Each stage is closed after its answers, before the next stage starts.
                avaliacaoPesquisaResposta.EncerrarEtapaAtual();
            }

            if (avaliacaoPesquisaResposta.FoiRealizada)
            {
                // Classes are registered only for a finished response in an in-person or
                // course-version context, and only when class ids were given.
                if (avaliacaoPesquisaResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.CursoPresencial || avaliacaoPesquisaResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.VersaoCursoPresencial)
                {
                    if (idsTurmas.Any())
                        _servicoTurmaAvaliacaoPesquisaResposta.RegistrarRespostaAnonimaParaTurmasDoCurso(avaliacaoPesquisaResposta, idsTurmas);
                }
            }

            // A single save persists the response, its answers and any class registrations.
            _unidadeDeTrabalho.Salvar();
        }
    }
}
