/*
 * Creates, edits, deletes and looks up survey questions, and builds or updates the parts that
 * belong to each question type: multiple-choice alternatives, matrix rows, columns and cells,
 * instructor-matrix items and scales, and essay and upload weights. Adicionar and Alterar resolve
 * the language, categories and indicators through other services and change the entity. They
 * commit through the unit of work, write an audit entry, and only then move an uploaded image from
 * its temporary path into a folder named after the question id. Each image file belongs to one
 * translation through a "_<Sigla>" suffix on its file name, and ApagarImagemExistente matches on
 * that suffix to delete one language's old image. Remover refuses to delete a question that has
 * responses or is linked to an evaluation or survey.
 */
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.Extensions;
using br.ixvanor.produto.core.dominio.Core.Infra;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.Survey.DTO;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Exceptions;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public class ServicoQuestao : IServicoQuestao
    {
        /// <summary>
        /// Every write method calls Salvar on this unit of work once, after all entity and
        /// repository changes, so that call is the commit point for each operation.
        /// </summary>
        private readonly IUnidadeDeTrabalho _unidadeDeTrabalho;
        private readonly IServicoIdioma _servicoIdioma;
        private readonly IServicoQuestaoCategoria _servicoQuestaoCategoria;
        private readonly IServicoCompetencia _servicoCompetencia;
        private readonly IServicoImagem _servicoImagem;
        private readonly IServicoAvaliacaoPesquisa _servicoAvaliacaoPesquisa;
        private readonly IServicoQuestaoQuesito _servicoQuestaoQuesito;
        private readonly IServicoQuestaoEscala _servicoQuestaoEscala;
        private readonly IRepositorioQuestao _repositorioQuestao;
        private readonly IRepositorioQuestaoQuesito _repositorioQuestaoQuesito;
        private readonly IRepositorioQuestaoEscala _repositorioQuestaoEscala;
        private readonly IServicoAuditoriaSistema _servicoAuditoria;

        public ServicoQuestao(IUnidadeDeTrabalho unidadeDeTrabalho, IServicoIdioma servicoIdioma, IServicoQuestaoCategoria servicoQuestaoCategoria, IServicoCompetencia servicoCompetencia, IServicoImagem servicoImagem, IServicoAvaliacaoPesquisa servicoAvaliacaoPesquisa, IServicoQuestaoQuesito servicoQuestaoQuesito, IServicoQuestaoEscala servicoQuestaoEscala, IRepositorioQuestao repositorioQuestao, IRepositorioQuestaoQuesito repositorioQuestaoQuesito, IRepositorioQuestaoEscala repositorioQuestaoEscala, IServicoAuditoriaSistema servicoAuditoria)
        {
            _unidadeDeTrabalho = unidadeDeTrabalho;
            _servicoIdioma = servicoIdioma;
            _servicoQuestaoCategoria = servicoQuestaoCategoria;
            _servicoCompetencia = servicoCompetencia;
            _servicoImagem = servicoImagem;
            _servicoAvaliacaoPesquisa = servicoAvaliacaoPesquisa;
            _servicoQuestaoQuesito = servicoQuestaoQuesito;
            _servicoQuestaoEscala = servicoQuestaoEscala;
            _repositorioQuestao = repositorioQuestao;
            _repositorioQuestaoQuesito = repositorioQuestaoQuesito;
            _repositorioQuestaoEscala = repositorioQuestaoEscala;
            _servicoAuditoria = servicoAuditoria;
        }

        /// <summary>
        /// Passes the filter fields straight to the repository; the out parameter receives whatever
        /// total count the repository reports.
        /// </summary>
        public IEnumerable<IQuestao> ObterComPaginacao(FiltrosListagemQuestoesDTO filtros, out int quantidadeTotalRegistros)
        {
            return _repositorioQuestao.ObterComPaginacao(filtros.PalavraChave, filtros.Tipos, filtros.IdsCategorias, filtros.IdsIndicadores, filtros.ProximaPagina, filtros.RegistrosPorPagina, out quantidadeTotalRegistros);
        }

        /// <summary>
        /// Throws QuestaoNaoEncontradaException instead of returning null, so Alterar and Remover
        /// can use the result without a null check.
        /// </summary>
        public Questao ObterPorId(int id)
        {
            var entidade = _repositorioQuestao.ObterPorId(id);
            if (entidade == null)
                throw new QuestaoNaoEncontradaException();
            return entidade;
        }

        /// <summary>
        /// Builds a new question of the type given by IdTipo, attaches at most one image, link or
        /// embed to its single translation, saves it, and only then moves the uploaded image into
        /// the question's folder, because that path needs the id read after Salvar.
        /// </summary>
        public IQuestao Adicionar(QuestaoDTO questaoDTO, int idUsuarioLogado)
        {
            var idioma = _servicoIdioma.ObterPorId(questaoDTO.Idioma.Id);
            var categorias = _servicoQuestaoCategoria.ObterPelosIds(questaoDTO.Categorias).ToList();
            // The service returns the competencies that own the requested indicators; SelectMany
            // flattens all of their indicators and the Where keeps only the requested ids.
            // Example: requesting [5] from a competency holding indicators 5 and 6 keeps only 5.
            var indicadores = _servicoCompetencia.ObterPelosIdsDosIndicadores(questaoDTO.Indicadores).SelectMany(x => x.Indicadores).Where(x => questaoDTO.Indicadores.Contains(x.Id)).ToList();
            var questaoTipo = (QuestaoTipo)questaoDTO.IdTipo;
            // Only these five types get the correction and tie-break rule;
            // MultiplaEscolhaConceito, MatrizQualitativa and MatrizInstrutor do not.
            var habilitarRegraDeCorrecaoEDesempate = questaoTipo == QuestaoTipo.Matriz || questaoTipo == QuestaoTipo.MultiplaEscolha || questaoTipo == QuestaoTipo.Dissertativa || questaoTipo == QuestaoTipo.DissertativaObjetiva || questaoTipo == QuestaoTipo.Upload;
            var avaliacaoPesquisa = questaoDTO.IdAvaliacaoPesquisa.HasValue ? _servicoAvaliacaoPesquisa.ObterAvaliacaoOuPesquisaPeloId(questaoDTO.IdAvaliacaoPesquisa.Value) : null;
            // Without IdAvaliacaoPesquisa the stage is null; with it, First throws if IdEtapa is
            // not one of that evaluation's stages.
            var avaliacaoPesquisaEtapa = avaliacaoPesquisa?.Etapas.First(x => x.Id == questaoDTO.IdEtapa);

            Questao questao;
            switch (questaoTipo)
            {
                case QuestaoTipo.MultiplaEscolha:
                case QuestaoTipo.MultiplaEscolhaConceito:
                    // An alternative keeps its "correct" flag only when "Outros" is off and the
                    // genre is FechadaObjetiva; in every other case all alternatives are stored as
                    // not correct. Weight and justification settings pass through unchanged.
                    var alternativas = questaoDTO.MultiplaEscolha.Alternativas.Select(alternativaDTO => new QuestaoMultiplaEscolhaAlternativa(alternativaDTO.Texto, idioma, !questaoDTO.MultiplaEscolha.HabilitarOutros && questaoDTO.Genero == GeneroQuestao.FechadaObjetiva && alternativaDTO.EhCorreta, alternativaDTO.Peso, alternativaDTO.PedirJustificativa, alternativaDTO.JustificativaObrigatoria)).Cast<IQuestaoMultiplaEscolhaAlternativa>().ToList();
                    if (questaoDTO.MultiplaEscolha.HabilitarOutros)
                    {
                        // The extra "Outros" alternative is appended last and never marked
                        // correct, so the entity has one more alternative than the DTO sent.
                        var outros = new QuestaoMultiplaEscolhaAlternativa("Outros", idioma, false);
                        alternativas.Add(outros);
                    }
                    questao = new Questao(questaoDTO.Genero, questaoDTO.Texto, idioma, categorias, alternativas, habilitarRegraDeCorrecaoEDesempate, questaoDTO.MultiplaEscolha.HabilitarOutros, avaliacaoPesquisaEtapa, questaoDTO.NivelDeDificuldade);
                    break;
                case QuestaoTipo.Dissertativa:
                case QuestaoTipo.DissertativaObjetiva:
                    questao = new Questao(questaoDTO.Genero, questaoDTO.Texto, idioma, categorias, questaoDTO.Dissertativa.LinhaUnica, questaoDTO.Dissertativa.Peso, avaliacaoPesquisaEtapa, questaoDTO.NivelDeDificuldade);
                    break;
                case QuestaoTipo.Matriz:
                case QuestaoTipo.MatrizQualitativa:
                    // Columns are numbered from 1 in DTO order and keyed by their Guid so that
                    // cells can find them; a repeated Guid makes Dictionary.Add throw.
                    var colunasPorGuid = new Dictionary<Guid, IQuestaoMatrizOpcoesColuna>();
                    for (var i = 0; i < questaoDTO.Matriz.Colunas.Count; i++)
                    {
                        var coluna = questaoDTO.Matriz.Colunas[i];
                        var colunaEntidade = new QuestaoMatrizOpcoesColuna(i + 1, coluna.Texto, idioma);
                        colunasPorGuid.Add(coluna.Guid, colunaEntidade);
                    }
                    var linhas = new List<IQuestaoMatrizOpcoesLinha>();
                    for (var i = 0; i < questaoDTO.Matriz.Linhas.Count; i++)
                    {
                        var linha = questaoDTO.Matriz.Linhas[i];
                        var linhaEntidade = new QuestaoMatrizOpcoesLinha(i + 1, linha.Texto, idioma);
                        for (var j = 0; j < questaoDTO.Matriz.Colunas.Count; j++)
                        {
                            // Cells are read by position up to the column count, so each row needs
                            // at least as many cells as there are columns. Each cell's ColunaGuid
                            // must name a sent column, or the dictionary lookup throws. A cell is
                            // marked correct only when the question has a correct answer.
                            var celula = linha.Celulas[j];
                            var coluna = colunasPorGuid[celula.ColunaGuid];
                            linhaEntidade.AdicionarCelula(coluna, questaoDTO.PossuiRespostaCorreta && celula.EhCorreta, celula.Peso);
                        }
                        linhas.Add(linhaEntidade);
                    }
                    questao = new Questao(questaoDTO.Genero, questaoDTO.Texto, idioma, categorias, linhas, colunasPorGuid.Values.ToList(), habilitarRegraDeCorrecaoEDesempate, avaliacaoPesquisaEtapa, questaoDTO.NivelDeDificuldade);
                    break;
                case QuestaoTipo.MatrizInstrutor:
                    // A key greater than zero is treated as an existing item id and loaded; every
                    // other entry, and any positive id that is not found, is created through the
                    // repository with its Value as the text. Example: keys 3 and 0 load item 3 and
                    // create a new item from the second Value.
                    var quesitosJaExistentes = questaoDTO.MatrizInstrutor.Quesitos.Where(x => x.Key > 0).Select(x => x.Key).ToList();
                    var quesitosExistentes = _servicoQuestaoQuesito.ObterPelosIds(quesitosJaExistentes);
                    var quesitos = questaoDTO.MatrizInstrutor.Quesitos.Select(x => quesitosExistentes.FirstOrDefault(y => y.Id == x.Key) ?? _repositorioQuestaoQuesito.Adicionar(x.Value, idioma)).ToList();

                    var escalasJaExistentes = questaoDTO.MatrizInstrutor.Escalas.Where(x => x.Key > 0).Select(x => x.Key).ToList();
                    var escalasExistentes = _servicoQuestaoEscala.ObterPelosIds(escalasJaExistentes);
                    var escalas = questaoDTO.MatrizInstrutor.Escalas.Select(x => escalasExistentes.FirstOrDefault(y => y.Id == x.Key) ?? _repositorioQuestaoEscala.Adicionar(x.Value, idioma)).ToList();
                    questao = new Questao(questaoDTO.Genero, questaoDTO.Texto, idioma, categorias, quesitos, escalas);
                    // This constructor takes neither the difficulty level nor the stage, so the
                    // difficulty is set separately afterwards.
                    questao.AlterarNivelDeDificuldade(questaoDTO.NivelDeDificuldade);
                    break;
                case QuestaoTipo.Upload:
                    questao = new Questao(questaoDTO.Genero, questaoDTO.Texto, idioma, categorias, questaoDTO.Upload.Peso, avaliacaoPesquisaEtapa, questaoDTO.NivelDeDificuldade);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Indicators are applied after construction for every type, because no constructor
            // takes them.
            questao.AlterarIndicadores(indicadores);

            string anexoNome = null;
            if (questaoDTO.Imagem != null)
            {
                // Imagem holds the temporary path as Key and the file name as Value; "_<Sigla>" is
                // inserted before the extension. Example: "foto.png" with Sigla "pt" becomes
                // "foto_pt.png". Precedence is image, then link, then embed, and the new
                // question's first translation receives it.
                anexoNome = $"{Path.GetFileNameWithoutExtension(questaoDTO.Imagem.Value.Value)}_{idioma.Sigla}{Path.GetExtension(questaoDTO.Imagem.Value.Value)}";
                questao.Traducoes.First().Anexar(QuestaoAnexoTipo.Imagem, anexoNome);
            }
            else if (!string.IsNullOrWhiteSpace(questaoDTO.Link))
            {
                questao.Traducoes.First().Anexar(QuestaoAnexoTipo.Link, questaoDTO.Link);
            }
            else if (!string.IsNullOrWhiteSpace(questaoDTO.Embed))
            {
                questao.Traducoes.First().Anexar(QuestaoAnexoTipo.Embed, questaoDTO.Embed);
            }

            _repositorioQuestao.Adicionar(questao);
            // The question is linked to the stage before Salvar, so the repository insert and the
            // stage link are committed together.
            if (avaliacaoPesquisa != null)
                avaliacaoPesquisaEtapa.AdicionarQuestaoExclusiva(questao);

            _unidadeDeTrabalho.Salvar();

            _servicoAuditoria.RegistrarAuditoria(ModuloSistema.Survey, TipoConteudoAuditado.SurveyQuestao, questao.Id, AcoesAuditoria.Adicionar, idUsuarioLogado);
            if (questaoDTO.Imagem != null)
            {
                // Each question gets its own folder named by id; any file already at the target
                // path is deleted first, so the move does not hit an existing file.
                var novoCaminhoImagem = $"{Configuracoes.DiretorioUploadImagemQuestaoSurvey}{questao.Id}/{anexoNome}";
                var caminhoFisico = _servicoImagem.ObterCaminhoFisicoDaImagem(novoCaminhoImagem);
                if (File.Exists(caminhoFisico))
                {
                    File.Delete(caminhoFisico);
                }
                _servicoImagem.MoverImagemTemporaria(questaoDTO.Imagem.Value.Key, novoCaminhoImagem);
            }


            return questao;
        }

        /// <summary>
        /// Updates an existing question for the language in the DTO. It links a stage only if none
        /// is set yet, updates or adds the translation, then edits the type-specific parts, which
        /// change existing items but never add or remove them.
        /// </summary>
        public void Alterar(QuestaoDTO questaoDTO, int idUsuarioLogado)
        {
            var questao = ObterPorId(questaoDTO.Id);
            var idioma = _servicoIdioma.ObterPorId(questaoDTO.Idioma.Id);
            var categorias = _servicoQuestaoCategoria.ObterPelosIds(questaoDTO.Categorias).ToList();
            var indicadores = _servicoCompetencia.ObterPelosIdsDosIndicadores(questaoDTO.Indicadores).SelectMany(x => x.Indicadores).Where(x => questaoDTO.Indicadores.Contains(x.Id)).ToList();
            // The evaluation is loaded only when the question has no stage yet, so an existing
            // stage link is never changed or removed here.
            var avaliacaoPesquisa = questaoDTO.IdAvaliacaoPesquisa.HasValue && questao.AvaliacaoPesquisaEtapa == null ? _servicoAvaliacaoPesquisa.ObterAvaliacaoOuPesquisaPeloId(questaoDTO.IdAvaliacaoPesquisa.Value) : null;
            if (questao.AvaliacaoPesquisaEtapa == null && avaliacaoPesquisa != null)
            {
                var etapa = avaliacaoPesquisa.Etapas.First(x => x.Id == questaoDTO.IdEtapa);
                questao.AvaliacaoPesquisaEtapa = etapa;
                // Checked against the stage's questions so the same question is not added to the
                // stage twice.
                if (etapa.Questoes.All(x => x.Questao.Id != questao.Id))
                {
                    etapa.AdicionarQuestaoExclusiva(questao);
                }
            }

            // Must run before the type-specific helpers, because they look up the question's
            // translation in this language with First and would throw if it were missing.
            if (questao.Traducoes.Any(x => x.Idioma.Id == questaoDTO.Idioma.Id))
                questao.AlterarTraducao(questaoDTO.Texto, idioma);
            else
                questao.AdicionarTraducao(questaoDTO.Texto, idioma);

            questao.AlterarCategorias(categorias);
            questao.AlterarIndicadores(indicadores);
            questao.AlterarNivelDeDificuldade(questaoDTO.NivelDeDificuldade);
            // The branch is chosen from the DTO's IdTipo rather than from anything stored on the
            // entity, so the DTO must describe the question's actual type.
            switch ((QuestaoTipo)questaoDTO.IdTipo)
            {
                case QuestaoTipo.MultiplaEscolha:
                case QuestaoTipo.MultiplaEscolhaConceito:
                    AlterarMultiplaEscolha(questaoDTO, questao);
                    break;
                case QuestaoTipo.Dissertativa:
                case QuestaoTipo.DissertativaObjetiva:
                    AlterarDissertativa(questaoDTO, questao);
                    break;
                case QuestaoTipo.Upload:
                    AlterarUpload(questaoDTO, questao);
                    break;
                case QuestaoTipo.Matriz:
                case QuestaoTipo.MatrizQualitativa:
                    AlterarMatriz(questaoDTO, questao);
                    break;
                case QuestaoTipo.MatrizInstrutor:
                    AlterarMatrizInstrutor(questaoDTO, questao, idioma);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            string anexoNome = null;
            if (questaoDTO.Imagem != null)
            {
                anexoNome = $"{Path.GetFileNameWithoutExtension(questaoDTO.Imagem.Value.Value)}_{idioma.Sigla}{Path.GetExtension(questaoDTO.Imagem.Value.Value)}";
                // The attachment goes to the translation in the edited language, which the earlier
                // translation step guarantees exists.
                questao.Traducoes.First(x => x.Idioma.Id == idioma.Id).Anexar(QuestaoAnexoTipo.Imagem, anexoNome);
            }
            else if (!string.IsNullOrWhiteSpace(questaoDTO.Link))
            {
                questao.Traducoes.First(x => x.Idioma.Id == idioma.Id).Anexar(QuestaoAnexoTipo.Link, questaoDTO.Link);
                // A link or embed replaces this language's image, so the image files with this
                // language's suffix are deleted right away. This happens before Salvar and is not
                // undone if the save fails.
                ApagarImagemExistente(questao.Id, idioma);
            }
            else if (!string.IsNullOrWhiteSpace(questaoDTO.Embed))
            {
                questao.Traducoes.First(x => x.Idioma.Id == idioma.Id).Anexar(QuestaoAnexoTipo.Embed, questaoDTO.Embed);
                ApagarImagemExistente(questao.Id, idioma);
            }

            _unidadeDeTrabalho.Salvar();

            _servicoAuditoria.RegistrarAuditoria(ModuloSistema.Survey, TipoConteudoAuditado.SurveyQuestao, questao.Id, AcoesAuditoria.Alterar, idUsuarioLogado);
            if (questaoDTO.Imagem != null && anexoNome != null)
            {
                var caminhoTemporario = questaoDTO.Imagem.Value.Key;
                var novoCaminhoImagem = $"{Configuracoes.DiretorioUploadImagemQuestaoSurvey}{questao.Id}/{anexoNome}";
                // The old files must be deleted before the move: the new name also ends in
                // "_<Sigla>", so deleting afterwards would remove the image just moved in.
                ApagarImagemExistente(questao.Id, idioma);
                _servicoImagem.MoverImagemTemporaria(caminhoTemporario, novoCaminhoImagem);
            }
        }


        /// <summary>
        /// Loads the question, blocks deletion when ExisteVinculos finds links, then removes it and
        /// commits.
        /// </summary>
        public void Remover(int id, int idUsuarioLogado)
        {
            var questao = ObterPorId(id);

            if (ExisteVinculos(questao))
            {
                throw new QuestaoNaoPodeSerRemovidaException();
            }

            _repositorioQuestao.Remover(questao);

            _unidadeDeTrabalho.Salvar();

            // The audit entry stores the deleted question's text in the current language, read
            // from the entity still in memory after the commit.
            _servicoAuditoria.RegistrarAuditoria(ModuloSistema.Survey, TipoConteudoAuditado.SurveyQuestao, questao.Id, AcoesAuditoria.Deletar, idUsuarioLogado, questao.Traducoes.ObterTraducaoNoIdiomaCorrente(_servicoIdioma).Questao);
        }

        /// <summary>
        /// Builds the path as upload folder, question id and file name, then asks the image service
        /// for its relative URL.
        /// </summary>
        public string ObterUrlDaImagemAnexadaPeloNome(string nomeDaImagem, int idQuestao)
        {
            var diretorio = $"{Configuracoes.DiretorioUploadImagemQuestaoSurvey}{idQuestao}/{nomeDaImagem}";
            return _servicoImagem.ObterUrlRelativaDaImagem(diretorio, null);
        }

        /// <summary>
        /// Scans the question's folder on disk and keeps overwriting url, so the result is the URL
        /// of the last file listed, or an empty string when the folder is missing or empty. MapPath
        /// goes through HttpContext.Current, so this needs an active ASP.NET request.
        /// </summary>
        public string ObterUrlDaImagemPorId(int idQuestao)
        {
            string url = string.Empty;
            var diretorio = $"{Configuracoes.DiretorioUploadImagemQuestaoSurvey}{idQuestao}/";
            var diretorioAAplicacao = HttpContext.Current.Server.MapPath(diretorio);
            if (Directory.Exists(diretorioAAplicacao))
            {
                var arquivos = Directory.GetFiles(diretorioAAplicacao);
                for (int i = 0; i < arquivos.Length; i++)
                {
                    string nomeImagem = $"{diretorio}{Path.GetFileName(arquivos[i])}";
                    url = _servicoImagem.ObterUrlRelativaDaImagem(nomeImagem, null);
                }
            }
            return url;
        }

        /// <summary>
        /// A question counts as linked if any response to it exists or any evaluation or survey
        /// contains it.
        /// </summary>
        private bool ExisteVinculos(IQuestao questao)
        {
            return _servicoAvaliacaoPesquisa.ObterRespostasDaQuestao(questao).Any() || _servicoAvaliacaoPesquisa.ObterAvaliacaoPesquisa(questao).Any();
        }

        /// <summary>
        /// Edits only texts and cell weights for one language. Each existing column and row must
        /// have a DTO entry with the same Id, or First throws; cell correctness, order and count
        /// stay as they are.
        /// </summary>
        private static void AlterarMatriz(QuestaoDTO questaoDTO, IQuestao questao)
        {
            foreach (var coluna in questao.MatrizOpcoes.Colunas)
            {
                var colunaDTO = questaoDTO.Matriz.Colunas.First(x => x.Id == coluna.Id);
                if (coluna.Traducoes.Any(x => x.Idioma.Id == questaoDTO.Idioma.Id))
                    coluna.Traducoes.First(x => x.Idioma.Id == questaoDTO.Idioma.Id).AlterarTraducao(colunaDTO.Texto);
                else
                    coluna.AdicionarTraducao(colunaDTO.Texto, questao.Traducoes.First(x => x.Idioma.Id == questaoDTO.Idioma.Id).Idioma);
            }
            foreach (var linha in questao.MatrizOpcoes.Linhas)
            {
                var linhaDTO = questaoDTO.Matriz.Linhas.First(x => x.Id == linha.Id);
                if (linha.Traducoes.Any(x => x.Idioma.Id == questaoDTO.Idioma.Id))
                    linha.Traducoes.First(x => x.Idioma.Id == questaoDTO.Idioma.Id).AlterarTraducao(linhaDTO.Texto);
                else
                    linha.AdicionarTraducao(linhaDTO.Texto, questao.Traducoes.First(x => x.Idioma.Id == questaoDTO.Idioma.Id).Idioma);
            }
            foreach (var linha in questao.MatrizOpcoes.Linhas)
            {
                foreach (var celula in linha.Celulas)
                {
                    var linhaDTO = questaoDTO.Matriz.Linhas.FirstOrDefault(x => x.Id == linha.Id);
                    if (linhaDTO != null)
                    {
                        // A DTO cell is matched by row id and column id; a stored cell with no
                        // matching DTO cell keeps its weight.
                        var celulaDTO = linhaDTO.Celulas.FirstOrDefault(x => x.Linha == linha.Id && x.Coluna == celula.Coluna.Id);
                        if (celulaDTO != null)
                        {
                            celula.AlterarPeso(celulaDTO.Peso);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every DTO alternative must match a stored alternative by Id, or First throws; stored
        /// alternatives that are absent from the DTO are left untouched, and the correct flag is
        /// never changed here.
        /// </summary>
        private static void AlterarMultiplaEscolha(QuestaoDTO questaoDTO, IQuestao questao)
        {
            foreach (var alternativaDTO in questaoDTO.MultiplaEscolha.Alternativas)
            {
                var alternativa = questao.MultiplaEscolha.Alternativas.First(x => x.Id == alternativaDTO.Id);
                if (alternativa.Traducoes.Any(x => x.Idioma.Id == questaoDTO.Idioma.Id))
                    alternativa.AlterarTraducao(alternativaDTO.Texto, questao.Traducoes.First(x => x.Idioma.Id == questaoDTO.Idioma.Id).Idioma);
                else
                    alternativa.AdicionarTraducao(alternativaDTO.Texto, questao.Traducoes.First(x => x.Idioma.Id == questaoDTO.Idioma.Id).Idioma);
                alternativa.AlterarConfiguracaoDeJustificativa(alternativaDTO.PedirJustificativa, alternativaDTO.JustificativaObrigatoria);
                alternativa.AlterarPeso(alternativaDTO.Peso);
            }
        }

        /// <summary>
        /// Only the weight changes; the single-line setting is left as it was when the question was
        /// created.
        /// </summary>
        private static void AlterarDissertativa(QuestaoDTO questaoDTO, IQuestao questao)
        {
            questao.Dissertativa.AlterarPeso(questaoDTO.Dissertativa.Peso);
        }

        private static void AlterarUpload(QuestaoDTO questaoDTO, IQuestao questao)
        {
            questao.Upload.AlterarPeso(questaoDTO.Upload.Peso);
        }

        /// <summary>
        /// Unlike Adicionar, keys here must be ids of items already on the question; First throws
        /// for any other key, so no new item or scale is created during an edit.
        /// </summary>
        private static void AlterarMatrizInstrutor(QuestaoDTO questaoDTO, IQuestao questao, IIdioma idioma)
        {
            foreach (var quesitoDTO in questaoDTO.MatrizInstrutor.Quesitos)
            {
                var quesito = questao.MatrizInstrutor.Quesitos.First(x => x.Quesito.Id == quesitoDTO.Key).Quesito;
                quesito.AdicionarOuAlterarTraducao(quesitoDTO.Value, idioma);
            }
            foreach (var escalaDTO in questaoDTO.MatrizInstrutor.Escalas)
            {
                var escala = questao.MatrizInstrutor.Escalas.First(x => x.Escala.Id == escalaDTO.Key).Escala;
                escala.AdicionarOuAlterarTraducao(escalaDTO.Value, idioma);
            }
        }

        /// <summary>
        /// Deletes only the files in the question's folder whose name without extension ends with
        /// "_&lt;Sigla&gt;". Example: for "pt", "foto_pt.png" is deleted and "foto_en.png" is kept.
        /// If the folder does not exist, it returns without doing anything.
        /// </summary>
        private void ApagarImagemExistente(int idQuestao, IIdioma idioma)
        {
            string path = $"{Configuracoes.DiretorioUploadImagemQuestaoSurvey}{idQuestao}";
            var diretorio = _servicoImagem.ObterCaminhoFisicoDaImagem(path);
            if (!Directory.Exists(diretorio)) return;
            DirectoryInfo d = new DirectoryInfo(diretorio);
            foreach (var file in d.GetFiles().Where(x => Path.GetFileNameWithoutExtension(x.Name).EndsWith($"_{idioma.Sigla}")))
            {
                File.Delete(file.FullName);
            }
        }
    }
}
