// Stand-in for the Windows Phone toolkit (Microsoft.Phone.Controls.Toolkit) types the app uses: the flick
// gesture (GestureService.GestureListener with its Flick event, FlickGestureEventArgs) and ListPicker.
// There is no touch screen: RaiseFlick is how the host or a test flicks an element.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class FlickGestureEventArgs : EventArgs
    {
        public FlickGestureEventArgs(Orientation direction, double horizontalVelocity, double verticalVelocity)
        {
            Direction = direction;
            HorizontalVelocity = horizontalVelocity;
            VerticalVelocity = verticalVelocity;
        }

        public Orientation Direction { get; private set; }
        public double HorizontalVelocity { get; private set; }
        public double VerticalVelocity { get; private set; }
    }

    public class GestureListener : DependencyObject
    {
        public event EventHandler<FlickGestureEventArgs> Flick;

        /// <summary>A flick of the finger on the element this listener is attached to.</summary>
        public void RaiseFlick(object element, FlickGestureEventArgs e)
        {
            if (Flick != null) Flick(element, e);
        }
    }

    public static class GestureService
    {
        public static readonly DependencyProperty GestureListenerProperty =
            DependencyProperty.RegisterAttached("GestureListener", typeof(GestureListener), typeof(GestureService), null);

        /// <summary>The element's listener, made on first ask (as the toolkit does).</summary>
        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            var listener = (GestureListener)obj.GetValue(GestureListenerProperty);
            if (listener == null)
            {
                listener = new GestureListener();
                obj.SetValue(GestureListenerProperty, listener);
            }
            return listener;
        }
    }

    /// <summary>A list to pick one item from: the list box's items and selection.</summary>
    public class ListPicker : ListBox { }
}
