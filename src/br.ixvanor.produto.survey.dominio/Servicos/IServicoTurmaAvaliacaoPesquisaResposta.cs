/*
 * Contract for linking evaluation responses to classes. It registers a response for the classes of
 * a course, or anonymously for given class Ids. It also lists, removes or collects those links by
 * class or by response.
 */
using System.Collections.Generic;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.survey.dominio.Entidades;

namespace br.ixvanor.produto.survey.dominio.Servicos
{
    public interface IServicoTurmaAvaliacaoPesquisaResposta
    {
        void RegistrarRespostaParaTurmasDoCurso(IAvaliacaoPesquisaResposta resposta);
        void RegistrarRespostaAnonimaParaTurmasDoCurso(IAvaliacaoPesquisaResposta resposta, List<int> idsTurmas);
        IEnumerable<IAvaliacaoPesquisaResposta> ObterRespostasPorTurma(int idTurma);
        IEnumerable<TurmaAvaliacaoPesquisaResposta> ObterTodosPorIdResposta(int idResposta);
        void Remover(TurmaAvaliacaoPesquisaResposta turmaAvaliacaoPesquisaResposta);
        IEnumerable<int> ObterTodosOsIdsRespostaPeloIdTurma(int idTurma);
    }
}
