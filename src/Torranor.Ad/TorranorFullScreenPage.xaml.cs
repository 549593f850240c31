/*
 * Hosts a full-screen page that either shows a given URL in an embedded browser with a home-made
 * navigation bar, or builds an interstitial ad control when the query string has no URL.
 * OnNavigatedTo reads the query string once and picks one of these two modes. Clicks on phone,
 * SMS, mail and store links, whether seen while navigating or sent by injected script, start the
 * matching phone task instead of loading. The static goBack and goBackAgain flags let later
 * returns to this page pop it off the back stack once a task has sent the user out of the app.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Phone.Tasks;
using System.Windows.Navigation;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace Torranor.Ad
{
    public partial class TorranorFullScreenPage : PhoneApplicationPage
    {
        private const string IaAssetsBaseUrl = "http://assets.example/m2m-statics/";

        /// <summary>
        /// None means the orientation is not known yet; ConstructInternalBrowserUI then reads it
        /// from the root frame.
        /// </summary>
        private PageOrientation mPageOrientation = PageOrientation.None;
        /// <summary>
        /// Static, so it is shared by every instance of the page; the close handler and the back
        /// key reset it to false when an interstitial page is left.
        /// </summary>
        private static bool sIsInterstitial = false;
        /// <summary>
        /// Index of the current navigation bar canvas in LayoutRoot.Children, or -1 when none has
        /// been built; rebuilding uses it to remove the old bar first.
        /// </summary>
        private int mNavigationBarCanvasIndex = -1;
        /// <summary>
        /// Static. Set on each browser navigation; while it is set, coming back to this page pops
        /// it off the back stack.
        /// </summary>
        private static bool goBack = false;
        /// <summary>
        /// Static. When set together with goBack, one return to the page clears only this flag, so
        /// a later return pops the page once more.
        /// </summary>
        private static bool goBackAgain = false;
        private TorranorAdControl adControl;
        private WebBrowser internalWebBrowser;
        private string url;
        /// <summary>
        /// Makes OnNavigatedTo read the query string and set up the page only once, even though the
        /// page is navigated to again after returning from phone tasks.
        /// </summary>
        private bool isLoaded = false;
        private bool isNokia = false;

        public TorranorFullScreenPage()
        {
            InitializeComponent();
            // A null control means browser mode, which OnOrientationChanged uses to pick how to
            // re-lay out the page.
            adControl = null;
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            // Stored before the rebuild because ConstructInternalBrowserUI sizes the browser from
            // mPageOrientation.
            mPageOrientation = e.Orientation;

            if (adControl == null)
            {
                // Browser handling orientation change
                ConstructInternalBrowserUI();
            }
            else
            {
                // AdControl handling orientation change.. 
                adControl.changeOrientationFromInterstitial();
            }

            base.OnOrientationChanged(e);
        }

        protected override void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
            // Unlike OnNavigatedTo, this ignores goBackAgain and pops the page at most once.
            if (goBack && NavigationService.CanGoBack)
            {
                goBack = false;
                NavigationService.GoBack();
            }
        }

        private void ConstructInternalBrowserUI()
        {
            // Removes the bar from an earlier build so rebuilding after a rotation does not stack
            // bars. This relies on no other child being inserted before it in the meantime.
            if (mNavigationBarCanvasIndex > -1)
            {
                LayoutRoot.Children.RemoveAt(mNavigationBarCanvasIndex);
                mNavigationBarCanvasIndex = -1;
            }

            // A browser created in OnNavigatedTo is kept, so its handlers and loaded page survive
            // a rebuild.
            if (internalWebBrowser == null)
            {
                internalWebBrowser = new WebBrowser();
            }

            Size rootSize = Application.Current.RootVisual.RenderSize;

            // if on main -> determine orientation
            if (mPageOrientation == PageOrientation.None)
            {
                mPageOrientation = ((PhoneApplicationFrame)Application.Current.RootVisual).Orientation;
            }

            // set width and height
            if (mPageOrientation == PageOrientation.LandscapeLeft || mPageOrientation == PageOrientation.LandscapeRight || mPageOrientation == PageOrientation.Landscape)
            {
                // In landscape the root's height is used as the width. For example, a 480 x 800
                // root gives a browser of 800 x 430 in landscape and 480 x 750 in portrait,
                // leaving 50 units for the bar.
                internalWebBrowser.Width = rootSize.Height;
                internalWebBrowser.Height = rootSize.Width - 50; // minus 50 for the navigation bar..
            }
            else
            {
                internalWebBrowser.Width = rootSize.Width;
                internalWebBrowser.Height = rootSize.Height - 50; // minus 50 for the navigation bar..
            }
            internalWebBrowser.Margin = new System.Windows.Thickness(0, 0, 0, 50);

            // add webbrowser to layout
            if (!LayoutRoot.Children.Contains(internalWebBrowser))
            {
                // The browser is added only once, so a rebuild just changes its size.
                LayoutRoot.Children.Add(internalWebBrowser);
            }

            // build navigation bar
            Canvas navigationCanvas = new Canvas();
            navigationCanvas.Width = internalWebBrowser.Width;
            navigationCanvas.Height = 50;
            // The top margin equals the browser height, which puts the bar directly below the
            // browser.
            navigationCanvas.Margin = new Thickness(0, internalWebBrowser.Height, 0, 0);

            // The bar background is two 25-unit strips, a medium grey above a brighter one,
            // together filling the 50-unit bar height.
            SolidColorBrush darkGreyMediumBrush = null, darkGreyBrightBrush = null;
            Color newColor = new Color();
            newColor.A = 255;
            newColor.R = 0x49;
            newColor.B = 0x49;
            newColor.G = 0x49;
            darkGreyMediumBrush = new SolidColorBrush(newColor);
            newColor.A = 255;
            newColor.R = 0x1E;
            newColor.B = 0x1E;
            newColor.G = 0x1E;
            darkGreyBrightBrush = new SolidColorBrush(newColor);

            Rectangle mediumBackground = new Rectangle();
            mediumBackground.Fill = darkGreyMediumBrush;
            mediumBackground.Width = internalWebBrowser.Width;
            mediumBackground.Height = 25;
            Canvas.SetLeft(mediumBackground, 0);
            Canvas.SetTop(mediumBackground, 0);
            navigationCanvas.Children.Add(mediumBackground);

            Rectangle brightBackground = new Rectangle();
            brightBackground.Fill = darkGreyBrightBrush;
            brightBackground.Width = internalWebBrowser.Width;
            brightBackground.Height = 25;
            Canvas.SetLeft(brightBackground, 0);
            Canvas.SetTop(brightBackground, 25);
            navigationCanvas.Children.Add(brightBackground);

            Button backButton = new Button();
            backButton.Width = 50;
            backButton.Height = 50;
            backButton.Margin = new Thickness(0, 0, 0, 0);
            backButton.Padding = new Thickness(0, 0, 0, 0);
            backButton.BorderThickness = new Thickness(0);
            // The back, forward and refresh buttons sit at x = 0, 50 and 100, each 50 units
            // square.
            Canvas.SetLeft(backButton, 0);
            Canvas.SetTop(backButton, 0);
            Image backImage = new Image();
            backImage.Width = 50;
            backImage.Height = 50;
            backImage.Stretch = Stretch.None;
            // The button images are loaded from the remote assets base address, so they only show
            // when that address can be reached.
            backImage.Source = new BitmapImage(new Uri(IaAssetsBaseUrl + "ia_back.png", UriKind.Absolute));
            backButton.Click += new RoutedEventHandler(backBtn_Click);
            backButton.Content = backImage;
            navigationCanvas.Children.Add(backButton);

            Button forwardButton = new Button();
            forwardButton.Width = 50;
            forwardButton.Height = 50;
            forwardButton.Margin = new Thickness(0, 0, 0, 0);
            forwardButton.Padding = new Thickness(0, 0, 0, 0);
            forwardButton.BorderThickness = new Thickness(0);
            Canvas.SetLeft(forwardButton, 50);
            Canvas.SetTop(forwardButton, 0);
            Image forwardImage = new Image();

            forwardImage.Width = 50;
            forwardImage.Height = 50;
            forwardImage.Stretch = Stretch.None;
            forwardImage.Source = new BitmapImage(new Uri(IaAssetsBaseUrl+ "ia_forward.png", UriKind.Absolute));
            forwardButton.Click += new RoutedEventHandler(forwardBtn_Click);
            forwardButton.Content = forwardImage;
            navigationCanvas.Children.Add(forwardButton);

            Button refreshButton = new Button();
            refreshButton.Width = 50;
            refreshButton.Height = 50;
            refreshButton.Margin = new Thickness(0, 0, 0, 0);
            refreshButton.Padding = new Thickness(0, 0, 0, 0);
            refreshButton.BorderThickness = new Thickness(0);
            Canvas.SetLeft(refreshButton, 100);
            Canvas.SetTop(refreshButton, 0);
            Image reloadImage = new Image();

            reloadImage.Width = 50;
            reloadImage.Height = 50;
            reloadImage.Stretch = Stretch.None;
            reloadImage.Source = new BitmapImage(new Uri(IaAssetsBaseUrl + "ia_refresh.png", UriKind.Absolute));
            refreshButton.Click += new RoutedEventHandler(refreshBtn_Click);
            refreshButton.Content = reloadImage;
            navigationCanvas.Children.Add(refreshButton);

            Button closeButton = new Button();
            closeButton.Width = 50;
            closeButton.Height = 50;
            closeButton.Margin = new Thickness(0, 0, 0, 0);
            closeButton.Padding = new Thickness(0, 0, 0, 0);
            closeButton.BorderThickness = new Thickness(0);
            // Kept at the right edge of the current width; for an 800-wide landscape browser the
            // button starts at x = 750.
            Canvas.SetLeft(closeButton, internalWebBrowser.Width - 50);
            Canvas.SetTop(closeButton, 0);

            Image closeImage = new Image();
            closeImage.Width = 50;
            closeImage.Height = 50;
            closeImage.Margin = new Thickness(0, 0, 0, 0);
            closeImage.Stretch = Stretch.None;
            closeImage.Source = new BitmapImage(new Uri(IaAssetsBaseUrl + "ia_close.png", UriKind.Absolute));
            closeButton.Click += new RoutedEventHandler(closeBtn_Click);
            closeButton.Content = closeImage;
            navigationCanvas.Children.Add(closeButton);

            LayoutRoot.Children.Add(navigationCanvas);

            // The index is recorded after adding so the next build can remove this exact canvas.
            mNavigationBarCanvasIndex = LayoutRoot.Children.IndexOf(navigationCanvas);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // This is a return from an external task started by a link. With goBackAgain set, only
            // that flag is cleared, so goBack stays set and the next return pops again.
            if (goBack && NavigationService.CanGoBack)
            {
                if (goBackAgain)
                    goBackAgain = false;
                else
                    goBack = false;
                NavigationService.GoBack();
                return;
            }

            if (isLoaded)
            {
                return;
            }

            try
            {
                isLoaded = true;
                // Only KeyNotFoundException is caught. A missing "isNokia" or "url" key sends
                // control to the interstitial path; if "isNokia" is the one missing, isNokia stays
                // false.
                isNokia = bool.Parse(NavigationContext.QueryString["isNokia"]);
                url = NavigationContext.QueryString["url"];

                // A fresh browser is made here so the handlers below are attached before it is
                // placed in the layout by ConstructInternalBrowserUI.
                internalWebBrowser = new WebBrowser();
                internalWebBrowser.Visibility = Visibility.Visible;
                internalWebBrowser.IsScriptEnabled = true;
                internalWebBrowser.Loaded += new RoutedEventHandler(internalWebBrowser_Loaded);
                internalWebBrowser.ScriptNotify += new EventHandler<NotifyEventArgs>(internalWebBrowser_ScriptNotify);
                internalWebBrowser.Navigating += new EventHandler<NavigatingEventArgs>(internalWebBrowser_Navigating);
                internalWebBrowser.LoadCompleted += new LoadCompletedEventHandler(internalWebBrowser_LoadCompleted);

                // container browser
                ConstructInternalBrowserUI();                

            }
            catch (KeyNotFoundException ex)
            {
                IaDebug.DebugError("Error: " + ex.ToString());

                // This branch is taken when a control already exists. It drops the control and
                // leaves the page.
                if(adControl != null){
                    // Handles the back from IA window - the page should close (hence, calling GoBack)
                    // setting the AdControl to null, it will not load the ad
                    // but will create the WebBrowser element + close button to enable the user to close the window
                    adControl = null;
                    NavigationService.GoBack();
                }else{ 


                    // The control needs to display an interstitial ad (no url was given)
                    sIsInterstitial = true;
                    url = null;
                    adControl = new TorranorAdControl(NavigationContext.QueryString["aid"],
                        TorranorAd.IaAdType.IaAdType_Interstitial, LayoutRoot, 0, NavigationContext.QueryString["distId"],
                        NavigationContext.QueryString["optParams"],
                        null, isNokia, false);
                    // The control's events are forwarded to the shared static triggers because
                    // this page was reached by navigation and holds no caller-provided handlers.
                    adControl.DefaultAdReceived += StaticEventTriggers.DefaultAdReceived;
                    adControl.AdReceived += StaticEventTriggers.AdReceived;
                    adControl.AdFailed += StaticEventTriggers.AdFailed;
                    adControl.AdClicked += StaticEventTriggers.AdClicked;
                    adControl.InitAdControl();
                }
            }
        }

        /// <summary>
        /// Returns true only when the URL has one of the four handled schemes and its task was
        /// shown. Null, other schemes and exceptions give false, and the browser then loads the URL
        /// normally.
        /// </summary>
        private bool OpenExternalApp(string url)
        {
            if (url != null)
            {
                try
                {
                    if (url.StartsWith("tel:"))
                    {
                        // telephone
                        PhoneCallTask telTask = new PhoneCallTask();
                        // Takes everything after the first colon; "tel:5551234" gives "5551234".
                        telTask.PhoneNumber = url.Substring(url.IndexOf(':') + 1);
                        telTask.Show();
                        try
                        {
                            // Phone and SMS leave the page straight away. Failures of GoBack, such
                            // as an empty back stack, are only logged.
                            NavigationService.GoBack();
                        }
                        catch (Exception e)
                        {
                            IaDebug.DebugError("Error: " + e.ToString());
                        }
                        return true;
                    }
                    else if (url.StartsWith("sms:"))
                    {
                        // sms
                        SmsComposeTask smsTask = new SmsComposeTask();
                        // Query parameters are dropped, so "sms:5551234?body=hi" gives recipient
                        // "5551234".
                        smsTask.To = url.Substring(url.IndexOf(':') + 1).Split('?')[0];
                        smsTask.Show();
                        try
                        {
                            NavigationService.GoBack();
                        }
                        catch (Exception e)
                        {
                            IaDebug.DebugError("Error: " + e.ToString());
                        }
                        return true;
                    }
                    else if (url.StartsWith("mailto:"))
                    {
                        // mail
                        EmailComposeTask mailTask = new EmailComposeTask();
                        mailTask.To = url.Substring(url.IndexOf(':') + 1).Split('?')[0];
                        mailTask.Show();
                        // Mail and store tasks do not go back here. Instead goBackAgain, together
                        // with goBack set by the Navigating handler, pops the page when the user
                        // returns.
                        goBackAgain = true;
                        return true;
                    }
                    else if (url.StartsWith("zune:"))
                    {
                        // zune
                        MarketplaceDetailTask marketplaceTask = new MarketplaceDetailTask();
                        // Takes the text after the first '='. If there is no '=', IndexOf gives -1
                        // and the whole URL is used.
                        marketplaceTask.ContentIdentifier = url.Substring(url.IndexOf('=') + 1);
                        marketplaceTask.Show();
                        goBackAgain = true;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("TorranorAd: Error: " + ex.ToString());
                    return false;
                }
            }
            return false;
        }

        private void internalWebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            // Navigation waits for Loaded because the browser must be in the visual tree first.
            internalWebBrowser.Navigate(new Uri(url, UriKind.Absolute));
        }

        private void internalWebBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            // Cancels in-browser loading of URLs handed to a phone task. goBack is set afterwards
            // in every case, so any navigation arms the pop-on-return behaviour.
            if (OpenExternalApp(e.Uri.ToString()))
            {
                e.Cancel = true;
            }
            goBack = true;
        }

        private void internalWebBrowser_ScriptNotify(object sender, NotifyEventArgs e)
        {
            // The injected script sends the clicked link's href here through
            // window.external.notify. The result is ignored because there is no navigation to
            // cancel.
            OpenExternalApp(e.Value);
        }

        private void internalWebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Deferred through the dispatcher, and script errors are swallowed so a page that
            // rejects the injection still displays.
            Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    // Wraps each anchor with one of the four handled schemes. Its onclick notifies
                    // the host with the href, runs any earlier onclick, and returns false so the
                    // browser does not follow the link itself.
                    internalWebBrowser.InvokeScript("eval", "function attachHrefHandler(hrefObj) " +
                    "{" +
                    "   if ((hrefObj.href.substring(0,4) == 'tel:') ||"+
                    "\t\t(hrefObj.href.substring(0,4) == 'sms:') ||"+
                    "\t\t(hrefObj.href.substring(0,7) == 'mailto:') ||"+
                    "\t\t(hrefObj.href.substring(0,5) == 'zune:'))"+
                    " {"+
                    "\t\tvar oldOnClick = hrefObj.onclick;"+
                    "\t\threfObj.onclick=function(){"+
                    "\t\t\twindow.external.notify(hrefObj.href);"+
                    "\t\t\tif (oldOnClick)"+
                    "\t\t\t\toldOnClick.apply();"+
                    "\t\t\treturn false;"+
                    "\t\t}"+
                    "   }" +
                    "}" +
                    "var linksArray = document.getElementsByTagName('a');" +
                    "for(var i = 0 ; i < linksArray.length ; i++)" +
                    "{" +
                    "\tvar currentLink = linksArray[i];" +
                    "\tattachHrefHandler(currentLink);" +
                    "}"
                    );
                }
                catch
{
                }
            });
        }

        #region internal browswer's navbar buttons handling
        private void backBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The navigation bar buttons work through page script history. If the script call
                // fails, for example before a page has loaded, nothing happens.
                internalWebBrowser.InvokeScript("eval", "history.go(-1)");
            }
            catch { }
        }

        private void forwardBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                internalWebBrowser.InvokeScript("eval", "history.go(1)");
            }
            catch { }
        }

        private void refreshBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // history.go() with no argument reloads the current page.
                internalWebBrowser.InvokeScript("eval", "history.go()");
            }
            catch { }
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // For a URL page goBack is cleared so the page is left only once. For an interstitial
            // the shared static flag is reset so the next instance starts as a non-interstitial.
            if (!sIsInterstitial)
            {
                // a user-url, and not an interstitial
                // the external url is open in an external window, so no need to navigate back
                goBack = false;
            }
            else
            {
                // an interstitial
                sIsInterstitial = false;
            }
            this.NavigationService.GoBack();
        }
        #endregion

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // With no URL, as in interstitial mode, the hardware back key is blocked, but the
            // flags below are still updated.
            if (url == null)
                e.Cancel = true;

            if (!sIsInterstitial)
            {
                // a user-url, and not an interstitial
                // the external url is open in an external window, so no need to navigate back
                goBack = false;
            }
            else
            {
                // an interstitial
                sIsInterstitial = false;
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // goBack survives only when leaving to an external task or to another instance of this
            // page. Any other departure clears it so later visits are not popped automatically.
            if (!e.Uri.ToString().StartsWith("app://external/") && !e.Uri.ToString().Contains("TorranorFullScreenPage"))
            {
                goBack = false;
            }
            base.OnNavigatedFrom(e);
        }
    }
}
