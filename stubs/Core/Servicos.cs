// Stand-in for the ixvanor platform: the contracts of its core services, repositories, unit of work, settings and events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using Castle.Windsor;

namespace br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces
{
    public interface ITraducao { IIdioma Idioma { get; } }
}

namespace br.ixvanor.produto.core.dominio.Core.Repositorios
{
    public interface IUnidadeDeTrabalho
    {
        bool ASessaoEstaAberta { get; }
        bool ATransacaoEstaAtiva { get; }
        void Inicializar();
        void Salvar();
    }

    public interface IRepositorio<T> where T : class, IEntidadeBase
    {
        T ObterPorId(int id);
        IEnumerable<T> ObterTodos();
        IQueryable<T> ObterTodosLazy();
        IEnumerable<T> ObterTodosOnde(Expression<Func<T, bool>> filtro);
        IQueryable<T> ObterTodosOndeLazy(Expression<Func<T, bool>> filtro);
        bool Any(Expression<Func<T, bool>> filtro);
        void Adicionar(T entidade);
        void Alterar(T entidade);
        void Remover(T entidade);
    }

    public interface IRepositorioUsuario : IRepositorio<Usuario>
    {
        IPagina<IUsuario> ObterUsuariosPaginado(FiltrosUsuariosDTO filtros, List<int> idsUsuariosExcluidos);
    }

    public interface IRepositorioPessoa : IRepositorio<Pessoa> { }
    public interface IRepositorioCompetencia : IRepositorio<Competencia> { }
    public interface IRepositorioCargoCompetenciaNivel : IRepositorio<CargoCompetenciaNivel> { }
    public interface IRepositorioConfiguracoesHome : IRepositorio<ConfiguracoesHome> { }
    public interface IRepositorioPublicoAlvo : IRepositorio<PublicoAlvo> { }
}

namespace br.ixvanor.produto.core.dominio.Core.Entidades
{
    public class PublicoAlvo : EntidadeBase
    {
        public string Nome { get; set; }
        public List<Usuario> Usuarios { get; set; } = new List<Usuario>();
    }

    public class ConfiguracoesHome : EntidadeBase
    {
        public PublicoAlvo PublicoAlvo { get; set; }
        public List<int> IdsQuizzes { get; set; } = new List<int>();
    }
}

namespace br.ixvanor.produto.core.dominio.Core.Servicos
{
    public interface IServicoIdioma
    {
        IIdioma ObterPorId(int id);
        IIdioma ObterIdiomaCorrente();
    }

    public interface IServicoAuditoriaSistema
    {
        void RegistrarAuditoria(ModuloSistema modulo, TipoConteudoAuditado tipoConteudo, int idConteudo, AcoesAuditoria acao, int idUsuario, string descricao = "", bool salvar = true);
    }

    public interface IServicoUsuario
    {
        IUsuario ObterPorId(int id);
        IUsuario ObterUsuarioAnonimo();
    }

    public interface IServicoCompetencia
    {
        IEnumerable<ICompetencia> ObterPelosIdsDosIndicadores(IEnumerable<int> idsIndicadores);
    }

    public interface IServicoImagem
    {
        string ObterCaminhoFisicoDaImagem(string caminho);
        void MoverImagemTemporaria(string caminhoTemporario, string caminhoDefinitivo);
        void MoverImagemTemporaria(string caminhoTemporario, string caminhoDefinitivo, int id, string sulfixo);
        string ObterUrlRelativaDaImagem(string caminho, string sulfixo);
        IEnumerable<string> ObterTodosArquivosDeUmDiretorio(string diretorio, string padrao, SearchOption opcao);
    }

    public interface IServicoHistorico
    {
        void AdicionarAcaoNoHistoricoQuiz(int idUsuario, int idUsuarioResponsavel, AcoesHistorico acao, int idConteudo, decimal pontos);
    }

    public interface IServicoUsuarioConta
    {
        void AdicionarMovimentacaoAContaDoUsuarioSemSalvar(UsuarioContaAdicionarMovimentacaoDTO movimentacao);
    }

    public interface IServicoMoedaCustoGanho
    {
        void ConfigurarGanhos(IConteudoComGanhos conteudo, params MoedaValorDTO[] ganhos);
    }

    public interface IServicoTemaLayout
    {
        string ObterNomeDoTema(int idTemaLayout);
    }

    public interface IServicoUploadArquivo
    {
        byte[] Base64ParaBytes(string base64);
    }

    public class ArquivoBlob
    {
        public string NomeDoArquivo { get; set; }
    }

    public interface IServicoAzureBlob
    {
        ArquivoBlob SalvarArquivoBlobAzure(byte[] conteudo, string extensao);
        bool DeleteArquivoBlobAzure(string nomeDoArquivo);
    }

    public interface IServicoProduto
    {
        bool EstaInstalado();
    }

    public static class TraducaoExtensions
    {
        public static T ObterTraducaoNoIdiomaCorrente<T>(this IEnumerable<T> traducoes, IServicoIdioma servicoIdioma) where T : ITraducao
        {
            var idIdioma = servicoIdioma.ObterIdiomaCorrente()?.Id;
            return traducoes.Where(x => x.Idioma != null && x.Idioma.Id == idIdioma).DefaultIfEmpty(traducoes.FirstOrDefault()).First();
        }
    }
}

namespace br.ixvanor.produto.core.dominio.Core.Infra
{
    public static class Configuracoes
    {
        public static string DiretorioFisicoDaAplicacao { get; set; } = Path.Combine(Path.GetTempPath(), "ixvanor");
        public static string DiretorioBlobAzure { get; set; } = Path.Combine(Path.GetTempPath(), "ixvanor-blob");
        public static string ChaveDeCriptografia { get; set; } = "ixvanor";
        public static string DiretorioUploadTempSurvey { get; set; } = "~/Uploads/Temp/Survey/";
        public static string DiretorioUploadAvaliacao { get; set; } = "~/Uploads/Survey/Avaliacoes/";
        public static string DiretorioUploadImagemQuestaoSurvey { get; set; } = "~/Uploads/Survey/Questoes/";
        public static string DiretorioTemplatesEmailSurvey { get; set; } = "~/Templates/Email/Survey/";
        public static string ImagemPadraoDeAvaliacao { get; set; } = "/Content/img/avaliacao-padrao.png";
        public static string SurveyUserUrlBase { get; set; } = "https://survey.ixvanor.local";
    }

    public interface ICriptografia
    {
        string Criptografar(int valor);
    }
}

namespace br.ixvanor.produto.core.eventos
{
    public interface IEnderecadorDeEvento<T>
    {
        void Enderecar(T evento);
    }
}

namespace br.ixvanor.produto.core.infra.Eventos
{
    public static class DomainEvents
    {
        public static IWindsorContainer Container { get; set; }

        public static void Raise<T>(T evento) => Raise(evento, false);

        public static void Raise<T>(T evento, bool integracao)
        {
            if (Container == null) return;
            foreach (var enderecador in Container.ResolveAll<core.eventos.IEnderecadorDeEvento<T>>())
            {
                enderecador.Enderecar(evento);
                Container.Release(enderecador);
            }
        }
    }
}

namespace br.ixvanor.produto.core.infra.Search.Filter
{
    public interface ISearchOperation
    {
        string Apply(string termo);
    }
}

namespace br.ixvanor.produto.core.infra.Servicos
{
    public static class ServicoDeTratamentoDosLinksEnviadosNosEmails
    {
        public static string TratarUrl(string url) => new Uri(url.Trim()).AbsoluteUri;
    }
}

namespace br.ixvanor.produto.core.aplicacao.Servicos.PortalHCM
{
    public abstract class ServicoComunicadoBase
    {
        public abstract string Diretorio { get; }
    }
}
