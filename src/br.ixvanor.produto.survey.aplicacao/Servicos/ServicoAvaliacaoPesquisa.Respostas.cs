/*
 * Answers survey evaluations for a user. Each public answer method loads a response aggregate by
 * id, or takes one already loaded, and hands the answer to its current stage (EtapaAtual). It then
 * commits through the unit of work when salvar is true. The file also closes and opens stages,
 * raising domain events after the commit. Private helpers check for an existing response, create a
 * response (turning anonymous purchases into anonymous-user responses keyed by an encrypted user
 * id), and register the consolidated report for a response.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.Excecoes;
using br.ixvanor.produto.core.dominio.Core.Infra;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.core.eventos.Produtos.Survey;
using br.ixvanor.produto.core.infra.Eventos;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Exceptions;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;

#endregion

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public partial class ServicoAvaliacaoPesquisa : IServicoAvaliacaoPesquisa
    {
        /// <summary>
        /// Reports whether the repository already holds a response for the same user, survey,
        /// context id, context type and round. A context of type LivreTermo never counts as
        /// existing, because every query excludes that type.
        /// </summary>
        private bool ExisteResposta(IAvaliacaoPesquisaResposta avaliacaoPesquisaResposta, IUsuario liderado = null)
        {
            var existe = false;

            // When a liderado is given, the match also requires the same Liderado.Id and the same
            // context IdMatricula. Without one, those fields are not compared, so a response for
            // any liderado counts.
            if (liderado != null)
                existe = _repositorioAvaliacaoPesquisaResposta.Any(aval => aval.Usuario.Id == avaliacaoPesquisaResposta.Usuario.Id
                                            && aval.AvaliacaoPesquisa.Id == avaliacaoPesquisaResposta.AvaliacaoPesquisa.Id
                                            && aval.Contexto.Id == avaliacaoPesquisaResposta.Contexto.Id
                                            && aval.Contexto.Tipo == avaliacaoPesquisaResposta.Contexto.Tipo
                                            && aval.Liderado.Id == liderado.Id
                                            && aval.Contexto.IdMatricula == avaliacaoPesquisaResposta.Contexto.IdMatricula
                                            && aval.Contexto.Tipo != AvaliacaoPesquisaContextoTipo.LivreTermo
                                            && aval.Contexto.RodadaContexto == avaliacaoPesquisaResposta.Contexto.RodadaContexto
                );
            else
                existe = _repositorioAvaliacaoPesquisaResposta.Any(aval => aval.Usuario.Id == avaliacaoPesquisaResposta.Usuario.Id
                                                && aval.AvaliacaoPesquisa.Id == avaliacaoPesquisaResposta.AvaliacaoPesquisa.Id
                                                && aval.Contexto.Id == avaliacaoPesquisaResposta.Contexto.Id
                                                && aval.Contexto.Tipo == avaliacaoPesquisaResposta.Contexto.Tipo
                                                && aval.Contexto.Tipo != AvaliacaoPesquisaContextoTipo.LivreTermo
                                                && aval.Contexto.RodadaContexto == avaliacaoPesquisaResposta.Contexto.RodadaContexto
                );
            return existe;
        }

        /// <summary>
        /// Registers the consolidated response for the user's answer in the given context, with
        /// persistirDados passed through. If no matching response is found, it returns without
        /// registering anything and without an error.
        /// </summary>
        private void PreencherRelatorioAvaliacaoPesquisaConsolidado(IAvaliacaoPesquisa avaliacaoPesquisa, AvaliacaoPesquisaContextoTipo contextoTipo, int idUsuario, int idContexto, List<int> idsAvaliacaoPesquisa, bool persistirDados)
        {
            if (avaliacaoPesquisa.Tipo != AvaliacaoPesquisaTipo.Anonima)
            {
                // Non-anonymous surveys store the real user on the response, so the lookup filters
                // by idUsuario. The first match on context type, context id and user supplies the
                // id; ?.Id yields null when nothing matches.
                var respostas = ObterRepostasPelosIdsDasAvaliacoesEPesquisas(idsAvaliacaoPesquisa, idUsuario).ToList();

                if (respostas.Count > 0)
                {
                    var idResposta = respostas.FirstOrDefault(a => a.Contexto.Tipo == contextoTipo && a.Contexto.Id == idContexto && a.Usuario.Id == idUsuario)?.Id;

                    if (idResposta.HasValue)
                    {
                        _servicoAvalPesqRespostaConsolidada.RegistrarAvalPesqRespostaConsolidada(idResposta.Value, persistirDados);
                        return;
                    }
                }
            }
            else
            {
                // Anonymous responses carry the anonymous user, so they are found through the
                // verifier field instead. It holds the same Criptografar(idUsuario) value that
                // GerarAvaliacaoPesquisaResposta stores, so matching needs Criptografar to give
                // equal output for equal input.
                var campoVerificador = _criptografia.Criptografar(idUsuario);

                var respostas = ObterRespostasAvaliacaoPesquisaAnonima(avaliacaoPesquisa.Id, campoVerificador).ToList();
                var resposta = respostas.FirstOrDefault(item => item.Contexto.Tipo == contextoTipo && item.Contexto.Id == idContexto && item.CampoVerificador == campoVerificador);
                if (resposta != null)
                {
                    var idResposta = respostas.FirstOrDefault(item => item.Contexto.Tipo == contextoTipo && item.Contexto.Id == idContexto && item.CampoVerificador == campoVerificador)?.Id;
                    if (idResposta.HasValue)
                    {
                        _servicoAvalPesqRespostaConsolidada.RegistrarAvalPesqRespostaConsolidada(idResposta.Value, persistirDados);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a response through the survey's Responder. Only an anonymous survey answered in
        /// a Comprar context swaps in the anonymous user and stores the encrypted real user id as
        /// the verifier. Every other combination, including anonymous surveys in other contexts,
        /// answers under the real user with no verifier.
        /// </summary>
        private IAvaliacaoPesquisaResposta GerarAvaliacaoPesquisaResposta(IAvaliacaoPesquisa avaliacaoPesquisa, AvaliacaoPesquisaContexto contexto, IUsuario usuario, IUsuario liderado, bool manterStatusAIniciar = false, DateTime? dataLiberacao = null)
        {
            if (avaliacaoPesquisa.Tipo == AvaliacaoPesquisaTipo.Anonima && contexto.Tipo == AvaliacaoPesquisaContextoTipo.Comprar)
            {
                var usuarioAnonimo = _servicoUsuario.ObterUsuarioAnonimo();
                var campoVerificador = _criptografia.Criptografar(usuario.Id);
                return avaliacaoPesquisa.Responder(contexto, usuarioAnonimo, liderado, campoVerificador, manterStatusAIniciar, dataLiberacao);
            }

            return avaliacaoPesquisa.Responder(contexto, usuario, liderado, manterStatusAIniciar, dataLiberacao);
        }

        /// <summary>
        /// Closes the current stage of a response. Course and lesson responses that are done are
        /// registered for the course's classes before the save. Events are raised only after
        /// Salvar, so an exception during the save raises none of them.
        /// </summary>
        public void EncerrarEtapaAtual(int idAvaliacaoPesquisaResposta)
        {
            var avaliacaoPesquisaResposta = _repositorioAvaliacaoPesquisaResposta.ObterPorId(idAvaliacaoPesquisaResposta);
            avaliacaoPesquisaResposta.EncerrarEtapaAtual();

            // FoiRealizada is read after EncerrarEtapaAtual, so it reflects the state once the
            // stage is closed.
            if (avaliacaoPesquisaResposta.FoiRealizada)
            {
                if (avaliacaoPesquisaResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.Curso ||
                    avaliacaoPesquisaResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.Aula)
                {
                    _servicoTurmaAvaliacaoPesquisaResposta.RegistrarRespostaParaTurmasDoCurso(avaliacaoPesquisaResposta);
                }
            }

            _unidadeDeTrabalho.Salvar();

            // Matriz contexts are done without raising AvaliacaoConcluida. The same event is
            // raised twice, the second call with the flag set to true.
            if (avaliacaoPesquisaResposta.FoiRealizada && avaliacaoPesquisaResposta.Contexto.Tipo != AvaliacaoPesquisaContextoTipo.Matriz)
            {
                var avaliacaoConcluida = new AvaliacaoConcluida(avaliacaoPesquisaResposta.Contexto.Id, (int)avaliacaoPesquisaResposta.Contexto.Tipo, avaliacaoPesquisaResposta.Contexto.RodadaContexto, avaliacaoPesquisaResposta.Usuario.Id, (int)avaliacaoPesquisaResposta.AvaliacaoPesquisa.Tipo, avaliacaoPesquisaResposta.AvaliacaoPesquisa.Id);
                DomainEvents.Raise(avaliacaoConcluida);
                DomainEvents.Raise(avaliacaoConcluida, true);
            }

            // Runs whether or not the response is done. For each response competence that also
            // belongs to the user's position cargo, one note event is raised. A missing Nota is
            // sent as 0. Example: the cargo has competences 3 and 7; the response has 3 with nota
            // 8 and 5 with no nota. Only one event is raised, for 3 with 8.
            if (avaliacaoPesquisaResposta.Usuario.Posicao != null && avaliacaoPesquisaResposta.Usuario.Posicao.Cargo != null && avaliacaoPesquisaResposta.Usuario.Posicao.Cargo.Competencias.Any())
            {
                var idsCompetenciasDoCargoDoUsuario = avaliacaoPesquisaResposta.Usuario.Posicao.Cargo.Competencias.Select(x => x.Competencia.Id).ToList();
                foreach (var item in avaliacaoPesquisaResposta.AvaliacaoPesquisaRespostaCompetencias.Where(x => idsCompetenciasDoCargoDoUsuario.Contains(x.Competencia.Id)))
                {
                    DomainEvents.Raise(new AvaliacaoConcluidaNotaCompetencia(avaliacaoPesquisaResposta.Usuario.Id, item.Competencia.Id, item.Nota.HasValue ? item.Nota.Value : 0), false);
                }
            }
        }

        /// <summary>
        /// Advances to the next stage and always commits right away; there is no salvar flag.
        /// </summary>
        public void IniciarProximaEtapa(int idAvaliacaoPesquisaResposta)
        {
            _repositorioAvaliacaoPesquisaResposta.ObterPorId(idAvaliacaoPesquisaResposta).IniciarProximaEtapa();
            _unidadeDeTrabalho.Salvar();
        }

        /// <summary>
        /// The id overloads only load the aggregate and delegate. Callers that already hold the
        /// aggregate can pass salvar false on several answers and commit once.
        /// </summary>
        public void ResponderQuestaoDissertativa(int idAvaliacaoPesquisaResposta, int idQuestao, string resposta, bool salvar = true)
        {
            var avaliacaoPesquisaResposta = ObterAvaliacaoPesquisaRespostaPorId(idAvaliacaoPesquisaResposta);
            ResponderQuestaoDissertativa(avaliacaoPesquisaResposta, idQuestao, resposta, salvar);
        }

        public void ResponderQuestaoDissertativa(IAvaliacaoPesquisaResposta avaliacaoPesquisaResposta, int idQuestao, string resposta, bool salvar = true)
        {
            // A response with no current stage is rejected before anything changes, so nothing is
            // saved.
            var etapa = avaliacaoPesquisaResposta.EtapaAtual;

            if (etapa == null)
            {
                throw new EtapaAtualNaoEncontradaException();
            }

            etapa.ResponderQuestaoDissertativa(idQuestao, resposta);

            if (salvar)
            {
                _unidadeDeTrabalho.Salvar();
            }
        }

        /// <summary>
        /// Records an upload answer and returns the file name that was stored. When bytes are
        /// given, they go to blob storage and the generated blob name replaces nomeArquivo. Without
        /// bytes but with a name, that blob is deleted and the answer becomes empty if the delete
        /// succeeds; otherwise the old name is kept. With neither, the name is recorded as passed.
        /// </summary>
        public string ResponderQuestaoUpload(int idAvaliacaoPesquisaResposta, int idQuestao, string extensao, string nomeArquivo, byte[] upload = null, bool salvar = true)
        {
            // The stage is checked before any blob call, so a missing stage leaves storage
            // untouched.
            var etapa = ObterAvaliacaoPesquisaRespostaPorId(idAvaliacaoPesquisaResposta).EtapaAtual;

            if (etapa == null)
            {
                throw new EtapaAtualNaoEncontradaException();
            }

            if (upload != null)
            {
                nomeArquivo = _servicoAzureBlob.SalvarArquivoBlobAzure(upload, extensao).NomeDoArquivo;
            }
            else if (!string.IsNullOrEmpty(nomeArquivo))
            {
                nomeArquivo = _servicoAzureBlob.DeleteArquivoBlobAzure(nomeArquivo) ? string.Empty : nomeArquivo;
            }

            etapa.ResponderQuestaoUpload(idQuestao, nomeArquivo);

            if (salvar)
            {
                _unidadeDeTrabalho.Salvar();
            }

            return nomeArquivo;
        }

        public void ResponderQuestaoMultiplaEscolha(int idAvaliacaoPesquisaResposta, int idQuestao, int idAlternativa, string justificativa, bool selecionar, bool salvar = true)
        {
            var avaliacaoPesquisaResposta = ObterAvaliacaoPesquisaRespostaPorId(idAvaliacaoPesquisaResposta);
            ResponderQuestaoMultiplaEscolha(avaliacaoPesquisaResposta, idQuestao, idAlternativa, justificativa, selecionar, salvar);
        }

        public void ResponderQuestaoMultiplaEscolha(IAvaliacaoPesquisaResposta avaliacaoPesquisaResposta, int idQuestao, int idAlternativa, string justificativa, bool selecionar, bool salvar = true)
        {
            var etapa = avaliacaoPesquisaResposta.EtapaAtual;

            if (etapa == null)
            {
                throw new EtapaAtualNaoEncontradaException();
            }

            etapa.ResponderQuestaoMultiplaEscolha(idQuestao, idAlternativa, justificativa, selecionar);

            if (salvar)
            {
                _unidadeDeTrabalho.Salvar();
            }
        }

        /// <summary>
        /// This overload records the free text of the Outros option instead of selecting an
        /// alternative by id.
        /// </summary>
        public void ResponderQuestaoMultiplaEscolha(int idAvaliacaoPesquisaResposta, int idQuestao, string respostaOutros, bool salvar = true)
        {
            var avaliacaoPesquisaResposta = ObterAvaliacaoPesquisaRespostaPorId(idAvaliacaoPesquisaResposta);
            ResponderQuestaoMultiplaEscolha(avaliacaoPesquisaResposta, idQuestao, respostaOutros, salvar);
        }

        public void ResponderQuestaoMultiplaEscolha(IAvaliacaoPesquisaResposta avaliacaoPesquisaResposta, int idQuestao, string respostaOutros, bool salvar = true)
        {
            var etapa = avaliacaoPesquisaResposta.EtapaAtual;

            if (etapa == null)
            {
                throw new EtapaAtualNaoEncontradaException();
            }

            etapa.ResponderQuestaoMultiplaEscolha(idQuestao, respostaOutros);

            if (salvar)
            {
                _unidadeDeTrabalho.Salvar();
            }
        }

        /// <summary>
        /// Clears the Outros choice of a question on the current stage and always commits.
        /// </summary>
        public void DesmarcarOpcaoOutros(int idAvaliacaoPesquisaResposta, int idQuestao)
        {
            var etapa = ObterAvaliacaoPesquisaRespostaPorId(idAvaliacaoPesquisaResposta).EtapaAtual;

            if (etapa == null)
            {
                throw new EtapaAtualNaoEncontradaException();
            }

            etapa.DesmarcarOpcaoOutros(idQuestao);
            _unidadeDeTrabalho.Salvar();
        }

        /// <summary>
        /// Clears every answer of one multiple-choice question on the current stage and always
        /// commits.
        /// </summary>
        public void RemoverRespostaDeUmaQuestaoDeMultiplaEscolha(int idAvaliacaoPesquisaResposta, int idQuestao)
        {
            var etapa = ObterAvaliacaoPesquisaRespostaPorId(idAvaliacaoPesquisaResposta).EtapaAtual;

            if (etapa == null)
            {
                throw new EtapaAtualNaoEncontradaException();
            }

            etapa.RemoverRespostaDeUmaQuestaoDeMultiplaEscolha(idQuestao);
            _unidadeDeTrabalho.Salvar();
        }

        /// <summary>
        /// Selects or deselects one cell, chosen by idCelula, of a matrix-options question.
        /// </summary>
        public void ResponderQuestaoMatrizOpcoes(int idAvaliacaoPesquisaResposta, int idQuestao, int idCelula, bool selecionar, bool salvar = true)
        {
            var avaliacaoPesquisaResposta = ObterAvaliacaoPesquisaRespostaPorId(idAvaliacaoPesquisaResposta);
            ResponderQuestaoMatrizOpcoes(avaliacaoPesquisaResposta, idQuestao, idCelula, selecionar, salvar);
        }

        public void ResponderQuestaoMatrizOpcoes(IAvaliacaoPesquisaResposta avaliacaoPesquisaResposta, int idQuestao, int idCelula, bool selecionar, bool salvar = true)
        {
            var etapa = avaliacaoPesquisaResposta.EtapaAtual;

            if (etapa == null)
            {
                throw new EtapaAtualNaoEncontradaException();
            }

            etapa.ResponderQuestaoMatrizOpcoes(idQuestao, idCelula, selecionar);

            if (salvar)
            {
                _unidadeDeTrabalho.Salvar();
            }
        }

        public void ResponderQuestaMatrizInstrutor(int idAvaliacaoPesquisaResposta, int idQuestao, int idQuesito, int idEscala, int idInstrutor, int ordem, bool salvar = true)
        {
            var avaliacaoPesquisaResposta = ObterAvaliacaoPesquisaRespostaPorId(idAvaliacaoPesquisaResposta);
            ResponderQuestaMatrizInstrutor(avaliacaoPesquisaResposta, idQuestao, idQuesito, idEscala, idInstrutor, ordem, salvar);
        }

        /// <summary>
        /// Matrix-by-instructor answer. The stage receives loaded entities rather than ids, so each
        /// id is resolved first.
        /// </summary>
        public void ResponderQuestaMatrizInstrutor(IAvaliacaoPesquisaResposta avaliacaoPesquisaResposta, int idQuestao, int idQuesito, int idEscala, int idInstrutor, int ordem, bool salvar = true)
        {
            var etapa = avaliacaoPesquisaResposta.EtapaAtual;

            if (etapa == null)
            {
                throw new EtapaAtualNaoEncontradaException();
            }

            // The checks run in a fixed order: quesito, then escala, then instrutor. Each missing
            // one throws its own exception before the stage is touched, so the first invalid id
            // decides which exception the caller sees.
            var questaoQuesito = _repositorioQuestaoQuesito.ObterPorId(idQuesito);
            if (questaoQuesito == null)
            {
                throw new QuesitoInvalidoException();
            }

            var questaoEscala = _repositorioQuestaoEscala.ObterPorId(idEscala);
            if (questaoEscala == null)
            {
                throw new EscalaNaoEncontradaException();
            }

            var instrutor = _repositorioPessoa.ObterPorId(idInstrutor);
            if (instrutor == null)
            {
                throw new PessoaInvalidaException();
            }

            etapa.ResponderQuestaoMatrizInstrutor(idQuestao, questaoQuesito, questaoEscala, instrutor, ordem);

            if (salvar)
            {
                _unidadeDeTrabalho.Salvar();
            }
        }
    }
}
