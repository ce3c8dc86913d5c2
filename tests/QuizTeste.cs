/*
 * Plays through a DigitalGame quiz with IServicoQuizUsuario. Each ResponderQuestao call reports
 * whether the answer was right, the matching feedback text, the texts of the correct alternatives
 * and whether questions remain. A correct answer pays PontosGanhosPorAcerto in the chosen Moeda.
 * All the calls share one Quiz-context answer for the user.
 */
namespace br.ixvanor.produto.survey.Testes
{
    public class QuizTeste
    {
        [Fact]
        public void ResponderQuiz_DaFeedbackGanhosGabaritoEDizSeHaMaisQuestoes()
        {
            using (var plataforma = new Plataforma())
            {
                var moeda = plataforma.Adicionar(new Moeda { Nome = "Estrela" });
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var quiz = servico.Adicionar(new AvaliacaoPesquisaDTO { Titulo = "Quiz", FeedbackPositivo = "Boa!", FeedbackNegativo = "Ops", FeedbackPesquisa = "Obrigado", IdIdioma = plataforma.Portugues.Id, Tipo = AvaliacaoPesquisaTipo.DigitalGame, IdMoeda = moeda.Id, PontosGanhosPorAcerto = 5, ExibirGabarito = true }, 7);
                var questoes = plataforma.Resolver<IServicoQuestao>();
                var conteudo = QuestoesTeste.NovaQuestao(plataforma, 1);
                // A Conteudo question counts as right whatever alternative is picked and returns
                // FeedbackPesquisa, as the second call shows.
                conteudo.Genero = GeneroQuestao.Conteudo;
                var ids = new[] { questoes.Adicionar(QuestoesTeste.NovaQuestao(plataforma, 1), 7).Id, questoes.Adicionar(QuestoesTeste.NovaQuestao(plataforma, 1), 7).Id, questoes.Adicionar(conteudo, 7).Id };
                servico.CriarNovaQuestao(new AvaliacaoPesquisaEtapaDTO { IdAvaliacaoPesquisa = quiz.Id, Questoes = ids.Select(x => new QuestaoDaEtapaDTO { IdQuestao = x }).ToList() }, 7);
                var publico = plataforma.Adicionar(new PublicoAlvo { Usuarios = { plataforma.Usuario } });
                // The quiz is offered through a ConfiguracoesHome whose PublicoAlvo contains the
                // user; that audience id is passed on the content call.
                plataforma.Adicionar(new ConfiguracoesHome { PublicoAlvo = publico, IdsQuizzes = { quiz.Id } });
                var alternativas = quiz.Etapas.Single().Questoes.Select(x => x.Questao.MultiplaEscolha.Alternativas.Select(a => a.Id).ToList()).ToList();
                var quizUsuario = plataforma.Resolver<IServicoQuizUsuario>();
                // Builds the answer payload for a single alternative with no extra text.
                List<KeyValuePair<int, string>> Marcar(int idAlternativa) => new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(idAlternativa, null) };

                // alternatives[0][0] is the correct "Certa" alternative of the first question.
                var acerto = quizUsuario.ResponderQuestao(quiz.Id, ids[0], Marcar(alternativas[0][0]), plataforma.Usuario.Id);
                Assert.Equal((true, "Boa!", true), (acerto.Acertou, acerto.Feedback, acerto.ExistemMaisQuestoes));
                Assert.Equal(new[] { "Certa" }, acerto.AlternativasCorretas);
                // One movement of 5 is recorded, and its origin is the stage's entry for the
                // question, not the question id.
                Assert.Equal((quiz.Etapas.Single().Questoes.First().Id, 5m), plataforma.Banco.Conjunto<UsuarioContaMovimentacao>().Select(x => (x.Movimentacao.IdOrigem, x.Movimentacao.Valor)).Single());
                Assert.Single(plataforma.Banco.Conjunto<AcaoHistorico>());

                // alternatives[2][1] is "Errada", yet on a Conteudo question it still counts as
                // right.
                var conteudoVisto = quizUsuario.ResponderQuestao(quiz.Id, ids[2], Marcar(alternativas[2][1]), plataforma.Usuario.Id, new[] { publico.Id });
                Assert.Equal((true, "Obrigado"), (conteudoVisto.Acertou, conteudoVisto.Feedback));
                var erro = quizUsuario.ResponderQuestao(quiz.Id, ids[1], Marcar(alternativas[1][1]), plataforma.Usuario.Id);
                // A wrong answer on the last remaining question reports that no questions remain.
                // It pays nothing: the count of 2 at the end comes from the two correct answers, 1
                // + 0 + 0 + 1.
                Assert.Equal((false, "Ops", false), (erro.Acertou, erro.Feedback, erro.ExistemMaisQuestoes));
                var resposta = servico.ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(quiz.Id).Single();
                // After all three questions the quiz's only answer is done, in a Quiz context
                // keyed by the user id.
                Assert.Equal((AvaliacaoPesquisaContextoTipo.Quiz, plataforma.Usuario.Id, true), (resposta.Contexto.Tipo, resposta.Contexto.Id, resposta.FoiRealizada));

                // Answering again reopens that same answer as EmAndamento and pays a second time.
                quizUsuario.ResponderQuestao(quiz.Id, ids[0], Marcar(alternativas[0][0]), plataforma.Usuario.Id);
                Assert.Equal((false, AvaliacaoPesquisaRespostaStatus.EmAndamento), (resposta.FoiRealizada, resposta.Status));
                Assert.Equal(2, plataforma.Banco.Conjunto<UsuarioContaMovimentacao>().Count());
            }
        }
    }
}
