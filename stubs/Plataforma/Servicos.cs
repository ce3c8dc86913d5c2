// Stand-in for the ixvanor platform: its core and LMS services (languages, users, audit, history, coins, images, uploads, blobs, encryption, search terms, trails, students).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.Infra;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades;
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Enumerators;
using br.ixvanor.produto.core.infra.Search.Filter;
using br.ixvanor.produto.lms.dominio.Servicos;
using br.ixvanor.produto.plataforma.Dados;

namespace br.ixvanor.produto.plataforma.Servicos
{
    public class RegistroAuditoria : EntidadeBase
    {
        public ModuloSistema Modulo { get; set; }
        public TipoConteudoAuditado TipoConteudo { get; set; }
        public int IdConteudo { get; set; }
        public AcoesAuditoria Acao { get; set; }
        public int IdUsuario { get; set; }
        public string Descricao { get; set; }
        public DateTime Data { get; set; }
    }

    public class AcaoHistorico : EntidadeBase
    {
        public int IdUsuario { get; set; }
        public int IdUsuarioResponsavel { get; set; }
        public AcoesHistorico Acao { get; set; }
        public int IdConteudo { get; set; }
        public decimal Pontos { get; set; }
        public DateTime Data { get; set; }
    }

    public class UsuarioContaMovimentacao : EntidadeBase
    {
        public UsuarioContaAdicionarMovimentacaoDTO Movimentacao { get; set; }
        public DateTime Data { get; set; }
    }

    public class TemaLayout : EntidadeBase
    {
        public string Nome { get; set; }
    }

    public class ServicoIdioma : IServicoIdioma
    {
        private readonly BancoDeDados _bancoDeDados;
        public ServicoIdioma(BancoDeDados bancoDeDados) { _bancoDeDados = bancoDeDados; }

        public IIdioma ObterPorId(int id) => _bancoDeDados.Conjunto<Idioma>().FirstOrDefault(x => x.Id == id);

        public IIdioma ObterIdiomaCorrente()
        {
            var idiomas = _bancoDeDados.Conjunto<Idioma>().ToList();
            return idiomas.FirstOrDefault(x => string.Equals(x.Sigla, CultureInfo.CurrentUICulture.Name, StringComparison.OrdinalIgnoreCase)) ?? idiomas.FirstOrDefault();
        }
    }

    public class ServicoAuditoriaSistema : IServicoAuditoriaSistema
    {
        private readonly BancoDeDados _bancoDeDados;
        public ServicoAuditoriaSistema(BancoDeDados bancoDeDados) { _bancoDeDados = bancoDeDados; }

        public void RegistrarAuditoria(ModuloSistema modulo, TipoConteudoAuditado tipoConteudo, int idConteudo, AcoesAuditoria acao, int idUsuario, string descricao = "", bool salvar = true)
        {
            _bancoDeDados.Adicionar(new RegistroAuditoria { Modulo = modulo, TipoConteudo = tipoConteudo, IdConteudo = idConteudo, Acao = acao, IdUsuario = idUsuario, Descricao = descricao, Data = DateTime.Now });
            if (salvar) _bancoDeDados.AtribuirIds();
        }
    }

    public class ServicoUsuario : IServicoUsuario
    {
        private readonly BancoDeDados _bancoDeDados;
        public ServicoUsuario(BancoDeDados bancoDeDados) { _bancoDeDados = bancoDeDados; }

        public IUsuario ObterPorId(int id) => _bancoDeDados.Conjunto<Usuario>().FirstOrDefault(x => x.Id == id);

        public IUsuario ObterUsuarioAnonimo()
        {
            var anonimo = ObterPorId((int)UsuariosId.UsuarioAnonimo);
            if (anonimo != null) return anonimo;
            var novo = new Usuario { Id = (int)UsuariosId.UsuarioAnonimo, Nome = "Anônimo" };
            _bancoDeDados.Adicionar(novo);
            return novo;
        }
    }

    public class ServicoCompetencia : IServicoCompetencia
    {
        private readonly BancoDeDados _bancoDeDados;
        public ServicoCompetencia(BancoDeDados bancoDeDados) { _bancoDeDados = bancoDeDados; }

        public IEnumerable<ICompetencia> ObterPelosIdsDosIndicadores(IEnumerable<int> idsIndicadores) =>
            _bancoDeDados.Conjunto<Competencia>().Where(x => x.Indicadores.Any(i => idsIndicadores.Contains(i.Id))).ToList();
    }

    public class ServicoImagem : IServicoImagem
    {
        public string ObterCaminhoFisicoDaImagem(string caminho) =>
            Path.Combine(Configuracoes.DiretorioFisicoDaAplicacao, caminho.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar));

        public void MoverImagemTemporaria(string caminhoTemporario, string caminhoDefinitivo)
        {
            var destino = ObterCaminhoFisicoDaImagem(caminhoDefinitivo);
            Directory.CreateDirectory(Path.GetDirectoryName(destino));
            if (File.Exists(destino)) File.Delete(destino);
            File.Move(ObterCaminhoFisicoDaImagem(caminhoTemporario), destino);
        }

        public void MoverImagemTemporaria(string caminhoTemporario, string caminhoDefinitivo, int id, string sulfixo)
        {
            var padrao = string.IsNullOrEmpty(sulfixo) ? $"{id}.*" : $"{id}-{sulfixo}.*";
            foreach (var anterior in ObterTodosArquivosDeUmDiretorio(Path.GetDirectoryName(caminhoDefinitivo), padrao, SearchOption.TopDirectoryOnly))
                File.Delete(anterior);
            MoverImagemTemporaria(caminhoTemporario, caminhoDefinitivo);
        }

        public string ObterUrlRelativaDaImagem(string caminho, string sulfixo)
        {
            var url = caminho.TrimStart('~');
            return string.IsNullOrEmpty(sulfixo) ? url : $"{url.Substring(0, url.Length - Path.GetExtension(url).Length)}-{sulfixo}{Path.GetExtension(url)}";
        }

        public IEnumerable<string> ObterTodosArquivosDeUmDiretorio(string diretorio, string padrao, SearchOption opcao)
        {
            var fisico = ObterCaminhoFisicoDaImagem(diretorio);
            return Directory.Exists(fisico) ? Directory.GetFiles(fisico, padrao, opcao) : new string[0];
        }
    }

    public class ServicoHistorico : IServicoHistorico
    {
        private readonly BancoDeDados _bancoDeDados;
        public ServicoHistorico(BancoDeDados bancoDeDados) { _bancoDeDados = bancoDeDados; }

        public void AdicionarAcaoNoHistoricoQuiz(int idUsuario, int idUsuarioResponsavel, AcoesHistorico acao, int idConteudo, decimal pontos) =>
            _bancoDeDados.Adicionar(new AcaoHistorico { IdUsuario = idUsuario, IdUsuarioResponsavel = idUsuarioResponsavel, Acao = acao, IdConteudo = idConteudo, Pontos = pontos, Data = DateTime.Now });
    }

    public class ServicoUsuarioConta : IServicoUsuarioConta
    {
        private readonly BancoDeDados _bancoDeDados;
        public ServicoUsuarioConta(BancoDeDados bancoDeDados) { _bancoDeDados = bancoDeDados; }

        public void AdicionarMovimentacaoAContaDoUsuarioSemSalvar(UsuarioContaAdicionarMovimentacaoDTO movimentacao) =>
            _bancoDeDados.Adicionar(new UsuarioContaMovimentacao { Movimentacao = movimentacao, Data = DateTime.Now });
    }

    public class ServicoMoedaCustoGanho : IServicoMoedaCustoGanho
    {
        private readonly BancoDeDados _bancoDeDados;
        public ServicoMoedaCustoGanho(BancoDeDados bancoDeDados) { _bancoDeDados = bancoDeDados; }

        public void ConfigurarGanhos(IConteudoComGanhos conteudo, params MoedaValorDTO[] ganhos)
        {
            var moedas = _bancoDeDados.Conjunto<Moeda>().ToList();
            conteudo.DefinirGanhos(ganhos.Where(g => moedas.Any(m => m.Id == g.IdDaMoeda))
                .Select(g => new MoedaValor { Moeda = moedas.First(m => m.Id == g.IdDaMoeda), Valor = g.Valor }).ToList());
        }
    }

    public class ServicoTemaLayout : IServicoTemaLayout
    {
        private readonly BancoDeDados _bancoDeDados;
        public ServicoTemaLayout(BancoDeDados bancoDeDados) { _bancoDeDados = bancoDeDados; }

        public string ObterNomeDoTema(int idTemaLayout) => _bancoDeDados.Conjunto<TemaLayout>().FirstOrDefault(x => x.Id == idTemaLayout)?.Nome ?? "padrao";
    }

    public class ServicoUploadArquivo : IServicoUploadArquivo
    {
        public byte[] Base64ParaBytes(string base64) =>
            string.IsNullOrEmpty(base64) ? null : Convert.FromBase64String(base64.Substring(base64.IndexOf(',') + 1));
    }

    public class ServicoAzureBlob : IServicoAzureBlob
    {
        public ArquivoBlob SalvarArquivoBlobAzure(byte[] conteudo, string extensao)
        {
            Directory.CreateDirectory(Configuracoes.DiretorioBlobAzure);
            var nome = Guid.NewGuid().ToString("N") + "." + (extensao ?? "").TrimStart('.');
            File.WriteAllBytes(Path.Combine(Configuracoes.DiretorioBlobAzure, nome), conteudo);
            return new ArquivoBlob { NomeDoArquivo = nome };
        }

        public bool DeleteArquivoBlobAzure(string nomeDoArquivo)
        {
            var caminho = Path.Combine(Configuracoes.DiretorioBlobAzure, Path.GetFileName(nomeDoArquivo));
            if (!File.Exists(caminho)) return false;
            File.Delete(caminho);
            return true;
        }
    }

    public class Criptografia : ICriptografia
    {
        public string Criptografar(int valor)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Configuracoes.ChaveDeCriptografia)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(valor.ToString(CultureInfo.InvariantCulture))));
        }
    }

    public class SearchOperation : ISearchOperation
    {
        public string Apply(string termo) => Regex.Replace(termo ?? string.Empty, @"\s+", " ").Trim();
    }

    public class ServicoSubTrilha : IServicoSubTrilha
    {
        private readonly BancoDeDados _bancoDeDados;
        public ServicoSubTrilha(BancoDeDados bancoDeDados) { _bancoDeDados = bancoDeDados; }

        public IEnumerable<ISubTrilha> ObterTodasLazy() => _bancoDeDados.Conjunto<SubTrilha>();
    }

    public class ServicoAluno : IServicoAluno
    {
        private readonly BancoDeDados _bancoDeDados;
        public ServicoAluno(BancoDeDados bancoDeDados) { _bancoDeDados = bancoDeDados; }

        public IAluno ObterPorId(int idAluno) => _bancoDeDados.Conjunto<Aluno>().FirstOrDefault(x => x.Id == idAluno);

        public ICursoOnlineAluno ObterCursoOnlineDoAluno(int idUsuario, int idCurso) =>
            _bancoDeDados.Conjunto<Aluno>().FirstOrDefault(x => x.Usuario.Id == idUsuario)?.ObterRodadasDoAlunoNoCurso(idCurso).LastOrDefault();
    }
}
