/*
 * These tests cover stage editing through CriarNovaQuestao. The same DTO creates a stage when
 * IdEtapa is empty, writing the new id back, and updates that stage once IdEtapa is set. They
 * cover translations, pass mark, the levels below and above it, random order, per-question weight
 * and maximum grade, and cloning of an instructor matrix question with its quesitos. They also
 * check that questions missing from the DTO are removed only while there are no responses, and
 * that deleting a stage is refused once the assessment is linked to users or answered.
 */
namespace br.ixvanor.produto.survey.Testes
{
    public class EtapasTeste
    {
        [Fact]
        public void CriaEAlteraEtapa_ComTraducoesNiveisEQuestaoDoInstrutorClonada()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var questoes = plataforma.Resolver<IServicoQuestao>();
                var auto = servico.Adicionar(new AvaliacaoPesquisaDTO { Titulo = "Auto", IdIdioma = plataforma.Portugues.Id, Tipo = AvaliacaoPesquisaTipo.Autoavaliacao }, 7);
                servico.Alterar(new AvaliacaoPesquisaDTO { Id = auto.Id, Titulo = "Self", IdIdioma = plataforma.Ingles.Id }, 7);
                var abaixo = plataforma.Adicionar(new CargoCompetenciaNivel { Nome = "Básico" });
                var acima = plataforma.Adicionar(new CargoCompetenciaNivel { Nome = "Avançado" });
                var instrutor = plataforma.Adicionar(new Pessoa { Nome = "Prof. Lima" });
                var didatica = plataforma.Resolver<IServicoQuestaoQuesito>().Cadastrar("Didática", plataforma.Portugues, 7);
                // The type ids passed to NovaQuestao are kept as given. The question stored as
                // matriz is the one whose clone carries MatrizInstrutor quesitos below.
                var matriz = questoes.Adicionar(QuestoesTeste.NovaQuestao(plataforma, 7), 7);
                var objetiva = questoes.Adicionar(QuestoesTeste.NovaQuestao(plataforma, 1), 7);
                var dto = new AvaliacaoPesquisaEtapaDTO
                {
                    IdAvaliacaoPesquisa = auto.Id,
                    Traducoes = { new KeyValuePair<int, string>(plataforma.Portugues.Id, "Conhecimento"), new KeyValuePair<int, string>(plataforma.Ingles.Id, "Knowledge") },
                    NotaDeCorte = 60, QuantidadeDeQuestoes = 2, QuestoesAleatorias = true, IdNivelAbaixoDaNotaDeCorte = abaixo.Id, IdNivelAcimaDaNotaDeCorte = acima.Id,
                    Questoes =
                    {
                        new QuestaoDaEtapaDTO { IdQuestao = objetiva.Id, Peso = 3, Obrigatoria = true, NotaMaxima = 10 },
                        new QuestaoDaEtapaDTO { IdQuestao = matriz.Id, Avaliados = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(instrutor.Id, "Instrutor") },
                            Quesitos = new List<QuestaoQuesitoDTO> { new QuestaoQuesitoDTO { Id = didatica.Id, Traducoes = { new KeyValuePair<int, string>(plataforma.Ingles.Id, "Teaching") } }, new QuestaoQuesitoDTO { Traducoes = { new KeyValuePair<int, string>(plataforma.Portugues.Id, "Pontualidade") } } } }
                    }
                };
                // The first call creates the stage and fills dto.IdEtapa, so the same DTO can be
                // reused for the update further down.
                servico.CriarNovaQuestao(dto, 7);

                var etapa = (AvaliacaoPesquisaEtapa)auto.Etapas.Single();
                Assert.Equal(etapa.Id, dto.IdEtapa);
                Assert.Equal(new[] { "Conhecimento", "Knowledge" }, etapa.Traducoes.Select(x => x.Texto));
                // The stage reports 1 displayed question for the requested QuantidadeDeQuestoes of
                // 2.
                Assert.Equal(1, etapa.QuantidadeDeQuestoesExibida);
                Assert.True(etapa.QuestoesAleatorias);
                Assert.Same(abaixo, etapa.NivelAbaixoDaNotaDeCorte);
                Assert.Same(acima, etapa.NivelAcimaDaNotaDeCorte);
                var naEtapa = etapa.Questoes.First();
                Assert.Equal(new object[] { 3, true, 10m }, new object[] { naEtapa.Peso, naEtapa.Obrigatoria, naEtapa.NotaMaxima });
                // The stage does not hold the matrix question itself but a clone whose QuestaoPai
                // is the original.
                var clone = etapa.Questoes.Last().Questao;
                Assert.Same(matriz, clone.QuestaoPai);
                // The quesito sent with an Id reuses "Didática", while the one without an Id is
                // created from its Portuguese translation.
                Assert.Equal(new[] { "Didática", "Pontualidade" }, clone.MatrizInstrutor.Quesitos.Select(x => x.Quesito.Traducoes.First().Texto));
                // A translation sent with an existing quesito's Id is appended to that quesito.
                Assert.Equal("Teaching", didatica.Traducoes.Last().Texto);
                Assert.Equal(instrutor.Id, etapa.Questoes.Last().Avaliados.Single().Key.Id);

                dto.NotaDeCorte = 80;
                dto.Traducoes[0] = new KeyValuePair<int, string>(plataforma.Portugues.Id, "Saber");
                // Pointing at the clone makes the update reuse it instead of cloning again, as the
                // Assert.Same below checks.
                dto.Questoes[1].IdQuestao = clone.Id;
                // Dropping the second quesito from the DTO removes it from the clone's matrix.
                dto.Questoes[1].Quesitos.RemoveAt(1);
                servico.CriarNovaQuestao(dto, 7);

                Assert.Equal(80, etapa.NotaDeCorte);
                Assert.Equal("Saber", etapa.Traducoes.First().Texto);
                Assert.Same(clone, etapa.Questoes.Last().Questao);
                Assert.Single(clone.MatrizInstrutor.Quesitos);
            }
        }

        [Fact]
        public void AlterarEtapa_RemoveQuestoesForaDaLista_SoEnquantoNaoHaRespostas()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                // Two type ids produce two questions in the single stage.
                var avaliacao = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma, AvaliacaoPesquisaTipo.Avaliacao, 1, 3);
                var etapa = avaliacao.Etapas.Single();
                var ids = etapa.Questoes.Select(x => x.Questao.Id).ToList();
                var dto = new AvaliacaoPesquisaEtapaDTO { IdAvaliacaoPesquisa = avaliacao.Id, IdEtapa = etapa.Id, Questoes = { new QuestaoDaEtapaDTO { IdQuestao = ids[1] } } };
                // While nothing has been answered, the question left out of the DTO is removed
                // from the stage.
                servico.CriarNovaQuestao(dto, 7);
                Assert.Equal(new[] { ids[1] }, etapa.Questoes.Select(x => x.Questao.Id));

                servico.IniciarAvaliacaoPesquisa(avaliacao.Id, plataforma.Usuario.Id, AvaliacaoPesquisaContextoTipo.Usuario, null, null, plataforma.Usuario.Id, null, visaoAdmin: true);
                dto.Questoes[0].IdQuestao = ids[0];
                // Once a response exists, nothing is removed: the retained question stays first
                // and the re-added one is appended after it.
                servico.CriarNovaQuestao(dto, 7);
                Assert.Equal(new[] { ids[1], ids[0] }, etapa.Questoes.Select(x => x.Questao.Id));
            }
        }

        [Fact]
        public void ExcluirEtapa_RecusadaSeVinculadaComUmaEtapaOuSeRespondida()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var livre = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma);
                // A stage with no links and no responses can be deleted.
                servico.ExcluirEtapa(livre.Id, livre.Etapas.Single().Id, 7);
                Assert.Empty(livre.Etapas);

                var vinculada = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma);
                servico.AdicionarUsuarios(vinculada.Id, new List<int> { plataforma.Usuario.Id }, 7);
                Assert.True(servico.AvaliacaoPossuiVinculo(vinculada.Id));
                // Linking users blocks stage deletion with the link exception.
                Assert.Throws<AvaliacaoPesquisaJaFoiVinculadaException>(() => servico.ExcluirEtapa(vinculada.Id, vinculada.Etapas.Single().Id, 7));

                // A DTO with only IdAvaliacaoPesquisa adds a second, empty stage. The test then
                // expects AvaliacaoPossuiVinculo to be false, so the last check reaches the
                // answered condition instead of the link condition.
                servico.CriarNovaQuestao(new AvaliacaoPesquisaEtapaDTO { IdAvaliacaoPesquisa = vinculada.Id }, 7);
                Assert.False(servico.AvaliacaoPossuiVinculo(vinculada.Id));
                servico.IniciarAvaliacaoPesquisa(vinculada.Id, plataforma.Usuario.Id, AvaliacaoPesquisaContextoTipo.Usuario, null, null, plataforma.Usuario.Id, null);
                // Once a response has been started, deleting even the new empty stage throws the
                // answered exception.
                Assert.Throws<AvaliacaoPesquisaJaFoiRealizadaException>(() => servico.ExcluirEtapa(vinculada.Id, vinculada.Etapas.Last().Id, 7));
            }
        }
    }
}
