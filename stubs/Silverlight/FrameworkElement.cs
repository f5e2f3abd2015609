// Stand-in for the Silverlight runtime (not Silverlight itself): elements, the inherited DataContext,
// bindings on an element, resources and templates. See README.md.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class DataTemplate : DependencyObject
    {
        /// <summary>
        /// Builds the template's XAML anew at each call; set by the XAML reader.
        /// </summary>
        internal Func<DependencyObject> Build { get; set; }

        public DependencyObject LoadContent()
        {
            return Build();
        }
    }

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible, null));

        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1d, null));

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty =
            DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement),
            new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).OnDataContextChanged()));

        private readonly Dictionary<DependencyProperty, BindingExpression> _bindings = new Dictionary<DependencyProperty, BindingExpression>();
        public FrameworkElement()
        {
            Resources = new ResourceDictionary();
        }

        public string Name { get; set; }

        internal FrameworkElement Parent { get; private set; }

        public ResourceDictionary Resources { get; private set; }

        /// <summary>
        /// The local value when one is set, else the parent's.
        /// </summary>
        public object DataContext
        {
            get { return HasLocalValue(DataContextProperty) ? GetValue(DataContextProperty) : (Parent == null ? null : Parent.DataContext); }
            set { SetValue(DataContextProperty, value); }
        }

        internal virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Enumerable.Empty<FrameworkElement>(); }
        }

        public BindingExpressionBase SetBinding(DependencyProperty dp, Binding binding)
        {
            var expression = new BindingExpression(this, dp, binding);
            _bindings[dp] = expression;
            expression.Refresh();
            return expression;
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            BindingExpression expression;
            return _bindings.TryGetValue(dp, out expression) ? expression : null;
        }

        /// <summary>
        /// Names are found by a depth-first walk of this element and its logical children, and the
        /// first match wins; Silverlight looks names up in the element's XAML namescope instead.
        /// </summary>
        public object FindName(string name)
        {
            if (Name == name)
                return this;
            return LogicalChildren.Select(child => child.FindName(name)).FirstOrDefault(found => found != null);
        }

        internal static void SetParent(UIElement child, FrameworkElement parent)
        {
            var element = child as FrameworkElement;
            if (element == null)
                return;

            element.Parent = parent;
            if (!element.HasLocalValue(DataContextProperty))
                element.OnDataContextChanged();
        }

        /// <summary>
        /// Re-reads this element's bindings and passes the change on to the children that inherit it.
        /// </summary>
        private void OnDataContextChanged()
        {
            foreach (var expression in _bindings.Values.ToList())
                expression.Refresh();

            foreach (var child in LogicalChildren.ToList())
                if (!child.HasLocalValue(DataContextProperty))
                    child.OnDataContextChanged();
        }
    }
}
