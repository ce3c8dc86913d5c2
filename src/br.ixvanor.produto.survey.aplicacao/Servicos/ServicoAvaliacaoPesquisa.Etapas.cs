/*
 * Edits and deletes the stages of an evaluation. Each public method loads the evaluation from its
 * repository, changes it through the entity's own methods, saves through the unit of work and then
 * records an edit or delete audit entry. ObterListaDeQuestoes builds the stage's question list
 * from the DTO. It looks up questions, evaluated people and existing criteria in batch queries
 * before walking the DTO questions one by one.
 */
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.survey.dominio.DTO;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Exceptions;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;
using System.Collections.Generic;
using System.Linq;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public partial class ServicoAvaliacaoPesquisa : IServicoAvaliacaoPesquisa
    {
        /// <summary>
        /// Translation keys are language ids that must already be among the evaluation's
        /// translations. First throws InvalidOperationException if a DTO key has no match.
        /// </summary>
        public IAvaliacaoPesquisa AlterarEtapa(AvaliacaoPesquisaEtapaDTO dto, int idUsuarioLogado)
        {
            var avaliacao = _repositorioAvaliacaoPesquisa.ObterPorId(dto.IdAvaliacaoPesquisa);
            var idiomas = avaliacao.Traducoes.Select(x => x.Idioma).ToList();
            var traducoes = dto.Traducoes.Select(x => new KeyValuePair<IIdioma, string>(idiomas.First(y => y.Id == x.Key), x.Value)).ToList();
            // Read before any change, then passed to DefinirQuestoesAvaliados so the stage can
            // tell whether the evaluation had already been answered.
            var avaliacaoJaFoiRespondida = AvaliacaoJaFoiRespondida(avaliacao);

            avaliacao.AlterarEtapa(dto.IdEtapa, traducoes, dto.NotaDeCorte, dto.QuantidadeDeQuestoes, dto.QuestoesAleatorias, dto.AlternativasAleatorias, dto.QuantidadeDeQuestoesExibida);
            // The stage is looked up by id after AlterarEtapa, and First throws if the evaluation
            // has no stage with that id.
            var etapa = avaliacao.Etapas.First(x => x.Id == dto.IdEtapa);
            var listaDeQuestoes = ObterListaDeQuestoesAvaliados(dto, etapa);

            etapa.DefinirQuestoesAvaliados(listaDeQuestoes, avaliacaoJaFoiRespondida);

            // Levels are fetched only for Feedback evaluations. For any other type, or a missing
            // id, null is passed to the stage setters.
            var nivelAbaixo = (dto.IdNivelAbaixoDaNotaDeCorte.HasValue && avaliacao.Tipo == AvaliacaoPesquisaTipo.Feedback) ? _repositorioCargoCompetenciaNivel.ObterPorId(dto.IdNivelAbaixoDaNotaDeCorte.Value) : null;
            var nivelAcima = (dto.IdNivelAcimaDaNotaDeCorte.HasValue && avaliacao.Tipo == AvaliacaoPesquisaTipo.Feedback) ? _repositorioCargoCompetenciaNivel.ObterPorId(dto.IdNivelAcimaDaNotaDeCorte.Value) : null;

            etapa.AlterarNivelAbaixoDaNotaDeCorte(nivelAbaixo);
            etapa.AlterarNivelAcimaDaNotaDeCorte(nivelAcima);

            // Saving comes before auditing, so if Salvar throws, no edit audit is written.
            _unidadeDeTrabalho.Salvar();

            _servicoAuditoria.RegistrarAuditoria(ModuloSistema.Gestao, TipoConteudoAuditado.AvaliacaoPesquisa, avaliacao.Id, AcoesAuditoria.Edicao, idUsuarioLogado, "", false);

            return avaliacao;
        }

        /// <summary>
        /// Removal is refused if the evaluation is linked or has been answered. The link check runs
        /// first, so a linked evaluation that was also answered raises the link exception.
        /// </summary>
        public IAvaliacaoPesquisa ExcluirEtapa(int idAvaliacaoPesquisa, int idEtapa, int idUsuarioLogado)
        {
            var avaliacao = _repositorioAvaliacaoPesquisa.ObterPorId(idAvaliacaoPesquisa);

            if (AvaliacaoPossuiVinculo(avaliacao.Id))
            {
                throw new AvaliacaoPesquisaJaFoiVinculadaException(avaliacao);
            }

            if (AvaliacaoJaFoiRespondida(avaliacao))
            {
                throw new AvaliacaoPesquisaJaFoiRealizadaException(avaliacao);
            }

            avaliacao.RemoverEtapa(idEtapa);
            _unidadeDeTrabalho.Salvar();

            _servicoAuditoria.RegistrarAuditoria(ModuloSistema.Gestao, TipoConteudoAuditado.AvaliacaoPesquisa, avaliacao.Id, AcoesAuditoria.Exclusao, idUsuarioLogado, "", false);

            return avaliacao;
        }

        /// <summary>
        /// Each entry's key pairs the question with its weight and required flag. For example, Peso
        /// 3 and Obrigatoria true give (q, (3, true)). The value lists the evaluated people, each
        /// with its string from the DTO.
        /// </summary>
        private List<KeyValuePair<KeyValuePair<IQuestao, KeyValuePair<int, bool>>, IList<KeyValuePair<IPessoa, string>>>> ObterListaDeQuestoes(AvaliacaoPesquisaEtapaDTO dto, IAvaliacaoPesquisaEtapa etapa)
        {
            var idsDasQuestoes = dto.Questoes.Select(x => x.IdQuestao).ToList();
            var questoes = _repositorioQuestao.ObterTodosOnde(x => idsDasQuestoes.Contains(x.Id));
            var idsDasPessoasAvaliadas = dto.Questoes.Where(x => x.Avaliados != null).SelectMany(x => x.Avaliados).Select(x => x.Key).ToList();
            var pessoasAvaliadas = _repositorioPessoa.ObterTodosOnde(x => idsDasPessoasAvaliadas.Contains(x.Id));
            // Only criteria with a positive Id are fetched as existing. Those with Id 0 or less
            // still reach ObterQuesitos below.
            var idsDosQuesitos = dto.Questoes.Where(x => x.Quesitos != null).SelectMany(x => x.Quesitos).Where(x => x.Id > 0).Select(x => x.Id).ToList();
            var quesitosExistentes = _servicoQuestaoQuesito.ObterPelosIds(idsDosQuesitos);

            var lista = new List<KeyValuePair<KeyValuePair<IQuestao, KeyValuePair<int, bool>>, IList<KeyValuePair<IPessoa, string>>>>();

            foreach (var questaoDTO in dto.Questoes)
            {
                // First throws if a DTO question id was not returned by the batch query.
                var q = questoes.First(x => x.Id == questaoDTO.IdQuestao);
                var avaliados = new List<KeyValuePair<IPessoa, string>>();

                // Only 360-degree questions get cloning, criteria and evaluated people; every
                // other type keeps an empty evaluated list.
                if (q.Tipo == QuestaoTipo.Avaliacao360Grau)
                {
                    // A 360-degree question with no parent is cloned for this stage and added to
                    // the repository. The criteria changes below then apply to the clone, and the
                    // clone is what goes into the list.
                    if (q.QuestaoPai == null)
                    {
                        q = (Questao)q.Clonar(etapa);
                        _repositorioQuestao.Adicionar(q);
                    }

                    var quesitos = questaoDTO.Quesitos?.Select(x => ObterQuesitos(x, etapa.AvaliacaoPesquisa, quesitosExistentes)).ToList();
                    // A null Quesitos list leaves the question's criteria as they are.
                    if (quesitos != null)
                        q.MatrizInstrutor.AlterarListaDeQuesitos(quesitos);

                    // Each evaluated id must be among the people loaded above, or First throws.
                    avaliados = questaoDTO.Avaliados != null
                                ? questaoDTO.Avaliados.Select(avaliado => new KeyValuePair<IPessoa, string>(pessoasAvaliadas.First(x => x.Id == avaliado.Key), avaliado.Value)).ToList()
                                : new List<KeyValuePair<IPessoa, string>>();   
                }

                lista.Add(new KeyValuePair<KeyValuePair<IQuestao, KeyValuePair<int, bool>>, IList<KeyValuePair<IPessoa, string>>>(new KeyValuePair<IQuestao, KeyValuePair<int, bool>>(q, new KeyValuePair<int, bool>(questaoDTO.Peso, questaoDTO.Obrigatoria)), avaliados));
            }

            return lista;
        }
    }
}
