/*
 * Registers this assembly's application services and event handlers with a Castle Windsor
 * container. Each registration uses the hybrid scope, which follows the current web request when
 * there is one and the thread otherwise.
 */
using br.ixvanor.produto.survey.aplicacao.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Servicos.Interfaces;
using br.ixvanor.produto.survey.dominio.Servicos;
using Castle.MicroKernel.Lifestyle;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

namespace br.ixvanor.produto.survey.aplicacao.Installers
{
    public class AplicacaoSurveyInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            #region Serviços
            // Picks every class in this assembly that shares ServicoAvaliacaoPesquisa's namespace
            // and exposes it under all of its interfaces, so callers can resolve it through any of
            // them.
            container.Register(
                Classes.FromThisAssembly()
                    .Where(Component.IsInSameNamespaceAs<ServicoAvaliacaoPesquisa>())
                    .WithServiceAllInterfaces()
                    .Configure(x => x.LifestyleScoped<HybridPerWebRequestPerThreadScopeAccessor>()));

            #endregion
            container.Register(Component.For<IServicoProgressoAvaliacao>().ImplementedBy<ServicoProgressoAvaliacao>().LifestyleScoped<HybridPerWebRequestPerThreadScopeAccessor>());
            // The open generic base catches every closed IEnderecadorDeEvento<T> implementation in
            // one call, and WithService.Base exposes each one under that interface closed over its
            // own T.
            container.Register(Classes.FromThisAssembly().BasedOn(typeof(core.eventos.IEnderecadorDeEvento<>)).WithService.Base().LifestyleScoped<HybridPerWebRequestPerThreadScopeAccessor>());
        }
    }
}
