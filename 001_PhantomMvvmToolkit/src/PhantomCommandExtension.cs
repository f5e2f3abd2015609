using System;
using System.Linq;
using System.Threading;
using System.Windows;

namespace PhantomMvvmToolkit
{
    /// <summary>
    /// Raises CanExecuteChanged while honouring any DelayEvents or ThreadSafeEvents registered for
    /// the command.
    /// </summary>
    public static class PhantomCommandExtension
    {
        #region On
        
        /// <summary>
        /// When all properties are set,, with NO thread safety.
        /// </summary>
        public static void OnCanExecuteChanged(this IPhantomCommand command)
        {
            command.OnCanExecuteChanged(EventArgs.Empty, ChangedEventType.Normal);
        }

        /// <summary>
        /// When all properties are set, raised with the given event args, with NO thread safety.
        /// </summary>
        public static void OnCanExecuteChanged(this IPhantomCommand command, EventArgs e)
        {
            command.OnCanExecuteChanged(e, ChangedEventType.Normal);
        }

        /// <summary>
        /// When all properties are set, and changing thread safety. (Threat safety uses Dispatcher)
        /// </summary>
        public static void OnCanExecuteChanged(this IPhantomCommand command, ChangedEventType changeType)
        {
            command.OnCanExecuteChanged(EventArgs.Empty, changeType);
        }

        /// <summary>
        /// When all properties are set, and changing the thread safety
        /// If after all properties are stable you change your mind on thread safety
        /// then  you will need to use a OnSomethingChanged and a different ChangeType
        /// (Thread safety uses Dispatcher)
        /// </summary>
        public static void OnCanExecuteChanged(this IPhantomCommand command, EventArgs e, ChangedEventType changeType)
        {
            // A pending delay wins unless IgnoreDelay is passed. Only the latest EventArgs is
            // kept, and it is raised once when the delay is disposed. Both lists are locked, always
            // in this order, as other threads add and remove scopes.
            lock (DelayEvents.InDelay)
            lock (ThreadSafeEvents.InThreadSafe)
            if (changeType != ChangedEventType.IgnoreDelay &&
                DelayEvents.InDelay.Count(x => x.Command == command) > 0)
            {
                DelayEvents.InDelay.First(x => x.Command == command).CurrentDelayedCommandEvent = e;
            }
            else if ((changeType == ChangedEventType.CrossThreadSafe ||
                      ThreadSafeEvents.InThreadSafe.Count(x => x.SafeObject == command) > 0)
                     )
            {
                // Queued asynchronously, so the handlers run later on the UI thread and not before
                // this call returns.
                ThreadSafeEvents.UiThreadDispatcher.BeginInvoke(
                    () =>
                        {
                            command.InvokeCanExecuteChanged(e);
                        });
            }
            else
            {
                //else --- No modifier of Delay, or CrossThreadSafe.  Just OnCanExecuteChanged normal

                command.InvokeCanExecuteChanged(e);
            }
        }

        #endregion


        #region Delay
        /// <summary>
        /// Command and it's children (Notify Props or Commands) will delay all events 
        /// until the returned object is disposed
        /// No Thread Safety 
        /// 
        /// Will delay the following events:
        /// 
        /// Normal Call To:
        /// command.OnCanExecuteChanged();
        /// 
        /// </summary>
        public static DelayEvents DelayCanExecuteChangedEvents(this IPhantomCommand command)
        {
            return DelayCanExecuteChangedEvents(command, false);
        }

        /// <summary>
        /// Command and it's children (Notify Props or Commands) will delay all events 
        /// until the returned object is disposed
        /// No Thread Safety 
        /// 
        /// Will delay the following events:
        /// 
        /// Normal Call To:
        /// command.OnCanExecuteChanged();
        /// 
        /// </summary>
        public static DelayEvents DelayCanExecuteChangedEvents(this IPhantomCommand command, bool onlyRootObject)
        {
            // Reuses an existing delay for the command, so disposing either reference ends the
            // delay for both. The onlyRootObject value is ignored when one is reused.
            DelayEvents returnValue;

            lock (DelayEvents.InDelay)
            if (DelayEvents.InDelay.Count(x => x.Command == command) > 0)
                returnValue = DelayEvents.InDelay.First(x => x.Command == command);
            else
                returnValue = new DelayEvents(command, onlyRootObject);

            return returnValue;
        }

        #endregion

        #region Thread Safe

        /// <summary>
        /// Command and it's children (Notify Props or Commands) will process events
        /// on the Dispatcher.  All properties dealing with an IPhantomCommand must
        /// call this to have a thread safe call.
        /// 
        /// Handles the following calls:
        /// 
        /// Normal Call To:
        /// command.OnCanExecuteChanged();
        /// </summary>
        public static ThreadSafeEvents ThreadSafeCanExecuteChangedEvents(this IPhantomCommand command)
        {
            return ThreadSafeCanExecuteChangedEvents(command, false);
        }

        /// <summary>
        /// Command and it's children (Notify Props or Commands) will process events
        /// on the Dispatcher.  All properties dealing with an IPhantomCommand must
        /// call this to have a thread safe call.
        /// 
        /// Handles the following calls:
        /// 
        /// Normal Call To:
        /// command.OnCanExecuteChanged();
        /// </summary>
        public static ThreadSafeEvents ThreadSafeCanExecuteChangedEvents(this IPhantomCommand command, bool onlyRootObject)
        {
            // Reuses the registration already held for the command, so onlyRootObject is ignored
            // in that case. The delay list is locked first too, as in ThreadSafeNotifyEvents.
            ThreadSafeEvents returnValue;

            lock (DelayEvents.InDelay)
            lock (ThreadSafeEvents.InThreadSafe)
            if (ThreadSafeEvents.InThreadSafe.Count(x => x.SafeObject == command) > 0)
                returnValue = ThreadSafeEvents.InThreadSafe.First(x => x.SafeObject == command);
            else
                returnValue = new ThreadSafeEvents(command, onlyRootObject);

            return returnValue;
        }

        #endregion
    }
}
