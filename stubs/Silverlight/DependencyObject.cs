// Stand-in for the Silverlight runtime (not Silverlight itself): the dependency-property store with
// change callbacks and Silverlight's cross-thread check. See README.md.
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
            : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            Callback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }

        internal PropertyChangedCallback Callback { get; private set; }
    }

    public sealed class DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public sealed class DependencyProperty
    {
        private DependencyProperty()
        {
        }

        internal Type PropertyType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        internal object DefaultValue
        {
            get
            {
                if (Metadata.DefaultValue == null && PropertyType.IsValueType)
                    return Activator.CreateInstance(PropertyType);
                return Metadata.DefaultValue;
            }
        }

        /// <summary>
        /// The owner type may be any type, an interface included; the store does not check it.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { PropertyType = propertyType, Metadata = typeMetadata ?? new PropertyMetadata(null, null) };
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public DependencyObject()
        {
            Dispatcher = Dispatcher.ForCurrentThread;
        }

        /// <summary>
        /// The dispatcher of the thread that made this object, the only thread that may set its values.
        /// </summary>
        public Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Reads have no thread check here, while Silverlight throws the same cross-thread error on
        /// reads as on writes.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            if (!Dispatcher.CheckAccess())
                throw new UnauthorizedAccessException("Invalid cross-thread access.");

            var oldValue = GetValue(dp);
            // The value is stored without checking it against the property's type; Silverlight
            // rejects a value of the wrong type.
            _values[dp] = value;

            if (!Equals(oldValue, value) && dp.Metadata.Callback != null)
                dp.Metadata.Callback(this, new DependencyPropertyChangedEventArgs(oldValue, value));
        }

        internal bool HasLocalValue(DependencyProperty dp)
        {
            return _values.ContainsKey(dp);
        }
    }
}
