// Stand-in for the Silverlight browser plug-in (not Silverlight itself): it makes the UI thread's
// dispatcher, creates the tester's App, raises Startup, runs the UI thread's queue, prints the page
// as text and takes commands from standard input. See README.md.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PhantomMvvmToolkitTester;

namespace SilverlightHost
{
    public class Host
    {
        private static readonly DependencyProperty[] ShownProperties =
        {
            TextBox.TextProperty, TextBlock.TextProperty, UIElement.VisibilityProperty, UIElement.OpacityProperty, TextBlock.ForegroundProperty
        };

        private readonly TextWriter _output;

        public Host(TextWriter output)
        {
            _output = output;
            App = new App();
            App.OnStartup();
            Dispatcher = Deployment.Current.Dispatcher;
            Print();
        }

        public App App { get; private set; }

        public Dispatcher Dispatcher { get; private set; }

        public static void Main()
        {
            var host = new Host(Console.Out);
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            while (true)
            {
                string line;
                // Unlike the plug-in's UI thread, which works through its queue on its own message
                // loop, this queue runs only after a command, during wait, or when no input line
                // has arrived within 50 milliseconds.
                if (lines.TryTake(out line, 50))
                {
                    if (!host.Execute(line))
                        break;
                }
                else if (lines.IsCompleted)
                {
                    // When standard input ends, the session ends just as quit does, and the App's
                    // exit runs; the plug-in raises Exit when it unloads.
                    host.Execute("quit");
                    break;
                }
                else
                    host.Dispatcher.Run(TimeSpan.Zero);
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// Runs one command line: type PATH TEXT, click PARAMETER, wait SECONDS, show or quit. Input
        /// goes through the UI thread's queue, as the plug-in's input events do. False after quit.
        /// </summary>
        public bool Execute(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var command = words.Length > 0 ? words[0] : "";
            double seconds;

            if (command == "quit")
            {
                App.OnExit();
                return false;
            }

            if (command == "type" && words.Length > 1)
            {
                var box = Elements(App.RootVisual).OfType<TextBox>().FirstOrDefault(b => BindingPath(b, TextBox.TextProperty) == words[1]);
                if (box == null)
                    return Unknown("No TextBox is bound to " + words[1]);
                Dispatcher.BeginInvoke(() => box.Text = words.Length > 2 ? words[2] : "");
            }
            else if (command == "click" && words.Length > 1)
            {
                var button = Elements(App.RootVisual).OfType<Button>().FirstOrDefault(b => words[1].Equals(b.CommandParameter));
                if (button == null)
                    return Unknown("No Button has the CommandParameter " + words[1]);
                // The click calls only OnClick on the UI thread, with no mouse or keyboard events
                // before it as a real click in the plug-in has.
                Dispatcher.BeginInvoke(button.OnClick);
            }
            else if (command == "wait" && words.Length > 1 && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                Dispatcher.Run(TimeSpan.FromSeconds(seconds));
            else if (command != "show")
                return Unknown("Unknown command: " + line);

            Dispatcher.Run(TimeSpan.Zero);
            Print();
            return true;
        }

        /// <summary>
        /// One line per element: its type, name and state, and the binding paths it shows.
        /// </summary>
        public void Print()
        {
            _output.WriteLine("--");
            foreach (var element in Elements(App.RootVisual))
            {
                var line = new StringBuilder(new string(' ', 2 * Depth(element)) + element.GetType().Name);
                if (element.Name != null)
                    line.Append(" " + element.Name);
                if (element is TextBox)
                    line.AppendFormat(" Text=\"{0}\"", ((TextBox)element).Text);
                if (element is TextBlock)
                    line.AppendFormat(" Text=\"{0}\"", ((TextBlock)element).Text);
                if (element is Button)
                    line.AppendFormat(" Content=\"{0}\" IsEnabled={1}", ((Button)element).Content, ((Button)element).IsEnabled);
                if (element.Visibility != Visibility.Visible || element.GetBindingExpression(UIElement.VisibilityProperty) != null)
                    line.Append(" Visibility=" + element.Visibility);
                if (element.Opacity != 1 || element.GetBindingExpression(UIElement.OpacityProperty) != null)
                    line.Append(" Opacity=" + element.Opacity.ToString("0.###", CultureInfo.InvariantCulture));
                if (element is TextBlock && ((TextBlock)element).Foreground is SolidColorBrush)
                    line.Append(" Foreground=" + ((SolidColorBrush)((TextBlock)element).Foreground).Color);
                foreach (var path in ShownProperties.Select(dp => BindingPath(element, dp)).Where(p => p != null).Distinct())
                    line.Append(" {" + path + "}");
                _output.WriteLine(line);
            }
            _output.Flush();
        }

        private bool Unknown(string message)
        {
            Console.Error.WriteLine(message);
            return true;
        }

        private static string BindingPath(FrameworkElement element, DependencyProperty dp)
        {
            var expression = element.GetBindingExpression(dp);
            if (expression == null)
                return null;
            return expression.ParentBinding.Path == null ? "" : expression.ParentBinding.Path.Path;
        }

        private static int Depth(FrameworkElement element)
        {
            var depth = 0;
            for (var parent = element.Parent; parent != null; parent = parent.Parent)
                depth++;
            return depth;
        }

        private static System.Collections.Generic.IEnumerable<FrameworkElement> Elements(UIElement root)
        {
            var element = root as FrameworkElement;
            if (element == null)
                yield break;
            yield return element;
            foreach (var child in element.LogicalChildren)
                foreach (var descendant in Elements(child))
                    yield return descendant;
        }
    }
}
