// Stand-in for Silverlight's System.Windows.Controls base controls: Control, ContentControl,
// UserControl, Panel (its Children are the element tree), Grid, StackPanel, Canvas, Border and
// Page. Properties are kept; no layout or rendering is done. A control without a Template takes the
// one of its default style: the Style for its DefaultStyleKey type in that assembly's Themes/generic.xaml.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));

        /// <summary>
        /// IsEnabled here reflects only the control's own value. In Silverlight, a control inside a
        /// disabled parent also reports IsEnabled as false.
        /// </summary>
        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        /// <summary>
        /// These are plain properties here, so GetValue and SetValue do not reach them. In
        /// Silverlight they are dependency properties.
        /// </summary>
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public double FontSize { get; set; }
        public ControlTemplate Template { get; set; }
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }
        protected object DefaultStyleKey { get; set; }

        private bool _templateApplied;
        private FrameworkElement _templateRoot;

        /// <summary>The template is applied when the control first enters the page shown, before Loaded.</summary>
        internal override void RaiseLoaded(bool loaded)
        {
            if (loaded && !_templateApplied)
            {
                _templateApplied = true;
                if (Template == null && DefaultStyleKey is Type) Template = DefaultTemplate((Type)DefaultStyleKey);
                if (Template != null) _templateRoot = Template.LoadContent() as FrameworkElement;
                OnApplyTemplate();
            }
            base.RaiseLoaded(loaded);
        }

        private static ControlTemplate DefaultTemplate(Type type)
        {
            var generic = new ResourceDictionary { Source = new Uri("/" + type.Assembly.GetName().Name + ";component/Themes/generic.xaml", UriKind.Relative) };
            // Only the Template setter of the default style is taken, and a style without one
            // makes First throw. Silverlight applies every setter of the default style.
            return (ControlTemplate)((Style)generic[type]).Setters.First(s => s.Property == "Template").Value;
        }

        /// <summary>The root of the applied template (the control's visual child).</summary>
        internal FrameworkElement TemplateRoot { get { return _templateRoot; } }

        public virtual void OnApplyTemplate() { }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return _templateRoot == null ? null : _templateRoot.FindName(childName) as DependencyObject;
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(OnContentChanged));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ContentControl)d;
            c.Detach(e.OldValue as UIElement);
            c.Attach(e.NewValue as UIElement);
        }

        internal override IEnumerable<UIElement> TreeChildren
        {
            // Content that is not a UIElement adds nothing to the tree here. Silverlight shows
            // such content through a ContentPresenter, using ContentTemplate or the content's
            // text.
            get { if (Content is UIElement) yield return (UIElement)Content; }
        }
    }

    public class UserControl : ContentControl { }

    public class Page : UserControl { }

    /// <summary>The children of a panel: adding or removing one puts it into or out of the tree.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement _owner;

        internal UIElementCollection(UIElement owner) { _owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            _owner.Attach(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _owner.Detach(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            var old = this[index];
            base.SetItem(index, item);
            _owner.Detach(old);
            _owner.Attach(item);
        }

        protected override void ClearItems()
        {
            var old = new List<UIElement>(this);
            base.ClearItems();
            foreach (var item in old) _owner.Detach(item);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }

        internal override IEnumerable<UIElement> TreeChildren { get { return Children; } }
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
    }

    public enum GridUnitType { Auto, Pixel, Star }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public Grid()
        {
            RowDefinitions = new Collection<RowDefinition>();
            ColumnDefinitions = new Collection<ColumnDefinition>();
        }

        public Collection<RowDefinition> RowDefinitions { get; private set; }
        public Collection<ColumnDefinition> ColumnDefinitions { get; private set; }

        public static int GetRow(UIElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(UIElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(UIElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(UIElement element, int value) { element.SetValue(ColumnProperty, value); }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);

        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement _child;

        public UIElement Child
        {
            get { return _child; }
            set { Detach(_child); _child = value; Attach(value); }
        }

        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public CornerRadius CornerRadius { get; set; }
        public Thickness Padding { get; set; }

        internal override IEnumerable<UIElement> TreeChildren { get { if (_child != null) yield return _child; } }
    }

    public class ControlTemplate : FrameworkTemplate { }
}

namespace System.Windows
{
    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) { TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius; }
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    [ContentProperty("Setters")]
    public class Style : DependencyObject
    {
        public Style() { Setters = new Collection<Setter>(); }
        public Type TargetType { get; set; }
        public Collection<Setter> Setters { get; private set; }
    }

    public class Setter
    {
        /// <summary>
        /// Property holds the property's name as a string here. In Silverlight, a Setter's Property
        /// is a DependencyProperty.
        /// </summary>
        public string Property { get; set; }
        public object Value { get; set; }
    }
}
