/*
 * These tests cover question categories and assessment categories. Saving a DTO without Id creates
 * a category, while saving one with an existing Id and another language adds a translation.
 * Categories can be searched by a name fragment, paged, and deleted with audit rows. A name that
 * differs from an existing one only in letter case is rejected with CategoriaJaExisteException. A
 * category still referenced by a question or an assessment cannot be deleted and raises
 * ClienteException.
 */
namespace br.ixvanor.produto.survey.Testes
{
    public class CategoriasTeste
    {
        [Fact]
        public void CategoriasDeQuestao_CriaTraduzListaPaginadoEExclui_ComAuditoria()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoQuestaoCategoria>();
                servico.CadastrarAlterarQuestaoCategoria(new QuestaoCategoriaDTO { Nome = "Segurança", IdIdioma = plataforma.Portugues.Id }, 7);
                servico.CadastrarAlterarQuestaoCategoria(new QuestaoCategoriaDTO { Nome = "Atendimento", IdIdioma = plataforma.Portugues.Id }, 7);
                // "SEGUR" finds "Segurança", so the name search is case-insensitive and matches a
                // fragment of the name.
                var seguranca = servico.ObterTodosPorNome("SEGUR").Single();
                // Passing the existing Id with the English language adds a translation, as the
                // next assertion shows with both names.
                servico.CadastrarAlterarQuestaoCategoria(new QuestaoCategoriaDTO { Id = seguranca.Id, Nome = "Safety", IdIdioma = plataforma.Ingles.Id }, 7);

                Assert.Equal(new[] { "Segurança", "Safety" }, servico.ObterPorId(seguranca.Id).Traducoes.Select(x => x.Nome));
                // An empty fragment returns every category.
                Assert.Equal(2, servico.ObterTodosPorNome("").Count());
                Assert.Single(servico.ObterPelosIds(new List<int> { seguranca.Id }));
                // With page 1 and size 1, total still counts both categories. The single item is
                // "Atendimento" even though "Segurança" was created first, so the listing is not
                // in insertion order.
                var pagina = servico.ObterPorFiltrosComPaginacao(null, 1, 1, out var total);
                Assert.Equal(2, total);
                Assert.Equal("Atendimento", pagina.Single().Traducoes.First().Nome);

                servico.ExcluirQuestaoCategoria(seguranca.Id, 7);
                Assert.Single(servico.ObterTodas());
                var auditorias = plataforma.Banco.Conjunto<RegistroAuditoria>().Where(x => x.TipoConteudo == TipoConteudoAuditado.QuestaoCategoria).Select(x => x.Acao).ToArray();
                // The two creations each log Gravar, the translation logs Alterar and the deletion
                // logs Excluir.
                Assert.Equal(new[] { AcoesAuditoria.Gravar, AcoesAuditoria.Gravar, AcoesAuditoria.Alterar, AcoesAuditoria.Excluir }, auditorias);
            }
        }

        [Fact]
        public void CategoriaDeQuestao_ComNomeJaExistenteEmOutraCaixa_EhRecusada()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoQuestaoCategoria>();
                servico.CadastrarAlterarQuestaoCategoria(new QuestaoCategoriaDTO { Nome = "Segurança", IdIdioma = plataforma.Portugues.Id }, 7);

                // Only the letter case differs from the existing name, and the save is still
                // refused.
                Assert.Throws<CategoriaJaExisteException>(() => servico.CadastrarAlterarQuestaoCategoria(new QuestaoCategoriaDTO { Nome = "SEGURANÇA", IdIdioma = plataforma.Portugues.Id }, 7));
            }
        }

        [Fact]
        public void CategoriaDeQuestao_EmUsoPorUmaQuestao_NaoPodeSerExcluida()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoQuestaoCategoria>();
                servico.CadastrarAlterarQuestaoCategoria(new QuestaoCategoriaDTO { Nome = "Segurança", IdIdioma = plataforma.Portugues.Id }, 7);
                var categoria = servico.ObterTodas().Single();
                // The question is stored directly through the platform, so the category becomes in
                // use without going through the question service.
                plataforma.Adicionar(new Questao(GeneroQuestao.Aberta, "Descreva", plataforma.Portugues, new List<IQuestaoCategoria> { categoria }, true, null, null, null));

                // The failed deletion leaves the category in place.
                Assert.Throws<ClienteException>(() => servico.ExcluirQuestaoCategoria(categoria.Id, 7));
                Assert.Single(servico.ObterTodas());
            }
        }

        [Fact]
        public void CategoriasDeAvaliacao_CriaTraduzListaEExclui_SoQuandoNenhumaAvaliacaoUsa()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoAvaliacaoPesquisaCategoria>();
                servico.CadastrarAlterarAvaliacaoPesquisaCategoria(new AvaliacaoPesquisaCategoriaDTO { Nome = "Clima", IdIdioma = plataforma.Portugues.Id }, 7);
                servico.CadastrarAlterarAvaliacaoPesquisaCategoria(new AvaliacaoPesquisaCategoriaDTO { Nome = "Onboarding", IdIdioma = plataforma.Portugues.Id }, 7);
                // Lowercase and mid-word fragments ("clim", "board") both match, so the search is
                // case-insensitive and matches inside names.
                var clima = servico.ObterTodosPorNome("clim").Single();
                var onboarding = servico.ObterTodosPorNome("board").Single();
                servico.CadastrarAlterarAvaliacaoPesquisaCategoria(new AvaliacaoPesquisaCategoriaDTO { Id = clima.Id, Nome = "Climate", IdIdioma = plataforma.Ingles.Id }, 7);
                // Attaching "Onboarding" to an assessment is what makes its deletion fail below.
                plataforma.Adicionar(new AvaliacaoPesquisa("Pulso", "", "", plataforma.Portugues, AvaliacaoPesquisaTipo.Pesquisa, new[] { onboarding }, PublicacaoStatus.Publicado, null, null));

                Assert.Equal(new[] { "Clima", "Climate" }, servico.ObterPorId(clima.Id).Traducoes.Select(x => x.Nome));
                Assert.Throws<CategoriaJaExisteException>(() => servico.CadastrarAlterarAvaliacaoPesquisaCategoria(new AvaliacaoPesquisaCategoriaDTO { Nome = "clima", IdIdioma = plataforma.Portugues.Id }, 7));
                Assert.Throws<ClienteException>(() => servico.ExcluirAvaliacaoPesquisaCategoria(onboarding.Id, 7));
                servico.ExcluirAvaliacaoPesquisaCategoria(clima.Id, 7);

                var pagina = servico.ObterPorFiltrosComPaginacao("", 1, 10, out var total);
                Assert.Equal(1, total);
                Assert.Equal(onboarding.Id, pagina.Single().Id);
                // The four rows are two creations, one translation and one deletion. The rejected
                // duplicate and the refused deletion therefore add no audit row.
                Assert.Equal(4, plataforma.Banco.Conjunto<RegistroAuditoria>().Count(x => x.TipoConteudo == TipoConteudoAuditado.CategoriaCyclo));
            }
        }
    }
}
