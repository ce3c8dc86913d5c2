/*
 * Builds the question list of an evaluation stage from its DTO, turns criterion DTOs into
 * criterion entities, and manages the users linked to an evaluation or survey.
 * ObterListaDeQuestoesAvaliados loads questions, people and existing criteria in batched queries
 * before looping, and delegates each criterion to ObterQuesitos. AdicionarUsuarios and
 * RemoverUsuarios change the evaluation's user list, save through the unit of work, create or
 * delete one answer per user, then raise a domain event and record an audit entry.
 * AvaliacaoPossuiVinculo and ObterUsuariosDisponiveis are read-only queries over the same
 * repositories.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.core.eventos.Produtos.Survey;
using br.ixvanor.produto.core.infra.Eventos;
using br.ixvanor.produto.core.infra.Search.Filter;
using br.ixvanor.produto.lms.dominio.Repositorios;
using br.ixvanor.produto.lms.dominio.Servicos;
using br.ixvanor.produto.survey.dominio.DTO;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public partial class ServicoAvaliacaoPesquisa : IServicoAvaliacaoPesquisa
    {
        /// <summary>
        /// Every question id in the DTO must exist in the repository, otherwise First inside the
        /// loop throws. The result keeps the DTO's question order, with one QuestaoAvaliados per
        /// DTO entry.
        /// </summary>
        public List<IQuestaoAvaliados> ObterListaDeQuestoesAvaliados(AvaliacaoPesquisaEtapaDTO dto, IAvaliacaoPesquisaEtapa etapa)
        {
            var idsDasQuestoes = dto.Questoes.Select(x => x.IdQuestao).ToList();
            var questoes = _repositorioQuestao.ObterTodosOnde(x => idsDasQuestoes.Contains(x.Id));

            // Avaliados keys are person ids. Questions with null Avaliados add nothing here, so
            // one query covers all assessed people.
            var idsDasPessoasAvaliadas = dto.Questoes.Where(x => x.Avaliados != null).SelectMany(x => x.Avaliados).Select(x => x.Key).ToList();
            var pessoasAvaliadas = _repositorioPessoa.ObterTodosOnde(x=>idsDasPessoasAvaliadas.Contains(x.Id));

            // Only positive ids count as existing criteria. Zero or negative ids are treated as
            // new ones that ObterQuesitos creates.
            var idsDosQuesitosExistentes = dto.Questoes.Where(x => x.Quesitos != null).SelectMany(x => x.Quesitos).Where(x=>x.Id > 0).Select(x=>x.Id).ToList();
            var quesitosExistentes  = _servicoQuestaoQuesito.ObterPelosIds(idsDosQuesitosExistentes);

            var toReturn = new List<IQuestaoAvaliados>();
            foreach (var questaoDTO in dto.Questoes)
            {
                IQuestao questao = questoes.First(x => x.Id == questaoDTO.IdQuestao);

                var avaliados = new List<KeyValuePair<IPessoa, string>>();

                // Only instructor-performance questions get cloning, criteria and assessed people.
                // Every other type keeps the empty avaliados list built above.
                if (questao.Tipo == QuestaoTipo.AvaliacaoAproveitamentoInstrutor)
                {
                    // A question with no parent is cloned for this stage and added to the
                    // repository. The clone replaces the local variable, so the returned entry
                    // points to the clone, not to the loaded question.
                    if (questao.QuestaoPai == null)
                    {
                        questao = questao.Clonar(etapa);
                        _repositorioQuestao.Adicionar((Questao)questao);
                    }

                    // A null Quesitos list leaves the question's criteria untouched, while an
                    // empty list is still passed to AlterarListaDeQuesitos.
                    var quesitos = questaoDTO.Quesitos?.Select(x => ObterQuesitos(x, etapa.AvaliacaoPesquisa, quesitosExistentes)).ToList();
                    if (quesitos != null)
                        questao.MatrizInstrutor.AlterarListaDeQuesitos(quesitos); //adiciona e/ou altera a lista de quesitos da questao.
                    // Each assessed person id must be among the people loaded above, otherwise
                    // First throws. The string value of each pair is kept as given.
                    avaliados = questaoDTO.Avaliados != null ?
                        questaoDTO.Avaliados.Select(avaliado => new KeyValuePair<IPessoa, string>(pessoasAvaliadas.First(x => x.Id == avaliado.Key), avaliado.Value)).ToList()
                        : new List<KeyValuePair<IPessoa, string>>();
                }

                var qa = new QuestaoAvaliados()
                {
                    Questao = questao,
                    Peso = questaoDTO.Peso,
                    Obrigatoriedade = questaoDTO.Obrigatoria,
                    NotaMaxima = questaoDTO.NotaMaxima,
                    Avaliados = avaliados
                };

                toReturn.Add(qa);
            }

            return toReturn;
        }

        /// <summary>
        /// Reuses a loaded criterion with the same id, or creates one from the first translation.
        /// Then every translation whose language belongs to the evaluation is added or updated, and
        /// other languages are skipped. Example: Id 0 with translations {1:"A", 2:"B"}, evaluation
        /// has only language 1: a new criterion "A" in language 1 is created, the loop re-applies
        /// "A" for language 1 and ignores language 2.
        /// </summary>
        private IQuestaoQuesito ObterQuesitos(QuestaoQuesitoDTO dto, IAvaliacaoPesquisa avaliacaoPesquisa, IEnumerable<IQuestaoQuesito> quesitosExistentes)
        {
            var quesito = quesitosExistentes.FirstOrDefault(y => y.Id == dto.Id);
            if (quesito == null)
            {
                // The first translation's language must be one of the evaluation's languages,
                // otherwise First throws.
                var idioma = avaliacaoPesquisa.Traducoes.First(y => y.Idioma.Id == dto.Traducoes.First().Key).Idioma;
                quesito = new QuestaoQuesito(dto.Traducoes.First().Value, idioma);
                _repositorioQuestaoQuesito.Adicionar((QuestaoQuesito)quesito);
            }

            foreach (var traducaoQuesito in dto.Traducoes)
            {
                var traducao = avaliacaoPesquisa.Traducoes.FirstOrDefault(y => y.Idioma.Id == traducaoQuesito.Key);
                if (traducao != null)
                {
                    quesito.AdicionarOuAlterarTraducao(traducaoQuesito.Value, traducao.Idioma);
                }
            }

            return quesito;
        }

        /// <summary>
        /// Returns true only when the evaluation is linked to a course, has users, or is the
        /// content of some subtrail item, and it also has at most one stage. Example: users linked
        /// but two stages gives false.
        /// </summary>
        public bool AvaliacaoPossuiVinculo(int idAvaliacao)
        {
            var vinculoCurso = _repositorioCursoAvaliacaoPesquisa.ObterTodosOndeLazy(x => x.IdAvaliacaoPesquisa == idAvaliacao).Any();
            var vinculoUsuario =
                _repositorioAvaliacaoPesquisa.ObterPorId(idAvaliacao).Usuarios.Any();
            // Every subtrail and each of its items is scanned, and the loop keeps going after a
            // match is found.
            var subtrilhas = _servicoSubTrilha.ObterTodasLazy();
            var vinculoSubtrilha = false;
            foreach (var subtrilha in subtrilhas)
            {
                foreach (var itemSubtrilha in subtrilha.ItensSubTrilha)
                {
                    if (itemSubtrilha.IdConteudo == idAvaliacao)
                    {
                        vinculoSubtrilha = true;
                    }
                }
            }
            IEnumerable<IAvaliacaoPesquisaEtapa> etapasDaAvaliacao = _repositorioAvaliacaoPesquisa
                                                                            .ObterPorId(idAvaliacao)
                                                                                .Etapas;

            if ((vinculoCurso || vinculoUsuario || vinculoSubtrilha) && (etapasDaAvaliacao.Count() <= 1))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// An evaluation counts as answered once any of its answers has a status other than
        /// NaoIniciada.
        /// </summary>
        private bool AvaliacaoJaFoiRespondida(IAvaliacaoPesquisa avaliacao)
        {
            return _repositorioAvaliacaoPesquisaResposta.ObterTodosOndeLazy(x => x.AvaliacaoPesquisa.Id == avaliacao.Id && x.Status != AvaliacaoPesquisaRespostaStatus.NaoIniciada)
                                                                                                                                                    .Any();
        }

        public void CriarNovaQuestao(AvaliacaoPesquisaEtapaDTO dto, int idUsuarioLogado)
        {
            // Número de questões limitadas por etapa quando o valor é igual a Zero, não deixa salvar a etapa por isso valor minimo é 1  

            if (dto.QuantidadeDeQuestoesExibida <= 0) { dto.QuantidadeDeQuestoesExibida = 1; }

            // An IdEtapa of zero means the stage is not yet stored, so it is added. Any other
            // value edits that stage.
            if (dto.IdEtapa == 0)
            {
                AdicionarEtapa(dto, idUsuarioLogado);
            }
            else
            {
                AlterarEtapa(dto, idUsuarioLogado);
            }
        }

        /// <summary>
        /// Ids with no matching user are ignored, but the domain event still carries the full list
        /// as passed in. The first save must happen before the answers are created.
        /// </summary>
        public void AdicionarUsuarios(int idAvaliacaoPesquisa, List<int> idsUsuarios, int idUsuarioLogado, bool visaoAdmin = false)
        {
            var usuarios = _repositorioUsuario.ObterTodosOnde(_ => idsUsuarios.Contains(_.Id));

            var avaliacaoPesquisa = _repositorioAvaliacaoPesquisa.ObterPorId(idAvaliacaoPesquisa);
            avaliacaoPesquisa.AdicionarUsuarios(usuarios);

            _unidadeDeTrabalho.Salvar(); // Evitar o erro de que existe a reposta em duplicidade.

            // After the save the session or transaction may no longer be active. Inicializar
            // reopens it so that answer creation runs inside a transaction.
            if (!_unidadeDeTrabalho.ASessaoEstaAberta || !_unidadeDeTrabalho.ATransacaoEstaAtiva)
            {
                _unidadeDeTrabalho.Inicializar();
            }

            // Only users actually found get an answer, created in the Usuario context with the
            // user's own id.
            foreach (var usuario in usuarios)
            {
                // para cada usuario adicionado, inicia e salva uma resposta de Avaliação de Pesquisa.
                IniciarAvaliacaoPesquisa(idAvaliacaoPesquisa, usuario.Id, AvaliacaoPesquisaContextoTipo.Usuario, null,
                    null, usuario.Id, null, true, null, true, visaoAdmin);
            }

            // The same check is repeated because IniciarAvaliacaoPesquisa may end the transaction
            // before the final save.
            if (!_unidadeDeTrabalho.ASessaoEstaAberta || !_unidadeDeTrabalho.ATransacaoEstaAtiva)
            {
                _unidadeDeTrabalho.Inicializar();
            }

            _unidadeDeTrabalho.Salvar();

            DomainEvents.Raise(new UsuariosAdicionadosNaAvaliacaoOuPesquisa(idAvaliacaoPesquisa, idsUsuarios));

            _servicoAuditoria.RegistrarAuditoria(ModuloSistema.Avaliacao,
                        TipoConteudoAuditado.AvaliacoesPesquisas, avaliacaoPesquisa.Id, AcoesAuditoria.Incluir, idUsuarioLogado);
        }

        /// <summary>
        /// Each id is matched to its answer by context id and the Usuario context type. The answers
        /// are removed first, then the users, and everything is saved before the consolidated
        /// records are updated.
        /// </summary>
        public void RemoverUsuarios(int idAvaliacaoPesquisa, List<int> idsUsuarios, int idUsuarioLogado)
        {
            var usuarios = _repositorioUsuario.ObterTodosOnde(_ => idsUsuarios.Contains(_.Id));
            var avaliacaoPesquisa = _repositorioAvaliacaoPesquisa.ObterPorId(idAvaliacaoPesquisa);

            var respostas = ObterTodasAsRespostasDeUmaAvaliacaoOuPesquisa(idAvaliacaoPesquisa);

            // Answer ids are collected while the entities are still at hand, because the
            // consolidated registration runs only after Salvar.
            List<int> idRespostasParaRegistrarAvalPesqRespostaConsolidada = new List<int>();
            foreach (var idUsuario in idsUsuarios)
            {
                var resposta = respostas.FirstOrDefault(a => a.Contexto.Id == idUsuario && a.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.Usuario);
                _repositorioAvaliacaoPesquisaResposta.Remover((AvaliacaoPesquisaResposta)resposta);

                idRespostasParaRegistrarAvalPesqRespostaConsolidada.Add(resposta.Id);
            }

            avaliacaoPesquisa.RemoverUsuarios(usuarios);

            _unidadeDeTrabalho.Salvar();

            foreach (var idResposta in idRespostasParaRegistrarAvalPesqRespostaConsolidada)
            {
                _servicoAvalPesqRespostaConsolidada.RegistrarAvalPesqRespostaConsolidada(idResposta, true);
            }

            DomainEvents.Raise(new UsuariosRemovidosDaAvaliacaoOuPesquisa(idAvaliacaoPesquisa, idsUsuarios));

            _servicoAuditoria.RegistrarAuditoria(ModuloSistema.Avaliacao,
                        TipoConteudoAuditado.AvaliacoesPesquisas, avaliacaoPesquisa.Id, AcoesAuditoria.Remover, idUsuarioLogado);
        }

        public IPagina<IUsuario> ObterUsuariosDisponiveis(int idUsuarioLogado, int idAvaliacaoPesquisa, FiltroPesquisaUsuarioDTO filtros)
        {
            // The ids of users already in the evaluation are passed to the repository's paged
            // query together with the filter.
            var idsUsuariosNaAvaliacaoPesquisa =
                _repositorioAvaliacaoPesquisa.ObterPorId(idAvaliacaoPesquisa).Usuarios.Select(u => u.Id).ToList();

            // The keyword goes through the search pipeline before filtering, and the page to read
            // is the requested ProximaPagina.
            var dto = new FiltrosUsuariosDTO(false)
            {
                PalavraChave = _pipelineSearchOperation.Apply(filtros.PalavraChave),
                IdEmpresa = filtros.IdEmpresa,
                IdUsuarioLogado = idUsuarioLogado,
                Cargos = filtros.CargosFiltro,
                Departamentos = filtros.DepartamentosFiltro,
                PaginaAtual = filtros.ProximaPagina,
                RegistrosPorPagina = filtros.RegistrosPorPagina
            };

            return _repositorioUsuario.ObterUsuariosPaginado(dto, idsUsuariosNaAvaliacaoPesquisa);
        }
    }
}
