using System.Linq.Expressions;
using System.Web;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.Excecoes;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.DTO.Produtos.Survey;
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.LMS.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.Survey.DTO;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.survey.dominio.DTO;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
	public partial class ServicoAvaliacaoPesquisa : IServicoAvaliacaoPesquisa
	{
	}
}
