/*
 * Loads a Repeater from XAML text, as a caller's page would, with ItemsSource bound to the
 * DataContext. The tests then change the collection and read back what the content panel shows.
 * Shown flattens that panel to the texts of its children. A small Listener checks that
 * IDataContextChanged reports changes the control inherits from its parent as well as its own.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using PhantomMvvmToolkit.Control;
using PhantomMvvmToolkit.ViewSupport;
using Xunit;

namespace PhantomMvvmToolkit.Tests
{
    /// <summary>
    /// The Repeater control, from a caller's XAML, and IDataContextChanged.
    /// </summary>
    public class RepeaterTests
    {
        /// <summary>
        /// Doubled braces survive string.Format as {Binding}. The {0} slot must close the start tag
        /// itself and may add content before the end tag.
        /// </summary>
        private const string Xaml =
            "<c:Repeater xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
            "xmlns:c='clr-namespace:PhantomMvvmToolkit.Control;assembly=PhantomMvvmToolkit' ItemsSource='{{Binding}}' {0}</c:Repeater>";

        private static string[] Shown(Repeater repeater)
        {
            // The content must be a Panel whose children are TextBlocks or TextBoxes; any other
            // child type throws on the cast.
            return ((Panel)repeater.Content).Children.Select(c => c is TextBlock ? ((TextBlock)c).Text : ((TextBox)c).Text).ToArray();
        }

        [Fact]
        public void Repeater_FollowsTheCollectionAndUnhooksAnOldOne()
        {
            // The '>' after the attribute closes the start tag.
            var repeater = (Repeater)XamlReader.Load(string.Format(Xaml, "Orientation='Horizontal'>"));
            // The duplicate "a" must appear twice.
            var items = new ObservableCollection<string> { "a", "b", "a" };
            repeater.DataContext = items;

            Assert.Equal(Orientation.Horizontal, ((StackPanel)repeater.Content).Orientation);
            Assert.Equal(new[] { "a", "b", "a" }, Shown(repeater));

            // Trace: [a,b,a] becomes [a,b]. Inserting c gives [a,c,b]. Remove takes the first "a",
            // giving [c,b]. Replacing index 1 gives [c,d].
            items.RemoveAt(2);
            Assert.Equal(new[] { "a", "b" }, Shown(repeater));
            items.Insert(1, "c");
            items.Remove("a");
            items[1] = "d";
            Assert.Equal(new[] { "c", "d" }, Shown(repeater));
            items.Move(0, 1);
            Assert.Equal(new[] { "d", "c" }, Shown(repeater));

            items.Clear();
            Assert.Empty(Shown(repeater));

            // After DataContext moves to another source, changes to the old collection must no
            // longer reach the panel.
            repeater.DataContext = new[] { "x" };
            items.Add("e");
            Assert.Equal(new[] { "x" }, Shown(repeater));
        }

        [Fact]
        public void Repeater_BuildsEachItemFromItsTemplate()
        {
            // Each item gets its own TextBox bound to Length, so "one" shows 3 and "three" shows
            // 5. Without a template, items show as TextBlocks.
            var repeater = (Repeater)XamlReader.Load(string.Format(Xaml,
                "><c:Repeater.ItemTemplate><DataTemplate><TextBox Text='{Binding Length}' /></DataTemplate></c:Repeater.ItemTemplate>"));
            repeater.DataContext = new[] { "one", "three" };

            Assert.Equal(new[] { "3", "5" }, Shown(repeater));
            Assert.All(((Panel)repeater.Content).Children, c => Assert.IsType<TextBox>(c));
        }

        private class Listener : UserControl, IDataContextChanged
        {
            public Listener()
            {
                // This call hooks the control up to DataContextChanged; without it the event is
                // never raised.
                this.InitializeIDataContextChanged();
            }

            public event EventHandler DataContextChanged;

            public void InvokeDataContextChanged(EventArgs e)
            {
                DataContextChanged(this, e);
            }
        }

        [Fact]
        public void DataContextChanged_IsHeardForOwnAndInheritedChanges()
        {
            var listener = new Listener();
            var heard = 0;
            listener.DataContextChanged += (sender, e) => heard++;
            var parent = new Grid();
            parent.Children.Add(listener);

            // A change inherited from the parent counts once.
            parent.DataContext = "inherited";
            Assert.Equal(1, heard);

            listener.DataContext = "own";
            // Once the listener has its own DataContext, the parent's change no longer changes
            // what it sees, so the count stays at 2.
            parent.DataContext = "not seen";
            Assert.Equal(2, heard);
        }
    }
}
