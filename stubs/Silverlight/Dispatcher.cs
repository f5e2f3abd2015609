// Stand-in for the Silverlight runtime (not Silverlight itself): the UI thread's queue. See README.md.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        [ThreadStatic]
        private static Dispatcher _current;

        private readonly Thread _thread = Thread.CurrentThread;
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        private Dispatcher()
        {
        }

        internal static Dispatcher ForCurrentThread
        {
            get { return _current ?? (_current = new Dispatcher()); }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == _thread;
        }

        /// <summary>
        /// Queues the action for the thread that owns this dispatcher and returns at once.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            _queue.Add(a);
        }

        /// <summary>
        /// Runs the queue on the calling (UI) thread for the given time; with zero, until it is empty.
        /// An exception that escapes an item goes to Application.UnhandledException; unless a handler
        /// marks it handled, it ends the loop.
        /// </summary>
        internal void Run(TimeSpan duration)
        {
            var end = DateTime.UtcNow + duration;
            Action action;

            while (_queue.TryTake(out action, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    if (Application.Current == null || !Application.Current.OnUnhandledException(e))
                        throw;
                }
            }
        }
    }
}
