// Stand-in for System.Windows.Input's pointer and touch events. There is no touch screen: the host
// (or a test) taps an element with UIElement.RaiseTap(); touch frames are never reported.
namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs { }
    public class MouseButtonEventArgs : MouseEventArgs { public bool Handled { get; set; } }
    public class GestureEventArgs : RoutedEventArgs { public bool Handled { get; set; } }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public enum TouchAction { Down = 1, Move = 2, Up = 3 }

    public class TouchPoint
    {
        public TouchAction Action { get; internal set; }
    }

    public sealed class TouchFrameEventArgs : EventArgs
    {
        public TouchPoint GetPrimaryTouchPoint(UIElement relativeTo) { return null; }
    }

    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    public static class Touch
    {
        public static event TouchFrameEventHandler FrameReported;
    }
}

namespace System.Net
{
    /// <summary>Stand-in for the phone's System.Net.HttpUtility.</summary>
    public static class HttpUtility
    {
        public static string UrlDecode(string url) { return WebUtility.UrlDecode(url); }
        public static string UrlEncode(string url) { return WebUtility.UrlEncode(url); }
    }
}
