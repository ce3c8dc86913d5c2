/*
 * The tests drive the survey answer service through a fresh in-memory Plataforma per test,
 * disposed at the end of its using block. Each test builds an evaluation with one stage through
 * AvaliacoesTeste, links it to a course with a student or starts answers directly through
 * RespostasTeste, then calls service methods in sequence and asserts answer status, grades, stored
 * waivers and raised events. The order of calls matters: stages are closed before new attempts,
 * corrections or class links are checked, and removals or restarts are repeated after the course
 * data is changed.
 */
namespace br.ixvanor.produto.survey.Testes
{
    public class AcompanhamentoTeste
    {
        [Fact]
        public void ProximaTentativaAteOLimite_EReinicioVoltaACursadaEAMatricula()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var avaliacao = (AvaliacaoPesquisa)AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma, AvaliacaoPesquisaTipo.Autoavaliacao);
                // With a limit of 2, the first attempt plus one more is allowed, so the second
                // IniciarProximaTentativa call must throw.
                avaliacao.AlterarQuantidadeDeTentativas(2);
                var vinculo = RespostasTeste.CursoComAluno(plataforma, avaliacao, out var aluno);
                var online = RespostasTeste.Iniciar(plataforma, avaliacao, Ctx.CursoOnline, vinculo.Id, 1);
                var matricula = aluno.MatriculasCursoPresencial.Single();
                // The in-person answer is tied to the student's only enrollment so that restarting
                // it can be checked against that enrollment's status.
                var presencial = RespostasTeste.Iniciar(plataforma, avaliacao, Ctx.CursoPresencial, vinculo.Id, idMatricula: matricula.Id);
                servico.EncerrarEtapaAtual(online.Id);

                servico.IniciarProximaTentativa(online.Id);
                // Starting the next attempt reopens the answer: status back to EmAndamento,
                // Tentativa goes from 1 to 2 and FoiRealizada is false again.
                Assert.Equal((AvaliacaoPesquisaRespostaStatus.EmAndamento, 2, false), (online.Status, ((AvaliacaoPesquisaResposta)online).Tentativa, online.FoiRealizada));
                // Tentativa is already 2, equal to the limit, so a further attempt is rejected
                // even though the stage was not closed again.
                Assert.Throws<InvalidOperationException>(() => servico.IniciarProximaTentativa(online.Id));

                servico.EncerrarEtapaAtual(online.Id);
                servico.ReiniciarAvaliacaoPesquisa(online.Id);
                servico.ReiniciarAvaliacaoPesquisa(presencial.Id);
                // Restarting both answers puts the student's online course back to Cursando and
                // the in-person enrollment back to Curso.
                Assert.Equal(CursoOnlineAlunoStatus.Cursando, aluno.CursosOnlineAluno.Single().Status);
                Assert.Equal(CursoUsuarioStatus.Curso, matricula.Status);
                Assert.Equal((AvaliacaoPesquisaRespostaStatus.EmAndamento, (DateTime?)null), (online.Status, online.DataFinalizacao));
                // The consolidated lazy view must show the same EmAndamento status as the
                // restarted answer.
                Assert.Equal(AvaliacaoPesquisaRespostaStatus.EmAndamento, plataforma.Resolver<IServicoSurvey>().ObterTodasAvaliacoesConsolidadasLazy().Single(x => x.IdAvaliacaoPesquisaResposta == online.Id).Status);
                // With the course's student list emptied, the last restart has no assert; the test
                // only expects it not to throw.
                vinculo.Curso.Alunos.Clear();
                servico.ReiniciarAvaliacaoPesquisa(online.Id);
            }
        }

        [Fact]
        public void CorrecaoDoCursoEDaTrilha_DaNotaAEtapaERecalculaAAvaliacao()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var avaliacao = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma, AvaliacaoPesquisaTipo.Avaliacao, 3);
                var etapa = avaliacao.Etapas.Single();
                var questao = etapa.Questoes.Single().Questao;
                // The question gets NotaMaxima 10 on the stage, the maximum used later when a
                // partial grade is filled in.
                servico.CriarNovaQuestao(new AvaliacaoPesquisaEtapaDTO { IdAvaliacaoPesquisa = avaliacao.Id, IdEtapa = etapa.Id, Questoes = { new QuestaoDaEtapaDTO { IdQuestao = questao.Id, NotaMaxima = 10 } } }, 7);
                var vinculo = RespostasTeste.CursoComAluno(plataforma, avaliacao, out _);
                var curso = RespostasTeste.Iniciar(plataforma, avaliacao, Ctx.Curso, vinculo.Id, 1);
                // The trail answer has no course link, so its correction is made against its
                // still-open current stage.
                var trilha = RespostasTeste.Iniciar(plataforma, avaliacao, Ctx.Trilha, 8);
                servico.EncerrarEtapaAtual(curso.Id);

                // After the course answer's stage is closed without a grade, both the evaluation
                // and the stage report pending correction and Nota stays null.
                Assert.True(servico.PossuiCorrecaoPendente(avaliacao.Id));
                Assert.True(servico.ExistemAvaliacoesPendentesDeCorrecao(etapa.Id));
                Assert.Null(curso.Nota);
                // The detail row is read back at the end as corrector 7, this question and filled
                // grade 8 out of the maximum 10.
                servico.PreencherDetalhamentoNotaAvaliacaoPesquisaEtapa(curso.Id, curso.EtapaAnterior.Id, 7, questao.Id, 10, 8);
                // The course answer's stage was closed, so it is corrected through EtapaAnterior
                // with the course id as context.
                servico.CorrecaoAvaliacao(avaliacao.Id, curso.EtapaAnterior.Id, vinculo.Curso.Id, plataforma.Usuario.Id, 80, 1);
                servico.CorrecaoAvaliacao(avaliacao.Id, trilha.EtapaAtual.Id, trilha.Id, plataforma.Usuario.Id, 60);

                // Each correction writes its grade straight to the answer's Nota, 80 and 60, and
                // the second one clears the last pending correction.
                Assert.Equal((80m, 60m), (curso.Nota, trilha.Nota));
                Assert.False(servico.PossuiCorrecaoPendente(avaliacao.Id));
                Assert.Equal((7, questao.Id, 8d), servico.ObterListaDetalhamentoAvaliacaoPesquisaEtapaResposta().Select(x => (x.IdCorretor, x.IdQuestao, x.NotaPreenchida)).Single());
            }
        }

        [Fact]
        public void DispensaObrigaEDesobriga_ComEventos_EDispensaDoAlunoOnline()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var avaliacao = (AvaliacaoPesquisa)AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma);
                var vinculo = RespostasTeste.CursoComAluno(plataforma, avaliacao, out var aluno);
                var resposta = RespostasTeste.Iniciar(plataforma, avaliacao, Ctx.Curso, vinculo.Id, 1);
                var turma = RespostasTeste.Iniciar(plataforma, avaliacao, Ctx.Turma, 5);
                // One waiver request per answer, both made by user 7 for the same evaluation.
                var dispensas = new[] { resposta, turma }.Select(x => new DispensarDTO { IdUsuarioLogado = 7, AvaliacaoPesquisa = avaliacao, AvaliacaoPesquisaResposta = x }).ToList();

                // Desobrigar marks the course answer Dispensado and stores a waiver; Obrigar then
                // removes every waiver and returns the answer to EmAndamento.
                servico.Desobrigar(avaliacao.Id, dispensas);
                Assert.Equal(resposta, avaliacao.Dispensas.First().AvaliacaoPesquisaResposta);
                Assert.Equal(AvaliacaoPesquisaRespostaStatus.Dispensado, resposta.Status);
                servico.Obrigar(avaliacao.Id, dispensas);
                Assert.Empty(avaliacao.Dispensas);
                Assert.Equal(AvaliacaoPesquisaRespostaStatus.EmAndamento, resposta.Status);
                var eventos = plataforma.EventosDo<ObrigarOuDesobrigarAvaliacao>().ToList();
                // Each call raises one event per request: two with Obrigar false from Desobrigar,
                // then two with true from Obrigar.
                Assert.Equal(new[] { false, false, true, true }, eventos.Select(x => x.Obrigar));
                // The second Desobrigar event is expected to carry the course id followed by 0 in
                // its actions.
                Assert.Equal(new[] { vinculo.Curso.Id, 0 }, eventos[1].Acoes.Select(x => x.idCursoContexto));

                var outra = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma);
                // A second evaluation is linked to the same course; the id of this new link is the
                // context expected on the waived answer.
                vinculo.Curso.AvaliacoesPesquisas.Add(plataforma.Adicionar(new CursoAvaliacaoPesquisa { Curso = vinculo.Curso, IdAvaliacaoPesquisa = outra.Id }));
                var idContexto = vinculo.Curso.AvaliacoesPesquisas.Last().Id;
                // Waiving an online student who has no answer yet creates one already Dispensado,
                // in this link's context with round 1, records one waiver and raises a fifth
                // event.
                plataforma.Resolver<IServicoSurvey>().DispensarAlunoDaAvaliacaoOnline(outra.Id, idContexto, vinculo.Curso.Id, aluno.Id, 7);
                var dispensada = servico.ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(outra.Id).Single();
                Assert.Equal((AvaliacaoPesquisaRespostaStatus.Dispensado, idContexto, 1), (dispensada.Status, dispensada.Contexto.Id, dispensada.Contexto.RodadaContexto));
                Assert.Single(((AvaliacaoPesquisa)outra).Dispensas);
                Assert.Equal(5, plataforma.EventosDo<ObrigarOuDesobrigarAvaliacao>().Count());
            }
        }

        [Fact]
        public void RemoveRespostasNosContextos_MantendoARodadaAindaCursada_ERecriaEtapas()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var avaliacao = (AvaliacaoPesquisa)AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma, AvaliacaoPesquisaTipo.PesquisaAvaliadores);
                var lider = plataforma.Adicionar(new Usuario { Nome = "Lider" });
                // The leader is needed for the evaluator-survey type, whose answer is started for
                // the leader with the user as the evaluated person.
                plataforma.Usuario.Lider = lider;
                var vinculo = RespostasTeste.CursoComAluno(plataforma, avaliacao, out var aluno);
                var online = RespostasTeste.Iniciar(plataforma, avaliacao, Ctx.CursoOnline, vinculo.Id, 1);
                var trilha = RespostasTeste.Iniciar(plataforma, avaliacao, Ctx.Trilha, 4);
                // A second trail answer in context 4 is started in admin view, this time for the
                // leader.
                servico.IniciarAvaliacaoPesquisa(avaliacao.Id, 4, Ctx.Trilha, null, null, lider.Id, plataforma.Usuario.Id, visaoAdmin: true);
                servico.EncerrarEtapaAtual(online.Id);
                var turmas = plataforma.Resolver<IServicoTurmaAvaliacaoPesquisaResposta>();
                // Closing the online stage links the answer to the first class of the course's
                // only lesson.
                Assert.Equal(new[] { online.Id }, turmas.ObterTodosOsIdsRespostaPeloIdTurma(vinculo.Curso.Aulas.Single().Turmas.First().Id));

                var contextos = new[] { new UsuarioContextoDTO { IdUsuario = plataforma.Usuario.Id, IdContexto = vinculo.Id, TipoContexto = Ctx.CursoOnline }, new UsuarioContextoDTO { IdUsuario = plataforma.Usuario.Id, IdContexto = 4, TipoContexto = Ctx.Trilha } };
                // On the first pass the online answer survives because the student still has the
                // online course, while the trail answers are removed; its class links are removed
                // in both cases.
                servico.RemoverAsRespostasDosUsuariosNosContextosEspecificados(contextos);
                Assert.Equal(new[] { online.Id }, servico.ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(avaliacao.Id).Select(x => x.Id));
                Assert.Empty(turmas.ObterTodosPorIdResposta(online.Id));
                // Once the student's online course record is gone, the same removal request also
                // deletes the online answer, leaving none.
                aluno.CursosOnlineAluno.Clear();
                servico.RemoverAsRespostasDosUsuariosNosContextosEspecificados(contextos);
                Assert.Empty(servico.ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(avaliacao.Id));

                var emAndamento = RespostasTeste.Iniciar(plataforma, avaliacao);
                // A DTO with only the evaluation id adds a new empty stage, so the evaluation
                // briefly has two.
                servico.CriarNovaQuestao(new AvaliacaoPesquisaEtapaDTO { IdAvaliacaoPesquisa = avaliacao.Id }, 7);
                avaliacao.RemoverEtapa(avaliacao.Etapas.First().Id);
                // After the first stage is removed, recreating the links points the in-progress
                // answer's current stage at the one stage left.
                servico.RecriarVinculosEtapasRespostaDaAvaliacaoPesquisaResposta(avaliacao.Id);
                Assert.Same(avaliacao.Etapas.Single(), emAndamento.EtapaAtual.Etapa);
                servico.CriarNovaQuestao(new AvaliacaoPesquisaEtapaDTO { IdAvaliacaoPesquisa = avaliacao.Id }, 7);
                // With one stage left, the new stage still gets Ordem 3, so the order is not the
                // current number of stages plus one, which would give 2.
                Assert.Equal(3, ((AvaliacaoPesquisaEtapa)avaliacao.Etapas.Last()).Ordem);
            }
        }

        [Fact]
        public void ConsultasDeStatusNotaERespostas()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var avaliacao = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma);
                var id = plataforma.Usuario.Id;
                // For the Usuario context the user's own id is also the context id; with no answer
                // the status is NaoIniciada rather than an error.
                Assert.Equal(AvaliacaoPesquisaRespostaStatus.NaoIniciada, servico.ObterStatusRespostaUsuario(id, avaliacao.Id, id, Ctx.Usuario));
                var resposta = RespostasTeste.Iniciar(plataforma, avaliacao, Ctx.Usuario, rodada: 2);
                var questao = avaliacao.Etapas.Single().Questoes.Single().Questao;
                // Choosing the first alternative and closing the stage is expected to give the
                // full grade of 100.
                servico.ResponderQuestaoMultiplaEscolha(resposta.Id, questao.Id, questao.MultiplaEscolha.Alternativas.First().Id, null, true);
                servico.EncerrarEtapaAtual(resposta.Id);
                var ids = new[] { avaliacao.Id };

                Assert.Equal(AvaliacaoPesquisaRespostaStatus.Finalizada, servico.ObterStatusRespostaUsuario(id, avaliacao.Id, id, Ctx.Usuario));
                Assert.Equal(100m, servico.ObterNotaRespostaUsuario(id, avaliacao.Id, id, Ctx.Usuario));
                // Asking with another context id, 1, finds no answer and gives a grade of 0.
                Assert.Equal(0m, servico.ObterNotaRespostaUsuario(id, avaliacao.Id, 1, Ctx.Usuario));
                Assert.Same(resposta, servico.ObterAvaliacaoPesquisaRespostaPorId(resposta.Id));
                Assert.Single(servico.ObterAvaliacaoPesquisaRespostaDaAvaliacaoPorIdUsuario(avaliacao.Id, id));
                Assert.Single(servico.ObterRepostasPelosIdsDasAvaliacoesEPesquisas(ids));
                Assert.Single(servico.ObterRepostasPelosIdsDasAvaliacoesEPesquisasLazy(ids));
                // The answer was started in round 2, so the round filter matches 2 and returns
                // nothing for 1.
                Assert.Single(servico.ObterRepostasPelosIdsDasAvaliacoesEPesquisas(ids, id, 2));
                Assert.Empty(servico.ObterRepostasPelosIdsDasAvaliacoesEPesquisas(ids, id, 1));
            }
        }
    }
}
