/*
 * Builds an isolated environment for each test. It creates a Windsor container from the product
 * installers, a temporary folder of its own for the app and blob directories, a list that collects
 * every dispatched event, and seeded pt-BR and en-US languages plus the user "Ana Souza".
 * Disposing it clears HttpContext.Current, disposes the container and deletes the folder. Parallel
 * test runs are disabled because the Configuracoes directories and HttpContext.Current are static
 * state that each Plataforma overwrites.
 */
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace br.ixvanor.produto.survey.Testes
{
    public class Plataforma : IDisposable
    {
        public Plataforma()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
            // A new Guid folder under the temp path keeps the files of one test apart from those
            // of any other.
            Pasta = Path.Combine(Path.GetTempPath(), "survey-testes", Guid.NewGuid().ToString("N"));
            Configuracoes.DiretorioFisicoDaAplicacao = Path.Combine(Pasta, "app");
            Configuracoes.DiretorioBlobAzure = Path.Combine(Pasta, "blob");
            Container = new WindsorContainer();
            Container.Install(new InstaladorPlataforma(), new InfraSurveyInstaller(), new AplicacaoSurveyInstaller());
            // The open generic RegistradorDeEventos makes every resolved IEnderecadorDeEvento<T>
            // append to Eventos. Plataforma is registered as an instance so the registrar's
            // constructor can receive this object.
            Container.Register(Component.For<Plataforma>().Instance(this), Component.For(typeof(IEnderecadorDeEvento<>)).ImplementedBy(typeof(RegistradorDeEventos<>)));
            Banco = Container.Resolve<BancoDeDados>();
            Portugues = Adicionar(new Idioma { Sigla = "pt-BR", Nome = "Português" });
            Ingles = Adicionar(new Idioma { Sigla = "en-US", Nome = "English" });
            // Seeded last and exposed as Usuario, it is the default acting and answering user in
            // the tests.
            Usuario = Adicionar(new Usuario { Nome = "Ana Souza", Email = "ana@empresa.com", IdEmpresa = 1 });
        }

        public string Pasta { get; }
        public WindsorContainer Container { get; }
        public BancoDeDados Banco { get; }
        public Idioma Portugues { get; }
        public Idioma Ingles { get; }
        public Usuario Usuario { get; }

        public List<object> Eventos { get; } = new List<object>();

        public IEnumerable<T> EventosDo<T>() => Eventos.OfType<T>();

        public T Resolver<T>() => Container.Resolve<T>();

        /// <summary>
        /// Writes a file whose content is its own name under Uploads/Temp/Survey and returns the
        /// matching "~/" virtual path, which tests pass as an image source.
        /// </summary>
        public string CriarArquivoTemporario(string nome)
        {
            var caminho = Path.Combine(Configuracoes.DiretorioFisicoDaAplicacao, "Uploads", "Temp", "Survey", nome);
            Directory.CreateDirectory(Path.GetDirectoryName(caminho));
            File.WriteAllText(caminho, nome);
            return "~/Uploads/Temp/Survey/" + nome;
        }

        /// <summary>
        /// For example, "~/Uploads/x.png" loses its leading '~' and '/' and maps to
        /// Pasta/app/Uploads/x.png.
        /// </summary>
        public string CaminhoFisico(string caminhoVirtual) => Path.Combine(Configuracoes.DiretorioFisicoDaAplicacao, caminhoVirtual.TrimStart('~', '/'));

        /// <summary>
        /// Sets the AppDomain keys that HttpRuntime reads for the virtual and physical application
        /// paths, then installs an HttpContext whose requests map paths through CaminhoFisico.
        /// </summary>
        public void IniciarRequisicaoWeb()
        {
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", Configuracoes.DiretorioFisicoDaAplicacao);
            HttpContext.Current = new HttpContext(new RequisicaoWeb(this));
        }

        /// <summary>
        /// Saves through the container's IUnidadeDeTrabalho right away, so callers can read the
        /// entity's Id as soon as this returns.
        /// </summary>
        public T Adicionar<T>(T entidade)
        {
            Banco.Adicionar(entidade);
            Resolver<IUnidadeDeTrabalho>().Salvar();
            return entidade;
        }

        public void Dispose()
        {
            HttpContext.Current = null;
            Container.Dispose();
            if (Directory.Exists(Pasta)) Directory.Delete(Pasta, true);
        }
    }

    public class RegistradorDeEventos<T> : IEnderecadorDeEvento<T>
    {
        private readonly Plataforma _plataforma;

        public RegistradorDeEventos(Plataforma plataforma)
        {
            _plataforma = plataforma;
        }

        /// <summary>
        /// Events are stored in the order they are dispatched, and EventosDo filters this list by
        /// type.
        /// </summary>
        public void Enderecar(T evento) => _plataforma.Eventos.Add(evento);
    }

    public class RequisicaoWeb : SimpleWorkerRequest
    {
        private readonly Plataforma _plataforma;

        public RequisicaoWeb(Plataforma plataforma) : base("/", Configuracoes.DiretorioFisicoDaAplicacao, "default.aspx", "", new StringWriter())
        {
            _plataforma = plataforma;
        }

        /// <summary>
        /// Routes the request's path mapping into the temporary app folder instead of a real site.
        /// </summary>
        public override string MapPath(string path) => _plataforma.CaminhoFisico(path);
    }
}
