// Stand-in for System.Windows.Media (colours, brushes, images, the visual tree helper) and
// System.Windows.Media.Imaging: values are kept, nothing is drawn or downloaded.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace System.Windows
{
    public struct Rect
    {
        /// <summary>
        /// Negative sizes are accepted here, while Silverlight's Rect constructor throws an
        /// ArgumentException for a negative width or height.
        /// </summary>
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }

        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }

        /// <summary>"#RGB", "#ARGB", "#RRGGBB", "#AARRGGBB" or a name of Colors (the XAML loader's conversion).</summary>
        internal static Color Parse(string s)
        {
            if (!s.StartsWith("#"))
            {
                var p = typeof(Colors).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (p == null) throw new FormatException("Unknown colour " + s);
                return (Color)p.GetValue(null);
            }
            var hex = s.Substring(1);
            if (hex.Length <= 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            var v = uint.Parse(hex, NumberStyles.HexNumber);
            if (hex.Length == 6) v |= 0xFF000000;
            return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }
    }

    /// <summary>
    /// Far fewer names than Silverlight's XAML accepts, so Color.Parse throws a FormatException for
    /// any named colour that is not listed here.
    /// </summary>
    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
        public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
    }

    public abstract class Brush : DependencyObject
    {
        public double Opacity { get; set; } = 1;
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
        public override string ToString() { return Color.ToString(); }
    }

    public abstract class ImageSource : DependencyObject { }

    public abstract class GeneralTransform : DependencyObject
    {
        public abstract Rect TransformBounds(Rect rect);
    }

    /// <summary>No layout is computed: elements have no offset from each other.</summary>
    internal sealed class IdentityTransform : GeneralTransform
    {
        public override Rect TransformBounds(Rect rect) { return rect; }
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            var e = reference as UIElement;
            return e == null ? null : e.TreeParent;
        }

        /// <summary>A templated control's visual child: the root of its applied template.</summary>
        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            // The index is ignored and the argument must be a Control, or the cast throws;
            // Silverlight returns the child at that index of any element.
            return ((Controls.Control)reference).TemplateRoot;
        }

        /// <summary>No layout is computed, so no element has known bounds and none is found at a point or area.</summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Rect intersectingRect, UIElement subtree)
        {
            return Enumerable.Empty<UIElement>();
        }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>Keeps its source; no image is downloaded or decoded.</summary>
    public class BitmapImage : ImageSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }
}
