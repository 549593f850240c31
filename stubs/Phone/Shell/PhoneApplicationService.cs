// Stand-in for Microsoft.Phone.Shell.PhoneApplicationService: the application's lifetime events.
// The phone OS raises them; here the host (or a test) does, through the Raise… methods.
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs
    {
        public ActivatedEventArgs(bool isApplicationInstancePreserved) { IsApplicationInstancePreserved = isApplicationInstancePreserved; }
        public bool IsApplicationInstancePreserved { get; private set; }
    }

    public class DeactivatedEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
            State = new Dictionary<string, object>();
        }

        public static PhoneApplicationService Current { get; private set; }

        public IDictionary<string, object> State { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>The app is started from its tile (raised by the host).</summary>
        public void RaiseLaunching() { if (Launching != null) Launching(this, new LaunchingEventArgs()); }

        /// <summary>The app comes back to the foreground, its instance kept (raised by the host); then its page is navigated to again.</summary>
        public void RaiseActivated()
        {
            if (Activated != null) Activated(this, new ActivatedEventArgs(true));
            var frame = Application.Current == null ? null : Application.Current.RootVisual as PhoneApplicationFrame;
            if (frame != null) frame.Leave(false);
        }

        /// <summary>The app is sent to the background (raised by the host): its page is navigated from first.</summary>
        public void RaiseDeactivated()
        {
            var frame = Application.Current == null ? null : Application.Current.RootVisual as PhoneApplicationFrame;
            if (frame != null) frame.Leave(true);
            if (Deactivated != null) Deactivated(this, new DeactivatedEventArgs());
        }

        /// <summary>The app is closed (raised by the host).</summary>
        public void RaiseClosing() { if (Closing != null) Closing(this, new ClosingEventArgs()); }
    }
}
