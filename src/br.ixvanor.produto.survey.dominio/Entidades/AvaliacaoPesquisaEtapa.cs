/*
 * Models one stage of an evaluation and the questions it holds, each with a weight, a required
 * flag, a maximum grade and a list of assessed people. The stage keeps its question entries in a
 * private list, exposed read-only as Questoes. It changes that list only through
 * DefinirQuestoesAvaliados, which syncs the list with an input set, and AdicionarQuestaoExclusiva,
 * which appends one entry. Entries are matched to questions by reference or by a non-zero Id
 * through EhDaQuestao.
 */
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;

namespace br.ixvanor.produto.survey.dominio.Entidades
{
    public enum AvaliacaoPesquisaEtapaTipo { Questionario = 1, Conteudo = 2 }

    public class AvaliacaoPesquisaEtapa : EntidadeComTraducaoTexto, IAvaliacaoPesquisaEtapa
    {
        /// <summary>
        /// List behind Questoes; only the stage's own methods add or remove entries.
        /// </summary>
        private readonly List<AvaliacaoPesquisaEtapaQuestao> _questoes = new List<AvaliacaoPesquisaEtapaQuestao>();

        /// <summary>
        /// Stage type and order are fixed at construction; translations and the other settings are
        /// set later through Alterar.
        /// </summary>
        public AvaliacaoPesquisaEtapa(AvaliacaoPesquisa avaliacaoPesquisa, AvaliacaoPesquisaEtapaTipo tipo, int ordem)
        {
            AvaliacaoPesquisa = avaliacaoPesquisa;
            Tipo = tipo;
            Ordem = ordem;
        }

        public IAvaliacaoPesquisa AvaliacaoPesquisa { get; private set; }
        public AvaliacaoPesquisaEtapaTipo Tipo { get; private set; }
        public int Ordem { get; private set; }
        public decimal? NotaDeCorte { get; private set; }
        public int QuantidadeDeQuestoes { get; private set; }
        public int QuantidadeDeQuestoesExibida { get; private set; }
        public bool QuestoesAleatorias { get; private set; }
        public bool AlternativasAleatorias { get; private set; }
        public ICargoCompetenciaNivel NivelAbaixoDaNotaDeCorte { get; private set; }
        public ICargoCompetenciaNivel NivelAcimaDaNotaDeCorte { get; private set; }
        public IEnumerable<IAvaliacaoPesquisaEtapaQuestao> Questoes => _questoes;

        /// <summary>
        /// Adds or updates one translation per pair, keyed by the language's Id, and overwrites
        /// every other setting. Languages missing from the list keep their existing translations.
        /// </summary>
        public void Alterar(List<KeyValuePair<IIdioma, string>> traducoes, decimal? notaDeCorte, int quantidadeDeQuestoes, bool questoesAleatorias, bool alternativasAleatorias, int quantidadeDeQuestoesExibida)
        {
            traducoes.ForEach(x => AdicionarOuAlterarTraducao(x.Value, x.Key));
            NotaDeCorte = notaDeCorte;
            QuantidadeDeQuestoes = quantidadeDeQuestoes;
            QuestoesAleatorias = questoesAleatorias;
            AlternativasAleatorias = alternativasAleatorias;
            QuantidadeDeQuestoesExibida = quantidadeDeQuestoesExibida;
        }

        /// <summary>
        /// While the evaluation has not been answered, entries whose question is missing from the
        /// input are dropped first. Once answers exist, nothing is removed and the input can only
        /// add or update entries. Example: the stage holds A and B and the input is B and C.
        /// Unanswered, the stage ends with B and C; answered, it ends with A, B and C. B and C are
        /// updated in both cases.
        /// </summary>
        public void DefinirQuestoesAvaliados(List<IQuestaoAvaliados> questoes, bool avaliacaoJaFoiRespondida)
        {
            if (!avaliacaoJaFoiRespondida)
                _questoes.RemoveAll(x => questoes.All(q => !x.EhDaQuestao(q.Questao)));

            foreach (var questao in questoes)
            {
                // An existing entry is reused and updated, so a question listed twice in the input
                // ends with the values of its last occurrence.
                var questaoDaEtapa = _questoes.FirstOrDefault(x => x.EhDaQuestao(questao.Questao));
                if (questaoDaEtapa == null)
                {
                    questaoDaEtapa = new AvaliacaoPesquisaEtapaQuestao(this, questao.Questao);
                    _questoes.Add(questaoDaEtapa);
                }

                questaoDaEtapa.Alterar(questao.Peso, questao.Obrigatoriedade, questao.NotaMaxima, questao.Avaliados);
            }
        }

        /// <summary>
        /// Appends the question with fixed defaults and does not look for an existing entry first,
        /// unlike DefinirQuestoesAvaliados.
        /// </summary>
        public void AdicionarQuestaoExclusiva(IQuestao questao)
        {
            var questaoDaEtapa = new AvaliacaoPesquisaEtapaQuestao(this, questao);
            questaoDaEtapa.Alterar(1, false, null, new List<KeyValuePair<IPessoa, string>>());
            _questoes.Add(questaoDaEtapa);
        }

        public void AlterarNivelAbaixoDaNotaDeCorte(ICargoCompetenciaNivel nivel)
        {
            NivelAbaixoDaNotaDeCorte = nivel;
        }

        public void AlterarNivelAcimaDaNotaDeCorte(ICargoCompetenciaNivel nivel)
        {
            NivelAcimaDaNotaDeCorte = nivel;
        }
    }

    public class AvaliacaoPesquisaEtapaQuestao : EntidadeBase, IAvaliacaoPesquisaEtapaQuestao
    {
        /// <summary>
        /// Starts empty so Avaliados is not null before Alterar runs; Alterar may later store
        /// whatever list it is given, including null.
        /// </summary>
        private List<KeyValuePair<IPessoa, string>> _avaliados = new List<KeyValuePair<IPessoa, string>>();

        /// <summary>
        /// Peso stays 0 and Obrigatoria false until Alterar runs; both creation paths in the stage
        /// call Alterar right after construction.
        /// </summary>
        public AvaliacaoPesquisaEtapaQuestao(AvaliacaoPesquisaEtapa etapa, IQuestao questao)
        {
            Etapa = etapa;
            Questao = questao;
        }

        public AvaliacaoPesquisaEtapa Etapa { get; private set; }
        public IQuestao Questao { get; private set; }
        public int Peso { get; private set; }
        public bool Obrigatoria { get; private set; }
        public decimal? NotaMaxima { get; private set; }
        public IEnumerable<KeyValuePair<IPessoa, string>> Avaliados => _avaliados;

        public bool EhDaQuestao(IQuestao questao)
        {
            // Reference equality covers unsaved questions, and the Id comparison applies only when
            // the argument's Id is non-zero. Two different unsaved questions, both with Id 0,
            // never match each other. A separately loaded copy of a saved question with Id 5
            // matches the entry for Id 5.
            return ReferenceEquals(Questao, questao) || (questao.Id != 0 && Questao.Id == questao.Id);
        }

        public void Alterar(int peso, bool obrigatoria, decimal? notaMaxima, List<KeyValuePair<IPessoa, string>> avaliados)
        {
            Peso = peso;
            Obrigatoria = obrigatoria;
            NotaMaxima = notaMaxima;
            // Stores the caller's list itself, not a copy, so later changes to that list show
            // through Avaliados.
            _avaliados = avaliados;
        }
    }

    /// <summary>
    /// Input item for DefinirQuestoesAvaliados, one for each question the stage should hold.
    /// </summary>
    public class QuestaoAvaliados : IQuestaoAvaliados
    {
        public IQuestao Questao { get; set; }
        public int Peso { get; set; }
        public bool Obrigatoriedade { get; set; }
        public decimal? NotaMaxima { get; set; }
        public List<KeyValuePair<IPessoa, string>> Avaliados { get; set; }
    }
}
