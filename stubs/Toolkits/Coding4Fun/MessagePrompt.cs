// Stand-in for Coding4Fun.Toolkit.Controls' MessagePrompt (and its PopUpEventArgs, PopUpResult), as the
// view models call it. Show opens the prompt in a Popup, its Body as its content; the body takes the
// DataContext of the page shown (the bodies bind to the page's view model) unless it has its own.
// The prompt open on top is MessagePrompt.Current: the phone host prints it and answers it
// (OnCompleted with Ok or Cancelled), as the user's tap on OK / Cancel would.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Controls;

namespace Coding4Fun.Toolkit.Controls
{
    public enum PopUpResult { Cancelled, Ok }

    public class PopUpEventArgs<T, TPopUpResult> : EventArgs
    {
        public TPopUpResult PopUpResult { get; set; }
    }

    public class MessagePrompt : ContentControl
    {
        private static readonly List<MessagePrompt> _open = new List<MessagePrompt>();
        private Popup _popup;

        /// <summary>The prompt open on top (the last shown that is still open), or null.</summary>
        public static MessagePrompt Current
        {
            get { lock (_open) return _open.Count == 0 ? null : _open[_open.Count - 1]; }
        }

        public string Message { get; set; }

        public object Body
        {
            get { return Content; }
            set { Content = value; }
        }

        public bool IsCancelVisible { get; set; }

        public bool IsOpen { get { return _popup != null && _popup.IsOpen; } }

        public event EventHandler<PopUpEventArgs<string, PopUpResult>> Completed;

        public void Show()
        {
            var frame = Application.Current == null ? null : Application.Current.RootVisual as PhoneApplicationFrame;
            var page = frame == null ? null : frame.Content as FrameworkElement;
            if (page != null) DataContext = page.DataContext;
            _popup = new Popup { Child = this };
            _popup.IsOpen = true;
            lock (_open) _open.Add(this);
        }

        public void Hide()
        {
            if (_popup != null) _popup.IsOpen = false;
            lock (_open) _open.Remove(this);
        }

        /// <summary>Completes the prompt with the given result: Completed is raised and the prompt closes.</summary>
        public void OnCompleted(PopUpEventArgs<string, PopUpResult> result)
        {
            if (Completed != null) Completed(this, result);
            Hide();
        }
    }
}
