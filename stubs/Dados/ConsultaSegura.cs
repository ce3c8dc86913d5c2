// Stand-in for the ixvanor platform: LINQ over the in-memory store, where a member path that crosses a null does not match (as in SQL).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace br.ixvanor.produto.plataforma.Dados
{
    public class ConsultaSegura<T> : IOrderedQueryable<T>
    {
        public ConsultaSegura(IEnumerable<T> fonte)
        {
            Expression = Expression.Constant(fonte.AsQueryable());
            Provider = new ProvedorSeguro();
        }

        public ConsultaSegura(IQueryProvider provedor, Expression expressao)
        {
            Provider = provedor;
            Expression = expressao;
        }

        public Type ElementType => typeof(T);
        public Expression Expression { get; }
        public IQueryProvider Provider { get; }

        public IEnumerator<T> GetEnumerator() => new EnumerableQuery<T>(ProvedorSeguro.ProtegerNulos(Expression)).AsEnumerable().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ProvedorSeguro : IQueryProvider
    {
        public IQueryable CreateQuery(Expression expression)
        {
            var tipo = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(ConsultaSegura<>).MakeGenericType(tipo), this, expression);
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new ConsultaSegura<TElement>(this, expression);

        public object Execute(Expression expression) => Expression.Lambda(ProtegerNulos(expression)).Compile().DynamicInvoke();

        public TResult Execute<TResult>(Expression expression)
        {
            var protegida = ProtegerNulos(expression);
            return ((IQueryProvider)new EnumerableQuery<TResult>(protegida)).Execute<TResult>(protegida);
        }

        public static Expression ProtegerNulos(Expression expressao) => new ProtetorDeNulos().Visit(expressao);

        private class ProtetorDeNulos : ExpressionVisitor
        {
            protected override Expression VisitConstant(ConstantExpression node)
            {
                if (node.Value is IQueryable consulta && consulta.Provider is ProvedorSeguro)
                    return Visit(consulta.Expression);
                return base.VisitConstant(node);
            }

            protected override Expression VisitLambda<TDelegate>(Expression<TDelegate> node)
            {
                var corpo = Visit(node.Body);
                if (corpo.Type == typeof(bool))
                    corpo = Expression.TryCatch(corpo, Expression.Catch(typeof(NullReferenceException), Expression.Constant(false)));
                return node.Update(corpo, node.Parameters);
            }
        }
    }
}
