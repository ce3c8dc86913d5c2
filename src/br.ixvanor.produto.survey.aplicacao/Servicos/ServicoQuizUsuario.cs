/*
 * Records one user's answer to a quiz question and returns feedback for it. ResponderQuestao finds
 * or creates the user's response for the quiz and restarts it if it was already finished. It
 * applies the chosen alternatives to the current stage and grants history and currency rewards on
 * a correct answer. It closes the stage once nothing is left unanswered, saves the unit of work
 * once, and then builds the feedback. The feedback also says whether any published quiz the user
 * can reach through target audiences still has a question the user has not answered.
 */
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Core.Extensions;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.survey.dominio.DTO;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Exceptions;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public partial class ServicoQuizUsuario : IServicoQuizUsuario
    {
        private readonly IUnidadeDeTrabalho _unidadeDeTrabalho;
        private readonly IRepositorioUsuario _repositorioUsuario;
        private readonly IRepositorioConfiguracoesHome _repositorioConfiguracoesHome;
        private readonly IRepositorioAvaliacaoPesquisa _repositorioAvaliacaoPesquisa;
        private readonly IRepositorioAvaliacaoPesquisaResposta _repositorioAvaliacaoPesquisaResposta;
        private readonly IRepositorioPublicoAlvo _repositorioPublicoAlvo;
        private readonly IServicoIdioma _servicoIdioma;
        private readonly IServicoHistorico _servicoHistorico;
        private readonly IServicoUsuarioConta _servicoUsuarioConta;

        public ServicoQuizUsuario(
        IUnidadeDeTrabalho unidadeDeTrabalho,
            IRepositorioUsuario repositorioUsuario,
            IRepositorioConfiguracoesHome repositorioConfiguracoesHome,
            IRepositorioAvaliacaoPesquisa repositorioAvaliacaoPesquisa,
            IRepositorioAvaliacaoPesquisaResposta repositorioAvaliacaoPesquisaResposta,
            IRepositorioPublicoAlvo repositorioPublicoAlvo,
            IServicoIdioma servicoIdioma,
            IServicoHistorico servicoHistorico,
            IServicoUsuarioConta servicoUsuarioConta)
        {
            _unidadeDeTrabalho = unidadeDeTrabalho;
            _repositorioUsuario = repositorioUsuario;
            _repositorioConfiguracoesHome = repositorioConfiguracoesHome;
            _repositorioAvaliacaoPesquisa = repositorioAvaliacaoPesquisa;
            _repositorioAvaliacaoPesquisaResposta = repositorioAvaliacaoPesquisaResposta;
            _repositorioPublicoAlvo = repositorioPublicoAlvo;
            _servicoIdioma = servicoIdioma;
            _servicoHistorico = servicoHistorico;
            _servicoUsuarioConta = servicoUsuarioConta;
        }

        public QuizQuestaoFeedbackDTO ResponderQuestao(int idQuiz, int idQuestao, List<KeyValuePair<int, string>> alternativas, int idUsuario, IEnumerable<int> idsPublicosAlvo = null)
        {
            // The lookup matches the quiz, the user and a Quiz-type context whose id is the user
            // id, the same context IniciarRespostaDoQuiz creates, so repeated calls keep working
            // on one response per user and quiz.
            var respostaDoQuiz = _repositorioAvaliacaoPesquisaResposta.ObterTodosLazy()
                .FirstOrDefault(x => x.AvaliacaoPesquisa.Id == idQuiz && x.Usuario.Id == idUsuario && x.Contexto.Id == idUsuario && x.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.Quiz)
                              ?? IniciarRespostaDoQuiz(idQuiz, idUsuario);

            // A finished response is restarted so the new answers go into a fresh current stage
            // instead of the completed one.
            if (respostaDoQuiz.FoiRealizada)
            {
                respostaDoQuiz.Reiniciar();
            }

            foreach (var alternativa in alternativas)
            {
                // Each pair is applied separately to the same question, so a question with several
                // chosen alternatives gets one call per pair.
                respostaDoQuiz.EtapaAtual.ResponderQuestaoMultiplaEscolha(idQuestao, alternativa.Key, alternativa.Value, true);
            }

            // Only an explicit true grants rewards, and this runs on every correct answer,
            // including the same question answered again after a restart.
            if (respostaDoQuiz.EtapaAtual.AQuestaoFoiRespondidaCorretamente(idQuestao) == true)
            {
                GravarAcaoDeAcertarQuestaoDoQuiz(idQuestao, idUsuario, respostaDoQuiz);
            }

            // Closing the stage can leave EtapaAtual empty, which is why ObterFeedbackDaResposta
            // falls back to EtapaAnterior.
            if (respostaDoQuiz.EtapaAtual.QuestoesNaoRespondidas.IsEmpty())
            {
                respostaDoQuiz.EncerrarEtapaAtual();
            }

            if (!_unidadeDeTrabalho.ATransacaoEstaAtiva)
            {
                _unidadeDeTrabalho.Inicializar();
            }

            // This single save also persists a newly added response and the account movements
            // queued without saving in GravarAcaoDeAcertarQuestaoDoQuiz.
            _unidadeDeTrabalho.Salvar();

            return ObterFeedbackDaResposta(idQuiz, idQuestao, respostaDoQuiz, idsPublicosAlvo);
        }

        /// <summary>
        /// Returns a deferred query with the same user and context filter as ResponderQuestao but
        /// without a quiz filter, so it yields every quiz response of the user.
        /// </summary>
        private IQueryable<IAvaliacaoPesquisaResposta> ObterRespostasDeQuizDoUsuario(int idUsuario)
        {
            return _repositorioAvaliacaoPesquisaResposta.ObterTodosLazy()
                   .Where(
                       resposta =>
                           resposta.Usuario.Id == idUsuario && resposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.Quiz &&
                           resposta.Contexto.Id == idUsuario);
        }
        /// <summary>
        /// Audiences come from idsPublicosAlvo when given, otherwise from every audience containing
        /// the user; a non-null empty list therefore leaves only home configurations with no
        /// audience. For example, if published quiz 7 has questions 1 and 2 and only (7, 1) was
        /// answered, the result is true.
        /// </summary>
        private bool ExisteMaisQuestoesDeQuizParaOUsuario(int idUsuario, IEnumerable<int> idsPublicosAlvo)
        {
            var idsPublicos = (idsPublicosAlvo ?? _repositorioPublicoAlvo.ObterTodosOnde(x => x.Usuarios.Any(u => u.Id == idUsuario)).Select(x => x.Id)).ToList();
            var idsQuizzes = _repositorioConfiguracoesHome.ObterTodosOnde(x => x.PublicoAlvo == null || idsPublicos.Contains(x.PublicoAlvo.Id)).SelectMany(x => x.IdsQuizzes).ToList();
            // The responses are materialized first, so the cast and the flattening into (quiz,
            // question) pairs run in memory.
            var questoesRespondidas = ObterRespostasDeQuizDoUsuario(idUsuario).ToList()
                .SelectMany(resposta => resposta.RespostasDasEtapas.Cast<AvaliacaoPesquisaEtapaResposta>().SelectMany(etapa => etapa.Respostas), (resposta, r) => new { IdQuiz = resposta.AvaliacaoPesquisa.Id, IdQuestao = r.Questao.Id }).ToList();

            return _repositorioAvaliacaoPesquisa.ObterTodosOnde(x => idsQuizzes.Contains(x.Id) && x.Status == PublicacaoStatus.Publicado)
                .Any(quiz => quiz.Etapas.SelectMany(etapa => etapa.Questoes).Any(q => !questoesRespondidas.Any(r => r.IdQuiz == quiz.Id && r.IdQuestao == q.Questao.Id)));
        }

        /// <summary>
        /// Throws AvaliacaoPesquisaInvalidaException for an unknown quiz id; the user is loaded
        /// without a null check. The new response is only added to the repository here and is
        /// stored by the caller's Salvar.
        /// </summary>
        private AvaliacaoPesquisaResposta IniciarRespostaDoQuiz(int idQuiz, int idUsuario)
        {
            var quiz = _repositorioAvaliacaoPesquisa.ObterPorId(idQuiz);
            if (quiz == null)
            {
                throw new AvaliacaoPesquisaInvalidaException();
            }

            var usuario = _repositorioUsuario.ObterPorId(idUsuario);

            var novaResposta = (AvaliacaoPesquisaResposta)quiz.Responder(new AvaliacaoPesquisaContexto(idUsuario, AvaliacaoPesquisaContextoTipo.Quiz), usuario);
            _repositorioAvaliacaoPesquisaResposta.Adicionar(novaResposta);

            return novaResposta;
        }

        /// <summary>
        /// The history entry and the account movements use questao.Id, the id of the stage's
        /// question entry, while idQuestao is matched against questao.Questao.Id. First throws if
        /// the question is not in the current stage.
        /// </summary>
        private void GravarAcaoDeAcertarQuestaoDoQuiz(int idQuestao, int idUsuario, AvaliacaoPesquisaResposta respostaDoQuiz)
        {
            var quiz = respostaDoQuiz.AvaliacaoPesquisa;
            var questao = respostaDoQuiz.EtapaAtual.Etapa.Questoes.First(x => x.Questao.Id == idQuestao);
            _servicoHistorico.AdicionarAcaoNoHistoricoQuiz(idUsuario, idUsuario, AcoesHistorico.QuizAcertarQuestao, questao.Id, decimal.Zero);

            if (quiz.Ganhos.Any(x => x.Valor > decimal.Zero))
            {
                // One movement is queued per gain with a positive value, in that gain's currency;
                // gains of 10 and 0 give a single movement of 10.
                foreach (var ganho in quiz.Ganhos.Where(x => x.Valor > decimal.Zero))
                {
                    _servicoUsuarioConta.AdicionarMovimentacaoAContaDoUsuarioSemSalvar(
                        new UsuarioContaAdicionarMovimentacaoDTO(
                            idUsuario,
                            ganho.Moeda.Id,
                            ganho.Valor,
                            UsuarioContaMovimentacaoTipo.RecebimentoPorRespostaAQuestaoDeQuizPesquisaCorretamente,
                            questao.Id,
                            OrigemTipo.Quiz,
                            0,
                            TipoMovimentacaoMoeda.MoedaPropria)
                        );
                }
            }
        }

        /// <summary>
        /// Feedback depends only on the response and the quiz's translations in the current
        /// language, plus the remaining-questions check.
        /// </summary>
        private QuizQuestaoFeedbackDTO ObterFeedbackDaResposta(int idQuiz, int idQuestao, IAvaliacaoPesquisaResposta respostaDoQuiz, IEnumerable<int> idsPublicosAlvo = null)
        {
            var etapaDeFeedback = respostaDoQuiz.EtapaAtual ?? respostaDoQuiz.EtapaAnterior;

            var quizQuestaoFeedback = new QuizQuestaoFeedbackDTO
            {
                IdQuiz = idQuiz,
                IdQuestao = idQuestao,
                ExistemMaisQuestoes = ExisteMaisQuestoesDeQuizParaOUsuario(respostaDoQuiz.Usuario.Id, idsPublicosAlvo)
            };

            // First throws if the question id is not in the chosen stage.
            var questao = etapaDeFeedback.Etapa.Questoes.First(y => y.Questao.Id == idQuestao).Questao;

            // Content-genre questions count as correct whatever was chosen and get the general
            // FeedbackPesquisa text.
            if (questao.Genero == GeneroQuestao.Conteudo)
            {
                quizQuestaoFeedback.Acertou = true;
                quizQuestaoFeedback.Feedback = respostaDoQuiz.AvaliacaoPesquisa.Traducoes.ObterTraducaoNoIdiomaCorrente(_servicoIdioma).FeedbackPesquisa;
            }
            else
            {
                // Graded against the stage that held the answer, which after closing is
                // EtapaAnterior; anything other than true gets the negative feedback.
                if (etapaDeFeedback.AQuestaoFoiRespondidaCorretamente(idQuestao) == true)
                {
                    quizQuestaoFeedback.Acertou = true;
                    quizQuestaoFeedback.Feedback = respostaDoQuiz.AvaliacaoPesquisa.Traducoes.ObterTraducaoNoIdiomaCorrente(_servicoIdioma).FeedbackPositivo;
                }
                else
                {
                    quizQuestaoFeedback.Acertou = false;
                    quizQuestaoFeedback.Feedback =
                        respostaDoQuiz.AvaliacaoPesquisa.Traducoes.ObterTraducaoNoIdiomaCorrente(_servicoIdioma).FeedbackNegativo;
                }
            }

            // The answer key is filled only when the quiz enables it, as the translated texts of
            // the alternatives marked correct; otherwise AlternativasCorretas keeps the DTO's
            // default.
            if (respostaDoQuiz.AvaliacaoPesquisa.ExibirGabarito == true)
            {
                var alternativasCorretas = questao.MultiplaEscolha.Alternativas.Where(x => x.EhCorreta);

                quizQuestaoFeedback.AlternativasCorretas = alternativasCorretas.Select(x => x.Traducoes.ObterTraducaoNoIdiomaCorrente(_servicoIdioma).Texto).ToList();
            }
            return quizQuestaoFeedback;
        }
    }
}
