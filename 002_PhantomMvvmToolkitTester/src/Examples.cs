using System;
using System.Linq;
using System.ComponentModel;
using PhantomMvvmToolkit;
using System.Windows;


namespace PhantomMvvmToolkitTester
{
    /// <summary>
    /// Usage samples of the toolkit's extension methods; its command never enables and never acts.
    /// </summary>
    public class Examples: IPhantomCommand, IPhantomNotifyPropertyChanged
    {
        #region IPhantomCommand

        public event EventHandler CanExecuteChanged;

        public void InvokeCanExecuteChanged(EventArgs args)
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, args);
        }

        public bool CanExecute(object parameter)
        {
            return false;
        }

        public void Execute(object parameter)
        {
        }

        #endregion

        #region IPhantomNotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void InvokePropertyChanged(PropertyChangedEventArgs args)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, args);
        }

        #endregion

        /// <summary>
        /// Inside the delay scope the many AnInt and AnotherInt reports are held back and released
        /// when the scope is disposed.
        /// </summary>
        public void DelayWhileProcessingExample()
        {
            using (DelayEvents delay = this.DelayNotifyEvents())
            {
                // The setters raise nothing themselves, so every assignment is followed by an
                // explicit report.
                AnInt = 10;
                this.OnPropertyChanged("AnInt");

                AnInt = 20;
                this.OnPropertyChanged("AnInt");

                AnotherInt = 10;
                this.OnPropertyChanged("AnotherInt");

                AnInt = 30;
                this.OnPropertyChanged("AnInt");

                AnInt = 40;
                this.OnPropertyChanged("AnInt");

                AnInt = 50;
                this.OnPropertyChanged("AnInt");

                AnInt = 60;
                this.OnPropertyChanged("AnInt");

                AnotherInt = 20;
                this.OnPropertyChanged("AnotherInt");

                AnInt = 70;
                this.OnPropertyChanged("AnInt");

                AnInt = 80;
                this.OnPropertyChanged("AnInt");

            }
        }

        /// <summary>
        /// The UI dispatcher must be set before this runs on a background thread, or the reports
        /// cannot be routed to the UI thread.
        /// </summary>
        public void CrossThreadSafetyExample()
        {
            // anElement is a DependencyObject and created on the UI thread
            // Prior to calling CrossThreadSafetyExample() from a background thread
            // the Dispatcher object must be set through PhantomMvvmToolkit.ThreadSafeEvents.UiThreadDispatcher

            // Example - Thread-Safety through using...
            using (ThreadSafeEvents threadSafe = this.ThreadSafeNotifyEvents())
            {
                AnInt = 20;
                this.OnPropertyChanged("AnInt");

                AnotherInt = 10;
                this.OnPropertyChanged("AnotherInt");

            }
        }

        private int anInt;

        /// <summary>
        /// Plain property with no change report; callers must raise OnPropertyChanged themselves.
        /// </summary>
        public int AnInt
        {
            get { return anInt; }
            set { anInt = value; }
        }


        private int anotherInt;

        public int AnotherInt
        {
            get { return anotherInt; }
            set { anotherInt = value; }
        }

        /// <summary>
        /// The one-argument overloads use ChangedEventType.Normal; the others choose CrossThreadSafe,
        /// IgnoreDelay or Normal routing.
        /// </summary>
        public void ExtensionOverrides()
        {
            #region ExtensionOverrides for IPhantomCommand (ChangedEventType.Normal, sync call)

            // default - "Normal" event type - sync call
            this.OnCanExecuteChanged();

            // default - "Normal" event type - sync call
            this.OnPropertyChanged("PropertyName");

            #endregion

            #region ExtensionOverrides for IPhantomCommand (ChangedEventType.CrossThreadSafe, sync call)

            // "CrossThreadSafe" event type - sync call
            this.OnCanExecuteChanged(ChangedEventType.CrossThreadSafe);

            // "CrossThreadSafe" event type - sync call
            this.OnPropertyChanged("PropertyName", ChangedEventType.CrossThreadSafe);

            #endregion

            #region ExtensionOverrides for IPhantomCommand (ChangedEventType.IgnoreDelay, sync call)

            // "IgnoreDelay" event type - sync call
            this.OnCanExecuteChanged(ChangedEventType.IgnoreDelay);
            
            // "IgnoreDelay" event type - sync call
            this.OnPropertyChanged("PropertyName", ChangedEventType.IgnoreDelay);

            #endregion

            #region ExtensionOverrides for IPhantomCommand (ChangedEventType.Normal, sync call)

            // "Normal" event type - sync call
            this.OnCanExecuteChanged(ChangedEventType.Normal);

            // "Normal" event type - sync call
            this.OnPropertyChanged("PropertyName", ChangedEventType.Normal);

            #endregion
        }
    }
}
