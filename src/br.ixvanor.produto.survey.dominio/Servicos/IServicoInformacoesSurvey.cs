/*
 * Contract that returns content information for one user and a set of Ids under a given context
 * type.
 */
using System.Collections.Generic;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;

namespace br.ixvanor.produto.survey.dominio.Servicos
{
    public interface IServicoInformacoesSurvey
    {
        IEnumerable<InformacoesConteudo> Obter(int idUsuario, int[] ids, AvaliacaoPesquisaContextoTipo contextoTipo);
    }
}
