using System;
using System.Windows.Input;

namespace PhantomMvvmToolkit
{
    /// <summary>
    /// This is a basis to be able to trigger that the Ui should update.
    /// </summary>
    public interface IPhantomCommand : ICommand
    {
        /// <summary>
        /// Lets the toolkit raise CanExecuteChanged from outside the command so the UI requeries
        /// it.
        /// </summary>
        void InvokeCanExecuteChanged(EventArgs args);
    }
}
