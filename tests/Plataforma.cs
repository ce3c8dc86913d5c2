using System;
using System.Globalization;
using System.IO;
using System.Threading;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Infra;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.plataforma;
using br.ixvanor.produto.plataforma.Dados;
using br.ixvanor.produto.survey.aplicacao.Installers;
using br.ixvanor.produto.survey.infra.Installers;
using Castle.Windsor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace br.ixvanor.produto.survey.Testes
{
    public class Plataforma : IDisposable
    {
        public Plataforma()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
            Pasta = Path.Combine(Path.GetTempPath(), "survey-testes", Guid.NewGuid().ToString("N"));
            Configuracoes.DiretorioFisicoDaAplicacao = Path.Combine(Pasta, "app");
            Configuracoes.DiretorioBlobAzure = Path.Combine(Pasta, "blob");
            Container = new WindsorContainer();
            Container.Install(new InstaladorPlataforma(), new InfraSurveyInstaller(), new AplicacaoSurveyInstaller());
            Banco = Container.Resolve<BancoDeDados>();
            Portugues = Adicionar(new Idioma { Sigla = "pt-BR", Nome = "Português" });
            Ingles = Adicionar(new Idioma { Sigla = "en-US", Nome = "English" });
            Usuario = Adicionar(new Usuario { Nome = "Ana Souza", Email = "ana@empresa.com", IdEmpresa = 1 });
        }

        public string Pasta { get; }
        public WindsorContainer Container { get; }
        public BancoDeDados Banco { get; }
        public Idioma Portugues { get; }
        public Idioma Ingles { get; }
        public Usuario Usuario { get; }

        public T Resolver<T>() => Container.Resolve<T>();

        public T Adicionar<T>(T entidade)
        {
            Banco.Adicionar(entidade);
            Resolver<IUnidadeDeTrabalho>().Salvar();
            return entidade;
        }

        public void Dispose()
        {
            Container.Dispose();
            if (Directory.Exists(Pasta)) Directory.Delete(Pasta, true);
        }
    }
}
