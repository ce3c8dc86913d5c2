/*
 * Manages survey evaluation categories. Reads go through the category repository, with name
 * searches filtered over the translations. Paging is built on top of the name search. Creating,
 * editing and deleting follow the same order: change the repository, commit with the unit of
 * work's Salvar, then record an audit entry tagged with the category id and the acting user. A
 * delete is refused while the repository reports the category as related to other records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.Excecoes;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
	public class ServicoAvaliacaoPesquisaCategoria : IServicoAvaliacaoPesquisaCategoria
	{
		#region Propriedades Privadas

		private readonly IRepositorioAvaliacaoPesquisaCategoria _repositorioAvaliacaoPesquisaCategoria;

		private readonly IRepositorioAvalPesquisaAvalCategoria _repositorioAvalPesquisaAvalCategoria;

		private readonly IServicoIdioma _servicoIdioma;

		private readonly IUnidadeDeTrabalho _unidadeDeTrabalho;

		private readonly IServicoAuditoriaSistema _servicoAuditoria;

		#endregion



		#region Construtores
		public ServicoAvaliacaoPesquisaCategoria(IUnidadeDeTrabalho unidadeDeTrabalho, IRepositorioAvaliacaoPesquisaCategoria repositorioAvaliacaoPesquisaCategoria, IRepositorioAvalPesquisaAvalCategoria repositorioAvalPesquisaAvalCategoria,
			IServicoAuditoriaSistema servicoAuditoria, IServicoIdioma servicoIdioma)
		{
			_repositorioAvaliacaoPesquisaCategoria = repositorioAvaliacaoPesquisaCategoria;
			_repositorioAvalPesquisaAvalCategoria = repositorioAvalPesquisaAvalCategoria;
			_servicoIdioma = servicoIdioma;
			_unidadeDeTrabalho = unidadeDeTrabalho;
			_servicoAuditoria = servicoAuditoria;
		}

		#endregion

		#region Métodos Públicos 

		public IEnumerable<IAvaliacaoPesquisaCategoria> ObterTodas()
		{
			return _repositorioAvaliacaoPesquisaCategoria.ObterTodos();
		}

		public IEnumerable<IAvaliacaoPesquisaCategoria> ObterPelosIds(List<int> ids)
		{
			// The filter is passed as an expression, so a category is returned only when its Id
			// appears in the given list.
			return _repositorioAvaliacaoPesquisaCategoria.ObterTodosOndeLazy(x => ids.Contains(x.Id));
		}

		public IAvaliacaoPesquisaCategoria ObterPorId(int id)
		{
			return _repositorioAvaliacaoPesquisaCategoria.ObterPorId(id);
		}

		public IEnumerable<IAvaliacaoPesquisaCategoria> ObterTodosPorNome(string nome)
		{
			// A null, empty or whitespace-only name means no filter, so every category is
			// returned.
			if (string.IsNullOrWhiteSpace(nome)) return _repositorioAvaliacaoPesquisaCategoria.ObterTodosLazy();

			// Matches case-insensitively as a substring against every translation, whatever its
			// language. For example, "sat" matches a translation named "Satisfação".
			return _repositorioAvaliacaoPesquisaCategoria.ObterTodosOndeLazy(x => x.Traducoes.Any(t => t.Nome.ToLower().Contains(nome.ToLower())));
		}

		public void ExcluirAvaliacaoPesquisaCategoria(int id, int IdUsuarioLogado)
		{
			// The category is loaded and cast before the relationship check, so it is fetched even
			// when the delete is then refused.
			var avaliacaoPesquisaCategoria = (AvaliacaoPesquisaCategoria)ObterPorId(id);

			if (TemRelacionamentos(id))
			{
				throw new ClienteException("A categoria não pode ser excluída pois está em uso", id.ToString());
			}

			_repositorioAvaliacaoPesquisaCategoria.Remover(avaliacaoPesquisaCategoria);
			// The commit comes before the audit call, so an exception from Salvar leaves no audit
			// entry.
			_unidadeDeTrabalho.Salvar();

			_servicoAuditoria.RegistrarAuditoria(ModuloSistema.Survey, TipoConteudoAuditado.CategoriaCyclo, avaliacaoPesquisaCategoria.Id,
				AcoesAuditoria.Excluir, IdUsuarioLogado);
		}

		public void CadastrarAlterarAvaliacaoPesquisaCategoria(AvaliacaoPesquisaCategoriaDTO dto, int idUsuarioLogado)
		{
			var idioma = _servicoIdioma.ObterPorId(dto.IdIdioma);
			// Compares whole names case-insensitively across all translations of all categories.
			// It is computed for both branches, but only the insert branch acts on it.
			var existeCategoria =
				_repositorioAvaliacaoPesquisaCategoria.ObterTodosOndeLazy(x => x.Traducoes.Any(filtro => filtro.Nome.ToUpper().Equals(dto.Nome.ToUpper()))).Count() > 0;

			if (dto.Id == 0)
			{
				if (existeCategoria)
				{
					throw new CategoriaJaExisteException();
				}

				// A new category starts with the submitted name as its translation in the language
				// resolved from dto.IdIdioma.
				var avaliacaoPesquisaCategoria = new AvaliacaoPesquisaCategoria(dto.Nome, idioma);

				_repositorioAvaliacaoPesquisaCategoria.Adicionar(avaliacaoPesquisaCategoria);
				_unidadeDeTrabalho.Salvar();

				_servicoAuditoria.RegistrarAuditoria(ModuloSistema.Survey, TipoConteudoAuditado.CategoriaCyclo, avaliacaoPesquisaCategoria.Id, AcoesAuditoria.Incluir, idUsuarioLogado);
			}
			else
			{
				// An Id other than zero means an edit of the stored category. Its name for the
				// chosen language is handed to AdicionarAlterarTraducao.
				var avaliacaoPesquisaCategoria = (AvaliacaoPesquisaCategoria)ObterPorId(dto.Id);

				avaliacaoPesquisaCategoria.AdicionarAlterarTraducao(dto.Nome, idioma);

				_repositorioAvaliacaoPesquisaCategoria.Alterar(avaliacaoPesquisaCategoria);
				_unidadeDeTrabalho.Salvar();

				_servicoAuditoria.RegistrarAuditoria(ModuloSistema.Survey, TipoConteudoAuditado.CategoriaCyclo, avaliacaoPesquisaCategoria.Id, AcoesAuditoria.Editar, idUsuarioLogado);
			}
		}

		public IEnumerable<IAvaliacaoPesquisaCategoria> ObterPorFiltrosComPaginacao(string nome, int proximaPagina,
			int registrosPorPagina, out int quantidadeRegistros)
		{
			// Sorting uses the name of each category's first translation, not the translation for
			// any particular language.
			var query = ObterTodosPorNome(nome).OrderBy(x => x.Traducoes.FirstOrDefault().Nome);

			// The total is counted before paging, so the caller gets the number of all matches,
			// not only the current page's.
			quantidadeRegistros = query.Count();

			// Pages are numbered from 1. With proximaPagina 3 and registrosPorPagina 10, the first
			// 20 are skipped and the next 10 returned.
			return query
				.Skip((proximaPagina - 1) * registrosPorPagina)
				.Take(registrosPorPagina)
				.ToList();
		}



		public bool TemRelacionamentos(int id)
		{
			return _repositorioAvaliacaoPesquisaCategoria.TemRelacionamentos(id);
		}

		#endregion
	}
}
