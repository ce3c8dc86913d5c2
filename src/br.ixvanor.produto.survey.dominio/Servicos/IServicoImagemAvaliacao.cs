/*
 * Contract for getting and saving evaluation images by evaluation or by Id. Reads default the
 * suffix to "listagem", while saving defaults it to null.
 */
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;

namespace br.ixvanor.produto.survey.dominio.Servicos
{
    public interface IServicoImagemAvaliacao
    {
        string ObterUrlDaImagemDaAvaliacao(IAvaliacaoPesquisa avaliacao, string sulfixo = "listagem");
        string ObterUrlDaImagemDaAvaliacao(int idAvaliacao, string sulfixo = "listagem");
        void SalvarImagemDaAvaliacao(IAvaliacaoPesquisa avaliacao, string pathImagemTemp, string sulfixo = null);
    }
}
