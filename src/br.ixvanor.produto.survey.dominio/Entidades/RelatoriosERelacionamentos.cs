/*
 * Holds two survey records: a link between a class and an evaluation response, and a consolidated
 * view of a response. The consolidated view keeps the response it was built from and reads every
 * value from it on each access. It therefore reflects the response's current state rather than
 * values copied at construction.
 */
using System;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;

namespace br.ixvanor.produto.survey.dominio.Entidades
{
    public class TurmaAvaliacaoPesquisaResposta : EntidadeBase
    {
        public ITurma Turma { get; set; }
        public IAvaliacaoPesquisaResposta Resposta { get; set; }
    }

    public class AvalPesqRespostaConsolidada : EntidadeBase, IAvalPesqRespostaConsolidada
    {
        private readonly IAvaliacaoPesquisaResposta _resposta;

        public AvalPesqRespostaConsolidada(IAvaliacaoPesquisaResposta resposta)
        {
            // A null response makes every property throw on its first read.
            _resposta = resposta;
        }

        public int IdAvaliacaoPesquisaResposta => _resposta.Id;
        public int IdAvaliacaoPesquisa => _resposta.AvaliacaoPesquisa.Id;
        public int IdUsuario => _resposta.Usuario.Id;
        public AvaliacaoPesquisaContextoTipo ContextoTipo => _resposta.Contexto.Tipo;
        public int IdContexto => _resposta.Contexto.Id;
        public AvaliacaoPesquisaRespostaStatus Status => _resposta.Status;
        public decimal? Nota => _resposta.Nota;
        public DateTime? DataInicio => _resposta.DataInicio;
        public DateTime? DataFinalizacao => _resposta.DataFinalizacao;
    }
}
