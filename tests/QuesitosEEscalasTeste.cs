/*
 * Covers instructor criteria (quesitos) and scales (escalas): creating them in one language,
 * adding or replacing translations, and looking them up by id, by a list of ids, in full and by
 * text prefix.
 */
namespace br.ixvanor.produto.survey.Testes
{
    public class QuesitosEEscalasTeste
    {
        [Fact]
        public void QuesitosDoInstrutor_CadastraAlteraTraducaoEBusca()
        {
            using (var plataforma = new Plataforma())
            {
                var servico = plataforma.Resolver<IServicoQuestaoQuesito>();
                var dominio = servico.Cadastrar("Domínio do conteúdo", plataforma.Portugues.Id, 7);
                // Cadastrar is called here with the Idioma object rather than its id, so both
                // overloads are covered.
                var didatica = servico.Cadastrar("Didática", plataforma.Portugues, 7);
                servico.Alterar(dominio.Id, "Subject knowledge", plataforma.Ingles.Id, 7);
                // Editing in a language that already has text replaces that translation, so there
                // are still two: "Domínio" and "Subject knowledge".
                servico.Alterar(dominio.Id, "Domínio", plataforma.Portugues, 7);

                Assert.Equal(new[] { "Domínio", "Subject knowledge" }, servico.ObterPeloId(dominio.Id).Traducoes.Select(x => x.Texto));
                Assert.Equal(didatica.Id, servico.BuscarPorTexto("Did").Single().Id);
                // "tica" occurs inside "Didática" but finds nothing, so the search matches only
                // the start of the text.
                Assert.Empty(servico.BuscarPorTexto("tica"));
                Assert.Equal(2, servico.ObterPelosIds(new List<int> { dominio.Id, didatica.Id }).Count());
                Assert.Equal(2, servico.ObterTodos().Count());
                // An unknown id raises QuesitoInvalidoException instead of being ignored.
                Assert.Throws<QuesitoInvalidoException>(() => servico.Alterar(999, "x", plataforma.Portugues.Id, 7));
            }
        }

        [Fact]
        public void Escalas_ObtemPorIdPorIdsTodasEPorPrefixo()
        {
            using (var plataforma = new Plataforma())
            {
                var repositorio = plataforma.Resolver<IRepositorioQuestaoEscala>();
                var otimo = repositorio.Adicionar("Ótimo", plataforma.Portugues);
                var regular = repositorio.Adicionar("Regular", plataforma.Portugues);
                // Scales added straight through the repository skip Plataforma.Adicionar, so
                // AtribuirIds gives them ids before the lookups use them.
                plataforma.Banco.AtribuirIds();
                var servico = plataforma.Resolver<IServicoQuestaoEscala>();

                Assert.Equal("Ótimo", servico.ObterPeloId(otimo.Id).Traducoes.Single().Texto);
                Assert.Equal(regular.Id, servico.ObterPelosIds(new List<int> { regular.Id }).Single().Id);
                Assert.Equal(2, servico.ObterTodas().Count());
                Assert.Equal(regular.Id, servico.BuscarPorTexto("Reg").Single().Id);
            }
        }
    }
}
