/*
 * Backs an assessment/survey application service: it pages linked users and certified questions,
 * deletes or changes the publication of an assessment, and starts a user's response. The paging
 * methods load the assessment by id and count the full result before slicing with Skip/Take on a
 * 1-based page number. Delete, activate and deactivate change state through the repository or the
 * entity, then record an audit entry. IniciarAvaliacaoPesquisa looks for a response that matches
 * the context, round, enrollment and led user. If none exists, it creates one, checking access
 * first unless in admin view. If one exists at Ainiciar, it moves it to in progress. Unless an
 * exception is thrown, it then fills the consolidated report.
 */
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.Extensions;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.Survey.DTO;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.core.eventos.Produtos.Survey;
using br.ixvanor.produto.core.infra.Eventos;
using br.ixvanor.produto.survey.dominio.DTO;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;
using System;
using System.Collections.Generic;
using System.Linq;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public partial class ServicoAvaliacaoPesquisa : IServicoAvaliacaoPesquisa
    {
        /// <summary>
        /// quantidadeRegistros is the total number of linked users, not the size of the returned
        /// page; for example, page 3 with 10 per page skips 20 users sorted by name.
        /// </summary>
        public List<UsuarioVinculadoDTO> ObterUsuariosVinculadosComPaginacao(int idAvaliacaoPesquisa, int paginaAtual, int registrosPorPagina, out int quantidadeRegistros)
        {
            var avaliacaoPesquisa = _repositorioAvaliacaoPesquisa.ObterPorId(idAvaliacaoPesquisa);
            quantidadeRegistros = avaliacaoPesquisa.Usuarios.Count();
            // Only responses in the standalone survey context (PesquisaAvulsa) are considered, and
            // each user is matched to the first of these with their user id.
            var avaliacaoPesquisaResposta = _repositorioAvaliacaoPesquisaResposta.ObterTodosOndeLazy(_ => _.AvaliacaoPesquisa.Id == idAvaliacaoPesquisa && _.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.PesquisaAvulsa);
            // The anonymous projection is materialized before the DTOs are built. Correct and
            // wrong counts add multiple-choice and matrix-option answers across every step, and
            // are 0 with no response. Status is Ainiciar when there is no response or it is still
            // Ainiciar. Otherwise it is Concluida if DataFinalizacao has a value, or EmAndamento
            // if not.
            return avaliacaoPesquisa.Usuarios.OrderBy(usuario => usuario.Nome).Skip((paginaAtual - 1) * registrosPorPagina).Take(registrosPorPagina).Select(usuario => new { Usuario = usuario, Resposta = avaliacaoPesquisaResposta.FirstOrDefault(x => x.Usuario.Id == usuario.Id) }).ToList().Select(x => new UsuarioVinculadoDTO
            {
                IdAvaliacaoPesquisa = idAvaliacaoPesquisa, IdUsuario = x.Usuario.Id, Nome = x.Usuario.Nome, Cargo = x.Usuario.Posicao != null ? x.Usuario.Posicao.Cargo : null, Departamento = x.Usuario.Posicao != null ? x.Usuario.Posicao.Departamento : null, DataFinalizacao = x.Resposta != null ? x.Resposta.DataFinalizacao : null, QuestoesCorretas = x.Resposta != null ? x.Resposta.RespostasDasEtapas.SelectMany(y => y.RespostasMultiplaEscolhas).Count(m => m.EstaCerta) + x.Resposta.RespostasDasEtapas.SelectMany(y => y.RespostasMatrizOpcoes).Count(o => o.EstaCerta) : 0, QuestoesErradas = x.Resposta != null ? x.Resposta.RespostasDasEtapas.SelectMany(y => y.RespostasMultiplaEscolhas).Count(m => !m.EstaCerta) + x.Resposta.RespostasDasEtapas.SelectMany(y => y.RespostasMatrizOpcoes).Count(o => !o.EstaCerta) : 0, Status = x.Resposta != null && x.Resposta.Status != AvaliacaoPesquisaRespostaStatus.Ainiciar ? x.Resposta.DataFinalizacao.HasValue ? AvaliacaoPesquisaRespostaStatus.Concluida : AvaliacaoPesquisaRespostaStatus.EmAndamento : AvaliacaoPesquisaRespostaStatus.Ainiciar
            }).ToList();
        }

        /// <summary>
        /// Returns the repository's lazy query of assessments whose user collection contains
        /// idUsuario; nothing is enumerated here.
        /// </summary>
        public IEnumerable<IAvaliacaoPesquisa> ObterTodasAsAvaliacoesEPesquisasVinculadasAoUsuario(int idUsuario)
        {
            return _repositorioAvaliacaoPesquisa.ObterTodosOndeLazy(x => x.Usuarios.Any(y => y.Id == idUsuario));
        }

        /// <summary>
        /// The filtered list is materialized once so that the total count and the page come from
        /// the same data.
        /// </summary>
        public IEnumerable<IQuestao> ObterQuestoesCertificadasComPaginacao(FiltrosDaPesquisaDeQuestoesCertificadasDTO filtros, int paginaAtual, int registrosPorPagina, out int totalDeRegistros)
        {
            var avaliacao = _repositorioAvaliacaoPesquisa.ObterPorId(filtros.IdAvaliacao);
            var questoesCertificadas = ObterQuestoesCertificadas(filtros, avaliacao).ToList();
            totalDeRegistros = questoesCertificadas.Count();
            return questoesCertificadas.Skip((paginaAtual - 1) * registrosPorPagina).Take(registrosPorPagina).ToList();
        }

        /// <summary>
        /// The same filtering as the paged version, returning every match as a list.
        /// </summary>
        public IEnumerable<IQuestao> ObterQuestoesCertificadas(FiltrosDaPesquisaDeQuestoesCertificadasDTO filtros)
        {
            var avaliacao = _repositorioAvaliacaoPesquisa.ObterPorId(filtros.IdAvaliacao);
            return ObterQuestoesCertificadas(filtros, avaliacao).ToList();
        }

        private IEnumerable<IQuestao> ObterQuestoesCertificadas(FiltrosDaPesquisaDeQuestoesCertificadasDTO filtros, IAvaliacaoPesquisa avaliacao)
        {
            // Questions from all steps are deduplicated with Distinct. Each filter is ignored when
            // empty (blank keyword, or empty type, category or indicator list). Active filters are
            // combined with AND, and inside one list any single match is enough. The keyword is
            // tested against every translation's text with InsensitiveLike.
            return avaliacao.Etapas.SelectMany(etapa => etapa.Questoes).Select(x => x.Questao).Distinct()
                .Where(questao => (string.IsNullOrWhiteSpace(filtros.PalavraChave) || questao.Traducoes.Any(t => t.Questao.InsensitiveLike(filtros.PalavraChave)))
                    && (!filtros.Tipos.Any() || filtros.Tipos.Contains(questao.Tipo))
                    && (!filtros.IdsCategorias.Any() || questao.Categorias.Any(c => filtros.IdsCategorias.Contains(c.Id)))
                    && (!filtros.IdsIndicadores.Any() || questao.Indicadores.Any(i => filtros.IdsIndicadores.Contains(i.Id))));
        }

        /// <summary>
        /// Returns true when the assessment is removed, and false when it already had answers and
        /// was only unpublished instead.
        /// </summary>
        public bool ExcluirAvaliacaoPesquisa(IAvaliacaoPesquisa avaliacaoPesquisa, int idUsuarioLogado)
        {
            if(AvaliacaoJaFoiRespondida(avaliacaoPesquisa))
            {
                // Deactivation saves, audits and raises the inactivation event by itself.
                DesativarAvaliacaoPesquisa(avaliacaoPesquisa, idUsuarioLogado);
                return false;
            }

            // This method removes through the repository and audits with the title in the current
            // language; it does not call Salvar on the unit of work.
            _repositorioAvaliacaoPesquisa.Remover((AvaliacaoPesquisa)avaliacaoPesquisa);
            _servicoAuditoria.RegistrarAuditoria(ModuloSistema.Survey, TipoConteudoAuditado.AvaliacaoPesquisa, avaliacaoPesquisa.Id, AcoesAuditoria.Remover, idUsuarioLogado, avaliacaoPesquisa.Traducoes.ObterTraducaoNoIdiomaCorrente(_servicoIdioma).Titulo);
            return true;
        }

        public void AtivarAvaliacaoPesquisa(IAvaliacaoPesquisa avaliacaoPesquisa, int idUsuarioLogado)
        {
            // The status is saved before the audit entry is written, and the audit description is
            // empty.
            avaliacaoPesquisa.AlterarStatus(PublicacaoStatus.Publicado);
            _unidadeDeTrabalho.Salvar();
            _servicoAuditoria.RegistrarAuditoria(ModuloSistema.Survey, TipoConteudoAuditado.AvaliacaoPesquisa, avaliacaoPesquisa.Id, AcoesAuditoria.Editar, idUsuarioLogado, "");
        }

        public void DesativarAvaliacaoPesquisa(IAvaliacaoPesquisa avaliacaoPesquisa, int idUsuarioLogado)
        {
            avaliacaoPesquisa.AlterarStatus(PublicacaoStatus.Despublicado);
            _unidadeDeTrabalho.Salvar();
            _servicoAuditoria.RegistrarAuditoria(ModuloSistema.Survey, TipoConteudoAuditado.AvaliacaoPesquisa, avaliacaoPesquisa.Id, AcoesAuditoria.Editar, idUsuarioLogado, "");
            // The event is raised after saving and auditing, so handlers see the unpublished
            // status already persisted.
            DomainEvents.Raise(new AvaliacaoPesquisaInativada(avaliacaoPesquisa.Id));
        }

        /// <summary>
        /// manterStatusAIniciar keeps a new or existing response at Ainiciar, persistirDados set to
        /// false skips every Salvar here, and visaoAdmin skips the permission check.
        /// </summary>
        public void IniciarAvaliacaoPesquisa(int idAvaliacaoPesquisa, int idContexto, AvaliacaoPesquisaContextoTipo contextoTipo, int? contextoRodada, int? idMatricula, int idUsuario, int? idLiderado, bool manterStatusAIniciar = false, DateTime? dataLiberacao=null, bool persistirDados = true, bool visaoAdmin = false)
        {
            var ehCursoPresencialOuAulaPresencial = contextoTipo == AvaliacaoPesquisaContextoTipo.CursoPresencial || contextoTipo == AvaliacaoPesquisaContextoTipo.AulaPresencial;
            var avaliacaoOuPesquisa = ObterAvaliacaoOuPesquisaSemImagemPeloId(idAvaliacaoPesquisa);
            var usuario = _servicoUsuario.ObterPorId(idUsuario);

            var idsAvaliacao = new List<int> { idAvaliacaoPesquisa };

            var avaliacoesERespostas = ObterRepostasPelosIdsDasAvaliacoesEPesquisas(idsAvaliacao, idUsuario).ToList();

            // Context id, type and round must all be equal, so a null round only matches null. The
            // enrollment id is compared only for in-person course or class contexts; for any other
            // type it is ignored.
            var respostas = avaliacoesERespostas.Where(x => x.Contexto.Id == idContexto && x.Contexto.Tipo == contextoTipo && x.Contexto.RodadaContexto == contextoRodada && (ehCursoPresencialOuAulaPresencial ? x.Contexto.IdMatricula == idMatricula : true));

            // With idLiderado, only a response about that led user counts; without it, only a
            // response with no led user, so these two kinds never mix.
            var resposta = idLiderado.HasValue ? respostas.FirstOrDefault(x => x.Liderado != null && x.Liderado.Id == idLiderado) : respostas.FirstOrDefault(x => x.Liderado == null);

            IUsuario liderado = null;
            if (idLiderado.HasValue)
            {
                liderado = _servicoUsuario.ObterPorId(idLiderado.Value);
            }

            if (resposta == null)
            {
                //Verificar se o usuario pode fazer a avaliação do Tipo desejado, caso o Admin da empresa esteja acessando vai dar continuidade
                if (!visaoAdmin)
                {
                    // For a Pesquisa started in an Area context, permission is checked as
                    // PesquisaTrilha, while the created response still keeps the original
                    // contextoTipo.
                    var contextoTipoAlterado = avaliacaoOuPesquisa.Tipo == AvaliacaoPesquisaTipo.Pesquisa && contextoTipo == AvaliacaoPesquisaContextoTipo.Area ? AvaliacaoPesquisaContextoTipo.PesquisaTrilha : contextoTipo;
                    if (!UsuarioPodeIniciarAvaliacaoPesquisa(idAvaliacaoPesquisa, idContexto, contextoTipoAlterado, contextoRodada, idMatricula, idUsuario, idLiderado))
                        throw new Exception("Acesso não permitido à avaliação/pesquisa");
                }

                // The enrollment id is stored only for in-person course or class contexts and is
                // null otherwise.
                var contexto = new AvaliacaoPesquisaContexto(idContexto, contextoTipo, contextoRodada, ehCursoPresencialOuAulaPresencial ? idMatricula : null);
                var novaResposta = GerarAvaliacaoPesquisaResposta(avaliacaoOuPesquisa, contexto, usuario, liderado, manterStatusAIniciar, dataLiberacao);
                
                // An AulaPresencial response with a null or empty enrollment id throws before
                // anything is added.
                if(novaResposta.Contexto.Tipo == AvaliacaoPesquisaContextoTipo.AulaPresencial && StringExtensions.IsNullOrEmpty(novaResposta.Contexto.IdMatricula))
                    throw new Exception("Contexto é curso presencial mas não idMatricula é nulo ou vazio");

                // The response is added only when ExisteResposta reports none already exists for
                // it and the led user.
                if(!ExisteResposta(novaResposta, liderado))
                    _repositorioAvaliacaoPesquisaResposta.Adicionar((AvaliacaoPesquisaResposta)novaResposta);

                if(persistirDados == true) 
                    _unidadeDeTrabalho.Salvar();
            }
            else
            {
                // An existing response is started only when it is still Ainiciar; responses
                // already in progress or concluded are left as they are.
                if(resposta.Status == AvaliacaoPesquisaRespostaStatus.Ainiciar && !manterStatusAIniciar)
                {
                    resposta.AtualizarStatusParaEmAndamento();
                    resposta.AtualizarDataInicio();
                    if(persistirDados == true)
                        _unidadeDeTrabalho.Salvar();
                }
            }

            // Runs on both the create and the existing-response paths, with the original
            // contextoTipo and the same persistirDados flag.
            PreencherRelatorioAvaliacaoPesquisaConsolidado(avaliacaoOuPesquisa, contextoTipo, idUsuario, idContexto, idsAvaliacao, persistirDados);
        }
    }
}
