/*
 * Shows one generated element per item of a collection, stacked in the UxStackPanel declared in
 * the XAML. The dependency property callbacks forward each new value into a CLR property, whose
 * setter keeps the state in a private field and rebuilds the panel. A collection that implements
 * INotifyCollectionChanged is subscribed, so later adds, removes, replaces and moves edit the
 * panel in place, while Reset rebuilds it from scratch. Each child comes from ItemTemplate when
 * that yields a FrameworkElement, and otherwise from a TextBlock showing the item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PhantomMvvmToolkit.Control
{
    public partial class Repeater : UserControl
    {
        public Repeater()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(Repeater),
            new PropertyMetadata(null, SetItemsSource));

        /// <summary>
        /// Only forwards the new value; the ItemsSource setter does the subscribing and rebuilding.
        /// </summary>
        private static void SetItemsSource(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var repeater = d as Repeater;

            if (repeater != null)
                repeater.ItemsSource = e.NewValue as IEnumerable;
        }

        /// <summary>
        /// Setting this property directly does not update ItemsSourceProperty, so GetValue still
        /// returns the old value.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                // The old collection is unhooked first so it can no longer edit the panel once
                // replaced. Assigning the same collection again still leaves exactly one handler
                // attached.
                var inotify = ItemsSource as INotifyCollectionChanged;

                if (inotify != null)
                    inotify.CollectionChanged -= ItemsSourceCollectionChanged;

                _itemsSource = value;

                inotify = ItemsSource as INotifyCollectionChanged;

                if (inotify != null)
                    inotify.CollectionChanged += ItemsSourceCollectionChanged;

                // The panel is rebuilt unconditionally, so a null source leaves it empty.
                RebuildChildren();
            }
        }

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(Repeater),
            new PropertyMetadata(null, SetItemTemplate));

        private static void SetItemTemplate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var repeater = d as Repeater;

            if (repeater != null)
                repeater.ItemTemplate = e.NewValue as DataTemplate;
        }

        public DataTemplate ItemTemplate
        {
            get { return _itemTemplate; }
            set
            {
                _itemTemplate = value;

                // Without a source there is nothing to regenerate; the template is picked up at
                // the next rebuild.
                if (ItemsSource != null)
                    RebuildChildren();
            }
        }

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(Repeater),
            new PropertyMetadata(Orientation.Vertical, SetOrientation));

        private static void SetOrientation(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var repeater = d as Repeater;

            if (repeater != null && e.NewValue is Orientation)
                repeater.Orientation = (Orientation)e.NewValue;
        }

        /// <summary>
        /// There is no backing field, because the value lives on the panel itself.
        /// </summary>
        public Orientation Orientation
        {
            get { return UxStackPanel.Orientation; }
            set { UxStackPanel.Orientation = value; }
        }

        /// <summary>
        /// Creates one child per item in enumeration order, so child N matches item N. The
        /// index-based edits in ItemsSourceCollectionChanged rely on that match.
        /// </summary>
        private void RebuildChildren()
        {
            UxStackPanel.Children.Clear();

            if (ItemsSource != null)
            {
                foreach (var dataSource in ItemsSource)
                {
                    var child = BuildNewItem(dataSource);

                    UxStackPanel.Children.Add(child);
                }
            }
        }

        /// <summary>
        /// LoadContent makes a fresh element tree on each call, so items never share an element. An
        /// empty Binding has no path and binds Text to the DataContext itself, so the fallback
        /// shows the item's ToString text.
        /// </summary>
        private UIElement BuildNewItem(object dataSource)
        {
            FrameworkElement child = null;

            if (ItemTemplate != null)
                child = ItemTemplate.LoadContent() as FrameworkElement;

            if (child == null)
            {
                child = new TextBlock();
                child.SetBinding(TextBlock.TextProperty, new Binding());
            }

            child.DataContext = dataSource;

            return child;
        }

        /// <summary>
        /// Remove takes the child at OldStartingIndex, or, when the source reports none, the first
        /// child whose DataContext equals the old item. Add inserts at NewStartingIndex, so the
        /// source must report real indices. Move is a remove at the old index and an insert at the
        /// new one.
        /// </summary>
        private void ItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    if (e.OldItems != null)
                    {
                        // With an index, each pass takes the child at the same slot, because
                        // removing one shifts the next into it. Removing two items at index 1
                        // takes child 1, then the child that was at 2.
                        foreach (var item in e.OldItems)
                        {
                            // Without an index, Cast throws if any child is not a
                            // FrameworkElement. BuildNewItem only ever adds FrameworkElements.
                            var thisChild = e.OldStartingIndex >= 0
                                ? UxStackPanel.Children[e.OldStartingIndex]
                                : UxStackPanel.Children.Cast<FrameworkElement>().FirstOrDefault(x => Equals(x.DataContext, item));

                            if (thisChild != null)
                                UxStackPanel.Children.Remove(thisChild);
                        }
                    }

                    if (e.NewItems != null)
                    {
                        // Items go in one after another from the starting index, so adding A and B
                        // at 3 puts A at 3 and B at 4. For Replace the old child is already gone,
                        // so the new one lands in its slot.
                        var index = e.NewStartingIndex;
                        foreach (var item in e.NewItems)
                            UxStackPanel.Children.Insert(index++, BuildNewItem(item));
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    RebuildChildren();
                    break;

                // Any other action throws instead of being applied.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Both fields are the state the CLR properties read; the dependency properties only
        /// forward into them.
        /// </summary>
        private IEnumerable _itemsSource;
        private DataTemplate _itemTemplate;
    }
}
