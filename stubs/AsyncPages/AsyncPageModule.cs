// Stand-in, not part of the product: Mono's System.Web has no ASP.NET synchronization context, so
// an "async void Page_Load" would lose its output after its first real await. This module gives
// each page a context from PreLoad on and, at LoadComplete, runs the continuations posted to it on
// the request's thread until every async void operation has finished. Mono's Request.Params also
// fills itself in while a page enumerates it, so the module reads every parameter once before
// the page runs. It registers itself; the start script copies it into the site's bin/.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Web;
using System.Web.UI;

[assembly: PreApplicationStartMethod(typeof(AsyncPages.AsyncPageModule), "Register")]

namespace AsyncPages
{
    public class AsyncPageModule : IHttpModule
    {
        public static void Register()
        {
            HttpApplication.RegisterModule(typeof(AsyncPageModule));
        }

        public void Init(HttpApplication app)
        {
            app.PreRequestHandlerExecute += (sender, e) =>
            {
                Page page = app.Context.Handler as Page;
                if (page == null) return;
                foreach (string key in app.Request.Params.AllKeys) app.Request.Params.Get(key);
                PageContext context = new PageContext();
                page.PreLoad += (s, a) => SynchronizationContext.SetSynchronizationContext(context);
                page.LoadComplete += (s, a) =>
                {
                    try { context.RunUntilDone(); }
                    finally { SynchronizationContext.SetSynchronizationContext(null); }
                };
            };
        }

        public void Dispose()
        {
        }
    }

    class PageContext : SynchronizationContext
    {
        readonly BlockingCollection<Tuple<SendOrPostCallback, object>> queue = new BlockingCollection<Tuple<SendOrPostCallback, object>>();
        int pending;

        public override void OperationStarted()
        {
            Interlocked.Increment(ref pending);
        }

        public override void OperationCompleted()
        {
            if (Interlocked.Decrement(ref pending) == 0) queue.Add(null);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Add(Tuple.Create(d, state));
        }

        /// <summary>
        /// Runs posted callbacks, an async void method's exception among them, until none is left
        /// and no operation is pending.
        /// </summary>
        public void RunUntilDone()
        {
            while (true)
            {
                Tuple<SendOrPostCallback, object> item;
                if (!queue.TryTake(out item))
                {
                    if (Volatile.Read(ref pending) == 0) return;
                    item = queue.Take();
                }
                if (item != null) item.Item1(item.Item2);
            }
        }
    }
}
