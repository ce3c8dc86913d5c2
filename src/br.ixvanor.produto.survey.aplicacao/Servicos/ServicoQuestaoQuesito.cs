/*
 * Creates, edits and reads question items, each holding its text as per-language translations. The
 * overloads that take a language id look the language up and pass it to the overloads that take
 * the language object, which do the work. Each write starts a unit-of-work transaction only when
 * none is active. It then saves and records an audit entry under the Pesquisa module. Reads go
 * straight to the item repository.
 */
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Exceptions;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public class ServicoQuestaoQuesito : IServicoQuestaoQuesito
    {
        private readonly IUnidadeDeTrabalho _unidadeDeTrabalho;
        private readonly IRepositorioQuestaoQuesito _repositorioQuestaoQuesito;
        private readonly IServicoIdioma _servicoIdioma;
        private readonly IServicoAuditoriaSistema _servicoAuditoria;

        public ServicoQuestaoQuesito(IUnidadeDeTrabalho unidadeDeTrabalho, IRepositorioQuestaoQuesito repositorioQuestaoQuesito, IServicoIdioma servicoIdioma, IServicoAuditoriaSistema servicoAuditoria)
        {
            this._unidadeDeTrabalho = unidadeDeTrabalho;
            this._repositorioQuestaoQuesito = repositorioQuestaoQuesito;
            this._servicoIdioma = servicoIdioma;
            this._servicoAuditoria = servicoAuditoria;
        }

        public IQuestaoQuesito ObterPeloId(int id)
        {
            return this._repositorioQuestaoQuesito.ObterPorId(id);
        }


        public IEnumerable<IQuestaoQuesito> ObterPelosIds(List<int> ids)
        {
            // Keeps only items whose Id is in the list, so an empty list returns nothing.
            return this._repositorioQuestaoQuesito.ObterTodosOnde(x => ids.Contains(x.Id));
        }

        public IEnumerable<IQuestaoQuesito> ObterTodos()
        {
            return this._repositorioQuestaoQuesito.ObterTodos();
        }

        public IEnumerable<IQuestaoQuesito> BuscarPorTexto(string busca)
        {
            // Matches items where any translation's text starts with the search string.
            return _repositorioQuestaoQuesito.ObterTodosOndeLazy(_ => _.Traducoes.Any(t => t.Texto.StartsWith(busca)));
        }

        public IQuestaoQuesito Cadastrar(string texto, int idIdioma, int idUsuarioLogado)
        {
            var idioma = this._servicoIdioma.ObterPorId(idIdioma);
            return this.Cadastrar(texto, idioma, idUsuarioLogado);
        }

        public IQuestaoQuesito Cadastrar(string texto, IIdioma idioma, int idUsuarioLogado)
        {
            // A transaction that is already active is reused rather than restarted, so this call
            // can run inside a larger unit of work opened by the caller.
            if (!this._unidadeDeTrabalho.ATransacaoEstaAtiva)
            {
                this._unidadeDeTrabalho.Inicializar();
            }

            var questaoQuesito = new QuestaoQuesito(texto, idioma);
            this._repositorioQuestaoQuesito.Adicionar(questaoQuesito);
            // The save happens before auditing, so the audit entry uses the new item's Id as it
            // stands after persistence.
            this._unidadeDeTrabalho.Salvar();

            this._servicoAuditoria.RegistrarAuditoria(ModuloSistema.Pesquisa, TipoConteudoAuditado.QuestaoQuesito,
                questaoQuesito.Id, AcoesAuditoria.Gravar, idUsuarioLogado, "", false);

            return questaoQuesito;
        }

        public IQuestaoQuesito Alterar(int id, string texto, int idIdioma, int idUsuarioLogado)
        {
            var idioma = this._servicoIdioma.ObterPorId(idIdioma);
            return this.Alterar(id, texto, idioma, idUsuarioLogado);
        }

        public IQuestaoQuesito Alterar(int id, string texto, IIdioma idioma, int idUsuarioLogado)
        {
            if (!this._unidadeDeTrabalho.ATransacaoEstaAtiva)
            {
                this._unidadeDeTrabalho.Inicializar();
            }

            var questaoQuesito = this._repositorioQuestaoQuesito.ObterPorId(id);

            // An unknown id throws before any translation is touched or anything is saved.
            if (questaoQuesito == null)
            {
                throw new QuesitoInvalidoException();
            }

            // Adds a translation for this language or replaces the existing one. No repository
            // update call follows, so the change reaches storage only through Salvar.
            questaoQuesito.AdicionarOuAlterarTraducao(texto, idioma);
            this._unidadeDeTrabalho.Salvar();

            this._servicoAuditoria.RegistrarAuditoria(ModuloSistema.Pesquisa, TipoConteudoAuditado.QuestaoQuesito,
                questaoQuesito.Id, AcoesAuditoria.Alterar, idUsuarioLogado, "", false);

            return questaoQuesito;
        }
    }
}
