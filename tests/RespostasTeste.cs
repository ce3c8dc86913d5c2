/*
 * Exercises the life of an answer. It starts answers in each context type, including the access
 * checks, answers every question type, closes stages with weighted grades and a cut-off score, and
 * finishes with events, competence grades and progress. It also answers anonymous surveys in one
 * call. CursoComAluno and Iniciar are the shared setup helpers.
 */
namespace br.ixvanor.produto.survey.Testes
{
    public class RespostasTeste
    {
        /// <summary>
        /// Builds a course with the platform user as a student who concluded online round 1 and
        /// holds an approved presential enrolment. The course has one lesson with two classes, the
        /// first approving the student and the second empty. The evaluation is linked to run after
        /// the course is concluded. Course, student and link are saved in that order, and the saved
        /// link is returned; its Id serves as the context id for course contexts.
        /// </summary>
        public static CursoAvaliacaoPesquisa CursoComAluno(Plataforma plataforma, IAvaliacaoPesquisa avaliacao, out Aluno aluno)
        {
            var curso = new Curso { Nome = "NR-35" };
            aluno = new Aluno { Usuario = plataforma.Usuario, Cursos = { curso } };
            aluno.CursosOnlineAluno.Add(new CursoOnlineAluno { Aluno = aluno, CursoOnline = curso, Rodada = 1, Status = CursoOnlineAlunoStatus.Concluido });
            aluno.MatriculasCursoPresencial.Add(new MatriculaCursoPresencial { Curso = curso, Status = CursoUsuarioStatus.Aprovado });
            curso.Alunos.Add(aluno);
            curso.Aulas.Add(new Aula { Turmas = { new Turma { AlunosAprovados = { aluno } }, new Turma() } });
            var vinculo = new CursoAvaliacaoPesquisa { Curso = curso, IdAvaliacaoPesquisa = avaliacao.Id, RealizacaoTipo = AvaliacaoPesquisaRealizacaoTipo.DepoisDaConclusaoDoCurso };
            curso.AvaliacoesPesquisas.Add(vinculo);
            plataforma.Adicionar(curso);
            plataforma.Adicionar(aluno);
            return plataforma.Adicionar(vinculo);
        }

        /// <summary>
        /// Starts as admin, with the user id as context when none is given. It returns the last
        /// answer of the requested type, since one user can hold several answers of the same
        /// evaluation, such as the GestorLiderado pair.
        /// </summary>
        public static IAvaliacaoPesquisaResposta Iniciar(Plataforma plataforma, IAvaliacaoPesquisa avaliacao, AvaliacaoPesquisaContextoTipo tipo = AvaliacaoPesquisaContextoTipo.Usuario, int? idContexto = null, int? rodada = null, int? idMatricula = null, int? idLiderado = null)
        {
            var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
            servico.IniciarAvaliacaoPesquisa(avaliacao.Id, idContexto ?? plataforma.Usuario.Id, tipo, rodada, idMatricula, plataforma.Usuario.Id, idLiderado, visaoAdmin: true);
            return servico.ObterRepostasPelosIdsDasAvaliacoesEPesquisas(new[] { avaliacao.Id }, plataforma.Usuario.Id).Last(x => x.Contexto.Tipo == tipo);
        }

        [Fact]
        public void IniciarPendenteEDepoisEmAndamento_PelaFachada_ComRelatorioConsolidado()
        {
            using (var plataforma = new Plataforma())
            {
                var avaliacao = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma);
                var fachada = plataforma.Resolver<IServicoSurvey>();
                // Through the facade, the extra true creates the answer as Ainiciar with no
                // DataInicio, under context id 42.
                fachada.IniciarAvaliacaoPesquisa(avaliacao.Id, 42, AvaliacaoPesquisaContextoTipo.Usuario, null, null, plataforma.Usuario.Id, null, true, visaoAdmin: true);
                var resposta = fachada.ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(avaliacao.Id).Single();
                Assert.Equal((AvaliacaoPesquisaRespostaStatus.Ainiciar, 42, (DateTime?)null), (resposta.Status, resposta.Contexto.Id, resposta.DataInicio));

                // The same call with false moves that same answer to EmAndamento and stamps
                // DataInicio.
                fachada.IniciarAvaliacaoPesquisa(avaliacao.Id, 42, AvaliacaoPesquisaContextoTipo.Usuario, null, null, plataforma.Usuario.Id, null, false, visaoAdmin: true);

                Assert.Equal(AvaliacaoPesquisaRespostaStatus.EmAndamento, resposta.Status);
                Assert.NotNull(resposta.DataInicio);
                plataforma.Resolver<IServicoAvaliacaoPesquisa>().EncerrarEtapaAtual(resposta.Id);
                // Closing the only stage with nothing answered gives a consolidated row that is
                // Finalizada, with Nota 0 and the answer's own DataFinalizacao.
                var consolidada = fachada.ObterTodasAvaliacoesConsolidadasLazy().Single(x => x.IdAvaliacaoPesquisaResposta == resposta.Id);
                Assert.Equal((AvaliacaoPesquisaRespostaStatus.Finalizada, (decimal?)0m, resposta.DataFinalizacao), (consolidada.Status, consolidada.Nota, consolidada.DataFinalizacao));
            }
        }

        [Fact]
        public void IniciarForaDoContexto_EhRecusado_SalvoNaVisaoDoAdministrador()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var avaliacao = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma);
                var vinculo = CursoComAluno(plataforma, avaliacao, out var aluno);
                var trilha = plataforma.Adicionar(new Trilha { Usuarios = { plataforma.Usuario } });
                void Iniciar(AvaliacaoPesquisaContextoTipo tipo, int idContexto, int? rodada = null, int? idMatricula = null, bool visaoAdmin = false) =>
                    servico.IniciarAvaliacaoPesquisa(avaliacao.Id, idContexto, tipo, rodada, idMatricula, plataforma.Usuario.Id, null, visaoAdmin: visaoAdmin);

                // Outside the admin view, a Usuario context for an unlinked user is refused with
                // this message.
                Assert.Equal("Acesso não permitido à avaliação/pesquisa", Assert.Throws<Exception>(() => Iniciar(AvaliacaoPesquisaContextoTipo.Usuario, plataforma.Usuario.Id)).Message);
                // Round 2 does not match the concluded online round 1.
                Assert.Throws<Exception>(() => Iniciar(AvaliacaoPesquisaContextoTipo.CursoOnline, vinculo.Id, 2));
                // Enrolment 999 is not one of the student's enrolments.
                Assert.Throws<Exception>(() => Iniciar(AvaliacaoPesquisaContextoTipo.CursoPresencial, vinculo.Id, idMatricula: 999));
                // trilha.Id + 1 is a trail the user does not belong to.
                Assert.Throws<Exception>(() => Iniciar(AvaliacaoPesquisaContextoTipo.Trilha, trilha.Id + 1));
                // The same contexts succeed with the admin view or matching data. The answers are
                // listed in the order they were started, which the indexes 1 and 2 below rely on.
                Iniciar(AvaliacaoPesquisaContextoTipo.Usuario, plataforma.Usuario.Id, visaoAdmin: true);
                Iniciar(AvaliacaoPesquisaContextoTipo.CursoOnline, vinculo.Id, 1);
                Iniciar(AvaliacaoPesquisaContextoTipo.CursoPresencial, vinculo.Id, idMatricula: aluno.MatriculasCursoPresencial.Single().Id);
                Iniciar(AvaliacaoPesquisaContextoTipo.Trilha, trilha.Id);

                var respostas = servico.ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(avaliacao.Id).ToList();
                Assert.Equal(4, respostas.Count);
                Assert.Equal(1, respostas[1].Contexto.RodadaContexto);
                Assert.Equal(aluno.MatriculasCursoPresencial.Single().Id, respostas[2].Contexto.IdMatricula);
            }
        }

        [Fact]
        public void RespostaDoLiderSobreLideradoEPesquisaAnonimaComprada_SaoRespostasProprias()
        {
            using (var plataforma = new Plataforma())
            {
                var liderado = plataforma.Adicionar(new Usuario { Nome = "Carlos" });
                var avaliacao = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma);
                Iniciar(plataforma, avaliacao, AvaliacaoPesquisaContextoTipo.GestorLiderado, 5);
                // Same context id 5, but with idLiderado, so it becomes a second answer instead of
                // reusing the first.
                var sobreLiderado = Iniciar(plataforma, avaliacao, AvaliacaoPesquisaContextoTipo.GestorLiderado, 5, idLiderado: liderado.Id);
                Assert.Equal(liderado.Id, sobreLiderado.Liderado.Id);
                Assert.Equal(2, plataforma.Resolver<IServicoAvaliacaoPesquisa>().ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(avaliacao.Id).Count());

                var anonima = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma, AvaliacaoPesquisaTipo.Anonima);
                // In an anonymous evaluation the answer belongs to UsuarioAnonimo. The real user
                // is found only through CampoVerificador, which equals the encrypted user id, and
                // a consolidated row is still created.
                var resposta = Iniciar(plataforma, anonima, AvaliacaoPesquisaContextoTipo.Comprar, 9);
                Assert.Equal((int)UsuariosId.UsuarioAnonimo, resposta.Usuario.Id);
                Assert.Equal(plataforma.Resolver<ICriptografia>().Criptografar(plataforma.Usuario.Id), resposta.CampoVerificador);
                Assert.Single(plataforma.Resolver<IServicoAvaliacaoPesquisa>().ObterRespostasAvaliacaoPesquisaAnonima(anonima.Id, resposta.CampoVerificador));
                Assert.Single(plataforma.Resolver<IServicoSurvey>().ObterTodasAvaliacoesConsolidadasLazy().Where(x => x.IdAvaliacaoPesquisaResposta == resposta.Id));
            }
        }

        [Fact]
        public void RespondeCadaTipoDeQuestao_EncerraAsEtapas_EFinalizaComNotaEventosEProgresso()
        {
            using (var plataforma = new Plataforma())
            {
                var competencia = plataforma.Adicionar(new Competencia { Nome = "Segurança" });
                // The user's cargo carries the competence; together with AlterarCompetencias this
                // produces the per-competence grade event checked below.
                plataforma.Usuario.Posicao = new Posicao { Cargo = new Cargo { Competencias = { new CargoCompetencia { Competencia = competencia } } } };
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                // Questions of types 1, 3, 5, 7, 8 and 2 become q[0] to q[5] in that order:
                // choice, essay, matrix, instructor matrix, upload and multiple choice, as the
                // calls below use them.
                var avaliacao = (AvaliacaoPesquisa)AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma, AvaliacaoPesquisaTipo.Autoavaliacao, 1, 3, 5, 7, 8, 2);
                avaliacao.AlterarCompetencias(new[] { competencia });
                var instrutor = plataforma.Adicionar(new Pessoa { Nome = "Prof. Lima" });
                var resposta = Iniciar(plataforma, avaliacao);
                var q = avaliacao.Etapas.Single().Questoes.Select(x => x.Questao).ToList();
                var fachada = plataforma.Resolver<IServicoSurvey>();
                Assert.Equal(0, fachada.ObterProgressoUsuario(avaliacao.Id, plataforma.Usuario).Concluido);

                // q[0] is answered with the last alternative plus a reason, then with "Outros"
                // text, then "Outros" is cleared and the first, correct, alternative is chosen;
                // only that final choice counts.
                servico.ResponderQuestaoMultiplaEscolha(resposta.Id, q[0].Id, q[0].MultiplaEscolha.Alternativas.Last().Id, "porque", true);
                servico.ResponderQuestaoMultiplaEscolha(resposta.Id, q[0].Id, "outra", true);
                servico.DesmarcarOpcaoOutros(resposta.Id, q[0].Id);
                servico.ResponderQuestaoMultiplaEscolha(resposta.Id, q[0].Id, q[0].MultiplaEscolha.Alternativas.First().Id, null, true);
                Assert.True(resposta.EtapaAtual.AQuestaoFoiRespondidaCorretamente(q[0].Id));
                // On q[5], the first and then the last alternative are checked, and the last is
                // unchecked with false, which leaves only the first.
                servico.ResponderQuestaoMultiplaEscolha(resposta.Id, q[5].Id, q[5].MultiplaEscolha.Alternativas.First().Id, null, true);
                servico.ResponderQuestaoMultiplaEscolha(resposta.Id, q[5].Id, q[5].MultiplaEscolha.Alternativas.Last().Id, null, true);
                servico.ResponderQuestaoMultiplaEscolha(resposta.Id, q[5].Id, q[5].MultiplaEscolha.Alternativas.Last().Id, null, false);
                servico.ResponderQuestaoDissertativa(resposta.Id, q[1].Id, "Sempre com EPI");
                var linha = q[2].MatrizOpcoes.Linhas.Single();
                // For the matrix, the last cell is picked and then the first one, so the first
                // cell is the answer that stays.
                servico.ResponderQuestaoMatrizOpcoes(resposta.Id, q[2].Id, linha.Celulas.Last().Id, true);
                servico.ResponderQuestaoMatrizOpcoes(resposta.Id, q[2].Id, linha.Celulas.First().Id, true);
                var quesito = q[3].MatrizInstrutor.Quesitos.Single().Quesito.Id;
                var escala = q[3].MatrizInstrutor.Escalas.Single().Escala.Id;
                // An invalid quesito, escala or pessoa each raises its own exception, and only the
                // fully valid call is recorded.
                Assert.Throws<QuesitoInvalidoException>(() => servico.ResponderQuestaMatrizInstrutor(resposta.Id, q[3].Id, 999, escala, instrutor.Id, 1));
                Assert.Throws<EscalaNaoEncontradaException>(() => servico.ResponderQuestaMatrizInstrutor(resposta.Id, q[3].Id, quesito, 999, instrutor.Id, 1));
                Assert.Throws<PessoaInvalidaException>(() => servico.ResponderQuestaMatrizInstrutor(resposta.Id, q[3].Id, quesito, escala, 999, 1));
                servico.ResponderQuestaMatrizInstrutor(resposta.Id, q[3].Id, quesito, escala, instrutor.Id, 1);
                // The bytes are saved under DiretorioBlobAzure and the returned relative name
                // locates the file.
                var arquivo = servico.ResponderQuestaoUpload(resposta.Id, q[4].Id, "pdf", null, new byte[] { 1, 2 });
                Assert.True(File.Exists(Path.Combine(Configuracoes.DiretorioBlobAzure, arquivo)));
                // Sending that name back with no bytes deletes the file and returns an empty
                // string; the next call uploads one byte again.
                Assert.Equal(string.Empty, servico.ResponderQuestaoUpload(resposta.Id, q[4].Id, "pdf", arquivo));
                Assert.False(File.Exists(Path.Combine(Configuracoes.DiretorioBlobAzure, arquivo)));
                servico.ResponderQuestaoUpload(resposta.Id, q[4].Id, "pdf", null, new byte[] { 3 });
                // Marks the current stage's unanswered questions as answered, leaving none.
                servico.AlterarQuestoesNaoRespondidasDaEtapaAtual(resposta.Id);
                Assert.Empty(resposta.EtapaAtual.QuestoesNaoRespondidas);

                servico.EncerrarEtapaAtual(resposta.Id);

                // Finishing yields Nota 100, two AvaliacaoConcluida events and one grade event of
                // 100 for the competence.
                Assert.Equal((AvaliacaoPesquisaRespostaStatus.Finalizada, 100m), (resposta.Status, resposta.Nota));
                Assert.NotNull(resposta.DataFinalizacao);
                Assert.Equal(2, plataforma.EventosDo<AvaliacaoConcluida>().Count());
                Assert.Equal((competencia.Id, 100m), plataforma.EventosDo<AvaliacaoConcluidaNotaCompetencia>().Select(x => (x.IdCompetencia, x.Nota)).Single());
                // The overload that takes a context type now shows one concluded evaluation, where
                // the count was zero before answering.
                Assert.Equal(1, fachada.ObterProgressoUsuario(avaliacao.Id, AvaliacaoPesquisaContextoTipo.Usuario, plataforma.Usuario).Concluido);
                // A finished answer has no current stage, so answering again throws
                // EtapaAtualNaoEncontradaException.
                Assert.Throws<EtapaAtualNaoEncontradaException>(() => servico.ResponderQuestaoDissertativa(resposta.Id, q[1].Id, "tarde"));
            }
        }

        [Fact]
        public void EtapasSaoNotadasPelosPesosENotaDeCorte_ContextoMatrizNaoDisparaConclusao()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var avaliacao = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma, AvaliacaoPesquisaTipo.Avaliacao, 1, 1);
                // Without IdEtapa this adds a second stage holding the first question again; the
                // call with IdEtapa below edits stage one instead.
                servico.CriarNovaQuestao(new AvaliacaoPesquisaEtapaDTO { IdAvaliacaoPesquisa = avaliacao.Id, Questoes = { new QuestaoDaEtapaDTO { IdQuestao = avaliacao.Etapas.First().Questoes.First().Questao.Id } } }, 7);
                var etapa = avaliacao.Etapas.First();
                // Stage one gets a cut-off score of 70 and weights 3 for the first question and 1
                // for the second.
                var dto = new AvaliacaoPesquisaEtapaDTO { IdAvaliacaoPesquisa = avaliacao.Id, IdEtapa = etapa.Id, NotaDeCorte = 70, Questoes = etapa.Questoes.Select((x, i) => new QuestaoDaEtapaDTO { IdQuestao = x.Questao.Id, Peso = i == 0 ? 3 : 1 }).ToList() };
                servico.CriarNovaQuestao(dto, 7);
                // Uses a Matriz context, which is why no AvaliacaoConcluida event is expected at
                // the end.
                var resposta = Iniciar(plataforma, avaliacao, AvaliacaoPesquisaContextoTipo.Matriz, 3);
                var questoes = etapa.Questoes.Select(x => x.Questao).ToList();
                servico.ResponderQuestaoMultiplaEscolha(resposta.Id, questoes[0].Id, questoes[0].MultiplaEscolha.Alternativas.First().Id, null, true);
                servico.ResponderQuestaoMultiplaEscolha(resposta.Id, questoes[1].Id, questoes[1].MultiplaEscolha.Alternativas.Last().Id, null, true);

                servico.EncerrarEtapaAtual(resposta.Id);
                // First question right with weight 3, second wrong with weight 1: 3 / (3 + 1) =
                // 75.
                Assert.Equal(75m, resposta.EtapaAnterior.Nota);
                // The answer stays unfinished until every stage is closed.
                Assert.False(resposta.FoiRealizada);
                servico.IniciarProximaEtapa(resposta.Id);
                servico.EncerrarEtapaAtual(resposta.Id);

                Assert.True(resposta.FoiRealizada);
                // Stage two is closed with nothing answered, so it scores 0; the overall grade is
                // (75 + 0) / 2 = 37.5.
                Assert.Equal(37.5m, resposta.Nota);
                Assert.Empty(plataforma.EventosDo<AvaliacaoConcluida>());
            }
        }

        [Fact]
        public void PesquisaAnonimaEmUmaChamada_NasDuasFormas()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                // Questions of types 1, 3 and 8 go in the first stage; the type-5 matrix question
                // is added in a second stage, so q, flattened across stages, has it at index 3.
                var anonima = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma, AvaliacaoPesquisaTipo.Anonima, 1, 3, 8);
                servico.CriarNovaQuestao(new AvaliacaoPesquisaEtapaDTO { IdAvaliacaoPesquisa = anonima.Id, Questoes = { new QuestaoDaEtapaDTO { IdQuestao = plataforma.Resolver<IServicoQuestao>().Adicionar(QuestoesTeste.NovaQuestao(plataforma, 5), 7).Id } } }, 7);
                var q = anonima.Etapas.SelectMany(x => x.Questoes).Select(x => x.Questao).ToList();
                var vinculo = CursoComAluno(plataforma, anonima, out _);
                var respostas = new List<RespostaPesquisaAnonimaDTO>
                {
                    new RespostaPesquisaAnonimaDTO { IdQuestao = q[0].Id, Tipo = QuestaoTipo.QuestaoUnicaEscolha, Outros = "Nenhuma" },
                    new RespostaPesquisaAnonimaDTO { IdQuestao = q[1].Id, Tipo = QuestaoTipo.QuestaoDissertativa, Dissertativa = "Bom" },
                    new RespostaPesquisaAnonimaDTO { IdQuestao = q[2].Id, Tipo = QuestaoTipo.QuestaoUpload, ArquivoBase64 = "data:text/plain;base64,AQI=", Extensao = "txt" },
                    new RespostaPesquisaAnonimaDTO { IdQuestao = q[3].Id, Tipo = QuestaoTipo.MatrizUnicaEscolha, IdCelula = q[3].MatrizOpcoes.Linhas.Single().Celulas.First().Id }
                };

                // Passing the user id sets CampoVerificador to the encrypted id. The id of the
                // second, empty class ties the answer to that class, which ObterRespostasPorTurma
                // returns below.
                servico.ResponderPesquisaAnonima(anonima.Id, vinculo.Id, AvaliacaoPesquisaContextoTipo.CursoPresencial, respostas, new List<int> { vinculo.Curso.Aulas.Single().Turmas.Last().Id }, plataforma.Usuario.Id);
                // A partial submission with only two answers for Curso context 3 and no user id,
                // followed by a full one for the same context.
                servico.ResponderPesquisaAnonima(anonima.Id, 3, AvaliacaoPesquisaContextoTipo.Curso, respostas.Take(2), new List<int>());
                servico.ResponderPesquisaAnonima(anonima.Id, 3, AvaliacaoPesquisaContextoTipo.Curso, respostas, new List<int>());

                var finalizadas = servico.ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(anonima.Id).ToList();
                // Every listed answer is Finalizada and belongs to UsuarioAnonimo.
                Assert.All(finalizadas, x => Assert.Equal((AvaliacaoPesquisaRespostaStatus.Finalizada, (int)UsuariosId.UsuarioAnonimo), (x.Status, x.Usuario.Id)));
                Assert.Equal(plataforma.Resolver<ICriptografia>().Criptografar(plataforma.Usuario.Id), finalizadas[0].CampoVerificador);
                // Without a user id there is no CampoVerificador, and the Curso answer records
                // round 1.
                Assert.Equal((null, 1), (finalizadas[1].CampoVerificador, finalizadas[1].Contexto.RodadaContexto));
                // The first answer holds all four question answers, spread over both stages.
                Assert.Equal(4, ((AvaliacaoPesquisaResposta)finalizadas[0]).RespostasDasEtapas.Cast<AvaliacaoPesquisaEtapaResposta>().SelectMany(x => x.Respostas).Count());
                Assert.Equal(finalizadas[0].Id, plataforma.Resolver<IServicoTurmaAvaliacaoPesquisaResposta>().ObterRespostasPorTurma(vinculo.Curso.Aulas.Single().Turmas.Last().Id).Single().Id);
            }
        }
    }
}
