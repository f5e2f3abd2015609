using System.Linq;
using System.Reflection;
using System.ComponentModel;

namespace PhantomMvvmToolkit
{
    /// <summary>
    /// The Phantom Notify Property Changed extension is the main way to make a property change the Xaml UI with this toolkit.
    /// </summary>
    public static class PhantomNotifyPropertyChangedExtension
    {
        /// <summary>
        /// This is the normal way of invoking that a property has changed.
        /// </summary>
        /// <param name="notifyChanged">This is the object that has the property that changed.</param>
        /// <param name="propertyName">This is the property name that has changed</param>
        public static void OnPropertyChanged(this IPhantomNotifyPropertyChanged notifyChanged, string propertyName)
        {
            OnPropertyChanged(notifyChanged, propertyName, ChangedEventType.Normal);
        }

        /// <summary>
        /// This is the way to invoke that a property has changed but has the option to add Changed Event types.
        /// </summary>
        /// <param name="notifyChanged">This is the object that has the property that changed.</param>
        /// <param name="propertyName">This is the property name that has changed</param>
        /// <param name="changeType">This is the setting to determine if how the event happens</param>
        public static void OnPropertyChanged(this IPhantomNotifyPropertyChanged notifyChanged, string propertyName, ChangedEventType changeType)
        {
            // A delay registered for this object wins over every type except IgnoreDelay, so even
            // a CrossThreadSafe event is queued on the delay rather than dispatched. Both lists are
            // locked, always in this order, as other threads add and remove scopes.
            lock (DelayEvents.InDelay)
            lock (ThreadSafeEvents.InThreadSafe)
            if (changeType != ChangedEventType.IgnoreDelay && DelayEvents.InDelay.Count(x => x.NotifyProperty == notifyChanged) > 0)
            {
                // First is safe here because the Count check above proved a match exists; if the
                // same object was registered twice, only the earliest delay gets the event.
                DelayEvents.InDelay.First(x => x.NotifyProperty == notifyChanged).AddEvent(propertyName);
            }
            else
            {
                // Either the caller asked for the UI thread or the object sits inside an open
                // ThreadSafeNotifyEvents scope; both routes need UiThreadDispatcher set or the
                // getter throws.
                if (changeType == ChangedEventType.CrossThreadSafe ||
                    ThreadSafeEvents.InThreadSafe.Count(x => x.SafeObject == notifyChanged) > 0)
                {
                    // BeginInvoke queues the raise and returns at once, so handlers run later on
                    // the UI thread and never before this method returns.
                    ThreadSafeEvents.UiThreadDispatcher.BeginInvoke(() =>
                        notifyChanged.InvokePropertyChanged(new PropertyChangedEventArgs(propertyName)));

                }
                else
                {
                    // Raised synchronously on the calling thread.
                    notifyChanged.InvokePropertyChanged(new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// Delays any events of the Root object that is passed and an child object that is also IPhantomNotifyPropertyChanged
        /// </summary>
        public static DelayEvents DelayNotifyEvents(this IPhantomNotifyPropertyChanged notifyChanged)
        {
            return DelayNotifyEvents(notifyChanged, false);
        }

        /// <summary>
        /// Delays any events of the root object.
        /// </summary>
        /// <param name="onlyRootObject">if true only the root object is only notified if false any children will also be notified</param>
        public static DelayEvents DelayNotifyEvents(this IPhantomNotifyPropertyChanged notifyChanged, bool onlyRootObject)
        {
            // Reuses an existing delay for the same object instead of stacking a second one, so
            // onlyRootObject is ignored when one already exists.
            lock (DelayEvents.InDelay)
            return DelayEvents.InDelay.Count(x => x.NotifyProperty == notifyChanged) > 0
                       ? DelayEvents.InDelay.First(x => x.NotifyProperty == notifyChanged)
                       : new DelayEvents(notifyChanged, onlyRootObject);
        }


        /// <summary>
        /// This will make sure any change events are done in the UI Thread.
        /// </summary>
        public static ThreadSafeEvents ThreadSafeNotifyEvents(this IPhantomNotifyPropertyChanged notifyChanged)
        {
            return ThreadSafeNotifyEvents(notifyChanged, false);
        }

        /// <param name="onlyRootObject">if true only the root object is only notified if false any children will also be notified</param>
        public static ThreadSafeEvents ThreadSafeNotifyEvents(this IPhantomNotifyPropertyChanged notifyChanged, bool onlyRootObject)
        {
            // Same reuse rule as for delays: an existing scope is returned and the new
            // onlyRootObject value has no effect. The delay list is locked first too, since a getter
            // read by the walk may raise a report, which takes both locks in that order.
            lock (DelayEvents.InDelay)
            lock (ThreadSafeEvents.InThreadSafe)
            return ThreadSafeEvents.InThreadSafe.Count(x => x.SafeObject == notifyChanged) > 0
                       ? ThreadSafeEvents.InThreadSafe.First(x => x.SafeObject == notifyChanged)
                       : new ThreadSafeEvents(notifyChanged, onlyRootObject);
        }
    }

    /// <summary>
    /// Thread Safe Event is to be able to make updates to the UI from a different thread
    /// </summary>  
    /// <example>
    /// private void Page_OnLoaded(object sender, RoutedEventArgs e)
    /// {
    ///     PhantomMvvmToolkit.ThreadSafeEvents.UiThreadDispatcher = Dispatcher;
    /// }
    /// </example>
    public class ThreadSafeEvents : System.IDisposable
    {
        internal ThreadSafeEvents(object notifyChanged, bool onlyRootObject)
        {
            // The scope is active from construction until Dispose, even if the caller never uses
            // the returned object.
            lock (InThreadSafe)
                InThreadSafe.Add(this);
            Children = new System.Collections.Generic.List<ThreadSafeEvents>();
            SafeObject = notifyChanged;
            if (!onlyRootObject)
            {
                try
                {
                    System.Type type = notifyChanged.GetType();
                    // Indexers and write-only properties have no value to read and are skipped.
                    foreach (PropertyInfo item in type.GetProperties().Where(x => x.CanRead && x.GetIndexParameters().Length == 0))
                    {
                        // Reads every other public property, so any getter with side effects or
                        // that throws runs here.
                        object value = item.GetValue(notifyChanged, null);
                        // Because && binds tighter than ||, the null test only guards the
                        // IPhantomCommand case; null fails the second is-test anyway, so nulls are
                        // still skipped.
                        if ((value != null && value is IPhantomCommand || value is IPhantomNotifyPropertyChanged) &&
                            InThreadSafe.Count(x => x.SafeObject == value) == 0)
                        {
                            // Children always recurse with onlyRootObject false, so the whole
                            // reachable graph is walked; an object already in a scope, such as a
                            // parent that a child refers back to, is not entered again.
                            Children.Add(new ThreadSafeEvents(value, false));
                        }
                    }
                }
                catch
                {
                    // A getter that throws ends the scope it was building, then the caller sees it.
                    Dispose();
                    throw;
                }
            }
        }

        private static System.Windows.Threading.Dispatcher uiThreadDispatcher;

        ///<summary>
        ///The dispatcher is used to switch the thread that is working with the fields.
        ///we have Page_OnLoaded ThreadSafeEvents.UiThreadDispatcher = Dispatcher; inside the page constructor.
        ///</summary>
        public static System.Windows.Threading.Dispatcher UiThreadDispatcher
        {
            get
            {
                if (uiThreadDispatcher == null)
                {
                    // Thrown on first read rather than at set time, so the failure shows up when a
                    // thread-safe event is raised.
                    throw new System.InvalidOperationException(
                        "To use the Thread Safe Functionality you must put \"ThreadSafeEvents.UiThreadDispatcher = RootVisual.Dispatcher;\" in app.xaml.cs in the Application_Startup method.");
                }
                else
                {
                    return uiThreadDispatcher;
                }
            }

            set
            {
                uiThreadDispatcher = value;
            }
        }

        /// <summary>
        /// Shared static list, read from whatever thread raises events; every use locks it.
        /// </summary>
        internal static readonly System.Collections.Generic.List<ThreadSafeEvents> InThreadSafe = new System.Collections.Generic.List<ThreadSafeEvents>();

        internal object SafeObject
        {
            get;
            private set;
        }

        private System.Collections.Generic.List<ThreadSafeEvents> Children
        {
            get;
            set;
        }

        ///<summary>
        ///This is what re-enables the events
        ///</summary>
        public void Dispose()
        {
            // Removes only this instance; children are removed through their own Dispose below.
            lock (InThreadSafe)
                InThreadSafe.Remove(this);
            foreach (ThreadSafeEvents item in Children)
            {
                item.Dispose();
            }
        }
    }
}
