/*
 * Code-behind for the main page: it builds the UI, binds it to a new MainPageViewModel, and pushes
 * each TextBox edit to its bound source as the text changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace PhantomMvvmToolkitTester
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            this.InitializeComponent();
            this.DataContext = new MainPageViewModel();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var binding = ((TextBox)sender).GetBindingExpression(TextBox.TextProperty);
            binding.UpdateSource();
        }
    }
}
