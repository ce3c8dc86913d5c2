/*
 * Domain exceptions for survey failures, each with a fixed Portuguese message and no inner
 * exception. Callers tell these failures apart by exception type rather than by message. The two
 * exceptions for an evaluation that is already linked or already taken also carry that evaluation,
 * so a handler can report which one it was.
 */
using System;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;

namespace br.ixvanor.produto.survey.dominio.Exceptions
{
    public class QuesitoInvalidoException : Exception
    {
        public QuesitoInvalidoException() : base("Quesito inválido") { }
    }

    public class EscalaNaoEncontradaException : Exception
    {
        public EscalaNaoEncontradaException() : base("Escala não encontrada") { }
    }

    public class PessoaInvalidaException : Exception
    {
        public PessoaInvalidaException() : base("Pessoa inválida") { }
    }

    public class EtapaAtualNaoEncontradaException : Exception
    {
        public EtapaAtualNaoEncontradaException() : base("Etapa atual não encontrada") { }
    }

    public class QuestaoNaoEncontradaException : Exception
    {
        public QuestaoNaoEncontradaException() : base("Questão não encontrada") { }
    }

    public class QuestaoNaoPodeSerRemovidaException : Exception
    {
        public QuestaoNaoPodeSerRemovidaException() : base("A questão não pode ser removida pois está em uso") { }
    }

    public class AvaliacaoPesquisaNaoEncontradaException : Exception
    {
        public AvaliacaoPesquisaNaoEncontradaException() : base("Avaliação/pesquisa não encontrada") { }
    }

    public class AvaliacaoPesquisaInvalidaException : Exception
    {
        public AvaliacaoPesquisaInvalidaException() : base("Avaliação/pesquisa inválida") { }
    }

    /// <summary>
    /// Carries the evaluation in a get-only property that is set once in the constructor.
    /// </summary>
    public class AvaliacaoPesquisaJaFoiVinculadaException : Exception
    {
        public AvaliacaoPesquisaJaFoiVinculadaException(IAvaliacaoPesquisa avaliacaoPesquisa) : base("A avaliação/pesquisa já foi vinculada")
        {
            AvaliacaoPesquisa = avaliacaoPesquisa;
        }

        public IAvaliacaoPesquisa AvaliacaoPesquisa { get; }
    }

    /// <summary>
    /// Same shape as the exception above: fixed message plus the evaluation involved.
    /// </summary>
    public class AvaliacaoPesquisaJaFoiRealizadaException : Exception
    {
        public AvaliacaoPesquisaJaFoiRealizadaException(IAvaliacaoPesquisa avaliacaoPesquisa) : base("A avaliação/pesquisa já foi realizada")
        {
            AvaliacaoPesquisa = avaliacaoPesquisa;
        }

        public IAvaliacaoPesquisa AvaliacaoPesquisa { get; }
    }
}
