using System.ComponentModel;

namespace PhantomMvvmToolkit
{
    /// <summary>
    /// This housed a method that will invoke the property changed event.
    /// </summary>
    public interface IPhantomNotifyPropertyChanged : INotifyPropertyChanged
    {
        /// <summary>
        /// This should only be used by extensions and the Phantom Mvvm library itself.
        /// </summary>
        void InvokePropertyChanged(PropertyChangedEventArgs args);
    }
}
