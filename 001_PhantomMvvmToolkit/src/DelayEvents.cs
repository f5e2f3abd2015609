using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace PhantomMvvmToolkit
{
    /// <summary>
    /// Registers an object, and unless onlyRootObject is set each direct public property value that
    /// is a phantom command or notifier, recursively. Events are held until Dispose. An object
    /// already delayed, such as a parent that a child refers back to, is not entered again.
    /// </summary>
    public class DelayEvents : IDisposable
    {
        internal static readonly List<DelayEvents> InDelay = new List<DelayEvents>();

        public ReadOnlyCollection<string> CurrentDelayedNotifyPropertyChangedEvents
        { get { return new ReadOnlyCollection<string>(InternalCurrentDelayedEvents); } }

        public EventArgs CurrentDelayedCommandEvent { get; internal set; }

        internal DelayEvents(object notifyChanged, bool onlyRootObject)
        {
            // Registered before any property is read, so events raised by the getters are already
            // held.
            lock (InDelay)
                InDelay.Add(this);

            if (notifyChanged is IPhantomCommand)
                Command = (IPhantomCommand) notifyChanged;

            if (notifyChanged is IPhantomNotifyPropertyChanged)
            {
                InternalCurrentDelayedEvents = new List<string>();
                NotifyProperty = (IPhantomNotifyPropertyChanged)notifyChanged;
            }

            Children = new List<DelayEvents>();
            if (!onlyRootObject)
            {
                var type = notifyChanged.GetType();

                if (!type.IsByRef)
                {
                    try
                    {
                        // Indexers and write-only properties have no value to read and are skipped.
                        foreach (PropertyInfo info in type.GetProperties().Where(x => x.CanRead && x.GetIndexParameters().Length == 0))
                        {
                            // Calls every other public property getter. A getter that throws ends
                            // this delay, releasing what it held, then the caller sees it.
                            var tempProperty = info.GetValue(notifyChanged, null);

                            if (tempProperty != null)
                            {
                                if ((tempProperty is IPhantomCommand || tempProperty is IPhantomNotifyPropertyChanged) &&
                                    InDelay.Count(x => x.Command == tempProperty || x.NotifyProperty == tempProperty) == 0)
                                {
                                    Children.Add(new DelayEvents(tempProperty, false));
                                }
                            }
                        }
                    }
                    catch
                    {
                        Dispose();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Null unless the object is an IPhantomNotifyPropertyChanged, in which case AddEvent
        /// records nothing.
        /// </summary>
        internal List<String> InternalCurrentDelayedEvents { get; set; }

        internal IPhantomCommand Command { get; private set; }
        internal IPhantomNotifyPropertyChanged NotifyProperty { get; private set; }

        private List<DelayEvents> Children { get; set; }

        public void Dispose()
        {
            // Removed first so the replayed events below go straight out rather than being
            // captured again.
            lock (InDelay)
                InDelay.Remove(this);

            if (NotifyProperty != null)
                foreach (string args in InternalCurrentDelayedEvents)
                {
                    NotifyProperty.OnPropertyChanged(args);
                }

            if (Command != null)
            {
                // A command in delay always raises one CanExecuteChanged on Dispose, even if
                // nothing was recorded.
                if (CurrentDelayedCommandEvent == null)
                    CurrentDelayedCommandEvent = EventArgs.Empty;

                Command.InvokeCanExecuteChanged(CurrentDelayedCommandEvent);
            }

            foreach (DelayEvents child in Children)
                child.Dispose();
        }

        internal void AddEvent(string propertyName)
        {
            if (InternalCurrentDelayedEvents != null)
            {
                // Keeps each name once, ordered by its latest change. For example, A, B, A replays
                // as B, A.
                if (InternalCurrentDelayedEvents.Contains(propertyName))
                    InternalCurrentDelayedEvents.Remove(propertyName);

                InternalCurrentDelayedEvents.Add(propertyName);
            }
        }
    }
}
