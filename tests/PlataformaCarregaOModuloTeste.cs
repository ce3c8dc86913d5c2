/*
 * Checks that a fresh Plataforma's container resolves each listed Survey service interface, and
 * that the product service reports itself as installed.
 */
namespace br.ixvanor.produto.survey.Testes
{
    public class PlataformaCarregaOModuloTeste
    {
        [Fact]
        public void OContainerResolveTodosOsServicosDoSurvey()
        {
            using (var plataforma = new Plataforma())
            {
                var servicos = new[]
                {
                    typeof(IServicoAvaliacaoPesquisa), typeof(IServicoQuestao), typeof(IServicoQuestaoCategoria), typeof(IServicoQuestaoQuesito),
                    typeof(IServicoQuestaoEscala), typeof(IServicoAvaliacaoPesquisaCategoria), typeof(IServicoAvalPesqRespostaConsolidada),
                    typeof(IServicoInformacoesSurvey), typeof(IServicoQuizUsuario), typeof(IServicoSurvey), typeof(IServicoProduto),
                    typeof(IServicoAvaliacaoPesquisaResposta), typeof(IServicoComunicadosSurvey), typeof(IServicoCursoAvaliacaoPesquisa),
                    typeof(IServicoImagemAvaliacao), typeof(IServicoTurmaAvaliacaoPesquisaResposta), typeof(IServicoProgressoAvaliacao)
                };

                // Each type is resolved in turn, so a single missing registration fails the whole
                // test.
                foreach (var servico in servicos)
                    Assert.NotNull(plataforma.Container.Resolve(servico));
                Assert.True(plataforma.Resolver<IServicoProduto>().EstaInstalado());
            }
        }
    }
}
