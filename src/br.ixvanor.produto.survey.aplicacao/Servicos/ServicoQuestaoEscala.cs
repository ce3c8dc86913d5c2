/*
 * Gives read-only access to question scales by delegating to the scale repository. Callers can
 * fetch one scale by id, several by an id list, or all of them. They can also filter by a prefix
 * of any translation's text.
 */
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Exceptions;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public class ServicoQuestaoEscala : IServicoQuestaoEscala
    {
        private readonly IRepositorioQuestaoEscala _repositorioQuestaoEscala;

        public ServicoQuestaoEscala(IRepositorioQuestaoEscala repositorioQuestaoEscala)
        {
            this._repositorioQuestaoEscala = repositorioQuestaoEscala;
        }

        public IQuestaoEscala ObterPeloId(int id)
        {
            return this._repositorioQuestaoEscala.ObterPorId(id);
        }
        
        public IEnumerable<IQuestaoEscala> ObterPelosIds(List<int> ids)
        {
            // Keeps only scales whose Id is in the list, so an empty list returns nothing.
            return this._repositorioQuestaoEscala.ObterTodosOnde(x => ids.Contains(x.Id));
        }


        public IEnumerable<IQuestaoEscala> ObterTodas()
        {
            return _repositorioQuestaoEscala.ObterTodos();
        }

        public IEnumerable<IQuestaoEscala> BuscarPorTexto(string busca)
        {
            // A scale matches when any translation's text begins with the search string, so "ab"
            // matches "abc" but not "cab".
            return _repositorioQuestaoEscala.ObterTodosOndeLazy(_ => _.Traducoes.Any(t => t.Texto.StartsWith(busca)));
        }


    }
}
