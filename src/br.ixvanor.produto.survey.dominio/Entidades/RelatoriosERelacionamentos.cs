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
        public AvalPesqRespostaConsolidada(int idAvaliacaoPesquisaResposta)
        {
            IdAvaliacaoPesquisaResposta = idAvaliacaoPesquisaResposta;
        }

        public int IdAvaliacaoPesquisaResposta { get; private set; }
        public int IdAvaliacaoPesquisa { get; private set; }
        public int IdUsuario { get; private set; }
        public AvaliacaoPesquisaContextoTipo ContextoTipo { get; private set; }
        public int IdContexto { get; private set; }
        public AvaliacaoPesquisaRespostaStatus Status { get; private set; }
        public decimal? Nota { get; private set; }
        public DateTime? DataInicio { get; private set; }
        public DateTime? DataFinalizacao { get; private set; }

        public void Atualizar(IAvaliacaoPesquisaResposta resposta)
        {
            IdAvaliacaoPesquisa = resposta.AvaliacaoPesquisa.Id;
            IdUsuario = resposta.Usuario.Id;
            ContextoTipo = resposta.Contexto.Tipo;
            IdContexto = resposta.Contexto.Id;
            Status = resposta.Status;
            Nota = resposta.Nota;
            DataInicio = resposta.DataInicio;
            DataFinalizacao = resposta.DataFinalizacao;
        }
    }
}
