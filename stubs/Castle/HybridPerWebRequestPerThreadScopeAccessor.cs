// Stand-in for Castle's hybrid lifestyle (not in Castle.Windsor 6): the web request's scope while HttpContext.Current is set, else the thread's.
using System.Web;
using Castle.MicroKernel.Context;
using Castle.MicroKernel.Lifestyle.Scoped;

namespace Castle.MicroKernel.Lifestyle
{
    public class HybridPerWebRequestPerThreadScopeAccessor : IScopeAccessor
    {
        private static readonly object ChaveDoEscopo = new object();
        private readonly ThreadScopeAccessor _escopoDaThread = new ThreadScopeAccessor();

        public ILifetimeScope GetScope(CreationContext context)
        {
            var contexto = HttpContext.Current;
            if (contexto == null) return _escopoDaThread.GetScope(context);
            lock (contexto.Items.SyncRoot)
            {
                if (!(contexto.Items[ChaveDoEscopo] is ILifetimeScope escopo))
                    contexto.Items[ChaveDoEscopo] = escopo = new DefaultLifetimeScope();
                return escopo;
            }
        }

        public void Dispose() => _escopoDaThread.Dispose();
    }
}
