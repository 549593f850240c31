// Stand-in for the phone's page navigation: System.Windows.Navigation (NavigationService, the
// journal, the event args) and Microsoft.Phone.Controls PhoneApplicationFrame / PhoneApplicationPage.
// As on the phone, Navigate and GoBack are queued on the UI thread and happen when the host pumps it.
// A URI such as "/Views/MainMenuPage.xaml?x=1" or "/Torranor.Ad;component/TorranorFullScreenPage.xaml"
// names an embedded XAML page; its x:Class is the page class (see Markup/XamlLoader.cs).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; internal set; }
    }

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        internal NavigatingCancelEventArgs(Uri uri, NavigationMode mode, bool isCancelable) { Uri = uri; NavigationMode = mode; IsCancelable = isCancelable; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool IsCancelable { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }
        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public class FragmentNavigationEventArgs : EventArgs
    {
        public string Fragment { get; internal set; }
    }

    public class JournalEntry
    {
        internal JournalEntry(Uri source, Microsoft.Phone.Controls.PhoneApplicationPage page) { Source = source; Page = page; }
        public Uri Source { get; private set; }

        /// <summary>The phone keeps the page instances of the back stack.</summary>
        internal Microsoft.Phone.Controls.PhoneApplicationPage Page { get; private set; }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> query) { QueryString = query; }
        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { _frame = frame; }

        public bool CanGoBack { get { return _frame.CanGoBack; } }
        public Uri CurrentSource { get { return _frame.CurrentSource; } }
        public IEnumerable<JournalEntry> BackStack { get { return _frame.BackStack; } }
        public bool Navigate(Uri source) { return _frame.Navigate(source); }
        public void GoBack() { _frame.GoBack(); }
        public JournalEntry RemoveBackEntry() { return _frame.RemoveBackEntry(); }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }

    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : Page
    {
        internal NavigationService _navigationService;
        internal NavigationContext _navigationContext;

        public NavigationService NavigationService { get { return _navigationService; } }
        public NavigationContext NavigationContext { get { return _navigationContext; } }
        public PageOrientation Orientation { get; internal set; } = PageOrientation.PortraitUp;
        public SupportedPageOrientation SupportedOrientations { get; set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        /// <summary>
        /// OnFragmentNavigation is never called here. On the phone, a navigation to a URI with a
        /// '#' fragment calls it.
        /// </summary>
        protected virtual void OnFragmentNavigation(FragmentNavigationEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }
        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            if (OrientationChanged != null) OrientationChanged(this, e);
        }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void NavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }

        internal void BackKey(CancelEventArgs e)
        {
            if (BackKeyPress != null) BackKeyPress(this, e);
            OnBackKeyPress(e);
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly List<JournalEntry> _backStack = new List<JournalEntry>();

        public PhoneApplicationFrame()
        {
            // The size is fixed at 480 by 800. On a phone, the frame takes the screen's size,
            // which is 480 logical pixels wide in portrait.
            RenderSize = new Size(480, 800);
            SetLive(true);
        }

        public PageOrientation Orientation { get; private set; } = PageOrientation.PortraitUp;
        public Uri CurrentSource { get; private set; }
        public bool CanGoBack { get { return _backStack.Count > 0; } }

        /// <summary>The back stack, the most recent entry first.</summary>
        public IEnumerable<JournalEntry> BackStack { get { return Enumerable.Reverse(_backStack).ToList(); } }

        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;
        /// <summary>
        /// OrientationChanged is never raised here, and Orientation stays PortraitUp. On the phone,
        /// the frame and the page raise it when the device turns.
        /// </summary>
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        public bool Navigate(Uri source)
        {
            Dispatcher.Post(() => Go(source, NavigationMode.New));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("No entries in back stack");
            Dispatcher.Post(() => Go(null, NavigationMode.Back));
        }

        public JournalEntry RemoveBackEntry()
        {
            if (_backStack.Count == 0) return null;
            var entry = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            return entry;
        }

        /// <summary>The hardware back key, for the host: the page's BackKeyPress, then, unless cancelled, back
        /// navigation; with nothing left to go back to, the app is left and closed (PhoneApplicationService.Closing).</summary>
        public void PressBackKey()
        {
            var page = Content as PhoneApplicationPage;
            var args = new CancelEventArgs();
            if (page != null) page.BackKey(args);
            if (!args.Cancel) Dispatcher.Post(() => Go(null, NavigationMode.Back));
        }

        /// <summary>The app goes to the background and comes back (PhoneApplicationService.RaiseDeactivated/Activated).</summary>
        internal void Leave(bool leaving)
        {
            var page = Content as PhoneApplicationPage;
            if (page == null) return;
            if (leaving) page.NavigatedFrom(new NavigationEventArgs(null, External) { NavigationMode = NavigationMode.New });
            else page.NavigatedTo(new NavigationEventArgs(page, CurrentSource) { NavigationMode = NavigationMode.Back });
        }

        private static readonly Uri External = new Uri("app://external/");

        private void Go(Uri uri, NavigationMode mode)
        {
            var old = Content as PhoneApplicationPage;
            if (mode == NavigationMode.Back) uri = CanGoBack ? _backStack[_backStack.Count - 1].Source : External;
            var navigating = new NavigatingCancelEventArgs(uri, mode, uri != External);
            if (old != null) old.NavigatingFrom(navigating);
            if (!navigating.Cancel && Navigating != null) Navigating(this, navigating);
            if (navigating.Cancel && navigating.IsCancelable) return;

            PhoneApplicationPage page;
            if (mode == NavigationMode.Back)
            {
                if (!CanGoBack)
                {
                    // nothing to go back to (perhaps emptied while navigating): the phone leaves and closes the app
                    if (old != null) old.NavigatedFrom(new NavigationEventArgs(null, External) { NavigationMode = mode });
                    if (PhoneApplicationService.Current != null) PhoneApplicationService.Current.RaiseClosing();
                    return;
                }
                var entry = _backStack[_backStack.Count - 1];
                _backStack.RemoveAt(_backStack.Count - 1);
                uri = entry.Source;
                page = entry.Page;
            }
            else
            {
                try
                {
                    page = XamlLoader.CreatePage(uri);
                }
                catch (Exception e)
                {
                    var failed = new NavigationFailedEventArgs(uri, e);
                    if (NavigationFailed != null) NavigationFailed(this, failed);
                    if (!failed.Handled) throw;
                    return;
                }
                if (old != null) _backStack.Add(new JournalEntry(CurrentSource, old));
            }

            var args = new NavigationEventArgs(page, uri) { NavigationMode = mode };
            if (old != null) old.NavigatedFrom(args);
            page._navigationService = new NavigationService(this);
            page._navigationContext = new NavigationContext(ParseQuery(uri));
            CurrentSource = uri;
            Content = page;
            if (Navigated != null) Navigated(this, args);
            page.NavigatedTo(args);
        }

        private static IDictionary<string, string> ParseQuery(Uri uri)
        {
            var query = new Dictionary<string, string>();
            var s = uri.OriginalString;
            int q = s.IndexOf('?');
            if (q < 0) return query;
            foreach (var pair in s.Substring(q + 1).Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                // The value is everything after the first '=', so "/P.xaml?a=1#top" gives a =
                // "1#top" here. The phone's QueryString leaves the fragment out.
                query[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return query;
        }
    }
}

namespace System.Windows.Navigation
{
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}
