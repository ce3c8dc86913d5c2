/*
 * Provides per-language names and texts for survey entities, and the base classes that keep them.
 * EntidadeComTraducaoTexto holds TraducaoTexto entries and Categoria holds TraducaoNome entries.
 * Both add or update by language Id, so changes made through their methods keep at most one
 * translation per language Id. Question and evaluation categories, criteria and scales inherit
 * from these bases, and two join entities link questions and evaluations to their categories.
 */
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;

namespace br.ixvanor.produto.survey.dominio.Entidades
{
    public class TraducaoNome : EntidadeBase, ITraducaoNome
    {
        public TraducaoNome(string nome, IIdioma idioma)
        {
            Nome = nome;
            Idioma = idioma;
        }

        /// <summary>
        /// Nome has a public setter, which Categoria uses to rename in place, while the language is
        /// fixed.
        /// </summary>
        public string Nome { get; set; }
        public IIdioma Idioma { get; private set; }
    }

    public class TraducaoTexto : EntidadeBase, ITraducaoMatriz
    {
        public TraducaoTexto(string texto, IIdioma idioma)
        {
            Texto = texto;
            Idioma = idioma;
        }

        /// <summary>
        /// The text changes only through AlterarTraducao.
        /// </summary>
        public string Texto { get; private set; }
        public IIdioma Idioma { get; private set; }

        public void AlterarTraducao(string texto)
        {
            Texto = texto;
        }
    }

    public abstract class EntidadeComTraducaoTexto : EntidadeBase
    {
        /// <summary>
        /// Protected so subclasses can reach the list directly; the public view is Traducoes.
        /// </summary>
        protected readonly List<TraducaoTexto> _traducoes = new List<TraducaoTexto>();

        /// <summary>
        /// Starts with no translation, while the other constructor adds one.
        /// </summary>
        protected EntidadeComTraducaoTexto() { }

        protected EntidadeComTraducaoTexto(string texto, IIdioma idioma)
        {
            _traducoes.Add(new TraducaoTexto(texto, idioma));
        }

        public IEnumerable<ITraducaoTexto> Traducoes => _traducoes;

        /// <summary>
        /// Matches by Idioma.Id. If an entry for language Id 1 exists, a call with a language of Id
        /// 1 rewrites its text, and a call with Id 2 appends a second translation. Two distinct
        /// languages that both still have Id 0 count as the same language here.
        /// </summary>
        public void AdicionarOuAlterarTraducao(string texto, IIdioma idioma)
        {
            var traducao = _traducoes.FirstOrDefault(x => x.Idioma.Id == idioma.Id);
            if (traducao == null)
                _traducoes.Add(new TraducaoTexto(texto, idioma));
            else
                traducao.AlterarTraducao(texto);
        }
    }

    public abstract class Categoria : EntidadeBase
    {
        private readonly List<TraducaoNome> _traducoes = new List<TraducaoNome>();

        protected Categoria() { }

        /// <summary>
        /// Categories built with a name start with one translation, which the example program
        /// relies on when it reads Traducoes.First().
        /// </summary>
        protected Categoria(string nome, IIdioma idioma)
        {
            _traducoes.Add(new TraducaoNome(nome, idioma));
        }

        public IEnumerable<ITraducaoNome> Traducoes => _traducoes;

        /// <summary>
        /// Same language-Id rule as for texts: an existing name is replaced in place, otherwise a
        /// new one is added.
        /// </summary>
        public void AdicionarAlterarTraducao(string nome, IIdioma idioma)
        {
            var traducao = _traducoes.FirstOrDefault(x => x.Idioma.Id == idioma.Id);
            if (traducao == null)
                _traducoes.Add(new TraducaoNome(nome, idioma));
            else
                traducao.Nome = nome;
        }
    }

    public class QuestaoCategoria : Categoria, IQuestaoCategoria
    {
        public QuestaoCategoria(string nome, IIdioma idioma) : base(nome, idioma) { }
    }

    public class AvaliacaoPesquisaCategoria : Categoria, IAvaliacaoPesquisaCategoria
    {
        public AvaliacaoPesquisaCategoria(string nome, IIdioma idioma) : base(nome, idioma) { }
    }

    public class QuestaoQuesito : EntidadeComTraducaoTexto, IQuestaoQuesito
    {
        public QuestaoQuesito(string texto, IIdioma idioma) : base(texto, idioma) { }
    }

    public class QuestaoEscala : EntidadeComTraducaoTexto, IQuestaoEscala
    {
        public QuestaoEscala(string texto, IIdioma idioma) : base(texto, idioma) { }
    }

    /// <summary>
    /// Join entity linking a question to one of its categories.
    /// </summary>
    public class QuestaoQuestaoCategoria : EntidadeBase
    {
        public QuestaoQuestaoCategoria(Questao questao, IQuestaoCategoria categoria)
        {
            Questao = questao;
            Categoria = categoria;
        }

        public Questao Questao { get; private set; }
        public IQuestaoCategoria Categoria { get; private set; }
    }

    /// <summary>
    /// Join entity linking an evaluation to one of its categories.
    /// </summary>
    public class AvalPesquisaAvalCategoria : EntidadeBase
    {
        public AvalPesquisaAvalCategoria(AvaliacaoPesquisa avaliacaoPesquisa, IAvaliacaoPesquisaCategoria categoria)
        {
            AvaliacaoPesquisa = avaliacaoPesquisa;
            Categoria = categoria;
        }

        public AvaliacaoPesquisa AvaliacaoPesquisa { get; private set; }
        public IAvaliacaoPesquisaCategoria Categoria { get; private set; }
    }
}
