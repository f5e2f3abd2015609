/*
 * Members a view supplies so the data context extension can bind its hidden property and raise
 * DataContextChanged.
 */
using System.Windows;

namespace PhantomMvvmToolkit.ViewSupport
{
    public interface IDataContextChanged
    {
        event System.EventHandler DataContextChanged;

        void InvokeDataContextChanged(System.EventArgs e);

        System.Windows.Data.BindingExpressionBase SetBinding(DependencyProperty dp, System.Windows.Data.Binding binding);
    }
}
