// Stand-in for the Silverlight controls that the project's code and markup use: Button and
// CheckBox (a tap raises Click and runs Command), TextBlock, TextBox, Image, ScrollViewer,
// ItemsControl / ListBox (items kept, no item containers drawn), Popup (its child is live while
// open), templates (markup kept, built by LoadContent), shapes. Values are kept; nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        /// <summary>
        /// The button does not listen to the command's CanExecuteChanged, so IsEnabled ignores
        /// CanExecute. In Silverlight, a button with a Command is disabled while CanExecute returns
        /// false.
        /// </summary>
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }

        public event RoutedEventHandler Click;

        /// <summary>A tap on a button also clicks it: Click, then its Command if that can execute.</summary>
        internal override void OnTap()
        {
            if (!IsEnabled) return;
            OnClick();
        }

        protected virtual void OnClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }

    public class ToggleButton : ButtonBase
    {
        /// <summary>
        /// Setting IsChecked from code raises neither Checked nor Unchecked here, because only a
        /// click raises them. In Silverlight, any change of IsChecked raises them.
        /// </summary>
        public bool? IsChecked { get; set; } = false;

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        protected override void OnClick()
        {
            IsChecked = IsChecked != true;
            var handler = IsChecked == true ? Checked : Unchecked;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
            base.OnClick();
        }
    }

    [ContentProperty("Child")]
    public class Popup : FrameworkElement
    {
        private UIElement _child;
        private bool _isOpen;

        public UIElement Child
        {
            get { return _child; }
            set { if (_isOpen) Detach(_child); _child = value; if (_isOpen) Attach(value, true); }
        }

        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                if (_isOpen == value) return;
                _isOpen = value;
                if (value) Attach(_child, true); else Detach(_child);
            }
        }

        internal override IEnumerable<UIElement> TreeChildren { get { if (_isOpen && _child != null) yield return _child; } }
    }
}

namespace System.Windows.Controls
{
    public class Button : ButtonBase { }

    public class CheckBox : ToggleButton { }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        /// <summary>
        /// Text starts as null here. In Silverlight, TextBlock.Text defaults to an empty string.
        /// </summary>
        public string Text { get; set; }
        public double FontSize { get; set; }
        public FontWeight FontWeight { get; set; }
        public Brush Foreground { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextAlignment TextAlignment { get; set; }
    }

    public class TextBox : Control
    {
        /// <summary>
        /// Text starts as null here. In Silverlight, TextBox.Text defaults to an empty string.
        /// </summary>
        public string Text { get; set; }
        public int MaxLength { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public bool AcceptsReturn { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Uniform;
    }

    public class ScrollViewer : ContentControl
    {
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
    }

    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    /// <summary>Markup kept as written; LoadContent builds a new element tree from it.</summary>
    public abstract class FrameworkTemplate : DependencyObject
    {
        internal XElement Markup;
        internal object Owner;

        public DependencyObject LoadContent() { return Markup == null ? null : (DependencyObject)XamlLoader.BuildTemplate(this); }
    }

    public class DataTemplate : FrameworkTemplate { }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        private IEnumerable _itemsSource;

        public ItemsControl() { Items = new ObservableCollection<object>(); }

        public ObservableCollection<object> Items { get; private set; }
        public DataTemplate ItemTemplate { get; set; }
        public string DisplayMemberPath { get; set; }

        /// <summary>Setting it fills Items with the source's items (again when an observable source changes).</summary>
        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                var old = _itemsSource as Collections.Specialized.INotifyCollectionChanged;
                if (old != null) old.CollectionChanged -= OnSourceChanged;
                _itemsSource = value;
                var now = value as Collections.Specialized.INotifyCollectionChanged;
                if (now != null) now.CollectionChanged += OnSourceChanged;
                // Items stays writable and is rebuilt from the whole source on every change. In
                // Silverlight, setting ItemsSource makes Items read-only, and adding to it throws
                // InvalidOperationException.
                OnSourceChanged(null, null);
            }
        }

        private void OnSourceChanged(object sender, EventArgs e)
        {
            Items.Clear();
            if (_itemsSource != null) foreach (var item in _itemsSource) Items.Add(item);
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ListBox : ItemsControl
    {
        private object _selectedItem;

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (Equals(_selectedItem, value)) return;
                var old = _selectedItem;
                _selectedItem = value;
                System.Windows.Data.BindingExpression.UpdateSource(this, "SelectedItem");
                if (SelectionChanged != null)
                    SelectionChanged(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, value == null ? new object[0] : new[] { value }));
            }
        }

        public int SelectedIndex
        {
            get { return _selectedItem == null ? -1 : Items.IndexOf(_selectedItem); }
            set { SelectedItem = value < 0 || value >= Items.Count ? null : Items[value]; }
        }

        public event SelectionChangedEventHandler SelectionChanged;
    }
}

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
    }

    public class Rectangle : Shape { }
}

namespace System.Windows.Ink
{
    /// <summary>Only named in using lines of the project: the namespace is present, empty.</summary>
    internal static class NamespacePresence { }
}

namespace System.Windows.Media.Animation
{
    /// <summary>Only named in using lines of the project: the namespace is present, empty.</summary>
    internal static class NamespacePresence { }
}
