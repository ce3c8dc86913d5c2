/*
 * Tracks one user's answers for one stage of an assessment and grades them. On creation the
 * stage's questions are either kept in order or, when the stage randomizes, shuffled and cut to
 * the displayed count. The answer methods then add, replace or remove RespostaQuestao entries for
 * questions looked up in the stage. Encerrar stamps the end time and, unless a grader has set the
 * grade directly, computes a weighted percentage from per-question scores, where manually graded
 * questions take their score from DetalhamentoNota entries. The parent response reads Nota,
 * CorrecaoPendente and CalcularNota to build its overall and per-competency grades.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.survey.dominio.Exceptions;

namespace br.ixvanor.produto.survey.dominio.Entidades
{
    public class AvaliacaoPesquisaEtapaResposta : EntidadeBase, IAvaliacaoPesquisaEtapaResposta
    {
        /// <summary>
        /// One Random per thread, each seeded from a new Guid hash, so concurrent threads never
        /// share a Random instance, which is not thread-safe.
        /// </summary>
        private static readonly ThreadLocal<Random> Sorteio = new ThreadLocal<Random>(() => new Random(Guid.NewGuid().GetHashCode()));
        private readonly List<RespostaQuestao> _respostas = new List<RespostaQuestao>();
        private readonly List<DetalhamentoNota> _detalhamentoNotas = new List<DetalhamentoNota>();
        /// <summary>
        /// The questions this attempt shows; SortearQuestoesNaoRespondidas replaces the list as a
        /// whole.
        /// </summary>
        private List<IAvaliacaoPesquisaEtapaQuestao> _questoesSorteadas;
        /// <summary>
        /// Set by AtualizarNota; once true, Encerrar no longer recomputes Nota or CorrecaoPendente.
        /// </summary>
        private bool _notaDoCorretor;

        public AvaliacaoPesquisaEtapaResposta(AvaliacaoPesquisaResposta avaliacaoPesquisaResposta, IAvaliacaoPesquisaEtapa etapa)
        {
            AvaliacaoPesquisaResposta = avaliacaoPesquisaResposta;
            Etapa = etapa;
            DataInicio = DateTime.Now;
            var questoes = etapa.Questoes.ToList();
            // The cast needs the concrete stage type. With randomization at least one question is
            // taken, even for a display count of 0 or less: 10 questions with a count of 4 give 4
            // shuffled questions, and a count of 0 gives 1. Without randomization every question
            // is kept in stage order.
            _questoesSorteadas = ((AvaliacaoPesquisaEtapa)etapa).QuestoesAleatorias
                ? questoes.OrderBy(x => Sorteio.Value.Next()).Take(Math.Max(1, etapa.QuantidadeDeQuestoesExibida)).ToList()
                : questoes;
        }

        public AvaliacaoPesquisaResposta AvaliacaoPesquisaResposta { get; private set; }
        public IAvaliacaoPesquisaEtapa Etapa { get; private set; }
        public DateTime DataInicio { get; private set; }
        public DateTime? DataFim { get; private set; }
        public bool Encerrada => DataFim.HasValue;
        public decimal? Nota { get; private set; }
        public bool CorrecaoPendente { get; private set; }
        public IEnumerable<IAvaliacaoPesquisaEtapaQuestao> QuestoesSorteadas => _questoesSorteadas;
        public IEnumerable<RespostaQuestao> Respostas => _respostas;
        public IEnumerable<DetalhamentoNota> DetalhamentoNotas => _detalhamentoNotas;
        public IEnumerable<IRespostaCorrigivel> RespostasMultiplaEscolhas => _respostas.Where(x => x.Alternativa != null);
        public IEnumerable<IRespostaCorrigivel> RespostasMatrizOpcoes => _respostas.Where(x => x.Celula != null);
        /// <summary>
        /// A question counts as answered when any answer entry refers to the same question object.
        /// </summary>
        public IEnumerable<IAvaliacaoPesquisaEtapaQuestao> QuestoesNaoRespondidas => _questoesSorteadas.Where(q => _respostas.All(r => r.Questao != q.Questao));
        /// <summary>
        /// Percentage of drawn questions with at least one answer, rounded to two places; a closed
        /// stage or one with no drawn questions reports 100. For example, 3 of 8 answered gives
        /// 37.50.
        /// </summary>
        public decimal Progresso => Encerrada || !_questoesSorteadas.Any() ? 100m : Math.Round(100m * (_questoesSorteadas.Count - QuestoesNaoRespondidas.Count()) / _questoesSorteadas.Count, 2);

        /// <summary>
        /// Replaces any earlier answer to this question with a single text answer.
        /// </summary>
        public void ResponderQuestaoDissertativa(int idQuestao, string resposta)
        {
            var questao = ObterQuestao(idQuestao);
            _respostas.RemoveAll(x => x.Questao == questao);
            _respostas.Add(new RespostaQuestao(questao) { Texto = resposta });
        }

        /// <summary>
        /// A null or empty file name only clears the previous answer, leaving the question
        /// unanswered.
        /// </summary>
        public void ResponderQuestaoUpload(int idQuestao, string nomeArquivo)
        {
            var questao = ObterQuestao(idQuestao);
            _respostas.RemoveAll(x => x.Questao == questao);
            if (!string.IsNullOrEmpty(nomeArquivo))
                _respostas.Add(new RespostaQuestao(questao) { Texto = nomeArquivo });
        }

        /// <summary>
        /// Deselecting removes only that alternative. Selecting removes the same alternative so it
        /// is not duplicated, and on single-choice questions it also removes every other answer to
        /// the question, free text included, leaving one selection. First throws if the alternative
        /// Id is not on the question.
        /// </summary>
        public void ResponderQuestaoMultiplaEscolha(int idQuestao, int idAlternativa, string justificativa, bool selecionar)
        {
            var questao = ObterQuestao(idQuestao);
            var alternativa = questao.MultiplaEscolha.Alternativas.First(x => x.Id == idAlternativa);
            _respostas.RemoveAll(x => x.Questao == questao && (x.Alternativa == alternativa || (selecionar && questao.Tipo == QuestaoTipo.QuestaoUnicaEscolha)));
            if (selecionar)
                _respostas.Add(new RespostaQuestao(questao) { Alternativa = alternativa, Justificativa = justificativa });
        }

        /// <summary>
        /// Free-text "other" answer: it replaces earlier text entries, which have no alternative,
        /// and on single-choice questions it also clears the selected alternatives.
        /// </summary>
        public void ResponderQuestaoMultiplaEscolha(int idQuestao, string respostaOutros)
        {
            var questao = ObterQuestao(idQuestao);
            _respostas.RemoveAll(x => x.Questao == questao && (x.Alternativa == null || questao.Tipo == QuestaoTipo.QuestaoUnicaEscolha));
            _respostas.Add(new RespostaQuestao(questao) { Texto = respostaOutros });
        }

        public void DesmarcarOpcaoOutros(int idQuestao)
        {
            var questao = ObterQuestao(idQuestao);
            _respostas.RemoveAll(x => x.Questao == questao && x.Alternativa == null);
        }

        public void RemoverRespostaDeUmaQuestaoDeMultiplaEscolha(int idQuestao)
        {
            var questao = ObterQuestao(idQuestao);
            _respostas.RemoveAll(x => x.Questao == questao);
        }

        /// <summary>
        /// The row is the one that contains the cell Id. Selecting in a single-choice matrix clears
        /// other selections in that row only, so other rows keep their answers; deselecting removes
        /// just that cell.
        /// </summary>
        public void ResponderQuestaoMatrizOpcoes(int idQuestao, int idCelula, bool selecionar)
        {
            var questao = ObterQuestao(idQuestao);
            var linha = questao.MatrizOpcoes.Linhas.First(x => x.Celulas.Any(c => c.Id == idCelula));
            var celula = linha.Celulas.First(x => x.Id == idCelula);
            _respostas.RemoveAll(x => x.Questao == questao && (x.Celula == celula || (selecionar && x.Linha == linha && questao.Tipo == QuestaoTipo.MatrizUnicaEscolha)));
            if (selecionar)
                _respostas.Add(new RespostaQuestao(questao) { Linha = linha, Celula = celula });
        }

        /// <summary>
        /// Keeps one entry per question, criterion and instructor Id, and a new answer replaces the
        /// earlier one.
        /// </summary>
        public void ResponderQuestaoMatrizInstrutor(int idQuestao, IQuestaoQuesito quesito, IQuestaoEscala escala, IPessoa instrutor, int ordem)
        {
            var questao = ObterQuestao(idQuestao);
            _respostas.RemoveAll(x => x.Questao == questao && x.Quesito == quesito && x.Instrutor.Id == instrutor.Id);
            _respostas.Add(new RespostaQuestao(questao) { Quesito = quesito, Escala = escala, Instrutor = instrutor, Ordem = ordem });
        }

        /// <summary>
        /// True only for a full score of 1, false for any lower score, and null when the question
        /// has no automatic or recorded score. First throws if the question was not drawn for this
        /// attempt.
        /// </summary>
        public bool? AQuestaoFoiRespondidaCorretamente(int idQuestao)
        {
            var questao = ObterQuestao(idQuestao);
            var pontuacao = Pontuacao(_questoesSorteadas.First(x => x.Questao == questao));
            return pontuacao.HasValue ? pontuacao == 1m : (bool?)null;
        }

        /// <summary>
        /// Swaps the unanswered drawn questions for shuffled questions that have not been drawn
        /// yet. If there are fewer fresh questions than unanswered ones, the rest come from the
        /// unanswered list itself: 3 unanswered and 1 fresh give the fresh one plus the first 2
        /// unanswered. Answered questions keep their places, and the replacements go to the end.
        /// </summary>
        public void SortearQuestoesNaoRespondidas()
        {
            var naoRespondidas = QuestoesNaoRespondidas.ToList();
            var disponiveis = Etapa.Questoes.Except(_questoesSorteadas).OrderBy(x => Sorteio.Value.Next()).ToList();
            var novas = disponiveis.Concat(naoRespondidas).Take(naoRespondidas.Count).ToList();
            _questoesSorteadas = _questoesSorteadas.Except(naoRespondidas).Concat(novas).ToList();
        }

        /// <summary>
        /// Stamps DataFim every time, which makes Encerrada true. Correction is pending when a
        /// drawn question with a positive maximum grade has no grader detail yet; such questions
        /// score null, so the grade leaves them out.
        /// </summary>
        public void Encerrar()
        {
            DataFim = DateTime.Now;
            if (_notaDoCorretor) return;
            CorrecaoPendente = _questoesSorteadas.Any(x => x.NotaMaxima > 0 && _detalhamentoNotas.All(d => d.IdQuestao != x.Questao.Id));
            Nota = CalcularNota(x => true);
        }

        /// <summary>
        /// A grader's overall grade overrides the computed one and clears pending correction; later
        /// calls to Encerrar keep it.
        /// </summary>
        public void AtualizarNota(double nota)
        {
            Nota = Convert.ToDecimal(nota);
            CorrecaoPendente = false;
            _notaDoCorretor = true;
        }

        /// <summary>
        /// Keeps one detail per question Id, and a new entry replaces the earlier one.
        /// </summary>
        public void PreencherDetalhamentoNota(int idCorretor, int idQuestao, double notaMaxima, double notaPreenchida)
        {
            _detalhamentoNotas.RemoveAll(x => x.IdQuestao == idQuestao);
            _detalhamentoNotas.Add(new DetalhamentoNota(this, idCorretor, idQuestao, notaMaxima, notaPreenchida));
        }

        /// <summary>
        /// Weighted mean of question scores as a percentage, over filtered questions that have a
        /// score, with weights below 1 counted as 1. Scores 1 and 0.5 with weights 2 and 1 give 100
        /// × (2 + 0.5) / 3 = 83.33. Returns null when no filtered question has a score.
        /// </summary>
        public decimal? CalcularNota(Func<IAvaliacaoPesquisaEtapaQuestao, bool> filtro)
        {
            var pontuadas = _questoesSorteadas.Where(filtro).Select(x => new { Peso = (decimal)Math.Max(1, x.Peso), Pontuacao = Pontuacao(x) }).Where(x => x.Pontuacao.HasValue).ToList();
            if (!pontuadas.Any()) return null;
            return Math.Round(100m * pontuadas.Sum(x => x.Peso * x.Pontuacao.Value) / pontuadas.Sum(x => x.Peso), 2);
        }

        /// <summary>
        /// Score from 0 to 1, chosen in this order: manual grading when NotaMaxima is positive
        /// (filled over maximum, null until a detail with a positive maximum exists);
        /// all-or-nothing when some alternative is correct; weighted alternatives; matrix rows that
        /// have correct cells; otherwise null, meaning ungraded.
        /// </summary>
        private decimal? Pontuacao(IAvaliacaoPesquisaEtapaQuestao questaoDaEtapa)
        {
            var questao = questaoDaEtapa.Questao;
            var respostas = _respostas.Where(x => x.Questao == questao).ToList();

            if (questaoDaEtapa.NotaMaxima > 0)
            {
                var detalhe = _detalhamentoNotas.FirstOrDefault(x => x.IdQuestao == questao.Id);
                return detalhe == null || detalhe.NotaMaxima <= 0 ? (decimal?)null : (decimal)(detalhe.NotaPreenchida / detalhe.NotaMaxima);
            }

            if (questao.MultiplaEscolha != null && questao.MultiplaEscolha.Alternativas.Any(x => x.EhCorreta))
            {
                var corretas = questao.MultiplaEscolha.Alternativas.Where(x => x.EhCorreta).ToList();
                var marcadas = respostas.Where(x => x.Alternativa != null).Select(x => x.Alternativa).ToList();
                // Scores 1 only if the marked set equals the correct set and no free-text entry
                // exists. With {A, C} correct, marking A and C gives 1, and also marking B or
                // adding an "other" text gives 0.
                return marcadas.Count == corretas.Count && corretas.All(marcadas.Contains) && respostas.All(x => x.Alternativa != null) ? 1m : 0m;
            }

            // Sum of the chosen weights over the largest single weight, capped at 1: choosing
            // weights 2 and 4 with a maximum of 4 gives min(1, 6/4) = 1.
            var pesoMaximo = questao.MultiplaEscolha?.Alternativas.Max(x => x.Peso) ?? 0m;
            if (pesoMaximo > 0)
                return Math.Min(1m, respostas.Sum(x => x.Alternativa?.Peso ?? 0m) / pesoMaximo);

            if (questao.MatrizOpcoes != null && questao.MatrizOpcoes.Linhas.Any(l => l.Celulas.Any(c => c.EhCorreta)))
            {
                var linhas = questao.MatrizOpcoes.Linhas.Where(l => l.Celulas.Any(c => c.EhCorreta)).ToList();
                // A row counts when all its correct cells are selected and every selected cell in
                // it is correct; rows without correct cells are ignored. The score is the fraction
                // of counted rows, so 2 of 3 gives about 0.667.
                var certas = linhas.Count(l => l.Celulas.Where(c => c.EhCorreta).All(c => respostas.Any(r => r.Celula == c)) && respostas.Where(r => r.Linha == l).All(r => r.Celula.EhCorreta));
                return (decimal)certas / linhas.Count;
            }

            return null;
        }

        private IQuestao ObterQuestao(int idQuestao)
        {
            // Searches the whole stage, not only the drawn questions, and throws
            // QuestaoNaoEncontradaException for an unknown Id.
            return Etapa.Questoes.FirstOrDefault(x => x.Questao.Id == idQuestao)?.Questao ?? throw new QuestaoNaoEncontradaException();
        }
    }

    /// <summary>
    /// One answer entry. Which properties are set depends on the question type, and multi-select
    /// questions can have several entries.
    /// </summary>
    public class RespostaQuestao : EntidadeBase, IRespostaCorrigivel
    {
        public RespostaQuestao(IQuestao questao)
        {
            Questao = questao;
        }

        public IQuestao Questao { get; private set; }
        public IQuestaoMultiplaEscolhaAlternativa Alternativa { get; set; }
        public IQuestaoMatrizOpcoesLinha Linha { get; set; }
        public IQuestaoMatrizOpcoesCelula Celula { get; set; }
        public string Texto { get; set; }
        public string Justificativa { get; set; }
        public IQuestaoQuesito Quesito { get; set; }
        public IQuestaoEscala Escala { get; set; }
        public IPessoa Instrutor { get; set; }
        public int Ordem { get; set; }
        /// <summary>
        /// Uses the chosen alternative's flag, or failing that the chosen cell's; text and
        /// instructor answers are never correct.
        /// </summary>
        public bool EstaCerta => Alternativa?.EhCorreta ?? Celula?.EhCorreta ?? false;
    }

    /// <summary>
    /// A grader's score for one question; Pontuacao divides NotaPreenchida by NotaMaxima.
    /// </summary>
    public class DetalhamentoNota : EntidadeBase
    {
        public DetalhamentoNota(AvaliacaoPesquisaEtapaResposta etapaResposta, int idCorretor, int idQuestao, double notaMaxima, double notaPreenchida)
        {
            EtapaResposta = etapaResposta;
            IdCorretor = idCorretor;
            IdQuestao = idQuestao;
            NotaMaxima = notaMaxima;
            NotaPreenchida = notaPreenchida;
        }

        public AvaliacaoPesquisaEtapaResposta EtapaResposta { get; private set; }
        public int IdCorretor { get; private set; }
        public int IdQuestao { get; private set; }
        public double NotaMaxima { get; private set; }
        public double NotaPreenchida { get; private set; }
    }
}
