// Stand-in for Silverlight's element tree: UIElement, FrameworkElement and the routed events the
// code uses. Elements keep their parent; an element is "live" while it is in the tree of the page
// that a PhoneApplicationFrame shows (or in an open Popup), and Loaded/Unloaded are raised on the
// UI thread (queued, as Silverlight does) when it enters or leaves that tree. No layout is computed.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// Parent links set by Attach drive three things in this tree: the live flag pushed down each
    /// subtree, DataContext inherited through GetDefaultValue, and bindings refreshed when an
    /// element is attached or its DataContext changes.
    /// </summary>
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum TextWrapping { Wrap, NoWrap }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static bool operator ==(Size a, Size b) { return a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Size a, Size b) { return !(a == b); }
        public override bool Equals(object o) { return o is Size && (Size)o == this; }
        public override int GetHashCode() { return Width.GetHashCode() ^ Height.GetHashCode(); }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);

        private bool _live, _loadedRaised;

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        /// <summary>
        /// Opacity and IsHitTestVisible are plain properties here, unlike Silverlight, where they
        /// are dependency properties that styles, bindings and animations can set.
        /// </summary>
        public double Opacity { get; set; } = 1;
        public bool IsHitTestVisible { get; set; } = true;
        public bool AllowDrop { get; set; }
        public Size RenderSize { get; internal set; }

        /// <summary>
        /// This always returns an identity transform, so every point maps to itself, unlike
        /// Silverlight, which returns the real transform from this element to the given visual.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual) { return new IdentityTransform(); }

        /// <summary>The element that holds this one in the tree.</summary>
        internal UIElement TreeParent { get; private set; }

        /// <summary>The elements this one holds (children, content, child).</summary>
        internal virtual IEnumerable<UIElement> TreeChildren { get { yield break; } }

        public event MouseEventHandler MouseMove;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event EventHandler<GestureEventArgs> Tap;

        /// <summary>A tap of the finger on this element (for the host and tests: there is no touch screen).</summary>
        public void RaiseTap()
        {
            if (Tap != null) Tap(this, new GestureEventArgs { OriginalSource = this });
            if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, new MouseButtonEventArgs { OriginalSource = this });
            OnTap();
        }

        internal virtual void OnTap() { }

        internal void Attach(UIElement child, bool? live = null)
        {
            if (child == null) return;
            child.TreeParent = this;
            child.SetLive(live ?? _live);
            BindingExpression.RefreshTree(child);
        }

        internal void Detach(UIElement child)
        {
            if (child == null || child.TreeParent != this) return;
            child.TreeParent = null;
            child.SetLive(false);
        }

        internal void SetLive(bool live)
        {
            if (_live == live) return;
            _live = live;
            foreach (var c in TreeChildren) c.SetLive(live);
            Dispatcher.Post(() =>
            {
                if (_live && !_loadedRaised) { _loadedRaised = true; RaiseLoaded(true); }
                else if (!_live && _loadedRaised) { _loadedRaised = false; RaiseLoaded(false); }
            });
        }

        internal virtual void RaiseLoaded(bool loaded) { }

        /// <summary>DataContext is inherited from the parent element when none is set here.</summary>
        internal override object GetDefaultValue(DependencyProperty dp)
        {
            if (dp == FrameworkElement.DataContextProperty && TreeParent != null) return TreeParent.GetValue(dp);
            return base.GetDefaultValue(dp);
        }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty =
            DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));

        private ResourceDictionary _resources;
        internal Dictionary<string, object> NameScope;
        internal List<BindingExpression> Bindings;
        internal bool HasResources { get { return _resources != null; } }

        /// <summary>
        /// Margin, the alignments, Style and the Min/Max sizes are only stored in this stub and
        /// affect nothing, unlike Silverlight, where they are dependency properties that feed
        /// layout.
        /// </summary>
        public string Name { get; set; }
        public object Tag { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public Style Style { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        /// <summary>
        /// This gives Width when it is set and RenderSize otherwise, unlike Silverlight, where
        /// ActualWidth comes only from the layout pass and stays 0 until the element is measured
        /// and arranged, even when Width is set.
        /// </summary>
        public double ActualWidth { get { return double.IsNaN(Width) ? RenderSize.Width : Width; } }
        public double ActualHeight { get { return double.IsNaN(Height) ? RenderSize.Height : Height; } }

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public DependencyObject Parent { get { return TreeParent; } }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == DataContextProperty) BindingExpression.RefreshTree(this);
        }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        internal override void RaiseLoaded(bool loaded)
        {
            var handler = loaded ? Loaded : Unloaded;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>The element of that x:Name in this element's markup, or of that Name in its tree.</summary>
        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e.TreeParent)
            {
                var fe = e as FrameworkElement;
                object found;
                if (fe != null && fe.NameScope != null && fe.NameScope.TryGetValue(name, out found)) return found;
            }
            return FindInTree(this, name);
        }

        private static object FindInTree(UIElement e, string name)
        {
            var fe = e as FrameworkElement;
            if (fe != null && fe.Name == name) return fe;
            foreach (var c in e.TreeChildren)
            {
                var found = FindInTree(c, name);
                if (found != null) return found;
            }
            return null;
        }
    }
}
