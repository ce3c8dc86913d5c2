/*
 * Represents one user's attempt at an assessment as it moves through the assessment's stages.
 * Iniciar resets state and opens the first stage, and EncerrarEtapaAtual closes the open stage;
 * once every stage has a closed response, it finalizes with an average grade and per-competency
 * grades. Stage responses are created in the assessment's stage order, and at most one is open at
 * a time because IniciarProximaEtapa does nothing while one is open. Status changes for dismissal
 * and its reversal are applied here when the assessment calls for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.survey.dominio.Exceptions;

namespace br.ixvanor.produto.survey.dominio.Entidades
{
    public class AvaliacaoPesquisaResposta : EntidadeBase, IAvaliacaoPesquisaResposta
    {
        private readonly List<AvaliacaoPesquisaEtapaResposta> _respostasDasEtapas = new List<AvaliacaoPesquisaEtapaResposta>();
        private readonly List<AvaliacaoPesquisaRespostaCompetencia> _competencias = new List<AvaliacaoPesquisaRespostaCompetencia>();

        public AvaliacaoPesquisaResposta(IAvaliacaoPesquisa avaliacaoPesquisa, AvaliacaoPesquisaContexto contexto, IUsuario usuario)
            : this(avaliacaoPesquisa, contexto, usuario, null)
        {
        }

        public AvaliacaoPesquisaResposta(IAvaliacaoPesquisa avaliacaoPesquisa, AvaliacaoPesquisaContexto contexto, IUsuario usuario, string campoVerificador, IUsuario liderado = null, DateTime? dataLiberacao = null)
        {
            AvaliacaoPesquisa = avaliacaoPesquisa;
            Contexto = contexto;
            Usuario = usuario;
            CampoVerificador = campoVerificador;
            Liderado = liderado;
            DataLiberacao = dataLiberacao;
            // The attempt count starts at 1, and IniciarProximaTentativa raises it.
            Tentativa = 1;
        }

        public IAvaliacaoPesquisa AvaliacaoPesquisa { get; private set; }
        public IUsuario Usuario { get; private set; }
        public IUsuario Liderado { get; private set; }
        public AvaliacaoPesquisaContexto Contexto { get; private set; }
        public AvaliacaoPesquisaRespostaStatus Status { get; private set; }
        public decimal? Nota { get; private set; }
        public DateTime? DataInicio { get; private set; }
        public DateTime? DataFinalizacao { get; private set; }
        public DateTime? DataLiberacao { get; private set; }
        public string CampoVerificador { get; private set; }
        public int Tentativa { get; private set; }
        public bool CorrecaoPendente => _respostasDasEtapas.Any(x => x.CorrecaoPendente);
        public bool FoiRealizada => DataFinalizacao.HasValue;
        public IEnumerable<IAvaliacaoPesquisaEtapaResposta> RespostasDasEtapas => _respostasDasEtapas;
        public IEnumerable<IAvaliacaoPesquisaRespostaCompetencia> AvaliacaoPesquisaRespostaCompetencias => _competencias;
        /// <summary>
        /// The last open stage response, or null when none is open, for example before the next
        /// stage starts or after finishing.
        /// </summary>
        public IAvaliacaoPesquisaEtapaResposta EtapaAtual => _respostasDasEtapas.LastOrDefault(x => !x.Encerrada);
        public IAvaliacaoPesquisaEtapaResposta EtapaAnterior => _respostasDasEtapas.LastOrDefault(x => x.Encerrada);

        /// <summary>
        /// Discards every stage answer and competency grade, so each call restarts from scratch.
        /// With manterStatusAIniciar the attempt stays not started with no start date, although its
        /// first stage is already created.
        /// </summary>
        public void Iniciar(bool manterStatusAIniciar)
        {
            _respostasDasEtapas.Clear();
            _competencias.Clear();
            Nota = null;
            DataFinalizacao = null;
            Status = manterStatusAIniciar ? AvaliacaoPesquisaRespostaStatus.Ainiciar : AvaliacaoPesquisaRespostaStatus.EmAndamento;
            DataInicio = manterStatusAIniciar ? (DateTime?)null : DateTime.Now;
            IniciarProximaEtapa();
        }

        public void IniciarProximaEtapa()
        {
            // Does nothing while a stage is open or after finalization. Otherwise it picks the
            // first stage, in the assessment's order, that has no response yet, and adds nothing
            // when every stage has one.
            if (EtapaAtual != null || FoiRealizada) return;
            var proximaEtapa = AvaliacaoPesquisa.Etapas.FirstOrDefault(etapa => _respostasDasEtapas.All(x => x.Etapa != etapa));
            if (proximaEtapa != null)
                _respostasDasEtapas.Add(new AvaliacaoPesquisaEtapaResposta(this, proximaEtapa));
        }

        /// <summary>
        /// Closing a stage does not open the next one, so callers call IniciarProximaEtapa
        /// afterwards. Finalization happens only when every stage has a closed response; with 3
        /// stages, closing the third triggers it.
        /// </summary>
        public void EncerrarEtapaAtual()
        {
            if (!(EtapaAtual is AvaliacaoPesquisaEtapaResposta etapaAtual)) return;
            etapaAtual.Encerrar();

            if (AvaliacaoPesquisa.Etapas.All(etapa => _respostasDasEtapas.Any(x => x.Etapa == etapa && x.Encerrada)))
                Finalizar();
        }

        public void AtualizarStatusParaEmAndamento()
        {
            Status = AvaliacaoPesquisaRespostaStatus.EmAndamento;
        }

        public void AtualizarStatusParaDispensado()
        {
            Status = AvaliacaoPesquisaRespostaStatus.Dispensado;
        }

        /// <summary>
        /// Restores the status from the dates: finished if completed, in progress if started,
        /// otherwise not started.
        /// </summary>
        public void DesfazerDispensa()
        {
            Status = FoiRealizada ? AvaliacaoPesquisaRespostaStatus.Finalizada : DataInicio.HasValue ? AvaliacaoPesquisaRespostaStatus.EmAndamento : AvaliacaoPesquisaRespostaStatus.Ainiciar;
        }

        public void AtualizarDataInicio()
        {
            DataInicio = DateTime.Now;
        }

        public void Reiniciar()
        {
            Iniciar(false);
        }

        public void IniciarProximaTentativa()
        {
            // The cast needs the concrete assessment type. With QuantidadeDeTentativas 3, attempts
            // 1 and 2 can advance and attempt 3 throws; a limit of 0 or 1 blocks any retry.
            if (Tentativa >= ((AvaliacaoPesquisa)AvaliacaoPesquisa).QuantidadeDeTentativas)
                throw new InvalidOperationException("Não há mais tentativas para esta avaliação");

            Tentativa++;
            Reiniciar();
        }

        public void AlterarQuestoesNaoRespondidasDaEtapaAtual()
        {
            ((AvaliacaoPesquisaEtapaResposta)EtapaAtual ?? throw new EtapaAtualNaoEncontradaException()).SortearQuestoesNaoRespondidas();
        }

        /// <summary>
        /// The overall grade is the unweighted mean of the graded stages, rounded to two places, so
        /// 80 and 65 give 72.50. Ungraded stages are left out, and with none graded the result is
        /// null. Competency grades are recomputed afterwards because they can fall back to this
        /// value.
        /// </summary>
        public void CalcularNotaAvaliacaoCorrigida()
        {
            var notas = _respostasDasEtapas.Where(x => x.Nota.HasValue).Select(x => x.Nota.Value).ToList();
            Nota = notas.Any() ? Math.Round(notas.Average(), 2) : (decimal?)null;
            foreach (var competencia in _competencias)
                competencia.AlterarNota(NotaDaCompetencia(competencia.Competencia));
        }

        /// <summary>
        /// Drops stage responses whose stage is no longer in the assessment, then opens the next
        /// missing stage if none is open.
        /// </summary>
        public void RecriarAvaliacaoPesquisaResposta()
        {
            _respostasDasEtapas.RemoveAll(x => !AvaliacaoPesquisa.Etapas.Contains(x.Etapa));
            IniciarProximaEtapa();
        }

        /// <summary>
        /// Competency grade slots are rebuilt from the assessment's current competencies before
        /// grading.
        /// </summary>
        private void Finalizar()
        {
            DataFinalizacao = DateTime.Now;
            Status = AvaliacaoPesquisaRespostaStatus.Finalizada;
            _competencias.Clear();
            _competencias.AddRange(((AvaliacaoPesquisa)AvaliacaoPesquisa).Competencias.Select(x => new AvaliacaoPesquisaRespostaCompetencia(x)));
            CalcularNotaAvaliacaoCorrigida();
        }

        /// <summary>
        /// Averages the per-stage grades, counting only questions linked to any of the competency's
        /// indicators; stages with no such scored question are skipped. When no stage has one, the
        /// overall grade is used instead.
        /// </summary>
        private decimal? NotaDaCompetencia(ICompetencia competencia)
        {
            var idsIndicadores = competencia.Indicadores.Select(x => x.Id).ToList();
            var notas = _respostasDasEtapas.Select(x => x.CalcularNota(q => q.Questao.Indicadores.Any(i => idsIndicadores.Contains(i.Id)))).Where(x => x.HasValue).ToList();
            return notas.Any() ? Math.Round(notas.Average(x => x.Value), 2) : Nota;
        }
    }

    public class AvaliacaoPesquisaRespostaCompetencia : EntidadeBase, IAvaliacaoPesquisaRespostaCompetencia
    {
        public AvaliacaoPesquisaRespostaCompetencia(ICompetencia competencia)
        {
            Competencia = competencia;
        }

        public ICompetencia Competencia { get; private set; }
        public decimal? Nota { get; private set; }

        public void AlterarNota(decimal? nota)
        {
            Nota = nota;
        }
    }
}
