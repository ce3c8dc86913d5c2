/*
 * Records a consolidated result for one survey answer, given its id, through the repository,
 * inside a unit of work that it opens when needed and saves unless the caller opts out.
 */
#region [ using ]

using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;

using br.ixvanor.produto.survey.dominio.Repositorios;
#endregion [ using ]

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public class ServicoAvalPesqRespostaConsolidada : IServicoAvalPesqRespostaConsolidada
    {
        #region [ construtores ]

        public ServicoAvalPesqRespostaConsolidada
            (IUnidadeDeTrabalho unidadeDeTrabalho, IRepositorioAvalPesqRespostaConsolidada repositorioAvalPesqRespostaConsolidada) 
        {
            _unidadeDeTrabalho = unidadeDeTrabalho;
            _repositorioAvalPesqRespostaConsolidada = repositorioAvalPesqRespostaConsolidada;

        }
        #endregion [ construtores ]

        #region [ campos ]        

        private readonly IUnidadeDeTrabalho _unidadeDeTrabalho;
        private readonly IRepositorioAvalPesqRespostaConsolidada _repositorioAvalPesqRespostaConsolidada;

        #endregion [ campos ]

        #region [ metodos ]

        public void RegistrarAvalPesqRespostaConsolidada (int idAvaliacaoPesquisaResposta, bool persistirDados = true)
        {
            // A new unit of work starts if either the session is closed or no transaction is
            // active; an open session with an active transaction is reused.
            if(!_unidadeDeTrabalho.ASessaoEstaAberta || !_unidadeDeTrabalho.ATransacaoEstaAtiva)
            {
                _unidadeDeTrabalho.Inicializar();
            }

            _repositorioAvalPesqRespostaConsolidada.RegistrarAvalPesqRespostaConsolidada(idAvaliacaoPesquisaResposta);

            // Passing false leaves saving to the caller, so several registrations can be committed
            // together by one later Salvar call.
            if(persistirDados)
            {
                _unidadeDeTrabalho.Salvar();
            }
        }

        #endregion [ metodos ]

    }
}
