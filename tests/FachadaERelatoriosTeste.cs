/*
 * These tests cover the IServicoSurvey façade, report queries on the assessment service, and the
 * notice email sent when users are linked to an assessment. The Responder helper starts a response
 * through RespostasTeste.Iniciar, answers the single question (multiple choice or essay) and
 * closes the stage. The tests read that finished response through listings, statuses, grades,
 * correction lists, procedure-backed reports and certified-question searches.
 */
namespace br.ixvanor.produto.survey.Testes
{
    public class FachadaERelatoriosTeste
    {
        /// <summary>
        /// The assessment must have exactly one stage with one question, or the Single calls throw.
        /// An idAlternativa of 0 picks the first alternative.
        /// </summary>
        private static IAvaliacaoPesquisaResposta Responder(Plataforma plataforma, IAvaliacaoPesquisa avaliacao, Ctx tipo, int idContexto, int idAlternativa = 0)
        {
            var resposta = RespostasTeste.Iniciar(plataforma, avaliacao, tipo, idContexto, 1);
            var questao = avaliacao.Etapas.Single().Questoes.Single().Questao;
            var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
            if (questao.MultiplaEscolha != null) servico.ResponderQuestaoMultiplaEscolha(resposta.Id, questao.Id, idAlternativa == 0 ? questao.MultiplaEscolha.Alternativas.First().Id : idAlternativa, null, true);
            else servico.ResponderQuestaoDissertativa(resposta.Id, questao.Id, "Resposta");
            // Closing the stage is what makes the response available as EtapaAnterior, which the
            // correction tests read.
            servico.EncerrarEtapaAtual(resposta.Id);
            return resposta;
        }

        [Fact]
        public void FachadaBuscaAvaliacoesAtivasComQuestoes_RespostasDoUsuarioEDetalhes()
        {
            using (var plataforma = new Plataforma())
            {
                var fachada = plataforma.Resolver<IServicoSurvey>();
                var avaliacao = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma);
                var nps = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma, AvaliacaoPesquisaTipo.NPS);
                // This third assessment has no stages. It is left out of the "with questions"
                // listing but counted in the full listings.
                plataforma.Resolver<IServicoAvaliacaoPesquisa>().Adicionar(new AvaliacaoPesquisaDTO { Titulo = "Sem etapas", IdIdioma = plataforma.Portugues.Id }, 7);
                var vinculo = RespostasTeste.CursoComAluno(plataforma, nps, out var aluno);
                // The last alternative is chosen, and the grade read further down is 90.
                var resposta = Responder(plataforma, nps, Ctx.Curso, vinculo.Id, nps.Etapas.Single().Questoes.Single().Questao.MultiplaEscolha.Alternativas.Last().Id);
                var questao = avaliacao.Etapas.Single().Questoes.Single().Questao;

                // Only the two assessments with questions are listed, and nps comes first even
                // though it was created second.
                Assert.Equal(new[] { nps.Id, avaliacao.Id }, fachada.ObterAvaliacoesAtivasComQuestoesComFiltroEPaginacao("", new List<int>(), 1, 10, out var total).Select(x => x.Id));
                Assert.Equal(2, total);
                // The NPS type filter narrows the result to the single NPS assessment.
                Assert.Equal(nps.Id, fachada.ObterAvaliacoesAtivasComQuestoesComFiltroEPaginacao("QUEST", new[] { AvaliacaoPesquisaTipo.NPS }, new List<int>(), 1, 10, out total).Single().Id);
                Assert.Equal(resposta.Id, fachada.ObterRespostasDasAvaliacoesPosCurso(1, vinculo.Curso.Id, plataforma.Usuario.Id).Single().Id);
                Assert.Single(fachada.ObterRepostasPelosIdsDasAvaliacoesEPesquisasPorUsuario(plataforma.Usuario.Id, new[] { nps.Id }, 1));
                Assert.Empty(fachada.ObterRepostasPelosIdsDasAvaliacoesEPesquisasPorUsuario(plataforma.Usuario.Id, new[] { nps.Id }, 2));
                Assert.True(fachada.ExisteRespostaParaAvaliacao(plataforma.Usuario.Id, nps.Id, vinculo.Id, Ctx.Curso));
                Assert.False(fachada.ExisteRespostaParaAvaliacao(plataforma.Usuario.Id, nps.Id, vinculo.Id, Ctx.Curso, 2));
                // The course response counts for the after-completion kind and not for the
                // during-course kind.
                Assert.True(fachada.AvaliacaoPesquisaVinculadaNoCursoPossuiResposta(nps.Id, new List<int> { vinculo.Id }, CursoAvaliacaoPesquisaRealizacaoTipo.DepoisDaConclusaoDoCurso));
                Assert.False(fachada.AvaliacaoPesquisaVinculadaNoCursoPossuiResposta(nps.Id, new List<int> { vinculo.Id }, CursoAvaliacaoPesquisaRealizacaoTipo.DuranteOCurso));
                var detalhes = fachada.ObterDetalhes(plataforma.Usuario.Id, new[] { avaliacao.Id, nps.Id }, Ctx.Curso).ToList();
                // The unanswered assessment reports "AIniciar", the performance-evaluation content
                // type and no average.
                Assert.Equal(("AIniciar", TipoInformacaoConteudo.AvaliacaoDesempenho, null), (detalhes[0].Status, detalhes[0].Tipo, detalhes[0].MediaNotas));
                // Status comes back as a string and is parsed back into the enum. The finished NPS
                // shows 100 progress, an average of 90 and the course link as context.
                Assert.Equal((AvaliacaoPesquisaRespostaStatus.Finalizada, 100m, 90m, vinculo.Id), ((AvaliacaoPesquisaRespostaStatus)Enum.Parse(typeof(AvaliacaoPesquisaRespostaStatus), detalhes[1].Status), detalhes[1].Progresso, detalhes[1].MediaNotas, detalhes[1].IdContexto));
                Assert.Equal(Configuracoes.ImagemPadraoDeAvaliacao, fachada.ObterUrlDaImagemPadrao());
                Assert.Equal(nps.Id, fachada.ObterRespostaDeUmaAvaliacaoOuPesquisa(resposta.Id).AvaliacaoPesquisa.Id);
                Assert.Equal(AvaliacaoPesquisaRespostaStatus.Finalizada, fachada.ObterStatusRespostaUsuario(plataforma.Usuario.Id, nps.Id, vinculo.Id, Ctx.Curso));
                Assert.Equal(3, fachada.ObterTodasAvaliacoesEPesquisas().Count());
                // The expected counts are 3 lazily loaded, 3 active, 2 by id and 0 categories,
                // because no category was created.
                Assert.Equal(new[] { 3, 3, 2, 0 }, new[] { fachada.ObterTodasAvaliacoesEPesquisasLazy().Count(), fachada.ObterTodasAvaliacoesEPesquisasAtivas().Count(), fachada.ObterAvaliacoesEPesquisasPelosIds(new[] { nps.Id, avaliacao.Id }).Count(), fachada.ObterCategoriasDeAvaliacoesEPesquisas().Count() });
                Assert.Equal(nps.Id, fachada.ObterAvaliacaoOuPesquisaPeloId(nps.Id).Id);
                Assert.Equal(90m, fachada.ObterNotaRespostaUsuario(plataforma.Usuario.Id, nps.Id, vinculo.Id, Ctx.Curso));
                // Filtering by user and not filtering both return the same single response.
                Assert.Single(fachada.ObterRepostasPelosIdsDasAvaliacoesEPesquisas(new[] { nps.Id }, plataforma.Usuario.Id).Intersect(fachada.ObterRepostasPelosIdsDasAvaliacoesEPesquisas(new[] { nps.Id })));
                Assert.Single(fachada.ObterRepostasPelosIdsDasAvaliacoesEPesquisasLazy(new[] { nps.Id }));
                // Deleting the only response also leaves no consolidated results.
                fachada.ExcluirAvaliacaoPesquisaResposta(resposta.Id);
                Assert.Empty(fachada.ObterTodasRespostasLazy());
                Assert.Empty(fachada.ObterTodasAvaliacoesConsolidadasLazy());
                // A response started in the in-person course context on the same link again
                // satisfies the after-completion check.
                RespostasTeste.Iniciar(plataforma, nps, Ctx.CursoPresencial, vinculo.Id, idMatricula: aluno.MatriculasCursoPresencial.Single().Id);
                Assert.True(fachada.AvaliacaoPesquisaVinculadaNoCursoPossuiResposta(nps.Id, new List<int> { vinculo.Id }, CursoAvaliacaoPesquisaRealizacaoTipo.DepoisDaConclusaoDoCurso));
            }
        }

        [Fact]
        public void FachadaListaCorrecoesPendentesEQuestoesRespondidas()
        {
            using (var plataforma = new Plataforma())
            {
                var avaliacao = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma, AvaliacaoPesquisaTipo.Avaliacao, 3);
                var etapa = avaliacao.Etapas.Single();
                // Updating the existing stage sets a maximum grade of 10 on its only question,
                // which the corrections query returns below.
                plataforma.Resolver<IServicoAvaliacaoPesquisa>().CriarNovaQuestao(new AvaliacaoPesquisaEtapaDTO { IdAvaliacaoPesquisa = avaliacao.Id, IdEtapa = etapa.Id, Questoes = { new QuestaoDaEtapaDTO { IdQuestao = etapa.Questoes.Single().Questao.Id, NotaMaxima = 10 } } }, 7);
                // Giving the user a leader lets the leader filter below match.
                plataforma.Usuario.Lider = plataforma.Adicionar(new Usuario { Nome = "Lider" });
                var resposta = Responder(plataforma, avaliacao, Ctx.Trilha, 4);
                var fachada = plataforma.Resolver<IServicoSurvey>();
                var paginacao = new PaginacaoDTO();

                // The correction row points at the stage response that Responder closed.
                Assert.Equal(resposta.EtapaAnterior.Id, fachada.ObterTodosUsuariosVinculadosAvaliacaoPesquisaPaginado(avaliacao.Id, paginacao, out var total).Single().IdAvaliacaoPesquisaEtapaResposta);
                Assert.Single(fachada.ObterUsuariosVinculadosAvaliacaoPesquisaPaginado(avaliacao.Id, plataforma.Usuario.Lider.Id, "Ana", paginacao, out total));
                // An unknown leader id returns nothing, but passing true as the last argument
                // returns the entry despite that id.
                Assert.Empty(fachada.ObterUsuariosVinculadosAvaliacaoPesquisaPaginado(avaliacao.Id, 999, null, paginacao, out total));
                Assert.Single(fachada.ObterUsuariosVinculadosAvaliacaoPesquisaPaginado(avaliacao.Id, 999, null, paginacao, out total, true));
                fachada.ObterUsuariosVinculadosAvaliacaoPesquisaPaginado(avaliacao.Id, 999, "Bia", paginacao, out total, true);
                // A non-matching name yields a total of 0 even with the flag set.
                Assert.Equal(0, total);
                // The call returns the essay text and the maximum grade, both with and without the
                // user id.
                var questoes = fachada.ObterQuestoesERespostasAvaliacaoDoUsuario(avaliacao.Id, resposta.EtapaAnterior.Id, 0, plataforma.Usuario.Id);
                Assert.Equal(("Resposta", 10m), (questoes.Single().Resposta, questoes.Single().NotaMaxima));
                Assert.Single(fachada.ObterQuestoesERespostasAvaliacaoDoUsuario(avaliacao.Id, resposta.EtapaAnterior.Id, 0));
            }
        }

        [Fact]
        public void RelatoriosDeEficaciaIniciaveisSubtrilhaEtapaEQuestoesCertificadas()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var avaliacao = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma);
                var liderado = plataforma.Adicionar(new Usuario { Nome = "Carlos" });
                var alternativas = avaliacao.Etapas.Single().Questoes.Single().Questao.MultiplaEscolha.Alternativas.ToList();
                // The second alternative is chosen.
                Responder(plataforma, avaliacao, Ctx.Trilha, 1, alternativas[1].Id);
                // This response is started in the manager-on-subordinate context, with the created
                // user as the person evaluated.
                servico.IniciarAvaliacaoPesquisa(avaliacao.Id, 2, Ctx.GestorLiderado, null, null, plataforma.Usuario.Id, liderado.Id, true, visaoAdmin: true);
                plataforma.Adicionar(new SubTrilha { Nome = "Módulo 1", ItensSubTrilha = { new ItemSubTrilha { IdConteudo = avaliacao.Id } } });

                // The efficacy report pairs the evaluated user's name with the assessment title.
                Assert.Equal(("Carlos", "Segurança"), servico.ObterAvaliacoesDeEficaciaPorUsuarioViaProc(plataforma.Usuario.Id, plataforma.Portugues.Id).Select(x => (x.Nome, x.Titulo)).Single());
                // Without a filter, the start list names the subordinate. Filtering by the manager
                // finds the row, while filtering by the subordinate finds none.
                Assert.Equal(liderado.Id, servico.ObterUsuariosIniciarAvaliacaoPesquisaViaProc().Single().IdLiderado);
                Assert.Single(servico.ObterUsuariosIniciarAvaliacaoPesquisaViaProc(plataforma.Usuario.Id));
                Assert.Empty(servico.ObterUsuariosIniciarAvaliacaoPesquisaViaProc(liderado.Id));
                Assert.Equal("Módulo 1", servico.ObterVinculosEmSubtrilha(avaliacao.Id, new PaginacaoDTO(), out var total).Single().Nome);
                // The counts of 0 and then 1 are consistent with the second alternative having
                // been chosen.
                Assert.Equal(new[] { 0, 1 }, servico.RetornaDadosDaEtapa(avaliacao.Id, avaliacao.Etapas.Single().Id).Select(x => x.QuantidadeDeRespostas));
                Assert.True(servico.PossuiResposta(avaliacao.Id));
                var filtros = new FiltrosDaPesquisaDeQuestoesCertificadasDTO { IdAvaliacao = avaliacao.Id, PalavraChave = "quest", Tipos = { QuestaoTipo.MultiplaEscolha } };
                Assert.Single(servico.ObterQuestoesCertificadas(filtros));
                // Page 2 with size 1 is empty, while total still counts the one matching question.
                Assert.Empty(servico.ObterQuestoesCertificadasComPaginacao(filtros, 2, 1, out total));
                Assert.Equal(1, total);
                // An unknown category id filters out every question.
                filtros.IdsCategorias.Add(99);
                Assert.Empty(servico.ObterQuestoesCertificadas(filtros));
            }
        }

        [Fact]
        public void AvisoDeVinculo_UmEmailPorUsuarioComEndereco()
        {
            using (var plataforma = new Plataforma())
            {
                var anonima = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma, AvaliacaoPesquisaTipo.Anonima);
                var semEmail = plataforma.Adicionar(new Usuario { Nome = "Sem e-mail" });
                // Angle brackets in the name check that the message model HTML-encodes it.
                plataforma.Usuario.Nome = "Ana <Souza>";
                var servico = plataforma.Resolver<IServicoComunicadosSurvey>();

                // Only one message comes back, so the user without an email is skipped.
                var mensagem = servico.UsuarioAssociadoNaAvaliacao(anonima.Id, new List<int> { plataforma.Usuario.Id, semEmail.Id }).Single();
                var modelo = (MensagemDTO)mensagem.Modelo;
                // The template name keeps a "{0}" placeholder, and the name arrives encoded.
                Assert.Equal(("ana@empresa.com", "aviso-avaliacao-usuario-vinculado.{0}.cshtml", "Ana &lt;Souza&gt;"), (mensagem.Destinatario, mensagem.Template, modelo.Nome));
                // The anonymous-survey link carries the assessment id and the user id as context.
                Assert.Equal($"https://survey.ixvanor.local/PesquisaAnonima?idAvaliacaoPesquisa={anonima.Id}&idContexto={plataforma.Usuario.Id}&contextoTipo=MembroDoGrupoPulsePerso", modelo.Link);
                Assert.Equal(Configuracoes.DiretorioTemplatesEmailSurvey, mensagem.Diretorio);
                // When none of the ids can receive an email, the call throws EnvioDeEmailException
                // instead of returning an empty list.
                Assert.Throws<EnvioDeEmailException>(() => servico.UsuarioAssociadoNaAvaliacao(anonima.Id, new List<int> { 999 }));
            }
        }
    }
}
