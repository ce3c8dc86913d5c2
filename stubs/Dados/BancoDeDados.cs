// Stand-in for the ixvanor platform: the data store (in place of its NHibernate session over SQL Server), kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;

namespace br.ixvanor.produto.plataforma.Dados
{
    public class BancoDeDados
    {
        private readonly List<object> _entidades = new List<object>();

        public IEnumerable<T> Conjunto<T>()
        {
            lock (_entidades) return _entidades.OfType<T>().ToList();
        }

        public void Adicionar(object entidade)
        {
            lock (_entidades)
            {
                if (!_entidades.Contains(entidade)) _entidades.Add(entidade);
                AtribuirIds();
            }
        }

        public void Remover(object entidade)
        {
            lock (_entidades) _entidades.Remove(entidade);
        }

        public void AtribuirIds()
        {
            lock (_entidades)
            {
                var visitados = new HashSet<object>(new ComparadorDeReferencia());
                var alcancaveis = new List<IEntidadeBase>();
                foreach (var entidade in _entidades) Visitar(entidade, visitados, alcancaveis);
                var ultimoId = alcancaveis.Select(x => x.Id).DefaultIfEmpty(0).Max();
                foreach (var entidade in alcancaveis.Where(x => x.Id == 0)) entidade.Id = ++ultimoId;
            }
        }

        private static void Visitar(object objeto, HashSet<object> visitados, List<IEntidadeBase> alcancaveis)
        {
            if (objeto == null || objeto is string || objeto.GetType().IsPrimitive || objeto is Delegate || !visitados.Add(objeto)) return;
            if (objeto is IEnumerable colecao)
            {
                foreach (var item in colecao) Visitar(item, visitados, alcancaveis);
                return;
            }
            if (objeto is IEntidadeBase entidade) alcancaveis.Add(entidade);
            for (var tipo = objeto.GetType(); tipo != null && tipo != typeof(object); tipo = tipo.BaseType)
            {
                if (tipo.Namespace == null || !tipo.Namespace.StartsWith("br.")) continue;
                foreach (var campo in tipo.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!campo.FieldType.IsValueType) Visitar(campo.GetValue(objeto), visitados, alcancaveis);
            }
        }

        private class ComparadorDeReferencia : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }
}
