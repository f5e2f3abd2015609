/*
 * Supplies the main page's bindable data: string and value-type properties that raise change
 * notifications only when the stored value really changes, a nested view model exposed through
 * SubNProp, and command logic chosen by a string parameter. Execute starts or ends a delay of
 * change events by holding a DelayEvents object in CurrentDelayPropertyChangedEvents, and
 * CanExecute reads that same property, so the two start commands are enabled only while none is
 * held and "EndDelay" only while one is. "ThreadUpdate" writes String1 and String2 from a new
 * background thread inside a ThreadSafeEvents scope.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using PhantomMvvmToolkit;

namespace PhantomMvvmToolkitTester
{
    #region INotifyPropertyChanged Example ViewModels
    /// <summary>
    /// Nested view model reached through MainPageViewModel.SubNProp; its setters raise
    /// notifications on this object's own PropertyChanged event, not on the parent's.
    /// </summary>
    public class SubINotifyPropertyChangedViewModel : IPhantomNotifyPropertyChanged
    {
        #region Without-Dependency-Property Example

        private string _string1;

        public string String1
        {
            get { return _string1; }
            set
            {
                // String != compares by value, so assigning the same text again raises nothing;
                // setting "a" twice notifies only once.
                if (_string1 != value)
                {
                    _string1 = value;

                    this.OnPropertyChanged("String1");
                }
            }
        }

        #endregion

        #region With-Dependency-Property Example

        private string _string2;

        public string String2
        {
            get { return _string2; }
            set
            {
                if (_string2 != value)
                {
                    _string2 = value;

                    this.OnPropertyChanged("String2");
                }
            }
        }

        #endregion

        #region IPhantomNotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged to the current subscribers; with none attached the null check
        /// makes the call a no-op.
        /// </summary>
        public void InvokePropertyChanged(PropertyChangedEventArgs args)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, args);
        }

        #endregion
    }

    /// <summary>
    /// Used as the page's DataContext, so one object is both the binding source for the properties
    /// and the target of the command methods below.
    /// </summary>
    public class MainPageViewModel : IPhantomNotifyPropertyChanged, IPhantomCommand
    {
        #region Without-Dependency-Property Example

        private string _string1;

        public string String1
        {
            get { return _string1; }
            set
            {
                if (_string1 != value)
                {
                    _string1 = value;

                    this.OnPropertyChanged("String1");
                }
            }
        }

        #endregion

        #region With-Dependency-Property Example

        private string _string2;

        public string String2
        {
            get { return _string2; }
            set
            {
                if (_string2 != value)
                {
                    _string2 = value;

                    this.OnPropertyChanged("String2");
                }
            }
        }

        #endregion




        #region Value Type Properties

        private bool _BoolValue;

        public bool BoolValue
        {
            get { return _BoolValue; }
            set
            {
                if (_BoolValue != value)
                {
                    _BoolValue = value;

                    this.OnPropertyChanged("BoolValue");
                }
            }
        }

        private bool? _NullBoolValue;

        public bool? NullBoolValue
        {
            get { return _NullBoolValue; }
            set
            {
                // The comparison is lifted over nullables: null to false counts as a change and
                // notifies, while null to null does not.
                if (_NullBoolValue != value)
                {
                    _NullBoolValue = value;

                    this.OnPropertyChanged("NullBoolValue");
                }
            }
        }

        private int _IntValue;

        public int IntValue
        {
            get { return _IntValue; }
            set
            {
                if (_IntValue != value)
                {
                    _IntValue = value;

                    this.OnPropertyChanged("IntValue");
                }
            }
        }

        private int? _NullIntValue;

        public int? NullIntValue
        {
            get { return _NullIntValue; }
            set
            {
                if (_NullIntValue != value)
                {
                    _NullIntValue = value;

                    this.OnPropertyChanged("NullIntValue");
                }
            }
        }

        private float _FloatValue;

        public float FloatValue
        {
            get { return _FloatValue; }
            set
            {
                // Float != follows IEEE rules, so assigning NaN while the field already holds NaN
                // still counts as a change and notifies every time.
                if (_FloatValue != value)
                {
                    _FloatValue = value;

                    this.OnPropertyChanged("FloatValue");
                }
            }
        }

        private float? _NullFloatValue;

        public float? NullFloatValue
        {
            get { return _NullFloatValue; }
            set
            {
                if (_NullFloatValue != value)
                {
                    _NullFloatValue = value;

                    this.OnPropertyChanged("NullFloatValue");
                }
            }
        }

        private double _DoubleValue;

        public double DoubleValue
        {
            get { return _DoubleValue; }
            set
            {
                if (_DoubleValue != value)
                {
                    _DoubleValue = value;

                    this.OnPropertyChanged("DoubleValue");
                }
            }
        }

        private double? _NullDoubleValue;

        public double? NullDoubleValue
        {
            get { return _NullDoubleValue; }
            set
            {
                if (_NullDoubleValue != value)
                {
                    _NullDoubleValue = value;

                    this.OnPropertyChanged("NullDoubleValue");
                }
            }
        }

        #endregion




        #region Delaying PropertyChanged Events Examples

        /// <summary>
        /// Starts with the same text that "EndDelay" writes, so the status reads alike before any
        /// delay and after one ends.
        /// </summary>
        private string _currentDelaySetting = "No delay active";
        public string CurrentDelaySetting
        {
            get { return _currentDelaySetting; }
            private set
            {
                if (_currentDelaySetting != value)
                {
                    _currentDelaySetting = value;

                    // Raised with IgnoreDelay because Execute can run while a delay is
                    // active, and this status report should still reach the screen.
                    this.OnPropertyChanged("CurrentDelaySetting", ChangedEventType.IgnoreDelay);
                }
            }
        }

        /// <summary>
        /// Null means no delay is active; CanExecute and Execute both treat its null-ness as the
        /// delay state, and disposing the held object ends the delay.
        /// </summary>
        private DelayEvents CurrentDelayPropertyChangedEvents { get; set; }

        #endregion




        #region Sub-INotifyPropertyChanged-ViewModel Example

        private readonly SubINotifyPropertyChangedViewModel _subNProp = new SubINotifyPropertyChangedViewModel();
        public SubINotifyPropertyChangedViewModel SubNProp
        {
            get { return _subNProp; }
        }

        #endregion


        #region IPhantomNotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void InvokePropertyChanged(PropertyChangedEventArgs args)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, args);
        }

        #endregion

        #region IPhantomCommand Members

        public event EventHandler CanExecuteChanged;

        public void InvokeCanExecuteChanged(EventArgs args)
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, args);
        }

        /// <summary>
        /// The parameter is cast to string, so a non-string parameter throws; a null string matches
        /// no case and, like any unknown name, returns false.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            switch ((string)parameter)
            {
                case "StartDelay":
                    // Enabled only while nothing is held, so a held scope is never replaced before
                    // it has been disposed.
                    return CurrentDelayPropertyChangedEvents == null;

                case "StartDelayOnlyRootObject":
                    return CurrentDelayPropertyChangedEvents == null;

                case "EndDelay":
                    return CurrentDelayPropertyChangedEvents != null;

                case "ThreadUpdate":
                    return true;

                default:
                    return false;
            }
        }

        public void Execute(object parameter)
        {
            switch ((string)parameter)
            {
                case "StartDelay":
                    // Keeps the returned scope so "EndDelay" can dispose it later; the next case
                    // makes the same call with true, which its status text labels as root object
                    // only.
                    CurrentDelayPropertyChangedEvents = this.DelayCanExecuteChangedEvents();
                    CurrentDelaySetting = "Delay root object and all property objects";
                    break;

                case "StartDelayOnlyRootObject":
                    CurrentDelayPropertyChangedEvents = this.DelayCanExecuteChangedEvents(true);
                    CurrentDelaySetting = "Delay root object only";
                    break;

                case "EndDelay":
                    // The guard makes "EndDelay" a no-op when nothing is held; Dispose runs before
                    // the reference is cleared so the held delay is ended, not just dropped.
                    if (CurrentDelayPropertyChangedEvents != null)
                    {
                        CurrentDelayPropertyChangedEvents.Dispose();
                        CurrentDelayPropertyChangedEvents = null;
                    }
                    CurrentDelaySetting = "No delay active";
                    break;

                case "ThreadUpdate":
                    ThreadStart threadStart = () =>
                        {
                            // One ThreadSafeEvents scope wraps the whole loop, so every setter
                            // notification raised on this thread goes through it; App sets the UI
                            // dispatcher at startup, which this path needs.
                            using (ThreadSafeEvents threadSafeEvents = this.ThreadSafeNotifyEvents())
                            {
                                // Each pass writes a new string, so both setters' change checks
                                // pass and both notify. Pass i sleeps i*100 then i*200 ms, so
                                // passes 0 to 9 take about 300*45 = 13500 ms in total.
                                for (int i = 0; i < 10; i++)
                                {
                                    String1 = string.Format("Update {0}", i);
                                    Thread.Sleep(i * 100);
                                    String2 = string.Format("Update {0}", i);
                                    Thread.Sleep(i * 200);
                                }
                            }
                        };

                    // The thread is started and not kept, so Execute returns at once and the
                    // notification after the switch fires before the updates finish.
                    Thread updateThread = new Thread(threadStart);

                    updateThread.Start();

                    break;

                default:
                    break;
            }

            // Runs after every case, including unknown parameters, and uses IgnoreDelay so the
            // start and end commands re-check CanExecute even while the delay just started is
            // active.
            this.OnCanExecuteChanged(ChangedEventType.IgnoreDelay);
        }

        #endregion
    }
    #endregion
}
