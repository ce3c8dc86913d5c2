/*
 * Contract that takes one user's answer to a quiz question and returns feedback, including whether
 * more questions remain.
 */
using System.Collections.Generic;
using br.ixvanor.produto.survey.dominio.DTO;

namespace br.ixvanor.produto.survey.dominio.Servicos
{
    public interface IServicoQuizUsuario
    {
        QuizQuestaoFeedbackDTO ResponderQuestao(int idQuiz, int idQuestao, List<KeyValuePair<int, string>> alternativas, int idUsuario, IEnumerable<int> idsPublicosAlvo = null);
    }
}
