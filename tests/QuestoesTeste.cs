/*
 * Tests IServicoQuestao: adding questions of each type, categories, indicators, attached images,
 * editing per language, removal rules and paged listing. NovaQuestao builds one DTO that fills in
 * every question shape at once, and tests pass it with a different IdTipo. Image files move from
 * the temporary upload folder to Uploads/Survey/Questoes/{id}, and their names get a language
 * suffix.
 */
namespace br.ixvanor.produto.survey.Testes
{
    public class QuestoesTeste
    {
        /// <summary>
        /// The first alternative is marked correct with weight 10 and the second has weight 9. The
        /// matrix has one row whose "Sim" cell is correct. MatrizInstrutor uses key 0 with the
        /// texts "Didática" and "Ótimo", which the later assertions show becoming a new quesito and
        /// a new escala. Dissertativa is single-line only when idTipo is 3.
        /// </summary>
        public static QuestaoDTO NovaQuestao(Plataforma plataforma, int idTipo, string texto = "Questão", GeneroQuestao genero = GeneroQuestao.FechadaObjetiva)
        {
            // Two fresh Guids tie each matrix cell to its column through ColunaGuid, because
            // neither has an id yet.
            var colunas = new[] { Guid.NewGuid(), Guid.NewGuid() };
            return new QuestaoDTO
            {
                IdTipo = idTipo,
                Texto = texto,
                Genero = genero,
                PossuiRespostaCorreta = true,
                Idioma = new IdiomaDTO { Id = plataforma.Portugues.Id },
                MultiplaEscolha = new QuestaoMultiplaEscolhaDTO { Alternativas = { new QuestaoAlternativaDTO { Texto = "Certa", EhCorreta = true, Peso = 10 }, new QuestaoAlternativaDTO { Texto = "Errada", Peso = 9 } } },
                Dissertativa = new QuestaoDissertativaDTO { LinhaUnica = idTipo == 3, Peso = 2 },
                Upload = new QuestaoUploadDTO { Peso = 3 },
                Matriz = new QuestaoMatrizDTO
                {
                    Colunas = { new QuestaoMatrizColunaDTO { Guid = colunas[0], Texto = "Sim" }, new QuestaoMatrizColunaDTO { Guid = colunas[1], Texto = "Não" } },
                    Linhas = { new QuestaoMatrizLinhaDTO { Texto = "Usa EPI", Celulas = { new QuestaoMatrizCelulaDTO { ColunaGuid = colunas[0], EhCorreta = true, Peso = 1 }, new QuestaoMatrizCelulaDTO { ColunaGuid = colunas[1] } } } }
                },
                MatrizInstrutor = new QuestaoMatrizInstrutorDTO { Quesitos = { new KeyValuePair<int, string>(0, "Didática") }, Escalas = { new KeyValuePair<int, string>(0, "Ótimo") } }
            };
        }

        [Fact]
        public void AdicionaUmaQuestaoDeCadaTipo_QueVoltaComOTipoInformado()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoQuestao>();
                // Types 1 through 8 each round-trip: the stored Tipo, cast to int, equals the
                // IdTipo that was sent.
                for (var idTipo = 1; idTipo <= 8; idTipo++)
                {
                    var questao = servico.Adicionar(NovaQuestao(plataforma, idTipo), 7);
                    Assert.Equal(idTipo, (int)servico.ObterPorId(questao.Id).Tipo);
                }

                // Each added question writes one Adicionar audit row of type SurveyQuestao, eight
                // in all.
                Assert.Equal(8, plataforma.Banco.Conjunto<RegistroAuditoria>().Count(x => x.TipoConteudo == TipoConteudoAuditado.SurveyQuestao && x.Acao == AcoesAuditoria.Adicionar));
                // Filtering by MatrizInstrutor finds the one type-7 question, whose key-0 quesito
                // was created from the text "Didática".
                Assert.Equal("Didática", servico.ObterComPaginacao(new FiltrosListagemQuestoesDTO { Tipos = { QuestaoTipo.MatrizInstrutor } }, out _).Single().MatrizInstrutor.Quesitos.Single().Quesito.Traducoes.Single().Texto);
            }
        }

        [Fact]
        public void AdicionaQuestaoComCategoriasIndicadoresImagemEDentroDaEtapa()
        {
            using (var plataforma = new Plataforma())
            {
                var categorias = plataforma.Resolver<IServicoQuestaoCategoria>();
                categorias.CadastrarAlterarQuestaoCategoria(new QuestaoCategoriaDTO { Nome = "NR-10", IdIdioma = plataforma.Portugues.Id }, 7);
                var indicador = new CompetenciaIndicador { Nome = "Cumpre normas" };
                plataforma.Adicionar(new Competencia { Nome = "Segurança", Indicadores = { indicador } });
                var avaliacao = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma);
                var dto = NovaQuestao(plataforma, 1, "Qual EPI?");
                // HabilitarOutros appends an extra alternative, which appears last with the text
                // "Outros".
                dto.MultiplaEscolha.HabilitarOutros = true;
                dto.Categorias.Add(categorias.ObterTodas().Single().Id);
                dto.Indicadores.Add(indicador.Id);
                dto.NivelDeDificuldade = 3;
                // The key is the temporary virtual path and the value is the file name. On save
                // the file gets the _pt-BR suffix and lands in the question's own folder, as the
                // assertions below check.
                dto.Imagem = new KeyValuePair<string, string>(plataforma.CriarArquivoTemporario("epi.png"), "epi.png");
                dto.IdAvaliacaoPesquisa = avaliacao.Id;
                // Giving both the evaluation id and the stage id places the new question inside
                // that stage.
                dto.IdEtapa = avaliacao.Etapas.Single().Id;

                var servico = plataforma.Resolver<IServicoQuestao>();
                var questao = servico.Adicionar(dto, 7);

                Assert.Equal("NR-10", questao.Categorias.Single().Traducoes.Single().Nome);
                Assert.Equal(indicador.Id, questao.Indicadores.Single().Id);
                Assert.Equal(3, questao.NivelDeDificuldade);
                // The two given alternatives plus "Outros" make three.
                Assert.Equal(new[] { false, false, false }, questao.MultiplaEscolha.Alternativas.Select(x => x.EhCorreta));
                Assert.Equal("Outros", questao.MultiplaEscolha.Alternativas.Last().Traducoes.Single().Texto);
                Assert.Contains(avaliacao.Etapas.Single().Questoes, x => x.Questao == questao);
                Assert.Equal("epi_pt-BR.png", questao.Traducoes.Single().Anexo);
                Assert.True(File.Exists(plataforma.CaminhoFisico($"Uploads/Survey/Questoes/{questao.Id}/epi_pt-BR.png")));
                // This lookup by file name is called before any web request is set up; the lookup
                // by question id below is called after IniciarRequisicaoWeb.
                Assert.Equal($"/Uploads/Survey/Questoes/{questao.Id}/epi_pt-BR.png", servico.ObterUrlDaImagemAnexadaPeloNome("epi_pt-BR.png", questao.Id));
                plataforma.IniciarRequisicaoWeb();
                Assert.Equal($"/Uploads/Survey/Questoes/{questao.Id}/epi_pt-BR.png", servico.ObterUrlDaImagemPorId(questao.Id));
            }
        }

        [Fact]
        public void AlteraTextoEmNovoIdiomaCategoriasAlternativasEImagem()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoQuestao>();
                var dto = NovaQuestao(plataforma, 2, "Quais EPIs?");
                // The name already ends in _en-US while the language is pt-BR, so the suffix is
                // added after it: "a_en-US_pt-BR.png".
                dto.Imagem = new KeyValuePair<string, string>(plataforma.CriarArquivoTemporario("a.png"), "a_en-US.png");
                var questao = servico.Adicionar(dto, 7);
                var alternativas = questao.MultiplaEscolha.Alternativas.ToList();

                dto.Id = questao.Id;
                // Switching the language to English makes the edit add English translations next
                // to the Portuguese ones instead of overwriting them.
                dto.Idioma.Id = plataforma.Ingles.Id;
                dto.Texto = "Which PPE?";
                dto.NivelDeDificuldade = 5;
                // Alternatives are matched by Id, so the saved ones are updated in place. The new
                // Texto becomes an English translation, while Peso and PedirJustificativa change
                // on the alternative itself.
                dto.MultiplaEscolha.Alternativas[0].Id = alternativas[0].Id;
                dto.MultiplaEscolha.Alternativas[0].Texto = "Right";
                dto.MultiplaEscolha.Alternativas[0].Peso = 4;
                dto.MultiplaEscolha.Alternativas[0].PedirJustificativa = true;
                dto.MultiplaEscolha.Alternativas[1].Id = alternativas[1].Id;
                // The new image saved in English becomes "b_en-US.png", and the folder keeps the
                // earlier image as well, so both files are listed.
                dto.Imagem = new KeyValuePair<string, string>(plataforma.CriarArquivoTemporario("b.png"), "b.png");
                servico.Alterar(dto, 7);

                var alterada = servico.ObterPorId(questao.Id);
                Assert.Equal(new[] { "Quais EPIs?", "Which PPE?" }, alterada.Traducoes.Select(x => x.Questao));
                Assert.Equal(5, alterada.NivelDeDificuldade);
                Assert.Equal(new[] { "Certa", "Right" }, alternativas[0].Traducoes.Select(x => x.Texto));
                Assert.Equal(4, alternativas[0].Peso);
                Assert.True(alternativas[0].PedirJustificativa);
                Assert.Equal(new[] { "a_en-US_pt-BR.png", "b_en-US.png" }, Directory.GetFiles(plataforma.CaminhoFisico($"Uploads/Survey/Questoes/{questao.Id}")).Select(Path.GetFileName).OrderBy(x => x));
                // The whole edit writes a single Alterar audit row.
                Assert.Equal(1, plataforma.Banco.Conjunto<RegistroAuditoria>().Count(x => x.Acao == AcoesAuditoria.Alterar));
            }
        }

        [Fact]
        public void AlteraPesosETextosDaMatrizDissertativaEMatrizDoInstrutor()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoQuestao>();
                var matriz = servico.Adicionar(NovaQuestao(plataforma, 5), 7);
                // A fresh DTO has new Guids and no ids, so the saved column, row and cell ids are
                // copied into it so that the edit targets the existing matrix.
                var dto = NovaQuestao(plataforma, 5);
                dto.Id = matriz.Id;
                var linha = matriz.MatrizOpcoes.Linhas.Single();
                dto.Matriz.Colunas[0].Id = matriz.MatrizOpcoes.Colunas.First().Id;
                dto.Matriz.Colunas[0].Texto = "Sempre";
                dto.Matriz.Colunas[1].Id = matriz.MatrizOpcoes.Colunas.Last().Id;
                dto.Matriz.Linhas[0].Id = linha.Id;
                // The first cell is replaced by one addressed by row and column ids instead of
                // ColunaGuid, carrying the new weight 9.
                dto.Matriz.Linhas[0].Celulas[0] = new QuestaoMatrizCelulaDTO { Linha = linha.Id, Coluna = linha.Celulas.First().Coluna.Id, Peso = 9 };
                servico.Alterar(dto, 7);

                var dissertativa = servico.Adicionar(NovaQuestao(plataforma, 3), 7);
                dto = NovaQuestao(plataforma, 3);
                dto.Id = dissertativa.Id;
                dto.Dissertativa.Peso = 6;
                servico.Alterar(dto, 7);

                var instrutor = servico.Adicionar(NovaQuestao(plataforma, 7), 7);
                dto = NovaQuestao(plataforma, 7);
                dto.Id = instrutor.Id;
                // In English, with the keys set to the saved quesito and escala ids, the texts
                // "Teaching" and "Great" become translations of those items rather than new ones.
                dto.Idioma.Id = plataforma.Ingles.Id;
                dto.MatrizInstrutor.Quesitos[0] = new KeyValuePair<int, string>(instrutor.MatrizInstrutor.Quesitos.Single().Quesito.Id, "Teaching");
                dto.MatrizInstrutor.Escalas[0] = new KeyValuePair<int, string>(instrutor.MatrizInstrutor.Escalas.Single().Escala.Id, "Great");
                servico.Alterar(dto, 7);

                // The assertions read the objects returned by Adicionar, so the edits are expected
                // to show up on those same instances.
                Assert.Equal("Sempre", matriz.MatrizOpcoes.Colunas.First().Traducoes.Single().Texto);
                Assert.Equal(9, linha.Celulas.First().Peso);
                Assert.Equal(6, dissertativa.Dissertativa.Peso);
                Assert.Equal(new[] { "Didática", "Teaching" }, instrutor.MatrizInstrutor.Quesitos.Single().Quesito.Traducoes.Select(x => x.Texto));
                Assert.Equal(new[] { "Ótimo", "Great" }, instrutor.MatrizInstrutor.Escalas.Single().Escala.Traducoes.Select(x => x.Texto));
            }
        }

        [Fact]
        public void QuestaoUsadaEmAvaliacao_NaoPodeSerRemovida_ELivreERemovida()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoQuestao>();
                var avaliacao = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma);
                // This question already belongs to the evaluation's stage.
                var usada = avaliacao.Etapas.Single().Questoes.Single().Questao;
                var livre = servico.Adicionar(NovaQuestao(plataforma, 8), 7);

                // A question in use raises QuestaoNaoPodeSerRemovidaException. Once the free one
                // is removed, ObterPorId throws QuestaoNaoEncontradaException instead of returning
                // null.
                Assert.Throws<QuestaoNaoPodeSerRemovidaException>(() => servico.Remover(usada.Id, 7));
                servico.Remover(livre.Id, 7);
                Assert.Throws<QuestaoNaoEncontradaException>(() => servico.ObterPorId(livre.Id));
            }
        }

        [Fact]
        public void ListaQuestoesPorPalavraChaveTipoCategoriaEPagina()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoQuestao>();
                plataforma.Resolver<IServicoQuestaoCategoria>().CadastrarAlterarQuestaoCategoria(new QuestaoCategoriaDTO { Nome = "NR", IdIdioma = plataforma.Portugues.Id }, 7);
                var dto = NovaQuestao(plataforma, 1, "Uso de capacete");
                dto.Categorias.Add(plataforma.Resolver<IServicoQuestaoCategoria>().ObterTodas().Single().Id);
                var capacete = servico.Adicionar(dto, 7);
                servico.Adicionar(NovaQuestao(plataforma, 1, "Uso de luvas"), 7);
                servico.Adicionar(NovaQuestao(plataforma, 3, "Uso de óculos"), 7);

                // "uso" matches all three texts. The MultiplaEscolha filter keeps only the two
                // type-1 questions, and the total reflects the filters.
                Assert.Equal(2, servico.ObterComPaginacao(new FiltrosListagemQuestoesDTO { PalavraChave = "uso", Tipos = { QuestaoTipo.MultiplaEscolha } }, out var total).Count());
                Assert.Equal(2, total);
                // Upper-case "USO" still matches all three questions. Page 3 of size 1 holds
                // exactly one item, and the total counts every match, not just the page.
                Assert.Single(servico.ObterComPaginacao(new FiltrosListagemQuestoesDTO { PalavraChave = "USO", RegistrosPorPagina = 1, ProximaPagina = 3 }, out total));
                Assert.Equal(3, total);
                // Only the capacete question was given the category.
                Assert.Equal(capacete.Id, servico.ObterComPaginacao(new FiltrosListagemQuestoesDTO { IdsCategorias = dto.Categorias }, out _).Single().Id);
            }
        }
    }
}
