/*
 * Plain data carriers that move evaluation, stage, question and report data between callers and
 * the survey services, with no behaviour of their own. Several list properties start as empty
 * lists, so callers can fill them with collection initializers such as Categorias = { id } without
 * assigning a new list. Properties left without an initializer stay null until set. Some
 * properties carry defaults: published status, the questionnaire stage type and a question weight
 * of 1.
 */
using System;
using System.Collections.Generic;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.survey.dominio.Entidades;

namespace br.ixvanor.produto.survey.dominio.DTO
{
    public class AvaliacaoPesquisaDTO
    {
        public int Id { get; set; }
        public int IdIdioma { get; set; }
        public AvaliacaoPesquisaTipo Tipo { get; set; }
        /// <summary>
        /// New evaluations are published unless the caller sets another status.
        /// </summary>
        public PublicacaoStatus Status { get; set; } = PublicacaoStatus.Publicado;
        public string Titulo { get; set; }
        public string Instrucoes { get; set; }
        public string Agradecimento { get; set; }
        public string InstrucoesGestor { get; set; }
        public string AgradecimentoGestor { get; set; }
        public string FeedbackPositivo { get; set; }
        public string FeedbackNegativo { get; set; }
        public string FeedbackPesquisa { get; set; }
        /// <summary>
        /// Initialized so that a collection initializer adds to this list, as the example program
        /// does; setting it to null would make that Add throw.
        /// </summary>
        public List<int> Categorias { get; set; } = new List<int>();
        public List<int> Competencias { get; set; } = new List<int>();
        public bool ExibirResultados { get; set; }
        public bool ExibirGabarito { get; set; }
        public int QuantidadeDeTentativas { get; set; }
        public int IdMoeda { get; set; }
        public decimal PontosGanhosPorAcerto { get; set; }
        public string ImagemListagem { get; set; }
    }

    public class AvaliacaoPesquisaEtapaDTO
    {
        public int IdAvaliacaoPesquisa { get; set; }
        public int IdEtapa { get; set; }
        /// <summary>
        /// Each pair holds a language Id as Key and the stage title in that language as Value, as
        /// the example program builds it.
        /// </summary>
        public List<KeyValuePair<int, string>> Traducoes { get; set; } = new List<KeyValuePair<int, string>>();
        /// <summary>
        /// Nullable, matching the stage entity's NotaDeCorte.
        /// </summary>
        public decimal? NotaDeCorte { get; set; }
        public int QuantidadeDeQuestoes { get; set; }
        public int QuantidadeDeQuestoesExibida { get; set; }
        public bool QuestoesAleatorias { get; set; }
        public bool AlternativasAleatorias { get; set; }
        /// <summary>
        /// Defaults to the questionnaire stage type.
        /// </summary>
        public AvaliacaoPesquisaEtapaTipo TipoEtapa { get; set; } = AvaliacaoPesquisaEtapaTipo.Questionario;
        /// <summary>
        /// Optional level Ids for results below and above the cut-off; the stage entity holds the
        /// matching levels.
        /// </summary>
        public int? IdNivelAbaixoDaNotaDeCorte { get; set; }
        public int? IdNivelAcimaDaNotaDeCorte { get; set; }
        /// <summary>
        /// Starts empty so stage questions can be listed with a collection initializer.
        /// </summary>
        public List<QuestaoDaEtapaDTO> Questoes { get; set; } = new List<QuestaoDaEtapaDTO>();
    }

    public class QuestaoDaEtapaDTO
    {
        public int IdQuestao { get; set; }
        /// <summary>
        /// A question counts with weight 1 unless the caller sets another value.
        /// </summary>
        public int Peso { get; set; } = 1;
        public bool Obrigatoria { get; set; }
        public decimal? NotaMaxima { get; set; }
        /// <summary>
        /// Unlike the lists above, Avaliados and Quesitos have no initializer and are null until
        /// assigned, so code that reads them must allow for null.
        /// </summary>
        public List<KeyValuePair<int, string>> Avaliados { get; set; }
        public List<QuestaoQuesitoDTO> Quesitos { get; set; }
    }

    public class QuestaoQuesitoDTO
    {
        public int Id { get; set; }
        /// <summary>
        /// Pairs of language Id and criterion text, one per language.
        /// </summary>
        public List<KeyValuePair<int, string>> Traducoes { get; set; } = new List<KeyValuePair<int, string>>();
    }

    public class UsuarioVinculadoDTO
    {
        public int IdAvaliacaoPesquisa { get; set; }
        public int IdUsuario { get; set; }
        public string Nome { get; set; }
        public ICargo Cargo { get; set; }
        public IDepartamento Departamento { get; set; }
        public DateTime? DataFinalizacao { get; set; }
        public int QuestoesCorretas { get; set; }
        public int QuestoesErradas { get; set; }
        public AvaliacaoPesquisaRespostaStatus Status { get; set; }
    }

    public class FiltrosDaPesquisaDeQuestoesCertificadasDTO
    {
        public int IdAvaliacao { get; set; }
        public string PalavraChave { get; set; }
        /// <summary>
        /// Filter lists start empty rather than null, so an unset filter can be iterated safely.
        /// </summary>
        public List<QuestaoTipo> Tipos { get; set; } = new List<QuestaoTipo>();
        public List<int> IdsCategorias { get; set; } = new List<int>();
        public List<int> IdsIndicadores { get; set; } = new List<int>();
    }

    public class QuizQuestaoFeedbackDTO
    {
        public int IdQuiz { get; set; }
        public int IdQuestao { get; set; }
        public bool Acertou { get; set; }
        public string Feedback { get; set; }
        public List<string> AlternativasCorretas { get; set; }
        public bool ExistemMaisQuestoes { get; set; }
    }

    public class RelatorioMultiplaEscolhasRespostasDTO
    {
        public int IdQuestao { get; set; }
        public string Questao { get; set; }
        public int IdAlternativa { get; set; }
        public string Alternativa { get; set; }
        public int QuantidadeDeRespostas { get; set; }
    }

    public class UsuarioAvaliacaoDeEficaciaDTO
    {
        public int IdUsuario { get; set; }
        public string Nome { get; set; }
        public int IdAvaliacaoPesquisa { get; set; }
        public string Titulo { get; set; }
        public int IdContexto { get; set; }
        public AvaliacaoPesquisaContextoTipo ContextoTipo { get; set; }
        public AvaliacaoPesquisaRespostaStatus Status { get; set; }
    }

    public class UsuarioIniciarAvalicaoPesquisaProc
    {
        public int IdUsuario { get; set; }
        public int IdAvaliacaoPesquisa { get; set; }
        public int IdContexto { get; set; }
        /// <summary>
        /// The context type is a string here, while the other DTOs carry it as the
        /// AvaliacaoPesquisaContextoTipo enum.
        /// </summary>
        public string ContextoTipo { get; set; }
        public int? RodadaContexto { get; set; }
        public int? IdMatricula { get; set; }
        public int? IdLiderado { get; set; }
    }

    public class SubtrilhaConteudoDTO
    {
        public int IdSubTrilha { get; set; }
        public string Nome { get; set; }
        public int IdConteudo { get; set; }
    }

    public class DetalhamentoNotaAvaliacaoPesquisaEtapaRespostaDTO
    {
        public int IdAvaliacaoPesquisaResposta { get; set; }
        public int IdAvaliacaoPesquisaEtapaResposta { get; set; }
        public int IdCorretor { get; set; }
        public int IdQuestao { get; set; }
        /// <summary>
        /// Maximum and filled grades are doubles here, while the evaluation and stage DTOs use
        /// decimal.
        /// </summary>
        public double NotaMaxima { get; set; }
        public double NotaPreenchida { get; set; }
    }
}
