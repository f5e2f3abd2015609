/*
 * Tests how the notify extensions route, hold and marshal PropertyChanged and CanExecuteChanged
 * reports. It uses the tester's MainPageViewModel, a small Node graph, and the Examples class.
 * xUnit builds a new instance of this class for each test. The constructor therefore gives every
 * test a fresh view model and points the static UI dispatcher back at a dispatcher of the test
 * thread. Each handler appends to _reports in arrival order. Reports marshalled to the UI thread
 * stay queued until a test pumps that dispatcher with _ui.Run(TimeSpan.Zero).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using PhantomMvvmToolkitTester;
using Xunit;

namespace PhantomMvvmToolkit.Tests
{
    /// <summary>
    /// Report routing, delays and thread-safe scopes, on the tester's own view
    /// models and Examples.
    /// </summary>
    public class NotifyTests
    {
        /// <summary>
        /// A new DependencyObject takes the dispatcher of the thread that creates it, so the test
        /// thread plays the UI thread.
        /// </summary>
        private readonly Dispatcher _ui = new DependencyObject().Dispatcher;
        private readonly MainPageViewModel _viewModel = new MainPageViewModel();
        private readonly List<string> _reports = new List<string>();

        public NotifyTests()
        {
            // This is static, so each test must set it again; one test clears it to null.
            ThreadSafeEvents.UiThreadDispatcher = _ui;
            _viewModel.PropertyChanged += (sender, e) => _reports.Add(e.PropertyName);
            // Sub-object reports get a prefix so that their order relative to root reports can be
            // asserted.
            _viewModel.SubNProp.PropertyChanged += (sender, e) => _reports.Add("SubNProp." + e.PropertyName);
            _viewModel.CanExecuteChanged += (sender, e) => _reports.Add("CanExecuteChanged");
        }

        private static void OnOtherThread(Action action)
        {
            // The worker is joined before returning, so assertions after the call see everything
            // it raised on its own thread.
            var thread = new Thread(() => action());
            thread.Start();
            thread.Join();
        }

        [Fact]
        public void OnPropertyChanged_RoutesByChangeType()
        {
            // Without a scope or change type, both reports are raised at once on the calling
            // thread.
            _viewModel.String1 = "a";
            _viewModel.OnCanExecuteChanged();
            Assert.Equal(new[] { "String1", "CanExecuteChanged" }, _reports);

            OnOtherThread(() =>
            {
                _viewModel.OnPropertyChanged("String2", ChangedEventType.CrossThreadSafe);
                _viewModel.OnCanExecuteChanged(ChangedEventType.CrossThreadSafe);
            });
            // Reports sent from the worker as CrossThreadSafe are only queued, so nothing new
            // arrives until the dispatcher is pumped.
            Assert.Equal(2, _reports.Count);
            _ui.Run(TimeSpan.Zero);
            Assert.Equal(new[] { "String1", "CanExecuteChanged", "String2", "CanExecuteChanged" }, _reports);

            ThreadSafeEvents.UiThreadDispatcher = null;
            // With no dispatcher set, a cross-thread report throws, and the message spells out the
            // assignment that sets one.
            var error = Assert.Throws<InvalidOperationException>(() => _viewModel.OnPropertyChanged("String1", ChangedEventType.CrossThreadSafe));
            Assert.Contains("ThreadSafeEvents.UiThreadDispatcher = RootVisual.Dispatcher;", error.Message);
        }

        [Fact]
        public void DelayNotifyEvents_HoldsReportsUntilDispose()
        {
            using (var delay = _viewModel.DelayNotifyEvents())
            {
                // Asking again while a delay is active returns the same scope, so nested requests
                // share one dispose point.
                Assert.Same(delay, _viewModel.DelayNotifyEvents(true));
                _viewModel.String1 = "a";
                _viewModel.SubNProp.String1 = "b";
                _viewModel.String2 = "c";
                // String1 changes twice but is reported once. Its later change moves it behind
                // String2 in the held list.
                _viewModel.String1 = "d";
                // IgnoreDelay goes out at once, while CrossThreadSafe is held like a plain report.
                _viewModel.OnPropertyChanged("IntValue", ChangedEventType.IgnoreDelay);
                _viewModel.OnPropertyChanged("FloatValue", ChangedEventType.CrossThreadSafe);
                Assert.Equal(new[] { "IntValue" }, _reports);
                Assert.Equal(new[] { "String2", "String1", "FloatValue" }, delay.CurrentDelayedNotifyPropertyChangedEvents);
            }
            // On dispose, the held root reports go out in order, then CanExecuteChanged, then the
            // held report of the sub-object.
            Assert.Equal(new[] { "IntValue", "String2", "String1", "FloatValue", "CanExecuteChanged", "SubNProp.String1" }, _reports);
        }

        [Fact]
        public void DelayCanExecuteChangedEvents_OnlyRootObjectLeavesPropertyObjectsFree()
        {
            // With true, only the root's CanExecuteChanged is held; the sub-object's
            // PropertyChanged still goes out at once.
            using (_viewModel.DelayCanExecuteChangedEvents(true))
            {
                _viewModel.SubNProp.String1 = "b";
                _viewModel.OnCanExecuteChanged();
                _viewModel.OnCanExecuteChanged();
                _viewModel.OnPropertyChanged("String1", ChangedEventType.IgnoreDelay);
                _viewModel.OnCanExecuteChanged(ChangedEventType.IgnoreDelay);
                Assert.Equal(new[] { "SubNProp.String1", "String1", "CanExecuteChanged" }, _reports);
            }
            // The two held CanExecuteChanged calls collapse into one, raised on dispose.
            Assert.Equal(new[] { "SubNProp.String1", "String1", "CanExecuteChanged", "CanExecuteChanged" }, _reports);
        }

        [Fact]
        public void ThreadSafeNotifyEvents_SendsReportsOfTheScopeToTheUiThread()
        {
            var threads = new List<Thread>();
            // Records which thread ran the sub-object's handler, to prove it ran on the test
            // thread and not on the worker.
            _viewModel.SubNProp.PropertyChanged += (sender, e) => threads.Add(Thread.CurrentThread);

            OnOtherThread(() =>
            {
                using (var scope = _viewModel.ThreadSafeNotifyEvents())
                {
                    // While a thread-safe scope is active, asking for the CanExecuteChanged scope
                    // returns the same object.
                    Assert.Same(scope, _viewModel.ThreadSafeCanExecuteChangedEvents());
                    _viewModel.SubNProp.String2 = "b";
                    _viewModel.OnCanExecuteChanged();
                }
            });
            Assert.Empty(_reports);
            _ui.Run(TimeSpan.Zero);

            Assert.Equal(new[] { "SubNProp.String2", "CanExecuteChanged" }, _reports);
            Assert.Equal(new[] { Thread.CurrentThread }, threads);
            // Once the scope is disposed, plain reports are raised directly again.
            _viewModel.String1 = "after";
            Assert.Equal("String1", _reports[2]);
        }

        /// <summary>
        /// A minimal notifying object. Parent and Child form a cycle, the indexer takes an
        /// argument, and Broken can be made to throw, to test how scopes read an object's
        /// properties.
        /// </summary>
        private class Node : IPhantomNotifyPropertyChanged
        {
            public Node Parent { get; set; }
            public Node Child { get; set; }
            public bool Throw { get; set; }
            public string this[string name] { get { return name; } }
            public string Broken { get { if (Throw) throw new InvalidOperationException(); return null; } }

            public event PropertyChangedEventHandler PropertyChanged;

            public void InvokePropertyChanged(PropertyChangedEventArgs args)
            {
                PropertyChanged(this, args);
            }
        }

        [Fact]
        public void Scopes_WalkAGraphWithCyclesAndIndexersAndEndWhenAGetterThrows()
        {
            var parent = new Node();
            parent.Child = new Node { Parent = parent };
            parent.PropertyChanged += (sender, e) => _reports.Add(e.PropertyName);
            parent.Child.PropertyChanged += (sender, e) => _reports.Add("Child." + e.PropertyName);

            // Both scopes must finish despite the parent-child cycle and the indexer. The child's
            // held report is queued when the delay ends and arrives only after pumping.
            using (parent.ThreadSafeNotifyEvents())
            using (parent.DelayNotifyEvents())
                parent.Child.OnPropertyChanged("Parent");
            Assert.Empty(_reports);
            _ui.Run(TimeSpan.Zero);
            Assert.Equal(new[] { "Child.Parent" }, _reports);

            parent.Child.Throw = true;
            // The getter's exception comes back wrapped in TargetInvocationException, as
            // reflection wraps it, so creating either scope fails.
            Assert.Throws<TargetInvocationException>(() => parent.DelayNotifyEvents());
            Assert.Throws<TargetInvocationException>(() => parent.ThreadSafeNotifyEvents());
            // Plain reports still go out directly, so the failed scope creation left no delay or
            // thread-safe scope active.
            parent.OnPropertyChanged("Child");
            parent.Child.OnPropertyChanged("Broken");
            Assert.Equal(new[] { "Child.Parent", "Child", "Child.Broken" }, _reports);
        }

        [Fact]
        public void Examples_RunAsTheirCommentsSay()
        {
            var examples = new Examples();
            var reports = new List<string>();
            examples.PropertyChanged += (sender, e) => reports.Add(e.PropertyName);
            examples.CanExecuteChanged += (sender, e) => reports.Add("CanExecuteChanged");

            examples.DelayWhileProcessingExample();
            // DelayWhileProcessingExample must leave AnInt at 80 and report in this order.
            Assert.Equal(new[] { "AnotherInt", "AnInt", "CanExecuteChanged" }, reports);
            Assert.Equal(80, examples.AnInt);

            reports.Clear();
            OnOtherThread(examples.CrossThreadSafetyExample);
            Assert.Empty(reports);
            _ui.Run(TimeSpan.Zero);
            Assert.Equal(new[] { "AnInt", "AnotherInt" }, reports);

            reports.Clear();
            examples.ExtensionOverrides();
            // ExtensionOverrides raises six reports at once and queues two more for the UI
            // dispatcher.
            Assert.Equal(6, reports.Count);
            _ui.Run(TimeSpan.Zero);
            Assert.Equal(8, reports.Count);
        }
    }
}
