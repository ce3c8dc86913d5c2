/*
 * Computes how many stages of an evaluation a user has completed, using that user's most recent
 * response from the repository.
 */
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Servicos.Interfaces;
using br.ixvanor.produto.survey.dominio.Repositorios;

namespace br.ixvanor.produto.survey.dominio.Servicos
{
    public class ServicoProgressoAvaliacao : IServicoProgressoAvaliacao
    {
        private readonly IRepositorioAvaliacaoPesquisaResposta _repositorioAvaliacaoPesquisaResposta;

        public ServicoProgressoAvaliacao(IRepositorioAvaliacaoPesquisaResposta repositorioAvaliacaoPesquisaResposta)
        {
            _repositorioAvaliacaoPesquisaResposta = repositorioAvaliacaoPesquisaResposta;
        }

        /// <summary>
        /// Example with 3 stages: no response gives 0/3, a response marked as done gives 3/3, and
        /// an open response with 2 closed stages gives 2/3.
        /// </summary>
        public Progresso ObterProgresso(IAvaliacaoPesquisa avaliacaoPesquisa, IUsuario usuario, AvaliacaoPesquisaContextoTipo? contexto = null)
        {
            var totalDeEtapas = avaliacaoPesquisa.Etapas.Count();
            // A null contexto matches responses of any context type; among the matches, the one
            // with the latest DataInicio is used.
            var resposta = _repositorioAvaliacaoPesquisaResposta.ObterTodosOnde(x => x.AvaliacaoPesquisa.Id == avaliacaoPesquisa.Id && x.Usuario.Id == usuario.Id && (contexto == null || x.Contexto.Tipo == contexto))
                .OrderByDescending(x => x.DataInicio).FirstOrDefault();

            if (resposta == null) return new Progresso(totalDeEtapas, 0);
            // A completed response counts all stages, whether or not each stage entry is marked
            // closed.
            if (resposta.FoiRealizada) return new Progresso(totalDeEtapas, totalDeEtapas);
            return new Progresso(totalDeEtapas, resposta.RespostasDasEtapas.Count(x => x.Encerrada));
        }
    }
}
