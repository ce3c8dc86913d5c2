/*
 * Creates and updates survey/evaluation aggregates (AvaliacaoPesquisa) and adds stages to them,
 * turning incoming DTOs into domain calls. Each public method follows the same path: it loads
 * related entities such as language, categories, competencies and levels through injected services
 * and repositories, then changes the aggregate. It then commits through the shared unit of work,
 * records an audit entry and, for create and update, raises a domain event. The type of the
 * evaluation decides which settings are applied. Autoavaliacao gets competencies, result display
 * and attempt limits, and DigitalGame gets currency gains. The class is partial, so helpers such
 * as DesativarAvaliacaoPesquisa and ObterListaDeQuestoesAvaliados are called here but defined with
 * the rest of the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.Survey.DTO;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.core.eventos.Produtos.Survey;
using br.ixvanor.produto.core.infra.Eventos;
using br.ixvanor.produto.core.infra.Search.Filter;
using br.ixvanor.produto.lms.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.DTO;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Core.Infra;
using br.ixvanor.produto.lms.dominio.Servicos;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public partial class ServicoAvaliacaoPesquisa : IServicoAvaliacaoPesquisa
    {
        /// <summary>
        /// Shared commit point: each public method below calls Salvar once, after all aggregate
        /// changes, so everything done before that call is persisted together.
        /// </summary>
        private readonly IUnidadeDeTrabalho _unidadeDeTrabalho;
        private readonly IServicoAvaliacaoPesquisaCategoria _servicoAvaliacaoPesquisaCategoria;
        private readonly IServicoIdioma _servicoIdioma;
        private readonly IServicoUsuario _servicoUsuario;

        private readonly IRepositorioAvaliacaoPesquisa _repositorioAvaliacaoPesquisa;
        private readonly IRepositorioQuestao _repositorioQuestao;
        private readonly IRepositorioAvaliacaoPesquisaResposta _repositorioAvaliacaoPesquisaResposta;

        private readonly IRepositorioPessoa _repositorioPessoa;
        private readonly IServicoQuestaoQuesito _servicoQuestaoQuesito;

        private readonly IRepositorioQuestaoQuesito _repositorioQuestaoQuesito;
        private readonly IRepositorioQuestaoEscala _repositorioQuestaoEscala;

        private readonly IRepositorioUsuario _repositorioUsuario;
        private readonly IRepositorioCompetencia _repositorioCompetencia;
        private readonly IRepositorioCargoCompetenciaNivel _repositorioCargoCompetenciaNivel;
        private readonly ISearchOperation _pipelineSearchOperation;
        private readonly IServicoAuditoriaSistema _servicoAuditoria;
        private readonly IServicoMoedaCustoGanho _servicoMoedaCustoGanho;
        private readonly IServicoTurmaAvaliacaoPesquisaResposta _servicoTurmaAvaliacaoPesquisaResposta;
        private readonly IServicoAvalPesqRespostaConsolidada _servicoAvalPesqRespostaConsolidada;
        private readonly IRepositorioCursoAvaliacaoPesquisa _repositorioCursoAvaliacaoPesquisa;
        private readonly IServicoSubTrilha _servicoSubTrilha;
        private readonly ICriptografia _criptografia;
        private readonly IServicoImagemAvaliacao _servicoImagemAvaliacao;
        private readonly IServicoAzureBlob _servicoAzureBlob;
        private readonly IServicoUploadArquivo _servicoUploadArquivo;

        /// <summary>
        /// Only stores the injected collaborators; nothing is validated or loaded here, so a
        /// missing dependency surfaces only when the method that uses it runs.
        /// </summary>
        public ServicoAvaliacaoPesquisa(IUnidadeDeTrabalho unidadeDeTrabalho, IServicoAvaliacaoPesquisaCategoria servicoAvaliacaoPesquisaCategoria, IServicoIdioma servicoIdioma, IRepositorioAvaliacaoPesquisa repositorioAvaliacaoPesquisa, IRepositorioQuestao repositorioQuestao, IServicoUsuario servicoUsuario,
            IRepositorioAvaliacaoPesquisaResposta repositorioAvaliacaoPesquisaResposta, IRepositorioPessoa repositorioPessoa, IServicoQuestaoQuesito servicoQuestaoQuesito, IRepositorioQuestaoQuesito repositorioQuestaoQuesito,
            IRepositorioUsuario repositorioUsuario, IRepositorioCompetencia repositorioCompetencia, IRepositorioQuestaoEscala repositorioQuestaoEscala, IRepositorioCargoCompetenciaNivel repositorioCargoCompetenciaNivel, ISearchOperation pipelineSearchOperation, IServicoAuditoriaSistema servicoAuditoria, IServicoMoedaCustoGanho servicoMoedaCustoGanho,
            IServicoTurmaAvaliacaoPesquisaResposta servicoTurmaAvaliacaoPesquisaResposta, IServicoAvalPesqRespostaConsolidada servicoAvalPesqRespostaConsolidada, IRepositorioCursoAvaliacaoPesquisa repositorioCursoAvaliacaoPesquisa, IServicoSubTrilha servicoSubTrilha, ICriptografia criptografia, IServicoImagemAvaliacao servicoImagemAvaliacao, IServicoAzureBlob servicoAzureBlob, IServicoUploadArquivo servicoUploadArquivo) {
            _unidadeDeTrabalho = unidadeDeTrabalho;
            _servicoAvaliacaoPesquisaCategoria = servicoAvaliacaoPesquisaCategoria;
            _servicoIdioma = servicoIdioma;
            _repositorioAvaliacaoPesquisa = repositorioAvaliacaoPesquisa;
            _repositorioQuestao = repositorioQuestao;
            _servicoUsuario = servicoUsuario;
            _repositorioAvaliacaoPesquisaResposta = repositorioAvaliacaoPesquisaResposta;
            _repositorioPessoa = repositorioPessoa;
            _servicoQuestaoQuesito = servicoQuestaoQuesito;
            _repositorioQuestaoQuesito = repositorioQuestaoQuesito;
            _repositorioQuestaoEscala = repositorioQuestaoEscala;
            _repositorioUsuario = repositorioUsuario;
            _repositorioCompetencia = repositorioCompetencia;
            _repositorioCargoCompetenciaNivel = repositorioCargoCompetenciaNivel;
            _pipelineSearchOperation = pipelineSearchOperation;
            _servicoAuditoria = servicoAuditoria;
            _servicoMoedaCustoGanho = servicoMoedaCustoGanho;
            _servicoTurmaAvaliacaoPesquisaResposta = servicoTurmaAvaliacaoPesquisaResposta;
            _servicoAvalPesqRespostaConsolidada = servicoAvalPesqRespostaConsolidada;
            _repositorioCursoAvaliacaoPesquisa = repositorioCursoAvaliacaoPesquisa;
            _servicoSubTrilha = servicoSubTrilha;
            _criptografia = criptografia;
            _servicoImagemAvaliacao = servicoImagemAvaliacao;
            _servicoAzureBlob = servicoAzureBlob;
            _servicoUploadArquivo = servicoUploadArquivo;
        }

        public IAvaliacaoPesquisa Adicionar(AvaliacaoPesquisaDTO avaliacaoPesquisaDTO, int idUsuarioLogado)
        {
            var idioma = _servicoIdioma.ObterPorId(avaliacaoPesquisaDTO.IdIdioma);
            var categorias = _servicoAvaliacaoPesquisaCategoria.ObterPelosIds(avaliacaoPesquisaDTO.Categorias);
            AvaliacaoPesquisa avaliacaoPesquisa = null;

            // DigitalGame uses a different constructor that takes positive, negative and survey
            // feedback texts instead of instructions and thanks, and it does not receive the DTO's
            // Tipo. Every other type goes through the branch below with the Tipo passed in.
            if (avaliacaoPesquisaDTO.Tipo == AvaliacaoPesquisaTipo.DigitalGame) {
                avaliacaoPesquisa = new AvaliacaoPesquisa(avaliacaoPesquisaDTO.Titulo, avaliacaoPesquisaDTO.FeedbackPositivo, avaliacaoPesquisaDTO.FeedbackNegativo, idioma, categorias, avaliacaoPesquisaDTO.Status, avaliacaoPesquisaDTO.FeedbackPesquisa);
                // Gains are configured on the new, unsaved entity, so the currency setting is
                // committed by the same Salvar as the evaluation itself.
                _servicoMoedaCustoGanho.ConfigurarGanhos(avaliacaoPesquisa, new MoedaValorDTO() { IdDaMoeda = avaliacaoPesquisaDTO.IdMoeda, Valor = avaliacaoPesquisaDTO.PontosGanhosPorAcerto });
            }
            else {
                avaliacaoPesquisa = new AvaliacaoPesquisa(avaliacaoPesquisaDTO.Titulo, avaliacaoPesquisaDTO.Instrucoes, avaliacaoPesquisaDTO.Agradecimento, idioma, avaliacaoPesquisaDTO.Tipo, categorias, avaliacaoPesquisaDTO.Status, avaliacaoPesquisaDTO.InstrucoesGestor, avaliacaoPesquisaDTO.AgradecimentoGestor);
            }
            // This branch and the next one test the Tipo the constructed entity reports, not the
            // DTO's, so they depend on what each constructor stored.
            if(avaliacaoPesquisa.Tipo == AvaliacaoPesquisaTipo.Autoavaliacao) {
                // Where is deferred, so the filter by the DTO's competency ids runs only when
                // AlterarCompetencias enumerates the sequence; ids with no matching competency are
                // simply dropped.
                var competencias = _repositorioCompetencia.ObterTodosLazy().Where(competencia => avaliacaoPesquisaDTO.Competencias.Contains(competencia.Id));
                avaliacaoPesquisa.AlterarExibirResultados(avaliacaoPesquisaDTO.ExibirResultados);
                avaliacaoPesquisa.AlterarCompetencias(competencias);
                avaliacaoPesquisa.AlterarQuantidadeDeTentativas(avaliacaoPesquisaDTO.QuantidadeDeTentativas);
            }
            // The answer key setting applies to both Autoavaliacao and DigitalGame; other types
            // keep whatever default the entity has.
            if(avaliacaoPesquisa.Tipo == AvaliacaoPesquisaTipo.Autoavaliacao || avaliacaoPesquisa.Tipo == AvaliacaoPesquisaTipo.DigitalGame) {
                avaliacaoPesquisa.AlterarExibirGabarito(avaliacaoPesquisaDTO.ExibirGabarito);
            }

            // Every new evaluation is forced to take its expected level from the question
            // competencies, whatever the DTO says; Alterar re-applies the same value.
            avaliacaoPesquisa.AlterarConfiguracaoNivelEsperado(AvaliacaoPesquisaConfiguracaoNivelEsperado.COMPETENCIAS_QUESTAO);

            _repositorioAvaliacaoPesquisa.Adicionar(avaliacaoPesquisa);
            // Commit happens before auditing, the image save and the event, so those steps run
            // after the entity has been saved and read its Id from that point on.
            _unidadeDeTrabalho.Salvar();
            _servicoAuditoria.RegistrarAuditoria(ModuloSistema.Survey, TipoConteudoAuditado.AvaliacaoPesquisa, avaliacaoPesquisa.Id, AcoesAuditoria.Criado, idUsuarioLogado);
           
            // The image is saved only when the DTO carries one, and after the commit; no further
            // Salvar follows in this method.
            if(!string.IsNullOrEmpty(avaliacaoPesquisaDTO.ImagemListagem))
                _servicoImagemAvaliacao.SalvarImagemDaAvaliacao(avaliacaoPesquisa, avaliacaoPesquisaDTO.ImagemListagem, "listagem");

            // The event carries only the Id, so handlers have to load the evaluation themselves.
            DomainEvents.Raise(new AvaliacaoPesquisaCriada(avaliacaoPesquisa.Id));

            return avaliacaoPesquisa;
        }

        /// <summary>
        /// Updates an existing evaluation in place; the Tipo is never changed here, so the
        /// type-specific branches use the type stored when it was created.
        /// </summary>
        public void Alterar(AvaliacaoPesquisaDTO avaliacaoPesquisaDTO, int idUsuarioLogado) {
            var idioma = _servicoIdioma.ObterPorId(avaliacaoPesquisaDTO.IdIdioma);
            var categorias = _servicoAvaliacaoPesquisaCategoria.ObterPelosIds(avaliacaoPesquisaDTO.Categorias);
            var avaliacaoPesquisa = _repositorioAvaliacaoPesquisa.ObterPorId(avaliacaoPesquisaDTO.Id);

            // All text fields go into the translation for the DTO's language: the translation for
            // that language is added if missing and changed otherwise, so one call edits one
            // language at a time.
            avaliacaoPesquisa.AdicionarOuAlterarTraducao(avaliacaoPesquisaDTO.Titulo, idioma, avaliacaoPesquisaDTO.Instrucoes, avaliacaoPesquisaDTO.Agradecimento, avaliacaoPesquisaDTO.FeedbackPositivo, avaliacaoPesquisaDTO.FeedbackNegativo, avaliacaoPesquisaDTO.InstrucoesGestor, avaliacaoPesquisaDTO.AgradecimentoGestor, avaliacaoPesquisaDTO.FeedbackPesquisa);
            avaliacaoPesquisa.AlterarCategorias(categorias);

            // Deactivation runs before AlterarStatus, while the entity still holds its previous
            // status; moving it after the status change would hand the helper an already-inactive
            // evaluation.
            if (avaliacaoPesquisaDTO.Status == PublicacaoStatus.Inativo)
                DesativarAvaliacaoPesquisa(avaliacaoPesquisa, idUsuarioLogado);

            avaliacaoPesquisa.AlterarStatus(avaliacaoPesquisaDTO.Status);
            avaliacaoPesquisa.AlterarConfiguracaoNivelEsperado(AvaliacaoPesquisaConfiguracaoNivelEsperado.COMPETENCIAS_QUESTAO);
            // The listing image is always overwritten from the DTO, even when the DTO value is
            // null or empty.
            avaliacaoPesquisa.AlterarImagemListagem(avaliacaoPesquisaDTO.ImagemListagem);

            if (avaliacaoPesquisa.Tipo == AvaliacaoPesquisaTipo.Autoavaliacao) {
                // Same competency filter as in Adicionar; a competency left out of the DTO list is
                // absent from the new set.
                var competencias = _repositorioCompetencia.ObterTodosLazy().Where(competencia => avaliacaoPesquisaDTO.Competencias.Contains(competencia.Id));
                avaliacaoPesquisa.AlterarExibirResultados(avaliacaoPesquisaDTO.ExibirResultados);
                avaliacaoPesquisa.AlterarCompetencias(competencias);
                avaliacaoPesquisa.AlterarQuantidadeDeTentativas(avaliacaoPesquisaDTO.QuantidadeDeTentativas);
            }

            if (avaliacaoPesquisa.Tipo == AvaliacaoPesquisaTipo.Autoavaliacao || avaliacaoPesquisa.Tipo == AvaliacaoPesquisaTipo.DigitalGame) {
                avaliacaoPesquisa.AlterarExibirGabarito(avaliacaoPesquisaDTO.ExibirGabarito);
            }
            // Unlike Adicionar, gains are reconfigured only after the shared settings, but within
            // the same commit.
            if(avaliacaoPesquisa.Tipo == AvaliacaoPesquisaTipo.DigitalGame) {
                _servicoMoedaCustoGanho.ConfigurarGanhos(avaliacaoPesquisa, new MoedaValorDTO() { IdDaMoeda = avaliacaoPesquisaDTO.IdMoeda, Valor = avaliacaoPesquisaDTO.PontosGanhosPorAcerto });
            }

            if(!string.IsNullOrEmpty(avaliacaoPesquisaDTO.ImagemListagem))
                _servicoImagemAvaliacao.SalvarImagemDaAvaliacao(avaliacaoPesquisa, avaliacaoPesquisa.ImagemListagem, "listagem");

            // Single commit for the translation, categories, status, deactivation side effects,
            // type settings and image.
            _unidadeDeTrabalho.Salvar();

            _servicoAuditoria.RegistrarAuditoria(ModuloSistema.Survey, TipoConteudoAuditado.AvaliacaoPesquisa, avaliacaoPesquisa.Id, AcoesAuditoria.Alterado, idUsuarioLogado);

            DomainEvents.Raise(new AvaliacaoPesquisaAlterada(avaliacaoPesquisa.Id));
        }

        /// <summary>
        /// Adds a stage to an evaluation and returns the evaluation, not the stage; the caller gets
        /// the new stage's Id through dto.IdEtapa, which is written after the save.
        /// </summary>
        public IAvaliacaoPesquisa AdicionarEtapa(AvaliacaoPesquisaEtapaDTO dto, int idUsuarioLogado) {
            var avaliacao = _repositorioAvaliacaoPesquisa.ObterPorId(dto.IdAvaliacaoPesquisa);
            // Only languages that the evaluation already has a translation for can be used for
            // stage texts.
            var idiomas = avaliacao.Traducoes.Select(x => x.Idioma).ToList();
            // Each DTO translation key is a language Id matched against those languages. For
            // example, with evaluation languages 1 and 2, the entry {2: "Etapa A"} becomes
            // (language 2, "Etapa A"), while key 3 makes First throw InvalidOperationException
            // before anything is changed.
            var traducoes = dto.Traducoes.Select(x => new KeyValuePair<IIdioma, string>(idiomas.First(y => y.Id == x.Key), x.Value)).ToList();
            var etapa = avaliacao.AdicionarEtapa(traducoes, dto.NotaDeCorte, dto.QuantidadeDeQuestoes, dto.QuestoesAleatorias, dto.AlternativasAleatorias, dto.TipoEtapa, dto.QuantidadeDeQuestoesExibida);
            // The questions are built from the DTO for the stage that was just created, so the
            // stage must exist on the aggregate before this call.
            var questoes = ObterListaDeQuestoesAvaliados(dto, etapa);
            etapa.DefinirQuestoesAvaliados(questoes, false);

            // Levels are looked up only when an Id is given and the evaluation is an
            // Autoavaliacao; in every other case null is passed below, so the stage ends up with
            // no level on that side.
            var nivelAbaixoNota = dto.IdNivelAbaixoDaNotaDeCorte.HasValue && avaliacao.Tipo == AvaliacaoPesquisaTipo.Autoavaliacao ?_repositorioCargoCompetenciaNivel.ObterPorId(dto.IdNivelAbaixoDaNotaDeCorte.Value) : null;
            var nivelAcimaNota = dto.IdNivelAcimaDaNotaDeCorte.HasValue && avaliacao.Tipo == AvaliacaoPesquisaTipo.Autoavaliacao ? _repositorioCargoCompetenciaNivel.ObterPorId(dto.IdNivelAcimaDaNotaDeCorte.Value) : null;

            etapa.AlterarNivelAbaixoDaNotaDeCorte(nivelAbaixoNota);
            etapa.AlterarNivelAcimaDaNotaDeCorte(nivelAcimaNota);
            
            // The stage, its questions and its levels are committed together here; etapa.Id is
            // read only after this point.
            _unidadeDeTrabalho.Salvar();

            // The audit entry is typed as a stage but keyed by the evaluation's Id, so it records
            // which evaluation received a stage, not which stage.
            _servicoAuditoria.RegistrarAuditoria(ModuloSistema.Survey, TipoConteudoAuditado.AvaliacaoPesquisaEtapa, avaliacao.Id, AcoesAuditoria.Criado, idUsuarioLogado);

            dto.IdEtapa = etapa.Id;

            return avaliacao;
        }

    }
}
