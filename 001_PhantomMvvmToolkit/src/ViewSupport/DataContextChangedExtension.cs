/*
 * Reports data context changes by binding a hidden dependency property to the control's whole
 * DataContext; each new context changes that property, and its change callback calls
 * InvokeDataContextChanged.
 */
using System.Windows;
using System.Windows.Data;

namespace PhantomMvvmToolkit.ViewSupport
{
    public static class DataContextChangedExtension
    {
        public static readonly DependencyProperty InternalDataContextProperty =
            DependencyProperty.Register("InternalDataContext", typeof(object), typeof(IDataContextChanged), new PropertyMetadata(DataContextChanged));

        private static void DataContextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            IDataContextChanged control = sender as IDataContextChanged;
            if (control != null)
            {
                control.InvokeDataContextChanged(System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// This allows DataContext to change properly.
        /// </summary>
        public static void InitializeIDataContextChanged(this IDataContextChanged control)
        {
            // A Binding with no path uses the whole DataContext as its value. Call this once,
            // before any changes need to be reported.
            control.SetBinding(InternalDataContextProperty, new Binding());
        }
    }
}
