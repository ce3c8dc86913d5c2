/*
 * Declares the survey repository contracts, each extending the generic IRepositorio<T> for one
 * survey entity with only the extra queries and commands that entity needs. Category repositories
 * add a check for whether any question or evaluation still points at a category. The quesito and
 * escala repositories add overloads that build the entity from text and language and return it.
 * Paged queries hand back one page and report the full match count through an out parameter. The
 * answer repository groups per-context permission checks, grading writes and pending-correction
 * reads.
 */
using System.Collections.Generic;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.DTO.Produtos.Survey;
using br.ixvanor.produto.core.dominio.Produtos.LMS.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.survey.dominio.DTO;
using br.ixvanor.produto.survey.dominio.Entidades;

namespace br.ixvanor.produto.survey.dominio.Repositorios
{
    public interface IRepositorioQuestaoCategoria : IRepositorio<QuestaoCategoria>
    {
        /// <summary>
        /// Returns true when at least one Questao lists the category with this id; the
        /// implementation scans every question's Categorias.
        /// </summary>
        bool TemRelacionamentos(int id);
    }

    public interface IRepositorioAvaliacaoPesquisaCategoria : IRepositorio<AvaliacaoPesquisaCategoria>
    {
        /// <summary>
        /// Returns true when at least one AvaliacaoPesquisa lists the category with this id among
        /// its Categorias.
        /// </summary>
        bool TemRelacionamentos(int id);
    }

    /// <summary>
    /// Adds nothing to the base contract; the implementation reads these join rows out of each
    /// Questao's QuestaoCategorias rather than from a set of their own.
    /// </summary>
    public interface IRepositorioQuestaoQuestaoCategoria : IRepositorio<QuestaoQuestaoCategoria> { }

    /// <summary>
    /// Adds nothing to the base contract; its rows are read out of each AvaliacaoPesquisa's
    /// AvaliacaoPesquisaCategorias.
    /// </summary>
    public interface IRepositorioAvalPesquisaAvalCategoria : IRepositorio<AvalPesquisaAvalCategoria> { }

    public interface IRepositorioQuestaoQuesito : IRepositorio<QuestaoQuesito>
    {
        /// <summary>
        /// Builds a QuestaoQuesito from the text and language, registers it through the base
        /// Adicionar and returns that same instance so the caller can link it at once.
        /// </summary>
        IQuestaoQuesito Adicionar(string texto, IIdioma idioma);
    }

    public interface IRepositorioQuestaoEscala : IRepositorio<QuestaoEscala>
    {
        /// <summary>
        /// Same shape as the quesito overload: builds a QuestaoEscala, registers it and returns it.
        /// </summary>
        IQuestaoEscala Adicionar(string texto, IIdioma idioma);
    }

    public interface IRepositorioQuestao : IRepositorio<Questao>
    {
        /// <summary>
        /// A null or empty filter list means "no filter" for that criterion; paginaAtual starts at
        /// 1, and quantidadeTotalRegistros receives the count of all matches, not of the page.
        /// </summary>
        IEnumerable<IQuestao> ObterComPaginacao(string palavraChave, List<QuestaoTipo> tipos, List<int> idsCategorias, List<int> idsIndicadores, int paginaAtual, int registrosPorPagina, out int quantidadeTotalRegistros);
    }

    public interface IRepositorioAvaliacaoPesquisa : IRepositorio<AvaliacaoPesquisa>
    {
        /// <summary>
        /// Rows are the liderados of answers where idLider is the answering user in a
        /// GestorLiderado context; idIdioma only picks the title translation.
        /// </summary>
        IEnumerable<UsuarioAvaliacaoDeEficaciaDTO> ObterAvaliacoesDeEficaciaPorUsuarioViaProc(int idLider, int idIdioma);
        List<UsuarioIniciarAvalicaoPesquisaProc> ObterUsuariosIniciarAvaliacaoPesquisaViaProc();
        /// <summary>
        /// Same rows as the parameterless overload, narrowed to idUsuario after the full list is
        /// built.
        /// </summary>
        List<UsuarioIniciarAvalicaoPesquisaProc> ObterUsuariosIniciarAvaliacaoPesquisaViaProc(int idUsuario);
        List<SubtrilhaConteudoDTO> ObterVinculosEmSubtrilha(int idConteudo, PaginacaoDTO paginacao, out int totalRegistros);
        /// <summary>
        /// True once any answer to the evaluation has a status other than NaoIniciada.
        /// </summary>
        bool PossuiResposta(int idAvaliacaoPesquisa);
        /// <summary>
        /// One row per alternative of each multiple-choice question in the stage, with how many
        /// stage answers chose it.
        /// </summary>
        List<RelatorioMultiplaEscolhasRespostasDTO> RetornaDadosDaEtapa(int idAvaliacaoPesquisa, int idEtapa);
    }

    public interface IRepositorioAvaliacaoPesquisaResposta : IRepositorio<AvaliacaoPesquisaResposta>
    {
        /// <summary>
        /// Each ExecutarPROC method returns a list of one row echoing its inputs when the user may
        /// start the evaluation in that context, or an empty list when not.
        /// </summary>
        IEnumerable<UsuarioIniciarAvalicaoPesquisaProc> ExecutarPROC_ObterUsuariosIniciarAvaliacaoPesquisaCursoOnline(int idUsuario, int idAvaliacaoPesquisa, int idContexto, string contextoTipo, int? contextoRodada, int? idMatricula, int? idLiderado);
        IEnumerable<UsuarioIniciarAvalicaoPesquisaProc> ExecutarPROC_ObterUsuariosIniciarAvaliacaoPesquisaCursoPresencial(int idUsuario, int idAvaliacaoPesquisa, int idContexto, string contextoTipo, int? contextoRodada, int? idMatricula, int? idLiderado);
        IEnumerable<UsuarioIniciarAvalicaoPesquisaProc> ExecutarPROC_ObterUsuariosIniciarAvaliacaoPesquisaTrilha(int idUsuario, int idAvaliacaoPesquisa, int idContexto, string contextoTipo);
        IEnumerable<UsuarioIniciarAvalicaoPesquisaProc> ExecutarPROC_ObterUsuariosIniciarAvaliacaoPesquisaUsuario(int idUsuario, int idAvaliacaoPesquisa, int idContexto, string contextoTipo);
        /// <summary>
        /// Locates the stage answer by id within the given user's answers to the evaluation and
        /// overwrites its grade; no match throws.
        /// </summary>
        void AtuaizarNotaPesquisaEtapa(int idAvaliacaoPesquisa, int idAvaliacaoPesquisaEtapaResposta, int idUsuario, double nota);
        /// <summary>
        /// Appends a per-question grade detail to one stage answer of the given answer; both ids
        /// must exist.
        /// </summary>
        void PreencherDetalhamentoNotaAvaliacaoPesquisa(int idAvaliacaoPesquisaResposta, int idAvaliacaoPesquisaEtapaResposta, int idCorretor, int idQuestao, double notaMaxima, double notaPreenchida);
        List<DetalhamentoNotaAvaliacaoPesquisaEtapaRespostaDTO> ObterTodosDetalhamentoNotaAvaliacaoPesquisa();
        bool ExisteAvaliacaoPesquisaEtapaPendenteDeCorrecao(int idAvaliacaoPesquisaEtapa);
        void ExcluirAvaliacaoPesquisaResposta(int idAvaliacaoPesquisaResposta);
        /// <summary>
        /// Only links whose realization type equals realizacaoTipo and only answers in course-type
        /// contexts count.
        /// </summary>
        bool AvaliacaoPesquisaVinculadaNoCursoJaPossuiResposta(int idAvaliacaoPesquisa, List<int> idsCursoAvaliacaoPesquisa, CursoAvaliacaoPesquisaRealizacaoTipo realizacaoTipo);
        /// <summary>
        /// ehAdministrador lifts the leader restriction, so administrators see every pending user
        /// of the evaluation.
        /// </summary>
        IEnumerable<AvaliacaoPesquisaRespostaDTO> ObterUsuariosAvalicaoPesquisaCorrecaoPendente(int idAvaliacaoPesquisa, int idUsuario, string palavraChave, PaginacaoDTO paginacao, out int totalRegistros, bool ehAdministrador);
        IEnumerable<AvaliacaoPesquisaRespostaDTO> ObterTodosUsuariosAvalicaoPesquisaCorrecaoPendente(int idAvaliacaoPesquisa, PaginacaoDTO paginacao, out int totalRegistros);
        List<AvaliacaoPesquisaQuestaoRespostaDTO> ObterQuestoesERespostasDeUmaAvaliacaoPeloIdDoUsuario(int idAvaliacaoPesquisa, int idAvaliacaoPesquisaEtapaResposta, int idCurso, int idUsuario);
        List<AvaliacaoPesquisaQuestaoRespostaDTO> ObterQuestoesERespostasDeUmaAvaliacaoPeloIdAvaliacao(int idAvaliacaoPesquisa, int idAvaliacaoPesquisaEtapaResposta, int idCurso);
    }

    public interface IRepositorioAvalPesqRespostaConsolidada : IRepositorio<AvalPesqRespostaConsolidada>
    {
        /// <summary>
        /// Keeps one consolidated row in step with the answer: adds it when missing, removes it
        /// when the answer no longer exists.
        /// </summary>
        void RegistrarAvalPesqRespostaConsolidada(int idAvaliacaoPesquisaResposta);
    }

    public interface IRepositorioTurmaAvaliacaoPesquisaResposta : IRepositorio<TurmaAvaliacaoPesquisaResposta>
    {
        /// <summary>
        /// Returns each distinct answer id linked to the turma, once.
        /// </summary>
        IEnumerable<int> ObterTodosOsIdsRespostaPeloIdTurmaDapper(int idTurma);
    }
}
