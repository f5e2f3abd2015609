// Stand-in for the Silverlight runtime (not Silverlight itself): the binding engine. See README.md.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace System.Windows.Data
{
    public enum BindingMode
    {
        OneWay = 1,
        TwoWay = 3
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class PropertyPath
    {
        public PropertyPath(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    /// <summary>
    /// No Path binds the DataContext itself; a dotted Path walks the properties from it.
    /// </summary>
    public class Binding
    {
        public Binding()
        {
            Mode = BindingMode.OneWay;
        }

        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
    }

    public abstract class BindingExpressionBase
    {
    }

    /// <summary>
    /// The target follows the source's PropertyChanged; a TwoWay binding writes back on UpdateSource.
    /// </summary>
    public sealed class BindingExpression : BindingExpressionBase
    {
        private readonly FrameworkElement _target;
        private readonly DependencyProperty _property;
        private readonly string[] _names;
        private readonly List<INotifyPropertyChanged> _sources = new List<INotifyPropertyChanged>();
        private object _leafOwner;
        private PropertyInfo _leafProperty;
        private bool _updatingSource;

        internal BindingExpression(FrameworkElement target, DependencyProperty property, Binding binding)
        {
            _target = target;
            _property = property;
            ParentBinding = binding;
            _names = binding.Path == null ? new string[0] : binding.Path.Path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public Binding ParentBinding { get; private set; }

        /// <summary>
        /// Walks the path from the target's DataContext again and sets the target. A path that
        /// does not resolve gives the property's default value.
        /// </summary>
        internal void Refresh()
        {
            foreach (var source in _sources)
                source.PropertyChanged -= OnSourcePropertyChanged;
            _sources.Clear();
            _leafProperty = null;

            var value = _target.DataContext;
            var resolved = value != null;
            foreach (var name in _names)
            {
                var property = value == null ? null : value.GetType().GetProperty(name);
                if (property == null)
                {
                    resolved = false;
                    _leafProperty = null;
                    break;
                }

                var notifier = value as INotifyPropertyChanged;
                if (notifier != null)
                {
                    notifier.PropertyChanged += OnSourcePropertyChanged;
                    _sources.Add(notifier);
                }

                _leafOwner = value;
                _leafProperty = property;
                value = property.GetValue(value, null);
            }

            if (!resolved)
                value = _property.DefaultValue;
            else if (ParentBinding.Converter != null)
                value = ParentBinding.Converter.Convert(value, _property.PropertyType, ParentBinding.ConverterParameter, CultureInfo.InvariantCulture);

            _target.SetValue(_property, ChangeType(value, _property.PropertyType));
        }

        /// <summary>
        /// Writes the target's value back to the source property of a TwoWay binding. A value that
        /// does not convert to the source's type leaves the source as it was.
        /// </summary>
        public void UpdateSource()
        {
            if (_leafProperty == null || ParentBinding.Mode != BindingMode.TwoWay)
                return;

            var value = _target.GetValue(_property);
            var type = _leafProperty.PropertyType;
            if (ParentBinding.Converter != null)
                value = ParentBinding.Converter.ConvertBack(value, type, ParentBinding.ConverterParameter, CultureInfo.InvariantCulture);
            else
            {
                try
                {
                    value = ChangeType(value, type);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
                {
                    return;
                }
            }

            _updatingSource = true;
            try
            {
                _leafProperty.SetValue(_leafOwner, value, null);
            }
            finally
            {
                _updatingSource = false;
            }
        }

        /// <summary>
        /// Converts between text and the other types a binding or XAML meets. Empty text gives null for
        /// a nullable type.
        /// </summary>
        internal static object ChangeType(object value, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null || (underlying != null && "".Equals(value)))
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if ((underlying ?? type).IsEnum)
                return Enum.Parse(underlying ?? type, value.ToString(), true);
            return System.Convert.ChangeType(value, underlying ?? type, CultureInfo.InvariantCulture);
        }

        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_updatingSource && (string.IsNullOrEmpty(e.PropertyName) || _names.Contains(e.PropertyName)))
                Refresh();
        }
    }
}
