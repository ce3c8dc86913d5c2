// Stand-in for the ixvanor platform: registers its store, repositories, services and event dispatch in the Windsor container.
using br.ixvanor.produto.core.infra.Eventos;
using br.ixvanor.produto.plataforma.Dados;
using br.ixvanor.produto.plataforma.Repositorios;
using br.ixvanor.produto.plataforma.Servicos;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

namespace br.ixvanor.produto.plataforma
{
    public class InstaladorPlataforma : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<BancoDeDados>().LifestyleSingleton(),
                Component.For<br.ixvanor.produto.core.dominio.Core.Repositorios.IUnidadeDeTrabalho>().ImplementedBy<UnidadeDeTrabalho>().LifestyleSingleton(),
                Classes.FromThisAssembly().Where(Component.IsInSameNamespaceAs<RepositorioUsuario>()).WithServiceAllInterfaces().LifestyleTransient(),
                Classes.FromThisAssembly().Where(Component.IsInSameNamespaceAs<ServicoIdioma>()).Unless(t => t.BaseType == typeof(br.ixvanor.produto.core.dominio.Core.Entidades.EntidadeBase)).WithServiceAllInterfaces().LifestyleTransient());
            DomainEvents.Container = container;
        }
    }
}
