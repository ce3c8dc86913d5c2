/*
 * Implements the survey repository contracts on the generic Repositorio<T> and the shared
 * BancoDeDados, answering queries by composing LINQ over entity sets and their navigation
 * properties. Join entities have no set of their own: their repositories override Conjunto() to
 * flatten them out of the owning aggregate. Paged methods build the full filtered, ordered list
 * first, take its Count as the total, then Skip/Take a single page, with pages numbered from 1.
 * The answer repository routes its four permission checks through Permissao, which yields a
 * one-row or empty list, and reaches stage answers by casting RespostasDasEtapas to
 * AvaliacaoPesquisaEtapaResposta.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.DTO.Produtos.Survey;
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades;
using br.ixvanor.produto.core.dominio.Produtos.LMS.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.lms.dominio.Entidades;
using br.ixvanor.produto.plataforma.Dados;
using br.ixvanor.produto.survey.dominio.DTO;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Repositorios;

namespace br.ixvanor.produto.survey.infra.Repositorios
{
    public class RepositorioQuestaoCategoria : Repositorio<QuestaoCategoria>, IRepositorioQuestaoCategoria
    {
        public RepositorioQuestaoCategoria(BancoDeDados bancoDeDados) : base(bancoDeDados) { }

        /// <summary>
        /// Scans every Questao and stops at the first one holding the category id.
        /// </summary>
        public bool TemRelacionamentos(int id) => _bancoDeDados.Conjunto<Questao>().Any(x => x.Categorias.Any(c => c.Id == id));
    }

    public class RepositorioAvaliacaoPesquisaCategoria : Repositorio<AvaliacaoPesquisaCategoria>, IRepositorioAvaliacaoPesquisaCategoria
    {
        public RepositorioAvaliacaoPesquisaCategoria(BancoDeDados bancoDeDados) : base(bancoDeDados) { }

        /// <summary>
        /// Same scan as the question-category check, over AvaliacaoPesquisa.
        /// </summary>
        public bool TemRelacionamentos(int id) => _bancoDeDados.Conjunto<AvaliacaoPesquisa>().Any(x => x.Categorias.Any(c => c.Id == id));
    }

    public class RepositorioQuestaoQuestaoCategoria : Repositorio<QuestaoQuestaoCategoria>, IRepositorioQuestaoQuestaoCategoria
    {
        public RepositorioQuestaoQuestaoCategoria(BancoDeDados bancoDeDados) : base(bancoDeDados) { }

        /// <summary>
        /// Join rows live inside Questao, so the base reads them by flattening every question's
        /// QuestaoCategorias; a question with none contributes nothing.
        /// </summary>
        protected override IEnumerable<QuestaoQuestaoCategoria> Conjunto() => _bancoDeDados.Conjunto<Questao>().SelectMany(x => x.QuestaoCategorias);
    }

    public class RepositorioAvalPesquisaAvalCategoria : Repositorio<AvalPesquisaAvalCategoria>, IRepositorioAvalPesquisaAvalCategoria
    {
        public RepositorioAvalPesquisaAvalCategoria(BancoDeDados bancoDeDados) : base(bancoDeDados) { }

        /// <summary>
        /// Flattens AvaliacaoPesquisaCategorias of every evaluation, as the question-category
        /// repository does for questions.
        /// </summary>
        protected override IEnumerable<AvalPesquisaAvalCategoria> Conjunto() => _bancoDeDados.Conjunto<AvaliacaoPesquisa>().SelectMany(x => x.AvaliacaoPesquisaCategorias);
    }

    public class RepositorioQuestaoQuesito : Repositorio<QuestaoQuesito>, IRepositorioQuestaoQuesito
    {
        public RepositorioQuestaoQuesito(BancoDeDados bancoDeDados) : base(bancoDeDados) { }

        /// <summary>
        /// The inner Adicionar(quesito) resolves to the base overload taking the entity, so this
        /// does not recurse; the returned object is the one that was registered.
        /// </summary>
        public IQuestaoQuesito Adicionar(string texto, IIdioma idioma)
        {
            var quesito = new QuestaoQuesito(texto, idioma);
            Adicionar(quesito);
            return quesito;
        }
    }

    public class RepositorioQuestaoEscala : Repositorio<QuestaoEscala>, IRepositorioQuestaoEscala
    {
        public RepositorioQuestaoEscala(BancoDeDados bancoDeDados) : base(bancoDeDados) { }

        public IQuestaoEscala Adicionar(string texto, IIdioma idioma)
        {
            var escala = new QuestaoEscala(texto, idioma);
            Adicionar(escala);
            return escala;
        }
    }

    public class RepositorioQuestao : Repositorio<Questao>, IRepositorioQuestao
    {
        public RepositorioQuestao(BancoDeDados bancoDeDados) : base(bancoDeDados) { }

        public IEnumerable<IQuestao> ObterComPaginacao(string palavraChave, List<QuestaoTipo> tipos, List<int> idsCategorias, List<int> idsIndicadores, int paginaAtual, int registrosPorPagina, out int quantidadeTotalRegistros)
        {
            // Keeps only root questions (no QuestaoPai) not owned by a stage; each list filter
            // passes when the list is null or empty, the keyword is trimmed and matched
            // case-insensitively anywhere in any translation, and category or indicator filters
            // pass when any id overlaps. Newest ids come first.
            var questoes = Conjunto().Where(x => x.QuestaoPai == null && x.AvaliacaoPesquisaEtapa == null
                && (string.IsNullOrWhiteSpace(palavraChave) || x.Traducoes.Any(t => t.Questao.IndexOf(palavraChave.Trim(), StringComparison.OrdinalIgnoreCase) >= 0))
                && (tipos == null || !tipos.Any() || tipos.Contains(x.Tipo))
                && (idsCategorias == null || !idsCategorias.Any() || x.Categorias.Any(c => idsCategorias.Contains(c.Id)))
                && (idsIndicadores == null || !idsIndicadores.Any() || x.Indicadores.Any(i => idsIndicadores.Contains(i.Id))))
                .OrderByDescending(x => x.Id).ToList();
            quantidadeTotalRegistros = questoes.Count;
            // Page math: paginaAtual 3 with 10 per page skips 20 and takes rows 21 to 30; a page
            // past the end yields an empty list while the total stays correct.
            return questoes.Skip((paginaAtual - 1) * registrosPorPagina).Take(registrosPorPagina).ToList();
        }
    }

    public class RepositorioAvaliacaoPesquisa : Repositorio<AvaliacaoPesquisa>, IRepositorioAvaliacaoPesquisa
    {
        public RepositorioAvaliacaoPesquisa(BancoDeDados bancoDeDados) : base(bancoDeDados) { }

        /// <summary>
        /// Every answer in the database, shared by the queries below.
        /// </summary>
        private IEnumerable<AvaliacaoPesquisaResposta> Respostas => _bancoDeDados.Conjunto<AvaliacaoPesquisaResposta>();

        public IEnumerable<UsuarioAvaliacaoDeEficaciaDTO> ObterAvaliacoesDeEficaciaPorUsuarioViaProc(int idLider, int idIdioma)
        {
            // The title falls back to the first translation when none matches idIdioma; that
            // fallback is evaluated for each row, so every matched evaluation needs at least one
            // translation or First throws.
            return Respostas.Where(x => x.Usuario.Id == idLider && x.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.GestorLiderado && x.Liderado != null)
                .Select(x => new UsuarioAvaliacaoDeEficaciaDTO
                {
                    IdUsuario = x.Liderado.Id,
                    Nome = x.Liderado.Nome,
                    IdAvaliacaoPesquisa = x.AvaliacaoPesquisa.Id,
                    Titulo = x.AvaliacaoPesquisa.Traducoes.Where(t => t.Idioma.Id == idIdioma).DefaultIfEmpty(x.AvaliacaoPesquisa.Traducoes.First()).First().Titulo,
                    IdContexto = x.Contexto.Id,
                    ContextoTipo = x.Contexto.Tipo,
                    Status = x.Status
                }).ToList();
        }

        public List<UsuarioIniciarAvalicaoPesquisaProc> ObterUsuariosIniciarAvaliacaoPesquisaViaProc()
        {
            // ContextoTipo is stored as the enum's name, and IdLiderado stays null when the answer
            // has no liderado.
            return Respostas.Where(x => x.Status == AvaliacaoPesquisaRespostaStatus.Ainiciar)
                .Select(x => new UsuarioIniciarAvalicaoPesquisaProc
                {
                    IdUsuario = x.Usuario.Id,
                    IdAvaliacaoPesquisa = x.AvaliacaoPesquisa.Id,
                    IdContexto = x.Contexto.Id,
                    ContextoTipo = x.Contexto.Tipo.ToString(),
                    RodadaContexto = x.Contexto.RodadaContexto,
                    IdMatricula = x.Contexto.IdMatricula,
                    IdLiderado = x.Liderado?.Id
                }).ToList();
        }

        public List<UsuarioIniciarAvalicaoPesquisaProc> ObterUsuariosIniciarAvaliacaoPesquisaViaProc(int idUsuario)
        {
            // Builds the full pending list for all users, then keeps this user's rows.
            return ObterUsuariosIniciarAvaliacaoPesquisaViaProc().Where(x => x.IdUsuario == idUsuario).ToList();
        }

        public List<SubtrilhaConteudoDTO> ObterVinculosEmSubtrilha(int idConteudo, PaginacaoDTO paginacao, out int totalRegistros)
        {
            // Subtrilhas containing the content in any item, sorted by name; paging works as in
            // the question query, with the page read from paginacao.
            var vinculos = _bancoDeDados.Conjunto<SubTrilha>().Where(x => x.ItensSubTrilha.Any(i => i.IdConteudo == idConteudo))
                .Select(x => new SubtrilhaConteudoDTO { IdSubTrilha = x.Id, Nome = x.Nome, IdConteudo = idConteudo }).OrderBy(x => x.Nome).ToList();
            totalRegistros = vinculos.Count;
            return vinculos.Skip((paginacao.PaginaAtual - 1) * paginacao.RegistrosPorPagina).Take(paginacao.RegistrosPorPagina).ToList();
        }

        public bool PossuiResposta(int idAvaliacaoPesquisa)
        {
            // An answer still in NaoIniciada does not count, so an evaluation with only unstarted
            // answers returns false.
            return Respostas.Any(x => x.AvaliacaoPesquisa.Id == idAvaliacaoPesquisa && x.Status != AvaliacaoPesquisaRespostaStatus.NaoIniciada);
        }

        public List<RelatorioMultiplaEscolhasRespostasDTO> RetornaDadosDaEtapa(int idAvaliacaoPesquisa, int idEtapa)
        {
            // Gathers the item answers of this stage across every answer to the evaluation; these
            // are then counted per alternative.
            var respostasDaEtapa = Respostas.Where(x => x.AvaliacaoPesquisa.Id == idAvaliacaoPesquisa)
                .SelectMany(x => x.RespostasDasEtapas).Cast<AvaliacaoPesquisaEtapaResposta>().Where(x => x.Etapa.Id == idEtapa)
                .SelectMany(x => x.Respostas).ToList();
            // Throws when the evaluation has no stage with idEtapa; ObterPorId returning null for
            // an unknown evaluation also fails here.
            var etapa = ObterPorId(idAvaliacaoPesquisa).Etapas.First(x => x.Id == idEtapa);

            // Crosses each multiple-choice question with its alternatives, so a question with 3
            // alternatives yields 3 rows, including alternatives nobody picked (count 0); matching
            // compares the Alternativa objects with ==.
            return etapa.Questoes.Where(x => x.Questao.MultiplaEscolha != null)
                .SelectMany(x => x.Questao.MultiplaEscolha.Alternativas, (q, alternativa) => new RelatorioMultiplaEscolhasRespostasDTO
                {
                    IdQuestao = q.Questao.Id,
                    Questao = q.Questao.Traducoes.First().Questao,
                    IdAlternativa = alternativa.Id,
                    Alternativa = alternativa.Traducoes.First().Texto,
                    QuantidadeDeRespostas = respostasDaEtapa.Count(r => r.Alternativa == alternativa)
                }).ToList();
        }
    }

    public class RepositorioAvaliacaoPesquisaResposta : Repositorio<AvaliacaoPesquisaResposta>, IRepositorioAvaliacaoPesquisaResposta
    {
        /// <summary>
        /// Context types treated as a course link when checking whether a linked evaluation already
        /// has answers.
        /// </summary>
        private static readonly AvaliacaoPesquisaContextoTipo[] ContextosDoVinculoNoCurso =
        {
            AvaliacaoPesquisaContextoTipo.CursoOnline, AvaliacaoPesquisaContextoTipo.CursoPresencial, AvaliacaoPesquisaContextoTipo.VersaoCursoPresencial,
            AvaliacaoPesquisaContextoTipo.EmailURLSoSQ, AvaliacaoPesquisaContextoTipo.Turma
        };

        public RepositorioAvaliacaoPesquisaResposta(BancoDeDados bancoDeDados) : base(bancoDeDados) { }

        /// <summary>
        /// Stage answers of every answer to the given evaluation, across all users.
        /// </summary>
        private IEnumerable<AvaliacaoPesquisaEtapaResposta> EtapasRespondidas(int idAvaliacaoPesquisa) =>
            Conjunto().Where(x => x.AvaliacaoPesquisa.Id == idAvaliacaoPesquisa).SelectMany(x => x.RespostasDasEtapas).Cast<AvaliacaoPesquisaEtapaResposta>();

        /// <summary>
        /// The list's emptiness carries the verdict: one row copying the inputs when permitido,
        /// none otherwise.
        /// </summary>
        private static List<UsuarioIniciarAvalicaoPesquisaProc> Permissao(bool permitido, int idUsuario, int idAvaliacaoPesquisa, int idContexto, string contextoTipo, int? contextoRodada = null, int? idMatricula = null, int? idLiderado = null)
        {
            var permissoes = new List<UsuarioIniciarAvalicaoPesquisaProc>();
            if (permitido)
                permissoes.Add(new UsuarioIniciarAvalicaoPesquisaProc { IdUsuario = idUsuario, IdAvaliacaoPesquisa = idAvaliacaoPesquisa, IdContexto = idContexto, ContextoTipo = contextoTipo, RodadaContexto = contextoRodada, IdMatricula = idMatricula, IdLiderado = idLiderado });
            return permissoes;
        }

        private Aluno AlunoDoCurso(int idUsuario, int idContexto, out Curso curso)
        {
            // idContexto is read as a CursoAvaliacaoPesquisa id; curso is null when that link does
            // not exist, and the student is looked up by user independently of the course.
            curso = _bancoDeDados.Conjunto<CursoAvaliacaoPesquisa>().FirstOrDefault(x => x.Id == idContexto)?.Curso;
            return _bancoDeDados.Conjunto<Aluno>().FirstOrDefault(x => x.Usuario.Id == idUsuario);
        }

        public IEnumerable<UsuarioIniciarAvalicaoPesquisaProc> ExecutarPROC_ObterUsuariosIniciarAvaliacaoPesquisaCursoOnline(int idUsuario, int idAvaliacaoPesquisa, int idContexto, string contextoTipo, int? contextoRodada, int? idMatricula, int? idLiderado)
        {
            var aluno = AlunoDoCurso(idUsuario, idContexto, out var curso);
            // A null contextoRodada accepts any round; with contextoRodada 2, only an online
            // enrolment in that course with Rodada 2 grants access.
            var permitido = curso != null && aluno != null && aluno.CursosOnlineAluno.Any(x => x.CursoOnline.Id == curso.Id && (!contextoRodada.HasValue || x.Rodada == contextoRodada));
            return Permissao(permitido, idUsuario, idAvaliacaoPesquisa, idContexto, contextoTipo, contextoRodada, idMatricula, idLiderado);
        }

        public IEnumerable<UsuarioIniciarAvalicaoPesquisaProc> ExecutarPROC_ObterUsuariosIniciarAvaliacaoPesquisaCursoPresencial(int idUsuario, int idAvaliacaoPesquisa, int idContexto, string contextoTipo, int? contextoRodada, int? idMatricula, int? idLiderado)
        {
            var aluno = AlunoDoCurso(idUsuario, idContexto, out var curso);
            // The enrolment must match both idMatricula and the course; a null idMatricula never
            // equals an enrolment id, so it always denies.
            var permitido = curso != null && aluno != null && aluno.MatriculasCursoPresencial.Any(x => x.Id == idMatricula && x.Curso.Id == curso.Id);
            return Permissao(permitido, idUsuario, idAvaliacaoPesquisa, idContexto, contextoTipo, contextoRodada, idMatricula, idLiderado);
        }

        public IEnumerable<UsuarioIniciarAvalicaoPesquisaProc> ExecutarPROC_ObterUsuariosIniciarAvaliacaoPesquisaTrilha(int idUsuario, int idAvaliacaoPesquisa, int idContexto, string contextoTipo)
        {
            // The user must be among the trilha's users, with idContexto taken as the trilha id.
            var permitido = _bancoDeDados.Conjunto<Trilha>().Any(x => x.Id == idContexto && x.Usuarios.Any(u => u.Id == idUsuario));
            return Permissao(permitido, idUsuario, idAvaliacaoPesquisa, idContexto, contextoTipo);
        }

        public IEnumerable<UsuarioIniciarAvalicaoPesquisaProc> ExecutarPROC_ObterUsuariosIniciarAvaliacaoPesquisaUsuario(int idUsuario, int idAvaliacaoPesquisa, int idContexto, string contextoTipo)
        {
            // The user must be listed directly on the evaluation; idContexto plays no part in the
            // check.
            var permitido = _bancoDeDados.Conjunto<AvaliacaoPesquisa>().Any(x => x.Id == idAvaliacaoPesquisa && x.Usuarios.Any(u => u.Id == idUsuario));
            return Permissao(permitido, idUsuario, idAvaliacaoPesquisa, idContexto, contextoTipo);
        }

        public void AtuaizarNotaPesquisaEtapa(int idAvaliacaoPesquisa, int idAvaliacaoPesquisaEtapaResposta, int idUsuario, double nota)
        {
            // Searches only this user's answers to the evaluation; First throws when the stage
            // answer id is not among them.
            Conjunto().Where(x => x.AvaliacaoPesquisa.Id == idAvaliacaoPesquisa && x.Usuario.Id == idUsuario)
                .SelectMany(x => x.RespostasDasEtapas).Cast<AvaliacaoPesquisaEtapaResposta>()
                .First(x => x.Id == idAvaliacaoPesquisaEtapaResposta).AtualizarNota(nota);
        }

        public void PreencherDetalhamentoNotaAvaliacaoPesquisa(int idAvaliacaoPesquisaResposta, int idAvaliacaoPesquisaEtapaResposta, int idCorretor, int idQuestao, double notaMaxima, double notaPreenchida)
        {
            // ObterPorId must find the answer and the stage id must belong to it, or the call
            // fails before any detail is written.
            ObterPorId(idAvaliacaoPesquisaResposta).RespostasDasEtapas.Cast<AvaliacaoPesquisaEtapaResposta>()
                .First(x => x.Id == idAvaliacaoPesquisaEtapaResposta).PreencherDetalhamentoNota(idCorretor, idQuestao, notaMaxima, notaPreenchida);
        }

        public List<DetalhamentoNotaAvaliacaoPesquisaEtapaRespostaDTO> ObterTodosDetalhamentoNotaAvaliacaoPesquisa()
        {
            // Flattens every grade detail of every stage answer of every answer; parent ids come
            // from the detail's back-references.
            return Conjunto().SelectMany(x => x.RespostasDasEtapas).Cast<AvaliacaoPesquisaEtapaResposta>().SelectMany(x => x.DetalhamentoNotas)
                .Select(x => new DetalhamentoNotaAvaliacaoPesquisaEtapaRespostaDTO
                {
                    IdAvaliacaoPesquisaResposta = x.EtapaResposta.AvaliacaoPesquisaResposta.Id,
                    IdAvaliacaoPesquisaEtapaResposta = x.EtapaResposta.Id,
                    IdCorretor = x.IdCorretor,
                    IdQuestao = x.IdQuestao,
                    NotaMaxima = x.NotaMaxima,
                    NotaPreenchida = x.NotaPreenchida
                }).ToList();
        }

        public bool ExisteAvaliacaoPesquisaEtapaPendenteDeCorrecao(int idAvaliacaoPesquisaEtapa)
        {
            // True when any stage answer of that stage, in any answer, is still awaiting
            // correction.
            return Conjunto().SelectMany(x => x.RespostasDasEtapas).Cast<AvaliacaoPesquisaEtapaResposta>().Any(x => x.Etapa.Id == idAvaliacaoPesquisaEtapa && x.CorrecaoPendente);
        }

        public void ExcluirAvaliacaoPesquisaResposta(int idAvaliacaoPesquisaResposta)
        {
            // A missing answer is tolerated; its consolidated rows are still removed below.
            var resposta = ObterPorId(idAvaliacaoPesquisaResposta);
            if (resposta != null) Remover(resposta);
            foreach (var consolidada in _bancoDeDados.Conjunto<AvalPesqRespostaConsolidada>().Where(x => x.IdAvaliacaoPesquisaResposta == idAvaliacaoPesquisaResposta))
                _bancoDeDados.Remover(consolidada);
        }

        public bool AvaliacaoPesquisaVinculadaNoCursoJaPossuiResposta(int idAvaliacaoPesquisa, List<int> idsCursoAvaliacaoPesquisa, CursoAvaliacaoPesquisaRealizacaoTipo realizacaoTipo)
        {
            // First keeps only the given link ids whose realization type matches; both enums are
            // compared through their int values, so the check relies on their numbering agreeing.
            var idsContextos = _bancoDeDados.Conjunto<CursoAvaliacaoPesquisa>()
                .Where(x => idsCursoAvaliacaoPesquisa.Contains(x.Id) && (int)x.RealizacaoTipo == (int)realizacaoTipo).Select(x => x.Id).ToList();
            // An empty idsCursoAvaliacaoPesquisa leaves no contexts to match, so the result is
            // false.
            return Conjunto().Any(x => x.AvaliacaoPesquisa.Id == idAvaliacaoPesquisa && ContextosDoVinculoNoCurso.Contains(x.Contexto.Tipo) && idsContextos.Contains(x.Contexto.Id));
        }

        public IEnumerable<AvaliacaoPesquisaRespostaDTO> ObterUsuariosAvalicaoPesquisaCorrecaoPendente(int idAvaliacaoPesquisa, int idUsuario, string palavraChave, PaginacaoDTO paginacao, out int totalRegistros, bool ehAdministrador)
        {
            // Non-administrators see only users whose leader is idUsuario; the keyword match uses
            // string.Contains, which is case-sensitive.
            return CorrecoesPendentes(idAvaliacaoPesquisa, x => (ehAdministrador || (x.Usuario.Lider != null && x.Usuario.Lider.Id == idUsuario)) && (string.IsNullOrWhiteSpace(palavraChave) || x.Usuario.Nome.Contains(palavraChave)), paginacao, out totalRegistros);
        }

        public IEnumerable<AvaliacaoPesquisaRespostaDTO> ObterTodosUsuariosAvalicaoPesquisaCorrecaoPendente(int idAvaliacaoPesquisa, PaginacaoDTO paginacao, out int totalRegistros)
        {
            // Passes a filter that accepts everything, so only the evaluation and pending flags
            // apply.
            return CorrecoesPendentes(idAvaliacaoPesquisa, x => true, paginacao, out totalRegistros);
        }

        private IEnumerable<AvaliacaoPesquisaRespostaDTO> CorrecoesPendentes(int idAvaliacaoPesquisa, Func<AvaliacaoPesquisaResposta, bool> filtro, PaginacaoDTO paginacao, out int totalRegistros)
        {
            // Emits one row per pending stage answer, so a user with two pending stages appears
            // twice and totalRegistros counts rows, not users; the answer itself must also be
            // flagged CorrecaoPendente.
            var pendentes = Conjunto().Where(x => x.AvaliacaoPesquisa.Id == idAvaliacaoPesquisa && x.CorrecaoPendente && filtro(x))
                .SelectMany(x => x.RespostasDasEtapas.Cast<AvaliacaoPesquisaEtapaResposta>().Where(e => e.CorrecaoPendente), (x, etapa) => new AvaliacaoPesquisaRespostaDTO
                {
                    IdAvaliacaoPesquisaResposta = x.Id,
                    IdAvaliacaoPesquisa = idAvaliacaoPesquisa,
                    IdAvaliacaoPesquisaEtapaResposta = etapa.Id,
                    IdUsuario = x.Usuario.Id,
                    Nome = x.Usuario.Nome,
                    DataFinalizacao = x.DataFinalizacao,
                    Status = x.Status
                }).OrderBy(x => x.Nome).ToList();
            totalRegistros = pendentes.Count;
            return pendentes.Skip((paginacao.PaginaAtual - 1) * paginacao.RegistrosPorPagina).Take(paginacao.RegistrosPorPagina).ToList();
        }

        public List<AvaliacaoPesquisaQuestaoRespostaDTO> ObterQuestoesERespostasDeUmaAvaliacaoPeloIdDoUsuario(int idAvaliacaoPesquisa, int idAvaliacaoPesquisaEtapaResposta, int idCurso, int idUsuario)
        {
            // Builds the rows for all users of the stage answer, then keeps this user's.
            return ObterQuestoesERespostasDeUmaAvaliacaoPeloIdAvaliacao(idAvaliacaoPesquisa, idAvaliacaoPesquisaEtapaResposta, idCurso).Where(x => x.IdUsuario == idUsuario).ToList();
        }

        public List<AvaliacaoPesquisaQuestaoRespostaDTO> ObterQuestoesERespostasDeUmaAvaliacaoPeloIdAvaliacao(int idAvaliacaoPesquisa, int idAvaliacaoPesquisaEtapaResposta, int idCurso)
        {
            // Link ids of the course; idCurso 0 turns the course filter off below instead of using
            // this list.
            var idsContextosDoCurso = _bancoDeDados.Conjunto<CursoAvaliacaoPesquisa>().Where(x => x.Curso.Id == idCurso).Select(x => x.Id).ToList();
            return EtapasRespondidas(idAvaliacaoPesquisa)
                .Where(x => x.Id == idAvaliacaoPesquisaEtapaResposta && (idCurso == 0 || idsContextosDoCurso.Contains(x.AvaliacaoPesquisaResposta.Contexto.Id)))
                .SelectMany(x => x.QuestoesSorteadas, (etapa, questao) => new AvaliacaoPesquisaQuestaoRespostaDTO
                {
                    IdQuestao = questao.Questao.Id,
                    Questao = questao.Questao.Traducoes.First().Questao,
                    Tipo = questao.Questao.Tipo,
                    IdUsuario = etapa.AvaliacaoPesquisaResposta.Usuario.Id,
                    Resposta = string.Join("; ", etapa.Respostas.Where(r => r.Questao == questao.Questao).Select(r => r.Alternativa?.Traducoes.First().Texto ?? r.Texto)),
                    NotaMaxima = questao.NotaMaxima,
                    Nota = (decimal?)etapa.DetalhamentoNotas.FirstOrDefault(d => d.IdQuestao == questao.Questao.Id)?.NotaPreenchida
                }).ToList();
        }
    }

    public class RepositorioAvalPesqRespostaConsolidada : Repositorio<AvalPesqRespostaConsolidada>, IRepositorioAvalPesqRespostaConsolidada
    {
        public RepositorioAvalPesqRespostaConsolidada(BancoDeDados bancoDeDados) : base(bancoDeDados) { }

        /// <summary>
        /// Does not refresh an existing consolidated row; it only adds a missing one or removes one
        /// whose answer is gone.
        /// </summary>
        public void RegistrarAvalPesqRespostaConsolidada(int idAvaliacaoPesquisaResposta)
        {
            var consolidada = Conjunto().FirstOrDefault(x => x.IdAvaliacaoPesquisaResposta == idAvaliacaoPesquisaResposta);
            var resposta = _bancoDeDados.Conjunto<AvaliacaoPesquisaResposta>().FirstOrDefault(x => x.Id == idAvaliacaoPesquisaResposta);

            if (resposta == null)
            {
                // The answer no longer exists, so a leftover consolidated row is dropped and
                // nothing is added.
                if (consolidada != null) Remover(consolidada);
                return;
            }

            if (consolidada == null)
                Adicionar(new AvalPesqRespostaConsolidada(resposta));
        }
    }

    public class RepositorioTurmaAvaliacaoPesquisaResposta : Repositorio<TurmaAvaliacaoPesquisaResposta>, IRepositorioTurmaAvaliacaoPesquisaResposta
    {
        public RepositorioTurmaAvaliacaoPesquisaResposta(BancoDeDados bancoDeDados) : base(bancoDeDados) { }

        /// <summary>
        /// Distinct removes repeated answer ids, and ToList runs the query before returning.
        /// </summary>
        public IEnumerable<int> ObterTodosOsIdsRespostaPeloIdTurmaDapper(int idTurma) =>
            Conjunto().Where(x => x.Turma.Id == idTurma).Select(x => x.Resposta.Id).Distinct().ToList();
    }
}
