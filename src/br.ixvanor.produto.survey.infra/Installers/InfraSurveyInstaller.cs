/*
 * Registers each class in this assembly sharing RepositorioAvaliacaoPesquisa's namespace with the
 * Windsor container, resolvable through any interface it implements.
 */
using br.ixvanor.produto.survey.infra.Repositorios;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

namespace br.ixvanor.produto.survey.infra.Installers
{
    public class InfraSurveyInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Transient lifestyle means every resolve creates a new instance rather than reusing
            // one.
            container.Register(
                Classes.FromThisAssembly()
                    .Where(Component.IsInSameNamespaceAs<RepositorioAvaliacaoPesquisa>())
                    .WithServiceAllInterfaces()
                    .LifestyleTransient());
        }
    }
}
