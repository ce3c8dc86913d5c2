/*
 * Read side of the assessment and survey service. It queries assessments and their responses
 * through two repositories, and most methods return the repository's lazy query instead of a
 * materialized list. Assessment lookups by id throw when nothing is found. Status and grade
 * lookups fall back to NaoIniciada and 0 when the user has no response. Obrigar and Desobrigar
 * load an assessment and apply one of its per-user actions to each dispensation. Desobrigar also
 * marks the responses dispensed, then both persist through the unit of work and raise an event
 * afterwards.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Enumerators;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;
using br.ixvanor.produto.survey.dominio.Exceptions;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.core.dominio.Core.Infra;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.survey.dominio.DTO;
using br.ixvanor.produto.core.dominio.Produtos.Survey.DTO;
using br.ixvanor.produto.core.dominio.Core.Extensions;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public partial class ServicoAvaliacaoPesquisa : IServicoAvaliacaoPesquisa
    {
        public IAvaliacaoPesquisa ObterAvaliacaoOuPesquisaPeloId(int id)
        {
            var avaliacao = _repositorioAvaliacaoPesquisa.ObterPorId(id);

            if (avaliacao == null)
                throw new AvaliacaoPesquisaNaoEncontradaException();

            // Sets the URL for the "listagem" image on the entity before returning it.
            // ObterAvaliacaoOuPesquisaSemImagemPeloId does the same lookup and not-found check but
            // skips this step.
            avaliacao.AlterarImagemListagem(_servicoImagemAvaliacao.ObterUrlDaImagemDaAvaliacao(avaliacao,"listagem"));

            return avaliacao;
        }

        public IAvaliacaoPesquisa ObterAvaliacaoOuPesquisaSemImagemPeloId(int id)
        {
            var avaliacao = _repositorioAvaliacaoPesquisa.ObterPorId(id);

            if (avaliacao == null)
                throw new AvaliacaoPesquisaNaoEncontradaException();

            return avaliacao;
        }

        public IEnumerable<IAvaliacaoPesquisa> ObterAvaliacoesEPesquisasPelosIds(IEnumerable<int> ids)
        {
            // The lambda captures the ids sequence itself rather than a copy, so the filter reads
            // whatever ids holds when it is evaluated.
            return _repositorioAvaliacaoPesquisa.ObterTodosOndeLazy(x => ids.Contains(x.Id));
        }

        public IEnumerable<IAvaliacaoPesquisa> ObterTodasAvaliacoesEPesquisas()
        {
            return _repositorioAvaliacaoPesquisa.ObterTodosLazy();
        }

        public IEnumerable<IAvaliacaoPesquisa> ObterTodasAvaliacoesEPesquisasAtivas()
        {
            // Only the Publicado status counts as active; every other publication status is
            // excluded.
            return _repositorioAvaliacaoPesquisa.ObterTodosOndeLazy(x => x.Status == PublicacaoStatus.Publicado);
        }

        public IEnumerable<IAvaliacaoPesquisaResposta> ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(int idAvaliacaoPesquisa)
        {
            return _repositorioAvaliacaoPesquisaResposta.ObterTodosOndeLazy(x => x.AvaliacaoPesquisa.Id == idAvaliacaoPesquisa);
        }

        public bool PossuiResposta(int idAvaliacaoPesquisa)
        {
            return _repositorioAvaliacaoPesquisa.PossuiResposta(idAvaliacaoPesquisa);
        }

        public List<RelatorioMultiplaEscolhasRespostasDTO> RetornaDadosDaEtapa(int idAvaliacaoPesquisa, int idEtapa)
        {
            return _repositorioAvaliacaoPesquisa.RetornaDadosDaEtapa(idAvaliacaoPesquisa, idEtapa);
        }

        public IEnumerable<IAvaliacaoPesquisaResposta> ObterRespostasAvaliacaoPesquisaAnonima(int idAvaliacaoPesquisa, string campoVerificador)
        {
            return _repositorioAvaliacaoPesquisaResposta.ObterTodosOndeLazy(x => x.AvaliacaoPesquisa.Id == idAvaliacaoPesquisa && x.CampoVerificador == campoVerificador);
        }

        public bool PossuiCorrecaoPendente(int idAvaliacaoPesquisa)
        {
            // Any() turns the query into a yes/no answer: true as soon as one response of this
            // assessment has a pending correction, false when there are none.
            return _repositorioAvaliacaoPesquisaResposta.ObterTodosOndeLazy(x => x.AvaliacaoPesquisa.Id == idAvaliacaoPesquisa && x.CorrecaoPendente).Any();
        }

        public IEnumerable<IAvaliacaoPesquisaResposta> ObterRepostasPelosIdsDasAvaliacoesEPesquisas(IEnumerable<int> ids)
        {
            return _repositorioAvaliacaoPesquisaResposta.ObterTodosOndeLazy(x => ids.Contains(x.AvaliacaoPesquisa.Id));
        }

        public IEnumerable<IAvaliacaoPesquisaResposta> ObterRepostasPelosIdsDasAvaliacoesEPesquisas(IEnumerable<int> ids, int idUsuario)
        {
            // Anonymous responses are matched by comparing CampoVerificador with the encrypted
            // user id, because their Usuario is the anonymous user and not the caller.
            var campoVerificador = _criptografia.Criptografar(idUsuario);

            // && binds tighter than ||, so this filter reads: (assessment in ids and owned by
            // idUsuario) or (assessment in ids, owned by the anonymous user, verifier matches and
            // assessment type is AvaliacaoPesquisa). The type restriction applies only to the
            // anonymous branch.
            return _repositorioAvaliacaoPesquisaResposta.ObterTodosOndeLazy(x => ids.Contains(x.AvaliacaoPesquisa.Id) && x.Usuario.Id == idUsuario ||
                                                                                 ids.Contains(x.AvaliacaoPesquisa.Id) && x.Usuario.Id == (int)UsuariosId.UsuarioAnonimo &&
                                                                                    x.CampoVerificador == campoVerificador && x.AvaliacaoPesquisa.Tipo == AvaliacaoPesquisaTipo.AvaliacaoPesquisa);
        }

        public IEnumerable<IAvaliacaoPesquisaResposta> ObterRepostasPelosIdsDasAvaliacoesEPesquisas(IEnumerable<int> ids, int idUsuario, int rodada)
        {
            // Unlike the other overloads, this one also restricts to a single round of the
            // response context and has no anonymous branch.
            return _repositorioAvaliacaoPesquisaResposta.ObterTodosOndeLazy(x => ids.Contains(x.AvaliacaoPesquisa.Id) && x.Usuario.Id == idUsuario && x.Contexto.RodadaContexto == rodada);
        }

        /// <summary>
        /// Uses the same filter as the single-argument overload, but the IQueryable return type
        /// lets callers keep composing the query.
        /// </summary>
        public IQueryable<IAvaliacaoPesquisaResposta> ObterRepostasPelosIdsDasAvaliacoesEPesquisasLazy(IEnumerable<int> ids)
        {
            return _repositorioAvaliacaoPesquisaResposta.ObterTodosOndeLazy(x => ids.Contains(x.AvaliacaoPesquisa.Id));
        }

        public IAvaliacaoPesquisaResposta ObterAvaliacaoPesquisaRespostaPorId(int idAvaliacaoPesquisaResposta)
        {
            // No not-found check here; the caller gets whatever the repository returns for a
            // missing id.
            return _repositorioAvaliacaoPesquisaResposta.ObterPorId(idAvaliacaoPesquisaResposta);
        }

        public IEnumerable<IAvaliacaoPesquisaResposta> ObterAvaliacaoPesquisaRespostaDaAvaliacaoPorIdUsuario(int idAvaliacaoPesquisa, int idUsuario)
        {
            return _repositorioAvaliacaoPesquisaResposta.ObterTodosOndeLazy(x => x.AvaliacaoPesquisa.Id == idAvaliacaoPesquisa && x.Usuario.Id == idUsuario);
        }

        public IEnumerable<IAvaliacaoPesquisa> ObterAvaliacaoPesquisa(IQuestao questao)
        {
            return
                _repositorioAvaliacaoPesquisa.ObterTodosOndeLazy(_ =>
                    _.Etapas.Any(y => y.Questoes.Any(q => q.Questao.Id == questao.Id)));
        }

        public IEnumerable<IAvaliacaoPesquisaResposta> ObterRespostasDaQuestao(IQuestao questao)
        {
            // ToList materializes the matching assessment ids before the response query runs.
            // Example: a question used in assessments 3 and 7 gives [3, 7], and the result is
            // every response to either assessment, not only the answers to this question.
            var idsAvaliacoes =
                _repositorioAvaliacaoPesquisa.ObterTodosOndeLazy(_ =>
                    _.Etapas.Any(y => y.Questoes.Any(q => q.Questao.Id == questao.Id))).Select(x=>x.Id).ToList();

            return ObterRepostasPelosIdsDasAvaliacoesEPesquisas(idsAvaliacoes);
        }
        public AvaliacaoPesquisaRespostaStatus ObterStatusRespostaUsuario(int idUsuario, int idAvaliacaoPesquisa, int idContexto, AvaliacaoPesquisaContextoTipo contexto)
        {
            // If several responses match user, assessment, context id and context type, only the
            // first is used; no match means the user has not started.
            var respostaUsuario = _repositorioAvaliacaoPesquisaResposta.ObterTodosOnde(x => x.Usuario.Id == idUsuario
            && x.AvaliacaoPesquisa.Id == idAvaliacaoPesquisa
            && x.Contexto.Id == idContexto
            && x.Contexto.Tipo == contexto
            ).FirstOrDefault();

            return respostaUsuario != null ? respostaUsuario.Status : AvaliacaoPesquisaRespostaStatus.NaoIniciada;
        }

        public decimal ObterNotaRespostaUsuario(int idUsuario, int idAvaliacaoPesquisa, int idContexto, AvaliacaoPesquisaContextoTipo contexto)
        {
            var respostaUsuario = _repositorioAvaliacaoPesquisaResposta.ObterTodosOnde(x => x.Usuario.Id == idUsuario
            && x.AvaliacaoPesquisa.Id == idAvaliacaoPesquisa
            && x.Contexto.Id == idContexto
            && x.Contexto.Tipo == contexto
            ).FirstOrDefault();

            // A response whose Nota is null also yields 0, so a 0 result does not tell a missing
            // response apart from an ungraded one.
            return respostaUsuario != null ? respostaUsuario.Nota.GetValueOrDefault() : 0;
        }

        /// <summary>
        /// Finds the response the leader filled in about one specific liderado. It must match the
        /// context's id, round and enrollment, so the same leader and liderado in another round do
        /// not match.
        /// </summary>
        private AvaliacaoPesquisaResposta ObterAvaliacaoRespostaDoLider(int idAvaliacaoPesquisa, int idLider, int idLiderado, AvaliacaoPesquisaContexto contexto)
        {
            return _repositorioAvaliacaoPesquisaResposta.ObterTodosOnde(resposta =>
            resposta.AvaliacaoPesquisa.Id == idAvaliacaoPesquisa &&
            resposta.Usuario.Id == idLider &&
            resposta.Liderado.Id == idLiderado &&
            resposta.Contexto.Id == contexto.Id &&
            resposta.Contexto.RodadaContexto == contexto.RodadaContexto &&
            resposta.Contexto.IdMatricula == contexto.IdMatricula).FirstOrDefault();
        }

        public void Desobrigar(int idAvaliacaoPesquisa, IEnumerable<DispensarDTO> dispensas)
        {
            var avaliacao = _repositorioAvaliacaoPesquisa.ObterPorId(idAvaliacaoPesquisa);

            // Passes the assessment's DispensarUsuario as the per-user action and obrigar = false,
            // which also marks each response as dispensed.
            ObrigarOuDesobrigar(dispensas, false, avaliacao.DispensarUsuario);
        }

        public void Obrigar(int idAvaliacaoPesquisa, IEnumerable<DispensarDTO> dispensas)
        {
            var avaliacao = _repositorioAvaliacaoPesquisa.ObterPorId(idAvaliacaoPesquisa);

            // Passes DesfazerDispensaUsuario and obrigar = true; response statuses are not changed
            // on this path.
            ObrigarOuDesobrigar(dispensas, true, avaliacao.DesfazerDispensaUsuario);
        }

        private void ObrigarOuDesobrigar(IEnumerable<DispensarDTO> dispensas, bool obrigar, Action<int, AvaliacaoPesquisa, AvaliacaoPesquisaResposta> acao)
        {
            // Joins the distinct users back to the dispensations by user Id. Join keeps the outer
            // order, so entries come out grouped by user in order of the user's first appearance.
            // Example: A (user 5), B (user 9), C (user 5) becomes A, C, B.
            var dispensasPorUsuario = dispensas.Select(a => a.AvaliacaoPesquisaResposta.Usuario).Distinct().ToList().Join(dispensas, usuario => usuario.Id, dispensa => dispensa.AvaliacaoPesquisaResposta.Usuario.Id, (usuario, dispensa) => new
            {
                IdUsuarioLogado = dispensa.IdUsuarioLogado,
                AvaliacaoPesquisa = dispensa.AvaliacaoPesquisa,
                CriadoEm = dispensa.CriadoEm,
                AvaliacaoPesquisaResposta = dispensa.AvaliacaoPesquisaResposta
            }).ToList();

            // The as casts hand the action null when the DTO holds an object that is not the
            // concrete AvaliacaoPesquisa or AvaliacaoPesquisaResposta type.
            dispensasPorUsuario
                .Each(a => acao(a.IdUsuarioLogado, a.AvaliacaoPesquisa as AvaliacaoPesquisa, a.AvaliacaoPesquisaResposta as AvaliacaoPesquisaResposta));

            // Iterates the original dispensations, not the joined list, so each response is marked
            // dispensed once per DTO.
            if (!obrigar)
                foreach (DispensarDTO dispensa in dispensas)
                    dispensa.AvaliacaoPesquisaResposta.AtualizarStatusParaDispensado();

            // Saving comes before the event, so the event is raised only after Salvar has returned
            // without throwing.
            _unidadeDeTrabalho.Salvar();

            DispararEventoObrigarDesobrigar(dispensas, obrigar);
        }
    }
}
