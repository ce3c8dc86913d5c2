/*
 * Contract that returns the post-course evaluation responses for a round, a course and a user as a
 * deferred query.
 */
using System.Linq;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;

namespace br.ixvanor.produto.survey.dominio.Servicos
{
    public interface IServicoAvaliacaoPesquisaResposta
    {
        IQueryable<IAvaliacaoPesquisaResposta> ObterRespostasDasAvaliacoesPosCurso(int rodadaContexto, int idCurso, int idUsuario);
    }
}
