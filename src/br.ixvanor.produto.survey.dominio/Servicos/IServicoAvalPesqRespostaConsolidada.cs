
/*
 * Records the consolidated form of one evaluation response by Id; a flag controls whether the data
 * is persisted.
 */
namespace br.ixvanor.produto.survey.dominio.Servicos
{
    public interface IServicoAvalPesqRespostaConsolidada
    {
        void RegistrarAvalPesqRespostaConsolidada(int idAvaliacaoPesquisaResposta, bool persistirDados = true);
    }
}
