// Stand-in for the ixvanor platform: its core value objects, enumerations, DTOs, exceptions and extensions.
using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;

namespace br.ixvanor.produto.core.dominio.Core.ObjetosValor
{
    public enum ModuloSistema { Survey, Pesquisa, Avaliacao, Gestao }
    public enum TipoConteudoAuditado { AvaliacaoPesquisa, AvaliacaoPesquisaEtapa, AvaliacoesPesquisas, CategoriaCyclo, QuestaoCategoria, QuestaoQuesito, SurveyQuestao }
    public enum AcoesAuditoria { Adicionar, Alterado, Alterar, Criado, Deletar, Edicao, Editar, Excluir, Exclusao, Gravar, Incluir, Remover }
    public enum AcoesHistorico { QuizAcertarQuestao }
    public enum UsuarioContaMovimentacaoTipo { RecebimentoPorRespostaAQuestaoDeQuizPesquisaCorretamente }
    public enum OrigemTipo { Quiz }
    public enum TipoMovimentacaoMoeda { MoedaPropria }
    public enum TipoInformacaoConteudo { AvaliacaoDesempenho, AvaliacaoPerformance }

    public class Progresso
    {
        public Progresso(int total, int concluido)
        {
            Total = total;
            Concluido = concluido;
        }

        public int Total { get; }
        public int Concluido { get; }
    }
}

namespace br.ixvanor.produto.core.dominio.Core.DTO
{
    public interface IPagina<T>
    {
        IEnumerable<T> Itens { get; }
        int TotalDeRegistros { get; }
    }

    public class Pagina<T> : IPagina<T>
    {
        public Pagina(IEnumerable<T> itens, int totalDeRegistros)
        {
            Itens = itens.ToList();
            TotalDeRegistros = totalDeRegistros;
        }

        public IEnumerable<T> Itens { get; }
        public int TotalDeRegistros { get; }
    }

    public class PaginacaoDTO
    {
        public int PaginaAtual { get; set; } = 1;
        public int RegistrosPorPagina { get; set; } = 10;
    }

    public class QuestaoCategoriaDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public int IdIdioma { get; set; }
    }

    public class AvaliacaoPesquisaCategoriaDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public int IdIdioma { get; set; }
    }

    public class MoedaValorDTO
    {
        public int IdDaMoeda { get; set; }
        public decimal Valor { get; set; }
    }

    public class UsuarioContaAdicionarMovimentacaoDTO
    {
        public UsuarioContaAdicionarMovimentacaoDTO(int idUsuario, int idMoeda, decimal valor, ObjetosValor.UsuarioContaMovimentacaoTipo tipo, int idOrigem, ObjetosValor.OrigemTipo origemTipo, int idUsuarioResponsavel, ObjetosValor.TipoMovimentacaoMoeda tipoMovimentacaoMoeda)
        {
            IdUsuario = idUsuario;
            IdMoeda = idMoeda;
            Valor = valor;
            Tipo = tipo;
            IdOrigem = idOrigem;
            OrigemTipo = origemTipo;
            IdUsuarioResponsavel = idUsuarioResponsavel;
            TipoMovimentacaoMoeda = tipoMovimentacaoMoeda;
        }

        public int IdUsuario { get; }
        public int IdMoeda { get; }
        public decimal Valor { get; }
        public ObjetosValor.UsuarioContaMovimentacaoTipo Tipo { get; }
        public int IdOrigem { get; }
        public ObjetosValor.OrigemTipo OrigemTipo { get; }
        public int IdUsuarioResponsavel { get; }
        public ObjetosValor.TipoMovimentacaoMoeda TipoMovimentacaoMoeda { get; }
    }

    public class FiltrosUsuariosDTO
    {
        public FiltrosUsuariosDTO(bool incluirInativos)
        {
            IncluirInativos = incluirInativos;
        }

        public bool IncluirInativos { get; }
        public string PalavraChave { get; set; }
        public int IdEmpresa { get; set; }
        public int IdUsuarioLogado { get; set; }
        public List<int> Cargos { get; set; }
        public List<int> Departamentos { get; set; }
        public int PaginaAtual { get; set; }
        public int RegistrosPorPagina { get; set; }
    }

    public class FiltroPesquisaUsuarioDTO
    {
        public string PalavraChave { get; set; }
        public int IdEmpresa { get; set; }
        public List<int> CargosFiltro { get; set; }
        public List<int> DepartamentosFiltro { get; set; }
        public int ProximaPagina { get; set; } = 1;
        public int RegistrosPorPagina { get; set; } = 10;
    }

    public class MensagemDTO
    {
        public int IdUsuario { get; set; }
        public string Nome { get; set; }
        public string Mensagem { get; set; }
        public string Link { get; set; }
    }
}

namespace br.ixvanor.produto.core.dominio.Core.Excecoes
{
    public class ClienteException : Exception
    {
        public ClienteException(string mensagem, string detalhe) : base(mensagem)
        {
            Detalhe = detalhe;
        }

        public string Detalhe { get; }
    }

    public class CategoriaJaExisteException : Exception
    {
        public CategoriaJaExisteException() : base("Já existe uma categoria com este nome") { }
    }

    public class EnvioDeEmailException : Exception
    {
        public EnvioDeEmailException(Exception causa) : base("Falha ao preparar o envio de e-mail", causa) { }
    }
}

namespace br.ixvanor.produto.core.dominio.Core.Extensions
{
    public static class ColecaoExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> colecao) => !colecao.Any();

        public static void Each<T>(this IEnumerable<T> colecao, Action<T> acao)
        {
            foreach (var item in colecao) acao(item);
        }

        public static bool IsNotNullOrEmpty(this object objeto) => objeto != null && !(objeto is string texto && texto.Length == 0);
    }

    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(object valor) => valor == null || valor.ToString().Length == 0;

        public static bool InsensitiveLike(this string texto, string padrao) =>
            texto != null && padrao != null && texto.IndexOf(padrao, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}

namespace br.ixvanor.produto.core.dominio.Core.Utils
{
    public static class EnumExtensions
    {
        public static string GetEnumStringName(this Enum valor) => Enum.GetName(valor.GetType(), valor);
    }
}
