/*
 * Drives the tester's App and MainPage through Host commands such as show, type, click and wait.
 * After each command, Host writes the page as text to the StringWriter given to it. Page returns
 * the last printed page, and the tests search that text for elements with their values and binding
 * paths. Because the toolkit and host keep static state, tests in this assembly run one at a time.
 */
using System;
using System.IO;
using System.Windows;
using PhantomMvvmToolkit;
using PhantomMvvmToolkitTester;
using SilverlightHost;
using Xunit;

// The toolkit and the stand-in keep static state (delays, scopes, the UI dispatcher, the application).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhantomMvvmToolkit.Tests
{
    /// <summary>
    /// The tester's App and MainPage, driven through the host's commands.
    /// </summary>
    public class TesterTests
    {
        private readonly StringWriter _output = new StringWriter();
        private readonly Host _host;

        public TesterTests()
        {
            // Each test gets its own host and output, so Page never sees text from another test.
            _host = new Host(_output);
        }

        private MainPageViewModel ViewModel
        {
            // Assumes the root visual is a MainPage whose DataContext is the tester's view model.
            get { return (MainPageViewModel)((MainPage)_host.App.RootVisual).DataContext; }
        }

        /// <summary>
        /// Runs the command and returns the page as the host printed it after.
        /// </summary>
        private string Page(string command)
        {
            _host.Execute(command);
            var text = _output.ToString();
            // Each printed page begins with "--", so the last one runs from the last marker. With
            // no marker, Substring gets -1 and throws.
            return text.Substring(text.LastIndexOf("--", StringComparison.Ordinal));
        }

        [Fact]
        public void Start_ShowsThePageOfItsViewModel()
        {
            var page = Page("show");

            // Starting the host points the toolkit's UI dispatcher at the host's dispatcher.
            Assert.Same(_host.Dispatcher, ThreadSafeEvents.UiThreadDispatcher);
            // A printed element shows its type, its quoted text and, in braces, the binding path
            // the text came from.
            Assert.Contains("TextBlock Text=\"No delay active\" {CurrentDelaySetting}", page);
            Assert.Contains("Button Content=\"Start Delay\" IsEnabled=True", page);
            Assert.Contains("Button Content=\"End Delay\" IsEnabled=False", page);
        }

        [Fact]
        public void Typing_ReachesTheViewModelAndItsTextBlock()
        {
            Page("type String2 hello");
            var page = Page("type SubNProp.String1 sub");

            Assert.Equal("hello", ViewModel.String2);
            Assert.Equal("sub", ViewModel.SubNProp.String1);
            Assert.Contains("TextBlock Text=\"hello\" {String2}", page);
            Assert.Contains("TextBlock Text=\"sub\" {SubNProp.String1}", page);
        }

        /// <summary>
        /// Examples: 0.5 × 255 = 127, which is 7F, so the grey is #FF7F7F7F. DoubleValue 0.25
        /// inverted gives opacity 0.75. IntValue 3 gives full opacity.
        /// </summary>
        [Theory]
        [InlineData("BoolValue true", "TextBlock Text=\"Shown when BoolValue\" Visibility=Visible")]
        [InlineData("NullBoolValue true", "TextBlock Text=\"Hidden when NullBoolValue\" Visibility=Collapsed")]
        [InlineData("IntValue 3", "TextBlock Text=\"IntValue as opacity\" Opacity=1")]
        [InlineData("NullIntValue 3", "TextBlock Text=\"NullIntValue as colour\" Foreground=#FFFFFFFF")]
        [InlineData("FloatValue 0.25", "TextBlock Text=\"FloatValue as opacity\" Opacity=0.25")]
        [InlineData("NullFloatValue 0.5", "TextBlock Text=\"NullFloatValue as colour\" Foreground=#FF7F7F7F")]
        [InlineData("DoubleValue 0.25", "TextBlock Text=\"DoubleValue as inverse opacity\" Opacity=0.75")]
        [InlineData("NullDoubleValue 2", "TextBlock Text=\"Shown when NullDoubleValue\" Visibility=Visible")]
        public void ValueTypes_ShowThroughTheConverters(string typed, string shown)
        {
            // Checking the first page proves the expected line appears because of the typing.
            Assert.DoesNotContain(shown, Page("show"));
            Assert.Contains(shown, Page("type " + typed));
        }

        [Fact]
        public void StartDelay_HoldsRootAndSubReportsUntilEndDelay()
        {
            var page = Page("click StartDelay");
            Assert.Contains("TextBlock Text=\"Delay root object and all property objects\"", page);
            // While a delay runs, both start buttons are disabled and End Delay is enabled.
            Assert.Contains("Button Content=\"Start Delay\" IsEnabled=False", page);
            Assert.Contains("Button Content=\"Start Delay Only Root Object\" IsEnabled=False", page);
            Assert.Contains("Button Content=\"End Delay\" IsEnabled=True", page);

            Page("type String1 root");
            page = Page("type SubNProp.String1 sub");
            // Typed values are held, so both TextBlocks still show empty text.
            Assert.Contains("TextBlock Text=\"\" {String1}", page);
            Assert.Contains("TextBlock Text=\"\" {SubNProp.String1}", page);

            page = Page("click EndDelay");
            Assert.Contains("TextBlock Text=\"root\" {String1}", page);
            Assert.Contains("TextBlock Text=\"sub\" {SubNProp.String1}", page);
            Assert.Contains("TextBlock Text=\"No delay active\"", page);
            Assert.Contains("Button Content=\"Start Delay\" IsEnabled=True", page);
        }

        [Fact]
        public void StartDelayOnlyRootObject_HoldsOnlyTheRootsReports()
        {
            Page("click StartDelayOnlyRootObject");
            Page("type String1 root");
            var page = Page("type SubNProp.String1 sub");
            Assert.Contains("TextBlock Text=\"Delay root object only\"", page);
            Assert.Contains("TextBlock Text=\"\" {String1}", page);
            // Only the root is delayed, so the sub-object's text shows at once.
            Assert.Contains("TextBlock Text=\"sub\" {SubNProp.String1}", page);

            Assert.Contains("TextBlock Text=\"root\" {String1}", Page("click EndDelay"));
        }

        [Fact]
        public void ThreadUpdate_ReachesThePageThroughTheDispatcher()
        {
            var page = Page("click ThreadUpdate");
            // Polls for up to 30 one-step waits until the worker's last String2 update shows;
            // String1 must show its last update by then too.
            for (var i = 0; i < 30 && !page.Contains("TextBlock Text=\"Update 9\" {String2}"); i++)
                page = Page("wait 1");
            Page("wait 2");

            Assert.Contains("TextBlock Text=\"Update 9\" {String1}", page);
            Assert.Contains("TextBlock Text=\"Update 9\" {String2}", page);
        }

        [Fact]
        public void EscapedException_IsReportedAndTheProgramGoesOn()
        {
            var error = new StringWriter();
            var standardError = Console.Error;
            // Captures Console.Error to read the host's report. The finally block restores it even
            // if an assertion fails.
            Console.SetError(error);
            try
            {
                // The exception escapes a queued dispatcher action. Host must report it on stderr
                // and still accept the next command, which the typing check proves.
                Deployment.Current.Dispatcher.BeginInvoke(() => { throw new InvalidOperationException("boom"); });
                Page("show");
                Assert.Contains("Unhandled Error in Silverlight Application boom", error.ToString());
                Assert.Contains("TextBlock Text=\"on\" {String1}", Page("type String1 on"));
            }
            finally
            {
                Console.SetError(standardError);
            }
        }
    }
}
