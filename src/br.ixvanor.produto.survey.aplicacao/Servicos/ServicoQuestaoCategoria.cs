/*
 * Manages question categories: lookups and name searches go straight to the category repository,
 * listings are paged in memory after sorting, and create, rename and delete each save the unit of
 * work before writing an audit entry under the Survey module. A category is created from one name
 * in one language. Later edits add or replace the translation for a given language. Names must be
 * unique only when a category is created. Deletion is refused while the repository reports the
 * category as related to other records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Exceptions;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;
using br.ixvanor.produto.core.dominio.Core.Excecoes;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public class ServicoQuestaoCategoria : IServicoQuestaoCategoria
    {
        readonly IRepositorioQuestaoCategoria _repositorioQuestaoCategoria;
        readonly IRepositorioQuestaoQuestaoCategoria _repositorioQuestaoQuestaoCategoria;
        readonly IRepositorioQuestao _repositorioQuestao;
        readonly IServicoAuditoriaSistema _servicoAuditoria;
        readonly IUnidadeDeTrabalho _unidadeDeTrabalho;
        readonly IServicoIdioma _servicoIdioma;
        public ServicoQuestaoCategoria(IUnidadeDeTrabalho unidadeDeTrabalho, IRepositorioQuestaoQuestaoCategoria repositorioQuestaoQuestaoCategoria
                                     , IRepositorioQuestaoCategoria repositorioQuestaoCategoria
                                     , IServicoAuditoriaSistema servicoAuditoria,
                                       IRepositorioQuestao repositorioQuestao
            , IServicoIdioma servicoIdioma)
        {
            this._unidadeDeTrabalho = unidadeDeTrabalho;
            this._repositorioQuestaoQuestaoCategoria = repositorioQuestaoQuestaoCategoria;
            this._repositorioQuestaoCategoria = repositorioQuestaoCategoria;
            this._servicoAuditoria = servicoAuditoria;
            this._repositorioQuestao = repositorioQuestao;
            this._servicoIdioma = servicoIdioma;
        }

        public IEnumerable<IQuestaoCategoria> ObterTodas()
        {
            return this._repositorioQuestaoCategoria.ObterTodos();
        }

        public IEnumerable<IQuestaoCategoria> ObterPelosIds(List<int> ids)
        {
            // Keeps only categories whose Id appears in the list, so an empty list yields no
            // categories.
            return this._repositorioQuestaoCategoria.ObterTodosOndeLazy(x => ids.Contains(x.Id));
        }

        public IEnumerable<IQuestaoCategoria> ObterTodosPorNome(string nome)
        {
            // A null, empty or whitespace-only name disables filtering and returns every category.
            if (string.IsNullOrWhiteSpace(nome))
                return this._repositorioQuestaoCategoria.ObterTodosLazy();
            // Lowercases both sides, so the match ignores case, and a category matches if any of
            // its translations contains the text; for example "sat" matches "Satisfação".
            return this._repositorioQuestaoCategoria.ObterTodosOndeLazy(_ => _.Traducoes.Any(t => t.Nome.ToLower().Contains(nome.ToLower())));
        }

        public IQuestaoCategoria ObterPorId(int id)
        {
            return this._repositorioQuestaoCategoria.ObterPorId(id);
        }

        public void ExcluirQuestaoCategoria(int id, int IdUsuarioLogado)
        {
            // The category is loaded before the usage check so the same instance can be removed
            // afterwards.
            QuestaoCategoria questaoCategoria = (QuestaoCategoria) this.ObterPorId(id);

            // The usage check runs before anything is removed, and the exception carries the id as
            // text.
            if (this.TemRelacionamentos(id)) throw new ClienteException("A categoria não pode ser excluída pois está em uso", id.ToString());
            
            this._repositorioQuestaoCategoria.Remover(questaoCategoria);
            // The audit entry is written only after the removal has been saved.
            this._unidadeDeTrabalho.Salvar();

            this._servicoAuditoria.RegistrarAuditoria(ModuloSistema.Survey, TipoConteudoAuditado.QuestaoCategoria, questaoCategoria.Id
                , AcoesAuditoria.Excluir, IdUsuarioLogado, "", false);
        }

        public void CadastrarAlterarQuestaoCategoria(QuestaoCategoriaDTO dto, int idUsuarioLogado)
        {
            var idioma = _servicoIdioma.ObterPorId(dto.IdIdioma);
            // Compares the uppercased name against every translation in every language. The result
            // is computed for both branches, but only creation uses it, so a rename can reuse a
            // name that already exists.
            bool jaExiste = _repositorioQuestaoCategoria.ObterTodosOndeLazy(x=> x.Traducoes.Any(filtro=> filtro.Nome.ToUpper().Equals(dto.Nome.ToUpper()))).Count() > 0;

            // An Id of 0 marks a new category; any other value is treated as an existing id.
            if (dto.Id == 0)
            {
                if (jaExiste) throw new CategoriaJaExisteException();

                var questaoCategoria = new QuestaoCategoria(dto.Nome, idioma);
                this._repositorioQuestaoCategoria.Adicionar(questaoCategoria);
                // Saving first lets the audit entry use the category's Id as it stands after
                // persistence.
                this._unidadeDeTrabalho.Salvar();
                this._servicoAuditoria.RegistrarAuditoria(ModuloSistema.Survey, TipoConteudoAuditado.QuestaoCategoria, questaoCategoria.Id
                    , AcoesAuditoria.Gravar, idUsuarioLogado, "", false);
                return;           
            }

            var questaoCategoriaExistente = (QuestaoCategoria)this.ObterPorId(dto.Id);
            // Adds a translation for this language or replaces the existing one, leaving the other
            // languages untouched.
            questaoCategoriaExistente.AdicionarAlterarTraducao(dto.Nome, idioma);

            this._repositorioQuestaoCategoria.Alterar(questaoCategoriaExistente);
            this._unidadeDeTrabalho.Salvar();

            this._servicoAuditoria.RegistrarAuditoria(ModuloSistema.Survey, TipoConteudoAuditado.QuestaoCategoria, questaoCategoriaExistente.Id
                , AcoesAuditoria.Alterar, idUsuarioLogado, "", false);
        }

        public IEnumerable<IQuestaoCategoria> ObterPorFiltrosComPaginacao(string nome, int proximaPagina, int registrosPorPagina, out int quantidadeRegistros)
        {
            // Sorts by the name of each category's first translation, whatever its language.
            var listaCompleta = this.ObterTodosPorNome(nome).OrderBy(x=> x.Traducoes.FirstOrDefault().Nome);
            // The total is counted over the full filtered list before paging, so callers can
            // compute the page count.
            quantidadeRegistros = listaCompleta.Count();
            // Pages are 1-based: page 3 with 10 per page skips 20 and takes 10. ToList
            // materializes the page.
            return listaCompleta.Skip((proximaPagina - 1) * registrosPorPagina).Take(registrosPorPagina).ToList();
        }

        public bool TemRelacionamentos(int id)
        {
            return this._repositorioQuestaoCategoria.TemRelacionamentos(id);
        }
    }
}
