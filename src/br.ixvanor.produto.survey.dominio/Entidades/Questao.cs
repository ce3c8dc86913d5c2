/*
 * Defines question entities and their per-type details. Each public constructor of Questao builds
 * one kind of question (choice, text, option matrix, instructor matrix or upload) by running the
 * shared setup in the private constructor and then attaching a matching detail object. The type
 * comes from constructor flags, so a choice or matrix question is graded or concept-only depending
 * on whether correction is enabled. Alternatives, rows and cells carry the correctness flags and
 * weights that stage responses read when scoring, and Clonar produces a copy attached to another
 * stage and linked back to its source.
 */
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;

namespace br.ixvanor.produto.survey.dominio.Entidades
{
    public class Questao : EntidadeBase, IQuestao
    {
        /// <summary>
        /// Not readonly, so Clonar can give the clone its own lists instead of the ones
        /// MemberwiseClone would share.
        /// </summary>
        private List<QuestaoTraducao> _traducoes = new List<QuestaoTraducao>();
        private List<QuestaoQuestaoCategoria> _categorias = new List<QuestaoQuestaoCategoria>();
        private List<ICompetenciaIndicador> _indicadores = new List<ICompetenciaIndicador>();

        /// <summary>
        /// Shared setup: a question starts with one translation in the given language and its
        /// category links.
        /// </summary>
        private Questao(GeneroQuestao genero, string texto, IIdioma idioma, IEnumerable<IQuestaoCategoria> categorias, QuestaoTipo tipo, bool habilitarRegraDeCorrecaoEDesempate, IAvaliacaoPesquisaEtapa avaliacaoPesquisaEtapa, int? nivelDeDificuldade)
        {
            Genero = genero;
            Tipo = tipo;
            HabilitarRegraDeCorrecaoEDesempate = habilitarRegraDeCorrecaoEDesempate;
            AvaliacaoPesquisaEtapa = avaliacaoPesquisaEtapa;
            NivelDeDificuldade = nivelDeDificuldade;
            _traducoes.Add(new QuestaoTraducao(texto, idioma));
            AlterarCategorias(categorias);
        }

        /// <summary>
        /// With correction enabled the type is MultiplaEscolha, otherwise MultiplaEscolhaConceito;
        /// the alternatives list is stored as passed.
        /// </summary>
        public Questao(GeneroQuestao genero, string texto, IIdioma idioma, IEnumerable<IQuestaoCategoria> categorias, List<IQuestaoMultiplaEscolhaAlternativa> alternativas, bool habilitarRegraDeCorrecaoEDesempate, bool habilitarOutros, IAvaliacaoPesquisaEtapa avaliacaoPesquisaEtapa, int? nivelDeDificuldade)
            : this(genero, texto, idioma, categorias, habilitarRegraDeCorrecaoEDesempate ? QuestaoTipo.MultiplaEscolha : QuestaoTipo.MultiplaEscolhaConceito, habilitarRegraDeCorrecaoEDesempate, avaliacaoPesquisaEtapa, nivelDeDificuldade)
        {
            MultiplaEscolha = new QuestaoMultiplaEscolha(alternativas, habilitarOutros);
        }

        /// <summary>
        /// linhaUnica selects Dissertativa, otherwise DissertativaObjetiva, and text questions
        /// always enable correction.
        /// </summary>
        public Questao(GeneroQuestao genero, string texto, IIdioma idioma, IEnumerable<IQuestaoCategoria> categorias, bool linhaUnica, decimal? peso, IAvaliacaoPesquisaEtapa avaliacaoPesquisaEtapa, int? nivelDeDificuldade)
            : this(genero, texto, idioma, categorias, linhaUnica ? QuestaoTipo.Dissertativa : QuestaoTipo.DissertativaObjetiva, true, avaliacaoPesquisaEtapa, nivelDeDificuldade)
        {
            Dissertativa = new QuestaoDissertativa(linhaUnica, peso);
        }

        /// <summary>
        /// With correction enabled the type is Matriz, otherwise MatrizQualitativa.
        /// </summary>
        public Questao(GeneroQuestao genero, string texto, IIdioma idioma, IEnumerable<IQuestaoCategoria> categorias, List<IQuestaoMatrizOpcoesLinha> linhas, List<IQuestaoMatrizOpcoesColuna> colunas, bool habilitarRegraDeCorrecaoEDesempate, IAvaliacaoPesquisaEtapa avaliacaoPesquisaEtapa, int? nivelDeDificuldade)
            : this(genero, texto, idioma, categorias, habilitarRegraDeCorrecaoEDesempate ? QuestaoTipo.Matriz : QuestaoTipo.MatrizQualitativa, habilitarRegraDeCorrecaoEDesempate, avaliacaoPesquisaEtapa, nivelDeDificuldade)
        {
            MatrizOpcoes = new QuestaoMatrizOpcoes(linhas, colunas);
        }

        /// <summary>
        /// Instructor matrices get no stage, no difficulty level and no correction rule from this
        /// constructor.
        /// </summary>
        public Questao(GeneroQuestao genero, string texto, IIdioma idioma, IEnumerable<IQuestaoCategoria> categorias, List<IQuestaoQuesito> quesitos, List<IQuestaoEscala> escalas)
            : this(genero, texto, idioma, categorias, QuestaoTipo.MatrizInstrutor, false, null, null)
        {
            MatrizInstrutor = new QuestaoMatrizInstrutor(quesitos, escalas);
        }

        /// <summary>
        /// Upload questions always enable correction.
        /// </summary>
        public Questao(GeneroQuestao genero, string texto, IIdioma idioma, IEnumerable<IQuestaoCategoria> categorias, decimal? peso, IAvaliacaoPesquisaEtapa avaliacaoPesquisaEtapa, int? nivelDeDificuldade)
            : this(genero, texto, idioma, categorias, QuestaoTipo.Upload, true, avaliacaoPesquisaEtapa, nivelDeDificuldade)
        {
            Upload = new QuestaoUpload(peso);
        }

        public QuestaoTipo Tipo { get; private set; }
        public GeneroQuestao Genero { get; private set; }
        public int? NivelDeDificuldade { get; private set; }
        public bool HabilitarRegraDeCorrecaoEDesempate { get; private set; }
        public IQuestao QuestaoPai { get; private set; }
        /// <summary>
        /// Publicly settable, unlike the other properties, and reassigned by Clonar.
        /// </summary>
        public IAvaliacaoPesquisaEtapa AvaliacaoPesquisaEtapa { get; set; }
        public IEnumerable<IQuestaoTraducao> Traducoes => _traducoes;
        public IEnumerable<IQuestaoCategoria> Categorias => _categorias.Select(x => x.Categoria);
        public IEnumerable<QuestaoQuestaoCategoria> QuestaoCategorias => _categorias;
        public IEnumerable<ICompetenciaIndicador> Indicadores => _indicadores;
        public IQuestaoMultiplaEscolha MultiplaEscolha { get; private set; }
        public IQuestaoMatrizOpcoes MatrizOpcoes { get; private set; }
        public IQuestaoMatrizInstrutor MatrizInstrutor { get; private set; }
        public IQuestaoDissertativa Dissertativa { get; private set; }
        public IQuestaoUpload Upload { get; private set; }

        /// <summary>
        /// Appends a new translation without checking whether that language is already present.
        /// </summary>
        public void AdicionarTraducao(string texto, IIdioma idioma)
        {
            _traducoes.Add(new QuestaoTraducao(texto, idioma));
        }

        /// <summary>
        /// Matches by language Id and throws InvalidOperationException when the question has no
        /// translation in that language.
        /// </summary>
        public void AlterarTraducao(string texto, IIdioma idioma)
        {
            _traducoes.First(x => x.Idioma.Id == idioma.Id).AlterarTexto(texto);
        }

        /// <summary>
        /// Replaces every category link with new links pointing at this question.
        /// </summary>
        public void AlterarCategorias(IEnumerable<IQuestaoCategoria> categorias)
        {
            _categorias = categorias.Select(x => new QuestaoQuestaoCategoria(this, x)).ToList();
        }

        public void AlterarIndicadores(IEnumerable<ICompetenciaIndicador> indicadores)
        {
            _indicadores = indicadores.ToList();
        }

        public void AlterarNivelDeDificuldade(int? nivelDeDificuldade)
        {
            NivelDeDificuldade = nivelDeDificuldade;
        }

        /// <summary>
        /// MemberwiseClone copies field values, so the choice, option matrix, text and upload
        /// detail objects remain shared with the original, while translations, category links and
        /// the indicator list get fresh copies. Id is reset to 0 and QuestaoPai points at the
        /// source. The instructor matrix is rebuilt from the same criteria and scales so the clone
        /// has its own wrapper entries.
        /// </summary>
        public IQuestao Clonar(IAvaliacaoPesquisaEtapa etapa)
        {
            var clone = (Questao)MemberwiseClone();
            clone.Id = 0;
            clone.QuestaoPai = this;
            clone._traducoes = _traducoes.Select(x => x.Copiar()).ToList();
            clone.AvaliacaoPesquisaEtapa = etapa;
            // Links are recreated against the clone so they point to it instead of the source
            // question.
            clone._categorias = _categorias.Select(x => new QuestaoQuestaoCategoria(clone, x.Categoria)).ToList();
            clone._indicadores = _indicadores.ToList();
            if (MatrizInstrutor != null)
                clone.MatrizInstrutor = new QuestaoMatrizInstrutor(MatrizInstrutor.Quesitos.Select(x => x.Quesito).ToList(), MatrizInstrutor.Escalas.Select(x => x.Escala).ToList());
            return clone;
        }
    }

    public class QuestaoTraducao : EntidadeBase, IQuestaoTraducao
    {
        public QuestaoTraducao(string questao, IIdioma idioma)
        {
            Questao = questao;
            Idioma = idioma;
        }

        public string Questao { get; private set; }
        public IIdioma Idioma { get; private set; }
        public QuestaoAnexoTipo? AnexoTipo { get; private set; }
        public string Anexo { get; private set; }

        /// <summary>
        /// Copies text, language and attachment into a new instance.
        /// </summary>
        public QuestaoTraducao Copiar()
        {
            return new QuestaoTraducao(Questao, Idioma) { AnexoTipo = AnexoTipo, Anexo = Anexo };
        }

        public void AlterarTexto(string questao)
        {
            Questao = questao;
        }

        /// <summary>
        /// The attachment type and its value are always set together.
        /// </summary>
        public void Anexar(QuestaoAnexoTipo tipo, string anexo)
        {
            AnexoTipo = tipo;
            Anexo = anexo;
        }
    }

    public class QuestaoMultiplaEscolha : EntidadeBase, IQuestaoMultiplaEscolha
    {
        private readonly List<IQuestaoMultiplaEscolhaAlternativa> _alternativas;

        public QuestaoMultiplaEscolha(List<IQuestaoMultiplaEscolhaAlternativa> alternativas, bool habilitarOutros)
        {
            _alternativas = alternativas;
            HabilitarOutros = habilitarOutros;
        }

        public IEnumerable<IQuestaoMultiplaEscolhaAlternativa> Alternativas => _alternativas;
        public bool HabilitarOutros { get; private set; }
    }

    /// <summary>
    /// Answer option: EhCorreta drives all-or-nothing grading and Peso drives weighted grading in
    /// stage responses.
    /// </summary>
    public class QuestaoMultiplaEscolhaAlternativa : EntidadeComTraducaoTexto, IQuestaoMultiplaEscolhaAlternativa
    {
        public QuestaoMultiplaEscolhaAlternativa(string texto, IIdioma idioma, bool ehCorreta, decimal? peso = null, bool pedirJustificativa = false, bool justificativaObrigatoria = false)
            : base(texto, idioma)
        {
            EhCorreta = ehCorreta;
            Peso = peso;
            AlterarConfiguracaoDeJustificativa(pedirJustificativa, justificativaObrigatoria);
        }

        public bool EhCorreta { get; private set; }
        public decimal? Peso { get; private set; }
        public bool PedirJustificativa { get; private set; }
        public bool JustificativaObrigatoria { get; private set; }

        /// <summary>
        /// Adding and changing both go through the same base method.
        /// </summary>
        public void AdicionarTraducao(string texto, IIdioma idioma) => AdicionarOuAlterarTraducao(texto, idioma);
        public void AlterarTraducao(string texto, IIdioma idioma) => AdicionarOuAlterarTraducao(texto, idioma);

        public void AlterarConfiguracaoDeJustificativa(bool pedirJustificativa, bool justificativaObrigatoria)
        {
            PedirJustificativa = pedirJustificativa;
            // Mandatory justification holds only when justification is requested, so (false, true)
            // stores false for both flags.
            JustificativaObrigatoria = pedirJustificativa && justificativaObrigatoria;
        }

        public void AlterarPeso(decimal? peso)
        {
            Peso = peso;
        }
    }

    public class QuestaoMatrizOpcoesColuna : EntidadeBase, IQuestaoMatrizOpcoesColuna
    {
        private readonly List<TraducaoTexto> _traducoes = new List<TraducaoTexto>();

        /// <summary>
        /// Translations start with the given language, and AdicionarTraducao appends more without
        /// checking for duplicates.
        /// </summary>
        public QuestaoMatrizOpcoesColuna(int ordem, string texto, IIdioma idioma)
        {
            Ordem = ordem;
            AdicionarTraducao(texto, idioma);
        }

        public int Ordem { get; private set; }
        public IEnumerable<ITraducaoMatriz> Traducoes => _traducoes;

        public void AdicionarTraducao(string texto, IIdioma idioma)
        {
            _traducoes.Add(new TraducaoTexto(texto, idioma));
        }
    }

    /// <summary>
    /// A row reuses the column's order and translations and adds the cells that pair it with
    /// columns.
    /// </summary>
    public class QuestaoMatrizOpcoesLinha : QuestaoMatrizOpcoesColuna, IQuestaoMatrizOpcoesLinha
    {
        private readonly List<QuestaoMatrizOpcoesCelula> _celulas = new List<QuestaoMatrizOpcoesCelula>();

        public QuestaoMatrizOpcoesLinha(int ordem, string texto, IIdioma idioma) : base(ordem, texto, idioma) { }

        public IEnumerable<IQuestaoMatrizOpcoesCelula> Celulas => _celulas;

        /// <summary>
        /// Each cell refers to its column, and its correctness flag decides how a selection in this
        /// row is graded.
        /// </summary>
        public void AdicionarCelula(IQuestaoMatrizOpcoesColuna coluna, bool ehCorreta, decimal? peso)
        {
            _celulas.Add(new QuestaoMatrizOpcoesCelula(coluna, ehCorreta, peso));
        }
    }

    /// <summary>
    /// Option-matrix cell; EhCorreta decides row grading in stage responses, and selections store
    /// the cell reference.
    /// </summary>
    public class QuestaoMatrizOpcoesCelula : EntidadeBase, IQuestaoMatrizOpcoesCelula
    {
        public QuestaoMatrizOpcoesCelula(IQuestaoMatrizOpcoesColuna coluna, bool ehCorreta, decimal? peso)
        {
            Coluna = coluna;
            EhCorreta = ehCorreta;
            Peso = peso;
        }

        public IQuestaoMatrizOpcoesColuna Coluna { get; private set; }
        public bool EhCorreta { get; private set; }
        public decimal? Peso { get; private set; }

        public void AlterarPeso(decimal? peso)
        {
            Peso = peso;
        }
    }

    public class QuestaoMatrizOpcoes : EntidadeBase, IQuestaoMatrizOpcoes
    {
        private readonly List<IQuestaoMatrizOpcoesLinha> _linhas;
        private readonly List<IQuestaoMatrizOpcoesColuna> _colunas;

        /// <summary>
        /// Stores the passed lists themselves, so later changes to those lists show through here.
        /// </summary>
        public QuestaoMatrizOpcoes(List<IQuestaoMatrizOpcoesLinha> linhas, List<IQuestaoMatrizOpcoesColuna> colunas)
        {
            _linhas = linhas;
            _colunas = colunas;
        }

        public IEnumerable<IQuestaoMatrizOpcoesColuna> Colunas => _colunas;
        public IEnumerable<IQuestaoMatrizOpcoesLinha> Linhas => _linhas;
    }

    public class QuestaoMatrizInstrutorQuesito : EntidadeBase, IQuestaoMatrizInstrutorQuesito
    {
        public QuestaoMatrizInstrutorQuesito(IQuestaoQuesito quesito) { Quesito = quesito; }
        public IQuestaoQuesito Quesito { get; private set; }
    }

    public class QuestaoMatrizInstrutorEscala : EntidadeBase, IQuestaoMatrizInstrutorEscala
    {
        public QuestaoMatrizInstrutorEscala(IQuestaoEscala escala) { Escala = escala; }
        public IQuestaoEscala Escala { get; private set; }
    }

    public class QuestaoMatrizInstrutor : EntidadeBase, IQuestaoMatrizInstrutor
    {
        /// <summary>
        /// Not readonly because AlterarListaDeQuesitos replaces it as a whole.
        /// </summary>
        private List<QuestaoMatrizInstrutorQuesito> _quesitos;
        private readonly List<QuestaoMatrizInstrutorEscala> _escalas;

        public QuestaoMatrizInstrutor(List<IQuestaoQuesito> quesitos, List<IQuestaoEscala> escalas)
        {
            AlterarListaDeQuesitos(quesitos);
            _escalas = escalas.Select(x => new QuestaoMatrizInstrutorEscala(x)).ToList();
        }

        public IEnumerable<IQuestaoMatrizInstrutorQuesito> Quesitos => _quesitos;
        public IEnumerable<IQuestaoMatrizInstrutorEscala> Escalas => _escalas;

        /// <summary>
        /// Wraps each criterion in a new entry and discards the previous wrappers.
        /// </summary>
        public void AlterarListaDeQuesitos(List<IQuestaoQuesito> quesitos)
        {
            _quesitos = quesitos.Select(x => new QuestaoMatrizInstrutorQuesito(x)).ToList();
        }
    }

    /// <summary>
    /// Text-question detail; LinhaUnica matches the choice between Dissertativa and
    /// DissertativaObjetiva made in the Questao constructor.
    /// </summary>
    public class QuestaoDissertativa : EntidadeBase, IQuestaoDissertativa
    {
        public QuestaoDissertativa(bool linhaUnica, decimal? peso)
        {
            LinhaUnica = linhaUnica;
            Peso = peso;
        }

        public bool LinhaUnica { get; private set; }
        public decimal? Peso { get; private set; }

        public void AlterarPeso(decimal? peso)
        {
            Peso = peso;
        }
    }

    /// <summary>
    /// Upload-question detail holding only an optional weight.
    /// </summary>
    public class QuestaoUpload : EntidadeBase, IQuestaoUpload
    {
        public QuestaoUpload(decimal? peso)
        {
            Peso = peso;
        }

        public decimal? Peso { get; private set; }

        public void AlterarPeso(decimal? peso)
        {
            Peso = peso;
        }
    }
}
