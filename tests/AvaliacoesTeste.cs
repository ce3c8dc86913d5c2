/*
 * These tests cover the assessment service: creating and editing assessments with images,
 * translations, categories and status, quiz and self-assessment options, activation, deletion with
 * a fallback to unpublishing, lookup queries and image URL naming. Each test creates a fresh
 * Plataforma in a using block and resolves its services from it. Results are checked on the
 * returned entities, on events recorded by the platform, on audit rows and on files on disk.
 * NovaAvaliacaoComEtapa is the shared builder that the other test classes call to get an
 * assessment with one stage.
 */
namespace br.ixvanor.produto.survey.Testes
{
    public class AvaliacoesTeste
    {
        /// <summary>
        /// Creates an assessment titled "Segurança" of the given type with one stage (pass mark 70)
        /// holding one question per type id, then rereads the assessment. With no ids,
        /// DefaultIfEmpty(1) still adds one question, so callers using the defaults can rely on
        /// Etapas.Single().Questoes.Single(). NPS assessments get open-genre questions and all
        /// other types get closed objective ones.
        /// </summary>
        public static IAvaliacaoPesquisa NovaAvaliacaoComEtapa(Plataforma plataforma, AvaliacaoPesquisaTipo tipo = AvaliacaoPesquisaTipo.Avaliacao, params int[] idsTiposDeQuestao)
        {
            var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
            var avaliacao = servico.Adicionar(new AvaliacaoPesquisaDTO { Titulo = "Segurança", IdIdioma = plataforma.Portugues.Id, Tipo = tipo }, 7);
            var questoes = plataforma.Resolver<IServicoQuestao>();
            var etapa = new AvaliacaoPesquisaEtapaDTO { IdAvaliacaoPesquisa = avaliacao.Id, Traducoes = { new KeyValuePair<int, string>(plataforma.Portugues.Id, "Etapa 1") }, NotaDeCorte = 70 };
            // The ?. leaves Quesitos null for questions without MatrizInstrutor, and copies only
            // the quesito ids when the matrix exists.
            foreach (var questao in idsTiposDeQuestao.DefaultIfEmpty(1).Select(idTipo => questoes.Adicionar(QuestoesTeste.NovaQuestao(plataforma, idTipo, genero: tipo == AvaliacaoPesquisaTipo.NPS ? GeneroQuestao.Aberta : GeneroQuestao.FechadaObjetiva), 7)))
                etapa.Questoes.Add(new QuestaoDaEtapaDTO { IdQuestao = questao.Id, Quesitos = questao.MatrizInstrutor?.Quesitos.Select(x => new QuestaoQuesitoDTO { Id = x.Quesito.Id }).ToList() });
            // The stage DTO has no IdEtapa, so this call creates the stage instead of editing one.
            servico.CriarNovaQuestao(etapa, 7);
            // The assessment is read again so that the returned object's Etapas include the stage
            // just created.
            return servico.ObterAvaliacaoOuPesquisaSemImagemPeloId(avaliacao.Id);
        }

        [Fact]
        public void CriaEAlteraAvaliacao_ComImagemTraducaoCategoriasEStatus()
        {
            using (var plataforma = new Plataforma())
            {
                var categorias = plataforma.Resolver<IServicoAvaliacaoPesquisaCategoria>();
                categorias.CadastrarAlterarAvaliacaoPesquisaCategoria(new AvaliacaoPesquisaCategoriaDTO { Nome = "Clima", IdIdioma = plataforma.Portugues.Id }, 7);
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var dto = new AvaliacaoPesquisaDTO { Titulo = "Clima", Instrucoes = "Responda", Agradecimento = "Obrigado", IdIdioma = plataforma.Portugues.Id, Tipo = AvaliacaoPesquisaTipo.Pesquisa, ImagemListagem = plataforma.CriarArquivoTemporario("capa.jpg") };
                var avaliacao = servico.Adicionar(dto, 7);

                Assert.Equal(avaliacao.Id, plataforma.EventosDo<AvaliacaoPesquisaCriada>().Single().IdAvaliacaoPesquisa);
                // Files are grouped in a folder named after the last decimal digit of the id; for
                // example, id 23 goes to folder 3 as "23-listagem.jpg", keeping the uploaded
                // file's extension.
                var ultimoDigito = avaliacao.Id % 10;
                Assert.Equal($"~/Uploads/Survey/Avaliacoes/{ultimoDigito}/{avaliacao.Id}-listagem.jpg", servico.ObterAvaliacaoOuPesquisaPeloId(avaliacao.Id).ImagemListagem);

                // Reusing the DTO with Id set turns the save into an update, and switching
                // IdIdioma to English adds a second translation instead of overwriting the
                // Portuguese one.
                dto.Id = avaliacao.Id;
                dto.IdIdioma = plataforma.Ingles.Id;
                dto.Titulo = "Climate";
                dto.Categorias = categorias.ObterTodas().Select(x => x.Id).ToList();
                dto.Status = PublicacaoStatus.Inativo;
                dto.ImagemListagem = plataforma.CriarArquivoTemporario("nova.png");
                servico.Alterar(dto, 7);

                // These assertions read the same object that Adicionar returned, so they expect
                // Alterar to update that instance in place.
                Assert.Equal(new[] { "Clima", "Climate" }, avaliacao.Traducoes.Select(x => x.Titulo));
                Assert.Equal("Clima", avaliacao.Categorias.Single().Traducoes.Single().Nome);
                Assert.Equal(PublicacaoStatus.Inativo, avaliacao.Status);
                // Setting Inativo through Alterar raises an inactivation event in addition to the
                // single alteration event.
                Assert.Single(plataforma.EventosDo<AvaliacaoPesquisaInativada>());
                Assert.Single(plataforma.EventosDo<AvaliacaoPesquisaAlterada>());
                // After the png replaces the jpg, the folder holds only the new file, so the old
                // image is removed.
                Assert.Equal(new[] { $"{avaliacao.Id}-listagem.png" }, Directory.GetFiles(plataforma.CaminhoFisico($"Uploads/Survey/Avaliacoes/{ultimoDigito}")).Select(Path.GetFileName));
                // Adding writes Criado, and the single update writes both Editar and Alterado, in
                // that order.
                Assert.Equal(new[] { AcoesAuditoria.Criado, AcoesAuditoria.Editar, AcoesAuditoria.Alterado }, plataforma.Banco.Conjunto<RegistroAuditoria>().Where(x => x.TipoConteudo == TipoConteudoAuditado.AvaliacaoPesquisa).Select(x => x.Acao).ToArray());
            }
        }

        [Fact]
        public void CriaQuizComGanhosEAutoavaliacaoComCompetencias()
        {
            using (var plataforma = new Plataforma())
            {
                var moeda = plataforma.Adicionar(new Moeda { Nome = "Estrela" });
                var competencia = plataforma.Adicionar(new Competencia { Nome = "Liderança" });
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                // The cast to the concrete AvaliacaoPesquisa exposes Ganhos, Traducoes feedback
                // and ExibirGabarito for the assertions.
                var quiz = (AvaliacaoPesquisa)servico.Adicionar(new AvaliacaoPesquisaDTO { Titulo = "Quiz", FeedbackPositivo = "Boa!", FeedbackNegativo = "Ops", IdIdioma = plataforma.Portugues.Id, Tipo = AvaliacaoPesquisaTipo.DigitalGame, IdMoeda = moeda.Id, PontosGanhosPorAcerto = 5, ExibirGabarito = true }, 7);
                var auto = (AvaliacaoPesquisa)servico.Adicionar(new AvaliacaoPesquisaDTO { Titulo = "Auto", IdIdioma = plataforma.Portugues.Id, Tipo = AvaliacaoPesquisaTipo.Autoavaliacao, Competencias = { competencia.Id }, QuantidadeDeTentativas = 2, ExibirResultados = true }, 7);
                Assert.Equal("Boa!", quiz.Traducoes.Single().FeedbackPositivo);
                Assert.True(quiz.ExibirGabarito);
                // This DTO leaves Tipo unset, and the next assertion shows that the stored type
                // stays DigitalGame. The new points value of 8 replaces the 5 in the single Ganhos
                // entry.
                servico.Alterar(new AvaliacaoPesquisaDTO { Id = quiz.Id, Titulo = "Quiz", IdIdioma = plataforma.Portugues.Id, IdMoeda = moeda.Id, PontosGanhosPorAcerto = 8, ExibirGabarito = false }, 7);

                Assert.Equal(AvaliacaoPesquisaTipo.DigitalGame, quiz.Tipo);
                Assert.Equal(8, quiz.Ganhos.Single().Valor);
                Assert.False(quiz.ExibirGabarito);
                Assert.Equal(competencia.Id, auto.Competencias.Single().Id);
                Assert.Equal(2, auto.QuantidadeDeTentativas);
                Assert.True(auto.ExibirResultados);
            }
        }

        [Fact]
        public void AtivaDesativaEExclui_OuDesativaQuandoJaRespondida()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var livre = NovaAvaliacaoComEtapa(plataforma);
                var respondida = NovaAvaliacaoComEtapa(plataforma);
                // Starting a response on this assessment is what later stops it from being
                // deleted.
                servico.IniciarAvaliacaoPesquisa(respondida.Id, plataforma.Usuario.Id, AvaliacaoPesquisaContextoTipo.Usuario, null, null, plataforma.Usuario.Id, null, visaoAdmin: true);
                servico.DesativarAvaliacaoPesquisa(livre, 7);
                // A deactivated assessment drops out of the active listing.
                Assert.Empty(servico.ObterTodasAvaliacoesEPesquisasAtivas().Where(x => x.Id == livre.Id));
                servico.AtivarAvaliacaoPesquisa(livre, 7);

                // An assessment without responses is deleted and the call returns true. An
                // answered one returns false and is set to Despublicado instead.
                Assert.True(servico.ExcluirAvaliacaoPesquisa(livre, 7));
                Assert.False(servico.ExcluirAvaliacaoPesquisa(respondida, 7));
                Assert.Equal(PublicacaoStatus.Despublicado, respondida.Status);
                Assert.Equal(new[] { respondida.Id }, servico.ObterTodasAvaliacoesEPesquisas().Select(x => x.Id));
                // After deletion, looking up the id throws instead of returning null.
                Assert.Throws<AvaliacaoPesquisaNaoEncontradaException>(() => servico.ObterAvaliacaoOuPesquisaPeloId(livre.Id));
                // One inactivation comes from DesativarAvaliacaoPesquisa and the other from the
                // fallback unpublishing of the answered assessment.
                Assert.Equal(2, plataforma.EventosDo<AvaliacaoPesquisaInativada>().Count());
            }
        }

        [Fact]
        public void ConsultasPorIdsUsuarioQuestaoERespostas()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var avaliacao = NovaAvaliacaoComEtapa(plataforma);
                var outra = NovaAvaliacaoComEtapa(plataforma);
                var questao = avaliacao.Etapas.Single().Questoes.Single().Questao;
                // Only this assessment is linked to the user, which is why the per-user query
                // below returns a single item.
                servico.AdicionarUsuarios(avaliacao.Id, new List<int> { plataforma.Usuario.Id }, 7);

                Assert.Equal(2, servico.ObterAvaliacoesEPesquisasPelosIds(new[] { avaliacao.Id, outra.Id }).Count());
                Assert.Equal(2, servico.ObterTodasAvaliacoesEPesquisasAtivas().Count());
                Assert.Equal(avaliacao.Id, servico.ObterTodasAsAvaliacoesEPesquisasVinculadasAoUsuario(plataforma.Usuario.Id).Single().Id);
                Assert.Equal(avaliacao.Id, servico.ObterAvaliacaoPesquisa(questao).Single().Id);
                // No response is started in this test, so the single entry comes from the user
                // linked by AdicionarUsuarios.
                Assert.Equal(plataforma.Usuario.Id, servico.ObterRespostasDaQuestao(questao).Single().Usuario.Id);
                // This assessment never received an image, so it reports the configured default
                // image.
                Assert.Equal(Configuracoes.ImagemPadraoDeAvaliacao, servico.ObterAvaliacaoOuPesquisaPeloId(outra.Id).ImagemListagem);
            }
        }

        [Fact]
        public void ImagemDaAvaliacao_ComSufixoSemSufixoOuPadrao()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoImagemAvaliacao>();
                var avaliacao = NovaAvaliacaoComEtapa(plataforma);
                var pasta = $"~/Uploads/Survey/Avaliacoes/{avaliacao.Id % 10}";

                // Before anything is saved, the URL falls back to the default image.
                Assert.Equal(Configuracoes.ImagemPadraoDeAvaliacao, servico.ObterUrlDaImagemDaAvaliacao(avaliacao));
                // Without a suffix the file is named just "{id}" plus the extension; with
                // "listagem" it becomes "{id}-listagem". The entity and id overloads resolve the
                // same name.
                servico.SalvarImagemDaAvaliacao(avaliacao, plataforma.CriarArquivoTemporario("original.gif"));
                Assert.Equal($"{pasta}/{avaliacao.Id}.gif", servico.ObterUrlDaImagemDaAvaliacao(avaliacao));
                servico.SalvarImagemDaAvaliacao(avaliacao, plataforma.CriarArquivoTemporario("lista.png"), "listagem");
                Assert.Equal($"{pasta}/{avaliacao.Id}-listagem.png", servico.ObterUrlDaImagemDaAvaliacao(avaliacao.Id));
                // The temporary upload is gone after saving, so saving moves the file out of the
                // temp folder.
                Assert.False(File.Exists(plataforma.CaminhoFisico("Uploads/Temp/Survey/lista.png")));
            }
        }
    }
}
