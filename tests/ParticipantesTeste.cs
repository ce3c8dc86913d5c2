/*
 * Checks how users are linked to and unlinked from an evaluation through
 * IServicoAvaliacaoPesquisa, and how the linked and available user lists are reported. Each test
 * builds a fresh Plataforma and creates an evaluation with one stage through
 * AvaliacoesTeste.NovaAvaliacaoComEtapa. It then drives the service and asserts on what the
 * service returns, on the events the Plataforma captured and on rows in its BancoDeDados.
 */
namespace br.ixvanor.produto.survey.Testes
{
    public class ParticipantesTeste
    {
        [Fact]
        public void AdicionaUsuariosComRespostaPendenteSemDuplicar_ERemoveComAsRespostas()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var bruno = plataforma.Adicionar(new Usuario { Nome = "Bruno" });
                var avaliacao = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma);
                var ids = new List<int> { plataforma.Usuario.Id, bruno.Id };
                servico.AdicionarUsuarios(avaliacao.Id, ids, 7);
                // The same two ids are added a second time. Answers, linked users and consolidated
                // rows still count 2 afterwards, so a user who is already linked is not added
                // again.
                servico.AdicionarUsuarios(avaliacao.Id, ids, 7);

                var respostas = servico.ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(avaliacao.Id).ToList();
                Assert.Equal(2, respostas.Count);
                // Each answer created by linking starts as Ainiciar, with a Usuario context whose
                // Id is that answer's own user.
                Assert.All(respostas, x => Assert.Equal((AvaliacaoPesquisaRespostaStatus.Ainiciar, AvaliacaoPesquisaContextoTipo.Usuario, x.Usuario.Id), (x.Status, x.Contexto.Tipo, x.Contexto.Id)));
                Assert.Equal(2, avaliacao.Usuarios.Count());
                Assert.Equal(2, plataforma.EventosDo<UsuariosAdicionadosNaAvaliacaoOuPesquisa>().Count());
                // One AvalPesqRespostaConsolidada row per linked user exists as soon as users are
                // added, before anyone starts answering.
                Assert.Equal(2, plataforma.Banco.Conjunto<AvalPesqRespostaConsolidada>().Count());

                // Unlinking Bruno must also remove his answer and his consolidated row, not only
                // the link, as the three Single checks below require.
                servico.RemoverUsuarios(avaliacao.Id, new List<int> { bruno.Id }, 7);

                Assert.Equal(plataforma.Usuario.Id, avaliacao.Usuarios.Single().Id);
                Assert.Equal(plataforma.Usuario.Id, servico.ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(avaliacao.Id).Single().Usuario.Id);
                Assert.Single(plataforma.Banco.Conjunto<AvalPesqRespostaConsolidada>());
                // The removal event carries only the ids that were removed.
                Assert.Equal(new[] { bruno.Id }, plataforma.EventosDo<UsuariosRemovidosDaAvaliacaoOuPesquisa>().Single().IdsUsuarios);
                // Audit rows for AvaliacoesPesquisas are read in insertion order: two Incluir
                // entries from the adds, then one Remover.
                Assert.Equal(new[] { AcoesAuditoria.Incluir, AcoesAuditoria.Incluir, AcoesAuditoria.Remover }, plataforma.Banco.Conjunto<RegistroAuditoria>().Where(x => x.TipoConteudo == TipoConteudoAuditado.AvaliacoesPesquisas).Select(x => x.Acao).ToArray());
            }
        }

        [Fact]
        public void ListaVinculadosComAcertosEStatus_EDisponiveisPorFiltros()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisa>();
                var vendas = plataforma.Adicionar(new Departamento { Nome = "Vendas" });
                var gerente = plataforma.Adicionar(new Cargo { Nome = "Gerente" });
                var bruno = plataforma.Adicionar(new Usuario { Nome = "Bruno", IdEmpresa = 1, Posicao = new Posicao { Cargo = gerente, Departamento = vendas } });
                plataforma.Adicionar(new Usuario { Nome = "Bruna", IdEmpresa = 1 });
                plataforma.Adicionar(new Usuario { Nome = "Bruno de outra empresa", IdEmpresa = 2, Posicao = new Posicao { Cargo = gerente } });
                var avaliacao = AvaliacoesTeste.NovaAvaliacaoComEtapa(plataforma);
                servico.AdicionarUsuarios(avaliacao.Id, new List<int> { bruno.Id, plataforma.Usuario.Id }, 7);
                // Bruno starts a second, PesquisaAvulsa answer as admin, whose context id is the
                // evaluation id. He already has a Usuario answer from the link.
                servico.IniciarAvaliacaoPesquisa(avaliacao.Id, avaliacao.Id, AvaliacaoPesquisaContextoTipo.PesquisaAvulsa, null, null, bruno.Id, null, visaoAdmin: true);
                // The answer is picked by context type because Bruno now has two answers for this
                // evaluation.
                var resposta = servico.ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(avaliacao.Id).Single(x => x.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.PesquisaAvulsa);
                var questao = avaliacao.Etapas.Single().Questoes.Single().Questao;
                // The first alternative counts as correct, which gives QuestoesCorretas 1 on
                // Bruno's row below.
                servico.ResponderQuestaoMultiplaEscolha(resposta.Id, questao.Id, questao.MultiplaEscolha.Alternativas.First().Id, null, true);
                // Closing the only stage finishes the answer, which shows as Concluida with a
                // DataFinalizacao in the listing.
                servico.EncerrarEtapaAtual(resposta.Id);

                // The list has one row per linked user, not per answer: total is 2 even though
                // Bruno has two answers. The Aline check at the end shows that rows are ordered by
                // name.
                var vinculados = servico.ObterUsuariosVinculadosComPaginacao(avaliacao.Id, 1, 10, out var total);
                Assert.Equal(2, total);
                Assert.Equal(new[] { "Ana Souza", "Bruno" }, vinculados.Select(x => x.Nome));
                // Ana Souza only has the untouched answer from linking, so she is Ainiciar with
                // zero correct answers.
                Assert.Equal((AvaliacaoPesquisaRespostaStatus.Ainiciar, 0), (vinculados[0].Status, vinculados[0].QuestoesCorretas));
                // Bruno's row reports his finished answer, with Cargo and Departamento taken from
                // his Posicao.
                Assert.Equal((AvaliacaoPesquisaRespostaStatus.Concluida, 1, 0, "Gerente", "Vendas"), (vinculados[1].Status, vinculados[1].QuestoesCorretas, vinculados[1].QuestoesErradas, vinculados[1].Cargo.Nome, vinculados[1].Departamento.Nome));
                Assert.NotNull(vinculados[1].DataFinalizacao);

                // The keyword "  brun " is padded and lower-case, yet it matches "Bruna". Bruno is
                // left out because he is already linked, and "Bruno de outra empresa" is left out
                // by IdEmpresa 2, which leaves only Bruna.
                var disponiveis = servico.ObterUsuariosDisponiveis(7, avaliacao.Id, new FiltroPesquisaUsuarioDTO { PalavraChave = "  brun ", IdEmpresa = 1 });
                Assert.Equal(new[] { "Bruna" }, disponiveis.Itens.Select(x => x.Nome));
                // The only Gerente in empresa 1 is Bruno, who is already linked, so filtering by
                // that cargo gives nothing.
                Assert.Empty(servico.ObterUsuariosDisponiveis(7, avaliacao.Id, new FiltroPesquisaUsuarioDTO { IdEmpresa = 1, CargosFiltro = new List<int> { gerente.Id } }).Itens);
                servico.AdicionarUsuarios(avaliacao.Id, new List<int> { plataforma.Adicionar(new Usuario { Nome = "Aline" }).Id }, 7);
                // Aline sorts before "Ana Souza" and "Bruno", so a page of size 1 holds only her.
                Assert.Equal("Aline", servico.ObterUsuariosVinculadosComPaginacao(avaliacao.Id, 1, 1, out total).Single().Nome);
            }
        }
    }
}
