// Stand-in for the Silverlight runtime (not Silverlight itself): the controls the code and its pages
// use, with no layout or rendering. See README.md.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public sealed class TextChangedEventArgs : EventArgs
    {
    }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true, null));

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }
    }

    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null, OnContentChanged));

        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return new[] { Content }.OfType<FrameworkElement>(); }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetParent((UIElement)e.OldValue, null);
            SetParent((UIElement)e.NewValue, (FrameworkElement)d);
        }
    }

    public sealed class UIElementCollection : Collection<UIElement>
    {
        private readonly Panel _owner;

        internal UIElementCollection(Panel owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// An element that already has a parent is moved here without error, as is a UserControl's
        /// Content; Silverlight throws when an element that is already another element's child is
        /// added again.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            FrameworkElement.SetParent(item, _owner);
        }

        protected override void RemoveItem(int index)
        {
            FrameworkElement.SetParent(this[index], null);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                FrameworkElement.SetParent(item, null);
            base.ClearItems();
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Children.OfType<FrameworkElement>(); }
        }
    }

    /// <summary>
    /// Grid here is a plain Panel with no RowDefinitions, no ColumnDefinitions and no Grid.Row or
    /// Grid.Column attached properties, unlike Silverlight's Grid.
    /// </summary>
    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), new PropertyMetadata(Orientation.Vertical, null));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata("", null));

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), new PropertyMetadata(null, null));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBox),
            new PropertyMetadata("", (d, e) => ((TextBox)d).OnTextChanged()));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public event TextChangedEventHandler TextChanged;

        private void OnTextChanged()
        {
            if (TextChanged != null)
                TextChanged(this, new TextChangedEventArgs());
        }
    }

    /// <summary>
    /// IsEnabled follows Command.CanExecute(CommandParameter) and the command's CanExecuteChanged.
    /// </summary>
    public class Button : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(Button), new PropertyMetadata(null, null));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(Button), new PropertyMetadata(null, OnCommandChanged));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(Button),
            new PropertyMetadata(null, (d, e) => ((Button)d).OnCanExecuteChanged(d, EventArgs.Empty)));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// A click: runs the command only while it can execute.
        /// </summary>
        internal void OnClick()
        {
            // Unlike Silverlight's Button, there is no Click event or ClickMode; calling this
            // method directly is the only way a click happens.
            if (Command != null && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (Button)d;
            if (e.OldValue != null)
                ((ICommand)e.OldValue).CanExecuteChanged -= button.OnCanExecuteChanged;
            if (e.NewValue != null)
                ((ICommand)e.NewValue).CanExecuteChanged += button.OnCanExecuteChanged;
            button.OnCanExecuteChanged(button, EventArgs.Empty);
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            IsEnabled = Command == null || Command.CanExecute(CommandParameter);
        }
    }
}
