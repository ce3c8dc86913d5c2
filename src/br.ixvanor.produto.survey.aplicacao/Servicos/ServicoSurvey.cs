/*
 * Exposes the survey and assessment module through one service object. Most methods pass their
 * arguments to an injected domain service or repository and return the result unchanged. A few
 * build their own queries over the response and assessment repositories: the per-user response
 * lookups, the response existence check and the filtered, paged search of published assessments.
 * DispensarAlunoDaAvaliacaoOnline chains several of these steps: it finds the student's course
 * link, starts the assessment in the current round, collects the matching responses and hands them
 * to the domain service to be dispensed. The only state is the set of injected dependencies, which
 * are read and never reassigned.
 */
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.DTO;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades.Interfaces;
using br.ixvanor.produto.lms.dominio.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.LMS.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Servicos.Interfaces;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Core.Extensions;
using br.ixvanor.produto.core.dominio.DTO.Produtos.Survey;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Core.Infra;
using br.ixvanor.produto.core.dominio.Core.DTO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    /// <summary>
    /// Implements both the survey-specific contract and the generic product contract, so the same
    /// instance can be used wherever either interface is expected.
    /// </summary>
    public class ServicoSurvey : IServicoSurvey, IServicoProduto
    {
        #region | Atributos
        /// <summary>
        /// Injected collaborators, set once in the constructor. Domain services handle the
        /// assessment rules; repositories are used directly where this class composes its own
        /// filters.
        /// </summary>
        private readonly IServicoAvaliacaoPesquisaResposta _servicoAvaliacaoPesquisaResposta;
        private readonly IServicoAvaliacaoPesquisa _servicoAvaliacaoPesquisa;
        private readonly IServicoAvaliacaoPesquisaCategoria _servicoAvaliacaoPesquisaCategoria;
        private readonly IServicoProgressoAvaliacao _servicoProgressoAvaliacao;
        private readonly IRepositorioAvaliacaoPesquisa _repositorioAvaliacaoPesquisa;
        private readonly IRepositorioAvaliacaoPesquisaResposta _repositorioAvaliacaoPesquisaResposta;
        private readonly IRepositorioAvalPesqRespostaConsolidada _repositorioAvalPesqRespostaConsolidada;
        private readonly IServicoInformacoesSurvey _servicoInformacoesSurvey;
        private readonly IServicoIdioma _servicoIdioma;
        private readonly IServicoUsuario _servicoUsuario;
        private readonly IServicoAluno _servicoAluno;

        #endregion

        #region Construtores

        /// <summary>
        /// Stores each dependency as given, without null checks. A null argument only fails later,
        /// when a method uses that dependency.
        /// </summary>
        public ServicoSurvey(IServicoAvaliacaoPesquisaResposta servicoAvaliacaoPesquisaResposta,
                              IServicoAvaliacaoPesquisa servicoAvaliacaoPesquisa,
                              IServicoAvaliacaoPesquisaCategoria servicoAvaliacaoPesquisaCategoria,
                              IServicoProgressoAvaliacao servicoProgressoAvaliacao,
                              IRepositorioAvaliacaoPesquisa repositorioAvaliacaoPesquisa,
                              IRepositorioAvaliacaoPesquisaResposta repositorioAvaliacaoPesquisaResposta,
                              IRepositorioAvalPesqRespostaConsolidada repositorioAvalPesqRespostaConsolidada,
                              IServicoInformacoesSurvey servicoInformacoesSurvey,
                              IServicoIdioma servicoIdioma,
                              IServicoUsuario servicoUsuario,
                              IServicoAluno servicoAluno)
        {
            this._servicoAvaliacaoPesquisaResposta = servicoAvaliacaoPesquisaResposta;
            this._servicoAvaliacaoPesquisa = servicoAvaliacaoPesquisa;
            this._servicoAvaliacaoPesquisaCategoria = servicoAvaliacaoPesquisaCategoria;
            this._servicoProgressoAvaliacao = servicoProgressoAvaliacao;
            this._repositorioAvaliacaoPesquisa = repositorioAvaliacaoPesquisa;
            this._repositorioAvaliacaoPesquisaResposta = repositorioAvaliacaoPesquisaResposta;
            this._repositorioAvalPesqRespostaConsolidada = repositorioAvalPesqRespostaConsolidada;
            this._servicoInformacoesSurvey = servicoInformacoesSurvey;
            this._servicoIdioma = servicoIdioma;
            this._servicoUsuario = servicoUsuario;
            this._servicoAluno = servicoAluno;
        }

        #endregion

        /// <summary>
        /// Reports the module as installed by returning the constant true, with no lookup or check.
        /// </summary>
        public bool EstaInstalado()
        {
            return true;
        }

        public IAvaliacaoPesquisa ObterAvaliacaoOuPesquisaPeloId(int id)
        {
            return this._servicoAvaliacaoPesquisa.ObterAvaliacaoOuPesquisaPeloId(id);
        }

        public IEnumerable<IAvaliacaoPesquisa> ObterAvaliacoesEPesquisasPelosIds(IEnumerable<int> ids)
        {
            return this._servicoAvaliacaoPesquisa.ObterAvaliacoesEPesquisasPelosIds(ids);
        }

        public IEnumerable<IAvaliacaoPesquisa> ObterTodasAvaliacoesEPesquisas()
        {
            return this._servicoAvaliacaoPesquisa.ObterTodasAvaliacoesEPesquisas();
        }

        public IEnumerable<IAvaliacaoPesquisa> ObterTodasAvaliacoesEPesquisasAtivas()
        {
            return this._servicoAvaliacaoPesquisa.ObterTodasAvaliacoesEPesquisasAtivas();
        }

        public IEnumerable<IAvaliacaoPesquisaCategoria> ObterCategoriasDeAvaliacoesEPesquisas()
        {
            return this._servicoAvaliacaoPesquisaCategoria.ObterTodas();
        }

        public IEnumerable<IAvaliacaoPesquisaResposta> ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(int idAvaliacaoPesquisa)
        {
            return this._servicoAvaliacaoPesquisa.ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(idAvaliacaoPesquisa);
        }

        /// <summary>
        /// Returns the repository's lazy query as is, so callers can add filters, sorting or paging
        /// before it is enumerated.
        /// </summary>
        public IQueryable<IAvaliacaoPesquisaResposta> ObterTodasRespostasLazy()
        {
            return this._repositorioAvaliacaoPesquisaResposta.ObterTodosLazy();
        }

        public IEnumerable<IAvaliacaoPesquisaResposta> ObterRepostasPelosIdsDasAvaliacoesEPesquisas(IEnumerable<int> ids)
        {
            return this._servicoAvaliacaoPesquisa.ObterRepostasPelosIdsDasAvaliacoesEPesquisas(ids);
        }

        public IEnumerable<IAvaliacaoPesquisaResposta> ObterRepostasPelosIdsDasAvaliacoesEPesquisas(IEnumerable<int> ids, int idUsuario)
        {
            return this._servicoAvaliacaoPesquisa.ObterRepostasPelosIdsDasAvaliacoesEPesquisas(ids, idUsuario);
        }

        public IQueryable<IAvaliacaoPesquisaResposta> ObterRepostasPelosIdsDasAvaliacoesEPesquisasLazy(IEnumerable<int> ids)
        {
            return this._servicoAvaliacaoPesquisa.ObterRepostasPelosIdsDasAvaliacoesEPesquisasLazy(ids);
        }

        /// <summary>
        /// The filters are user id, then assessment id in ids, then, only when rodada has a value,
        /// the context round. With idUsuario=7, ids={3,5} and rodada=2, only user 7's responses to
        /// assessments 3 or 5 whose Contexto.RodadaContexto is 2 are kept. A null rodada returns
        /// responses from every round.
        /// </summary>
        public IEnumerable<IAvaliacaoPesquisaResposta> ObterRepostasPelosIdsDasAvaliacoesEPesquisasPorUsuario(int idUsuario, IEnumerable<int> ids, int? rodada = null)
        {
            if (rodada.HasValue)
            {
                return this._repositorioAvaliacaoPesquisaResposta.ObterTodosOndeLazy(x => x.Usuario.Id == idUsuario && ids.Contains(x.AvaliacaoPesquisa.Id) && x.Contexto.RodadaContexto == rodada.Value);
            }
            else
            {
                return this._repositorioAvaliacaoPesquisaResposta.ObterTodosOndeLazy(x => x.Usuario.Id == idUsuario && ids.Contains(x.AvaliacaoPesquisa.Id));
            }
        }

        /// <summary>
        /// A response counts only if the user, the assessment, the context id and the context type
        /// all match. When rodada is given, the context round must match as well. Any() lets the
        /// query stop at the first match instead of loading every response.
        /// </summary>
        public bool ExisteRespostaParaAvaliacao(int idUsuario, int idAvaliacao, int idContexto, AvaliacaoPesquisaContextoTipo contextoTipo, int? rodada = null)
        {
            if (rodada.HasValue)
            {
                return this._repositorioAvaliacaoPesquisaResposta.ObterTodosOndeLazy(x => x.Usuario.Id == idUsuario && idAvaliacao == x.AvaliacaoPesquisa.Id && x.Contexto.RodadaContexto == rodada.Value && x.Contexto.Id == idContexto && x.Contexto.Tipo == contextoTipo).Any();
            }
            return this._repositorioAvaliacaoPesquisaResposta.ObterTodosOndeLazy(x => x.Usuario.Id == idUsuario && idAvaliacao == x.AvaliacaoPesquisa.Id && x.Contexto.Id == idContexto && x.Contexto.Tipo == contextoTipo).Any();
        }

        public bool AvaliacaoPesquisaVinculadaNoCursoPossuiResposta(int IdAvaliacaoPesquisa, List<int> idCursoAvaliacaoPesquisa, CursoAvaliacaoPesquisaRealizacaoTipo realizacaoTipo)
        {
            return this._repositorioAvaliacaoPesquisaResposta
                        .AvaliacaoPesquisaVinculadaNoCursoJaPossuiResposta(IdAvaliacaoPesquisa, idCursoAvaliacaoPesquisa, realizacaoTipo);
        }

        /// <summary>
        /// Loads the assessment by id and asks it for this user's progress, passing in the progress
        /// service it needs to compute it. Assumes the id resolves to an assessment, because the
        /// result is used directly.
        /// </summary>
        public Progresso ObterProgressoUsuario(int idAvalicao, IUsuario usuario)
        {
            return this._servicoAvaliacaoPesquisa.ObterAvaliacaoOuPesquisaPeloId(idAvalicao)
                                                 .ObterProgresso(usuario, this._servicoProgressoAvaliacao);
        }

        /// <summary>
        /// Same as the overload above, but the context type is passed on so that progress is
        /// measured within that kind of context.
        /// </summary>
        public Progresso ObterProgressoUsuario(int idAvalicao, AvaliacaoPesquisaContextoTipo contexto, IUsuario usuario)
        {
            return this._servicoAvaliacaoPesquisa.ObterAvaliacaoOuPesquisaPeloId(idAvalicao)
                                                 .ObterProgresso(usuario, contexto, this._servicoProgressoAvaliacao);
        }

        public IAvaliacaoPesquisaResposta ObterRespostaDeUmaAvaliacaoOuPesquisa(int idRespostaAvaliacao)
        {
            return this._servicoAvaliacaoPesquisa.ObterAvaliacaoPesquisaRespostaPorId(idRespostaAvaliacao);
        }

        public IQueryable<IAvaliacaoPesquisa> ObterTodasAvaliacoesEPesquisasLazy()
        {
            return this._repositorioAvaliacaoPesquisa.ObterTodosLazy();
        }

        /// <summary>
        /// Builds a list holding every AvaliacaoPesquisaTipo value and calls the overload below
        /// with it. The list is never empty, so the type clause there is evaluated, but every type
        /// matches and no type is excluded.
        /// </summary>
        public IEnumerable<IAvaliacaoPesquisa> ObterAvaliacoesAtivasComQuestoesComFiltroEPaginacao(string palavraChave,
                                                                                                    List<int> idsCategorias,
                                                                                                    int paginaAtual,
                                                                                                    int registrosPorPagina,
                                                                                                    out int totalDeRegistros)
        {
            var tipoDeAvaliacoes = Enum.GetValues(typeof(AvaliacaoPesquisaTipo)).OfType<AvaliacaoPesquisaTipo>().ToList();
            return ObterAvaliacoesAtivasComQuestoesComFiltroEPaginacao(palavraChave, 
                                                                        tipoDeAvaliacoes, 
                                                                        idsCategorias, 
                                                                        paginaAtual, 
                                                                        registrosPorPagina, 
                                                                        out totalDeRegistros);
        }

        /// <summary>
        /// idsCategorias must not be null, because Any() is called on it directly. A null or empty
        /// palavraChave and an empty category list each turn off their own filter, because their
        /// flags short-circuit the matching clauses.
        /// </summary>
        public IEnumerable<IAvaliacaoPesquisa> ObterAvaliacoesAtivasComQuestoesComFiltroEPaginacao(string palavraChave,
                                                                                                    IEnumerable<AvaliacaoPesquisaTipo> tipos, 
                                                                                                    List<int> idsCategorias,
                                                                                                    int paginaAtual,
                                                                                                    int registrosPorPagina,
                                                                                                    out int totalDeRegistros)
        {
            var palavraChaveNula = string.IsNullOrEmpty(palavraChave);
            var categoriasNula = !idsCategorias.Any();

            // Keeps only published assessments that have at least one stage, where every stage has
            // at least one question. The keyword matches if it is found in any translated title,
            // any translated instructions, or the translated text of any question. An empty tipos
            // sequence disables the type filter.
            var query = this._repositorioAvaliacaoPesquisa.ObterTodosOndeLazy(avaliacao => avaliacao.Status == PublicacaoStatus.Publicado &&
                avaliacao.Etapas.Any() &&
                avaliacao.Etapas.All(q=> q.Questoes.Any()) &&
                (palavraChaveNula || avaliacao.Traducoes.Any(x => x.Titulo.InsensitiveLike(palavraChave)) ||
                    avaliacao.Traducoes.Any(x => x.Instrucoes.InsensitiveLike(palavraChave)) ||
                    avaliacao.Etapas.Any(x => x.Questoes.Any(q => q.Questao.Traducoes.Any(y => y.Questao.InsensitiveLike(palavraChave)))))
                    && (categoriasNula || avaliacao.Categorias.Any(y => idsCategorias.Contains(y.Id)))
                    && (!tipos.Any() || tipos.Contains(avaliacao.Tipo)))
                .OrderByDescending(x => x.Id);

            // The total is counted before paging, so it reflects all matching assessments and not
            // just the returned page.
            totalDeRegistros = query.Count();

            // Pages start at 1. With paginaAtual=3 and registrosPorPagina=10, Skip(20).Take(10)
            // returns matches 21 through 30 of the ordered query.
            return query.Skip((paginaAtual - 1) * registrosPorPagina)
                        .Take(registrosPorPagina);
 }

        public AvaliacaoPesquisaRespostaStatus ObterStatusRespostaUsuario(int idUsuario,
                                                                          int idAvaliacaoPesquisa,
                                                                          int idContexto,
                                                                          AvaliacaoPesquisaContextoTipo contexto)
        {
            return this._servicoAvaliacaoPesquisa.ObterStatusRespostaUsuario(idUsuario,
                                                                          idAvaliacaoPesquisa,
                                                                          idContexto,
                                                                          contexto);
        }

        public decimal ObterNotaRespostaUsuario(int idUsuario,
                                                int idAvaliacaoPesquisa,
                                                int idContexto,
                                                AvaliacaoPesquisaContextoTipo contexto)
        {
            return this._servicoAvaliacaoPesquisa.ObterNotaRespostaUsuario(idUsuario,
                                                idAvaliacaoPesquisa,
                                                idContexto,
                                                contexto);
        }

        public IQueryable<IAvalPesqRespostaConsolidada> ObterTodasAvaliacoesConsolidadasLazy()
        {
            return this._repositorioAvalPesqRespostaConsolidada.ObterTodosLazy();
        }

        /// <summary>
        /// Deletion is delegated entirely to the repository method; nothing here checks that the
        /// response exists.
        /// </summary>
        public void ExcluirAvaliacaoPesquisaResposta(int idAvaliacaoPesquisaResposta)
        {
            this._repositorioAvaliacaoPesquisaResposta.ExcluirAvaliacaoPesquisaResposta(idAvaliacaoPesquisaResposta);
        }

        public IEnumerable<InformacoesConteudo> ObterDetalhes(int idUsuario, int[] ids, AvaliacaoPesquisaContextoTipo contextoTipo)
        {
            return this._servicoInformacoesSurvey.Obter(idUsuario, ids, contextoTipo);
        }

        /// <summary>
        /// Reads the default image path from static configuration instead of from the injected
        /// services.
        /// </summary>
        public string ObterUrlDaImagemPadrao()
        {
            return Configuracoes.ImagemPadraoDeAvaliacao;
        }

        /// <summary>
        /// Forwards every argument unchanged. When the optional ones are omitted, no release date
        /// is passed, data is persisted and the call is treated as not coming from the admin view.
        /// </summary>
        public void IniciarAvaliacaoPesquisa(int idAvaliacaoPesquisa, 
                                             int idContexto, 
                                             AvaliacaoPesquisaContextoTipo contextoTipo, 
                                             int? contextoRodada,
                                             int? idMatricula,
                                             int idUsuario, 
                                             int? idLiderado,
                                             bool manterStatusAIniciar,
                                             DateTime? dataLiberacao = null,
                                             bool persistirDados = true,
                                             bool visaoAdmin = false)
        {
            this._servicoAvaliacaoPesquisa.IniciarAvaliacaoPesquisa(idAvaliacaoPesquisa, idContexto, 
                contextoTipo, contextoRodada, idMatricula, idUsuario, idLiderado, manterStatusAIniciar, dataLiberacao, persistirDados, visaoAdmin);
        }

        public IQueryable<IAvaliacaoPesquisaResposta> ObterRespostasDasAvaliacoesPosCurso(int rodadaContexto, int idCurso, int idUsuario)
        {
            return this._servicoAvaliacaoPesquisaResposta.ObterRespostasDasAvaliacoesPosCurso(rodadaContexto, idCurso, idUsuario); 
        }

        /// <summary>
        /// The student is resolved by idAluno, and the user id taken from it is what the later
        /// lookups and the start call use. idUsuarioLogado is only passed on to the dispensation.
        /// The student must be linked to idCurso through an entry for idAvaliacao. Otherwise
        /// FirstOrDefault yields null and reading avaliacaoDoCurso.IdAvaliacaoPesquisa below throws
        /// NullReferenceException.
        /// </summary>
        public void DispensarAlunoDaAvaliacaoOnline(int idAvaliacao, int idContexto, int idCurso, int idAluno, int idUsuarioLogado, bool visaoAdmin = false,
                                                    bool persistirDados = true, bool executarEvento = true)
        {
            var aluno = this._servicoAluno.ObterPorId(idAluno);
            var idUsuario = aluno.Usuario.Id;
            var cursoOnlineAluno = this._servicoAluno.ObterCursoOnlineDoAluno(idUsuario, idCurso);

            // Flattens every course of the student into (course, linked assessment) pairs and
            // picks the first pair for idCurso whose IdAvaliacaoPesquisa equals idAvaliacao.
            var avaliacaoDoCurso = aluno.Cursos.SelectMany(curso =>
                                                           curso.AvaliacoesPesquisas,
                                                           (curso, avaliacaoDoCurso) => new { curso, avaliacaoDoCurso })
                                                .Where(a => a.curso.Id == idCurso && a.avaliacaoDoCurso.IdAvaliacaoPesquisa == idAvaliacao)
                                                .Select(a => a.avaliacaoDoCurso)
                                                .FirstOrDefault();

            // The round used to start the assessment is the student's last round in this online
            // course, as reported by the student entity.
            var rodadaAtual = cursoOnlineAluno.Aluno.ObterUltimaRodadaDoAlunoNoCurso(cursoOnlineAluno.CursoOnline);

            // Starts the assessment with a course context whose id is the course-assessment link's
            // Id, in the current round. manterStatusAIniciar is passed as true, and no enrollment,
            // subordinate or release date is given. This call comes before the responses are
            // collected below.
            IniciarAvaliacaoPesquisa(avaliacaoDoCurso.IdAvaliacaoPesquisa, avaliacaoDoCurso.Id, AvaliacaoPesquisaContextoTipo.Curso, rodadaAtual.Rodada, null, idUsuario, null, true, null, persistirDados, visaoAdmin);
            
            // For each course link of the student, this loads every response to the linked
            // assessment and keeps only those of this user. It then keeps the pairs whose course
            // is idCurso and whose response context id equals idContexto, and wraps each one in a
            // DispensarDTO. Unlike the lookup above, it does not filter by idAvaliacao, so
            // responses to any assessment linked to idCurso can be included if their context id
            // matches. Responses are loaded for the links of every course before the course filter
            // runs, because that filter comes after the projection.
            var dispensarDTO = aluno.Cursos.SelectMany(curso => 
                                                       curso.AvaliacoesPesquisas, 
                                                       (curso, avaliacaoDoCurso) => new { curso, avaliacaoDoCurso })
                                           .Select(a => new
                                           {
                                               a.curso,
                                               a.avaliacaoDoCurso,
                                               avaResp = this.ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(a.avaliacaoDoCurso.IdAvaliacaoPesquisa).Where(x => x.Usuario.Id == idUsuario)
                                           })
                                           .SelectMany(a => a.avaResp,
                                                 (a, avaResp) => new { a, avaResp })
                                            .Where(a => a.a.curso.Id == idCurso && a.avaResp.Contexto.Id == idContexto)
                                            .Select(a => new DispensarDTO() { IdUsuarioLogado = idUsuarioLogado, AvaliacaoPesquisa = a.avaResp.AvaliacaoPesquisa, AvaliacaoPesquisaResposta = a.avaResp })
                                            .ToList();

            // Hands the collected responses to the domain service together with idUsuarioLogado
            // and the persistence and event flags. The assessment id comes from the course link
            // found above, not directly from idAvaliacao, although the two are equal by the
            // earlier filter.
            this._servicoAvaliacaoPesquisa.DispensarUsuarioDaAvaliacao(idUsuarioLogado, avaliacaoDoCurso.IdAvaliacaoPesquisa, dispensarDTO, persistirDados, executarEvento);
        }

        /// <summary>
        /// Calls the repository query for responses pending correction, filtered by user and
        /// keyword, with the admin flag. totalRegistros is set by the repository, and the returned
        /// page is materialized with ToList.
        /// </summary>
        public List<AvaliacaoPesquisaRespostaDTO> ObterUsuariosVinculadosAvaliacaoPesquisaPaginado(int idAvaliacao, int idUsuario, string palavraChave, PaginacaoDTO paginacao, out int totalRegistros, bool ehAdministrador = false)
        {
            return this._repositorioAvaliacaoPesquisaResposta.ObterUsuariosAvalicaoPesquisaCorrecaoPendente(idAvaliacao, idUsuario, palavraChave, paginacao, out totalRegistros, ehAdministrador).ToList();
        }

        /// <summary>
        /// Same as the method above, but only the assessment id and the paging are passed, so there
        /// is no user, keyword or admin filter. The repository still fills totalRegistros.
        /// </summary>
        public List<AvaliacaoPesquisaRespostaDTO> ObterTodosUsuariosVinculadosAvaliacaoPesquisaPaginado(int idAvaliacao, PaginacaoDTO paginacao, out int totalRegistros)
        {
            return this._repositorioAvaliacaoPesquisaResposta.ObterTodosUsuariosAvalicaoPesquisaCorrecaoPendente(idAvaliacao, paginacao, out totalRegistros).ToList();
        }

        /// <summary>
        /// Passes idUsuario along, so the repository returns only that user's questions and answers
        /// for the given stage response and course.
        /// </summary>
        public List<AvaliacaoPesquisaQuestaoRespostaDTO> ObterQuestoesERespostasAvaliacaoDoUsuario(int idAvaliacaoPesquisa, int idAvaliacaoPesquisEtapaResposta, int idCurso, int idUsuario)
        {
            return this._repositorioAvaliacaoPesquisaResposta.ObterQuestoesERespostasDeUmaAvaliacaoPeloIdDoUsuario(idAvaliacaoPesquisa, idAvaliacaoPesquisEtapaResposta, idCurso, idUsuario);
        }

        /// <summary>
        /// Uses the repository query keyed by assessment instead of by user, so no user filter is
        /// passed.
        /// </summary>
        public List<AvaliacaoPesquisaQuestaoRespostaDTO> ObterQuestoesERespostasAvaliacaoDoUsuario(int idAvaliacaoPesquisa, int idAvaliacaoPesquisEtapaResposta, int idCurso)
        {
            return this._repositorioAvaliacaoPesquisaResposta.ObterQuestoesERespostasDeUmaAvaliacaoPeloIdAvaliacao(idAvaliacaoPesquisa, idAvaliacaoPesquisEtapaResposta, idCurso);
        }
    }
}
