/*
 * Contract that builds the email messages for users linked to an evaluation.
 */
using System.Collections.Generic;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;

namespace br.ixvanor.produto.survey.dominio.Servicos
{
    public interface IServicoComunicadosSurvey
    {
        List<IMensagemEmail> UsuarioAssociadoNaAvaliacao(int idAvaliacaoPesquisa, List<int> idsUsuarios);
    }
}
