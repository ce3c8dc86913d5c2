// Stand-in for the ixvanor platform: the facade through which it reaches the Survey module.
using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.DTO.Produtos.Survey;
using br.ixvanor.produto.core.dominio.Produtos.LMS.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;

namespace br.ixvanor.produto.core.dominio.Produtos.Survey.Servicos.Interfaces
{
    public interface IServicoSurvey
    {
        IAvaliacaoPesquisa ObterAvaliacaoOuPesquisaPeloId(int id);
        IEnumerable<IAvaliacaoPesquisa> ObterAvaliacoesEPesquisasPelosIds(IEnumerable<int> ids);
        IEnumerable<IAvaliacaoPesquisa> ObterTodasAvaliacoesEPesquisas();
        IEnumerable<IAvaliacaoPesquisa> ObterTodasAvaliacoesEPesquisasAtivas();
        IEnumerable<IAvaliacaoPesquisaCategoria> ObterCategoriasDeAvaliacoesEPesquisas();
        IEnumerable<IAvaliacaoPesquisaResposta> ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(int idAvaliacaoPesquisa);
        IQueryable<IAvaliacaoPesquisaResposta> ObterTodasRespostasLazy();
        IEnumerable<IAvaliacaoPesquisaResposta> ObterRepostasPelosIdsDasAvaliacoesEPesquisas(IEnumerable<int> ids);
        IEnumerable<IAvaliacaoPesquisaResposta> ObterRepostasPelosIdsDasAvaliacoesEPesquisas(IEnumerable<int> ids, int idUsuario);
        IQueryable<IAvaliacaoPesquisaResposta> ObterRepostasPelosIdsDasAvaliacoesEPesquisasLazy(IEnumerable<int> ids);
        IEnumerable<IAvaliacaoPesquisaResposta> ObterRepostasPelosIdsDasAvaliacoesEPesquisasPorUsuario(int idUsuario, IEnumerable<int> ids, int? rodada = null);
        bool ExisteRespostaParaAvaliacao(int idUsuario, int idAvaliacao, int idContexto, AvaliacaoPesquisaContextoTipo contextoTipo, int? rodada = null);
        bool AvaliacaoPesquisaVinculadaNoCursoPossuiResposta(int IdAvaliacaoPesquisa, List<int> idCursoAvaliacaoPesquisa, CursoAvaliacaoPesquisaRealizacaoTipo realizacaoTipo);
        Progresso ObterProgressoUsuario(int idAvalicao, IUsuario usuario);
        Progresso ObterProgressoUsuario(int idAvalicao, AvaliacaoPesquisaContextoTipo contexto, IUsuario usuario);
        IAvaliacaoPesquisaResposta ObterRespostaDeUmaAvaliacaoOuPesquisa(int idRespostaAvaliacao);
        IQueryable<IAvaliacaoPesquisa> ObterTodasAvaliacoesEPesquisasLazy();
        IEnumerable<IAvaliacaoPesquisa> ObterAvaliacoesAtivasComQuestoesComFiltroEPaginacao(string palavraChave, List<int> idsCategorias, int paginaAtual, int registrosPorPagina, out int totalDeRegistros);
        IEnumerable<IAvaliacaoPesquisa> ObterAvaliacoesAtivasComQuestoesComFiltroEPaginacao(string palavraChave, IEnumerable<AvaliacaoPesquisaTipo> tipos, List<int> idsCategorias, int paginaAtual, int registrosPorPagina, out int totalDeRegistros);
        AvaliacaoPesquisaRespostaStatus ObterStatusRespostaUsuario(int idUsuario, int idAvaliacaoPesquisa, int idContexto, AvaliacaoPesquisaContextoTipo contexto);
        decimal ObterNotaRespostaUsuario(int idUsuario, int idAvaliacaoPesquisa, int idContexto, AvaliacaoPesquisaContextoTipo contexto);
        IQueryable<IAvalPesqRespostaConsolidada> ObterTodasAvaliacoesConsolidadasLazy();
        void ExcluirAvaliacaoPesquisaResposta(int idAvaliacaoPesquisaResposta);
        IEnumerable<InformacoesConteudo> ObterDetalhes(int idUsuario, int[] ids, AvaliacaoPesquisaContextoTipo contextoTipo);
        string ObterUrlDaImagemPadrao();
        void IniciarAvaliacaoPesquisa(int idAvaliacaoPesquisa, int idContexto, AvaliacaoPesquisaContextoTipo contextoTipo, int? contextoRodada, int? idMatricula, int idUsuario, int? idLiderado, bool manterStatusAIniciar, DateTime? dataLiberacao = null, bool persistirDados = true, bool visaoAdmin = false);
        IQueryable<IAvaliacaoPesquisaResposta> ObterRespostasDasAvaliacoesPosCurso(int rodadaContexto, int idCurso, int idUsuario);
        void DispensarAlunoDaAvaliacaoOnline(int idAvaliacao, int idContexto, int idCurso, int idAluno, int idUsuarioLogado, bool visaoAdmin = false, bool persistirDados = true, bool executarEvento = true);
        List<AvaliacaoPesquisaRespostaDTO> ObterUsuariosVinculadosAvaliacaoPesquisaPaginado(int idAvaliacao, int idUsuario, string palavraChave, PaginacaoDTO paginacao, out int totalRegistros, bool ehAdministrador = false);
        List<AvaliacaoPesquisaRespostaDTO> ObterTodosUsuariosVinculadosAvaliacaoPesquisaPaginado(int idAvaliacao, PaginacaoDTO paginacao, out int totalRegistros);
        List<AvaliacaoPesquisaQuestaoRespostaDTO> ObterQuestoesERespostasAvaliacaoDoUsuario(int idAvaliacaoPesquisa, int idAvaliacaoPesquisEtapaResposta, int idCurso, int idUsuario);
        List<AvaliacaoPesquisaQuestaoRespostaDTO> ObterQuestoesERespostasAvaliacaoDoUsuario(int idAvaliacaoPesquisa, int idAvaliacaoPesquisEtapaResposta, int idCurso);
    }
}
