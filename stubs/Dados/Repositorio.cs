// Stand-in for the ixvanor platform: its generic repository and unit of work, over the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.Repositorios;

namespace br.ixvanor.produto.plataforma.Dados
{
    public class UnidadeDeTrabalho : IUnidadeDeTrabalho
    {
        private readonly BancoDeDados _bancoDeDados;

        public UnidadeDeTrabalho(BancoDeDados bancoDeDados)
        {
            _bancoDeDados = bancoDeDados;
        }

        public bool ASessaoEstaAberta { get; private set; }
        public bool ATransacaoEstaAtiva { get; private set; }

        public void Inicializar()
        {
            ASessaoEstaAberta = true;
            ATransacaoEstaAtiva = true;
        }

        public void Salvar()
        {
            _bancoDeDados.AtribuirIds();
            ATransacaoEstaAtiva = false;
        }
    }

    public class Repositorio<T> : IRepositorio<T> where T : class, IEntidadeBase
    {
        protected readonly BancoDeDados _bancoDeDados;

        public Repositorio(BancoDeDados bancoDeDados)
        {
            _bancoDeDados = bancoDeDados;
        }

        protected virtual IEnumerable<T> Conjunto() => _bancoDeDados.Conjunto<T>();
        public T ObterPorId(int id) => Conjunto().FirstOrDefault(x => x.Id == id);
        public IEnumerable<T> ObterTodos() => Conjunto();
        public IQueryable<T> ObterTodosLazy() => new ConsultaSegura<T>(Conjunto());
        public IEnumerable<T> ObterTodosOnde(Expression<Func<T, bool>> filtro) => ObterTodosLazy().Where(filtro).ToList();
        public IQueryable<T> ObterTodosOndeLazy(Expression<Func<T, bool>> filtro) => ObterTodosLazy().Where(filtro);
        public bool Any(Expression<Func<T, bool>> filtro) => ObterTodosLazy().Any(filtro);
        public void Adicionar(T entidade) => _bancoDeDados.Adicionar(entidade);
        public void Alterar(T entidade) => _bancoDeDados.Adicionar(entidade);
        public void Remover(T entidade) => _bancoDeDados.Remover(entidade);
    }
}
