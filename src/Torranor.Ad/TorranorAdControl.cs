/*
 * Shows a server-supplied ad inside a WebBrowser placed in a host Grid, either as a banner or text
 * strip or as a full-screen interstitial, and reloads it on a timer. InitAdControl builds the
 * request URL and adds the browser. When the browser first loads, it navigates to a probe page
 * whose script reports navigator.userAgent through ScriptNotify, and that report starts CPD. CPD
 * reuses cid and cuid from isolated storage or POSTs to createClient to obtain them, then
 * CPDContinue calls RequestAd, whose downloaded HTML is wrapped and shown in the browser.
 * LoadCompleted then queries page scripts for size and status and either raises AdReceived or
 * DefaultAdReceived or goes through HandleAdFailed; each HTTP call is guarded by a DispatcherTimer
 * timeout, and a second timer drives reloads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

using System.Threading; 

using Microsoft.Phone.Info;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

using System.Windows;

using System.Net;
using System.Security.Cryptography;

using System.Text;

using System.IO;

using System.Linq;

using System.Windows.Media;
using System.IO.IsolatedStorage;

using System.Windows.Controls;


using System.Xml;

using System.Text.RegularExpressions;

using Microsoft.Phone.Net.NetworkInformation;


namespace Torranor.Ad
{
    // Torranor Ad Control
    class TorranorAdControl
    {
        public delegate void IaAdReceived();
        /// <summary>
        /// Raised from iaWebBrowser_LoadCompleted when the page's GetIaError script returns "OK" or
        /// "Unknown App Id".
        /// </summary>
        public event IaAdReceived AdReceived;

        public delegate void IaDefaultAdReceived();
        /// <summary>
        /// Raised from iaWebBrowser_LoadCompleted when GetIaError returns "House Ad" or "Unknown
        /// AppID".
        /// </summary>
        public event IaDefaultAdReceived DefaultAdReceived;

        public delegate void IaAdFailed();
        /// <summary>
        /// Raised from HandleAdFailed, synchronously, on whatever thread reported the failure,
        /// before the UI cleanup is queued.
        /// </summary>
        public event IaAdFailed AdFailed;

        public delegate void IaAdClicked();
        /// <summary>
        /// Raised from iaWebBrowser_Navigating before the clicked URL is opened in the full-screen
        /// page.
        /// </summary>
        public event IaAdClicked AdClicked;

        /// <summary>
        /// Indexes into the two-element array returned by getScreenDimensions: width at 0, height
        /// at 1.
        /// </summary>
        const int SCREEN_DIMS_WIDTH_INDEX = 0;
        const int SCREEN_DIMS_HEIGHT_INDEX = 1;

        /// <summary>
        /// Sent as the f query parameter by SetBaseRequest: this value for text ads, the next one
        /// for every other ad type.
        /// </summary>
        const int MEDIA_TYPE_TEXT = 2;
        const int MEDIA_TYPE_NOT_TEXT = 20;

        /// <summary>
        /// Plain holder that pairs an HttpWebRequest with its HttpWebResponse through two
        /// read-write properties.
        /// </summary>
        public class WebRequestUpdateState
        {
            private HttpWebRequest webRequest;
            private HttpWebResponse webResponse;
            public HttpWebRequest AsyncWebRequest
            {
                get { return webRequest; }
                set { webRequest = value; }
            }
            public HttpWebResponse AsyncWebResponse
            {
                get { return webResponse; }
                set { webResponse = value; }
            }
        }



        /// <summary>
        /// Host grid supplied by the caller. The WebBrowser is added to its children, AlignAd sets
        /// its alignment, and LoadCompleted sets its size.
        /// </summary>
        private Grid iaRoot;
        /// <summary>
        /// Created in InitAdControl, so it is null until that call; most handlers below dereference
        /// it.
        /// </summary>
        private WebBrowser iaWebBrowser;

        /// <summary>
        /// Reload timer. It stays null for interstitials, so the lifecycle and response handlers
        /// check for null before using it.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Per-request watchdog. RequestAd and CreateClient each replace it with a fresh timer, and
        /// whichever runs first, the completion handler or the tick, stops it.
        /// </summary>
        private DispatcherTimer timeout;
        /// <summary>
        /// Chooses the endpoint, the media type, the sizing, and whether a reload timer exists; the
        /// interstitial type changes behavior throughout.
        /// </summary>
        TorranorAd.IaAdType adType;
        /// <summary>
        /// Last orientation reported by the frame. It stays PageOrientation.None until the first
        /// change; while it is None, getScreenDimensions reads the orientation from the current
        /// page.
        /// </summary>
        private PageOrientation mPageOrientation;

        /// <summary>
        /// Replaced by each RequestAd or CreateClient call, so a timeout tick cancels only the most
        /// recent request.
        /// </summary>
        private WebClient webClient;

        /// <summary>
        /// Raw parameters are kept for SetAdSizeAndAlignment; optionalParamsStr is the
        /// already-validated query fragment appended to the base URL.
        /// </summary>
        private Dictionary<TorranorAd.IaOptionalParams, string> optionalParams;
        private string optionalParamsStr;

        // consts

        private int webTimeout = 8000;
        /// <summary>
        /// SetVersion concatenates these pieces; see the worked example there.
        /// </summary>
        string SERVER_VERSION = "2.0.1";
        string SDK_VERSION = "-1.1.3.7";
        string nokiaVersion = "-N";
        string windowsVersion = "-WP";
        /// <summary>
        /// Base for both the ad request endpoints and the createClient action.
        /// </summary>
        string simpleM2MUrlBase = "http://wv.adserver.example/simpleM2M/";

        // optional params
        int optionalWidth = -1;
        int optionalHeight = -1;
        /// <summary>
        /// requiredWidth and requiredHeight stay -1 unless SetAdSizeAndAlignment accepts a positive
        /// value. LoadCompleted reads them back, and -1 fails its &gt; 0 checks, leaving the
        /// browser size alone.
        /// </summary>
        int requiredWidth = -1;
        int requiredHeight = -1;

        // typical params
        private string distributionId;
        /// <summary>
        /// Request URL without the per-request cid, cuid and t parameters. It is built once by
        /// SetBaseRequest, so network type, screen size and optional parameters reflect the moment
        /// InitAdControl ran.
        /// </summary>
        private string iaBaseRequest;

        /// <summary>
        /// Set by SetBaseRequest from the ad type.
        /// </summary>
        int mediaType = -1;
        /// <summary>
        /// Loaded from isolated storage or from the createClient reply. cid and cuid are appended
        /// to requests only once they are non-null.
        /// </summary>
        string cid;
        string cuid;

        string dsha;    // device id converted to sha1   

        string dmd;     // device id converted to md5


        /// <summary>
        /// Application id given to the constructor. It is sent as aid in ad requests and as cn in
        /// the createClient body.
        /// </summary>
        string aid;
        string adAlignment;
        /// <summary>
        /// Filled from the probe page's notify message before CPD runs, and sent as the User-Agent
        /// header on both the ad request and the createClient request.
        /// </summary>
        string userAgent;

        /// <summary>
        /// Seconds requested by the caller; SetTimer clamps this value, see the cases there.
        /// </summary>
        private int reloadTime;

        private bool isNokia = false;
        /// <summary>
        /// isFirst is true until the probe page finishes loading, isLoaded tracks whether the
        /// browser is in the visual tree, and isClicked is set once a click navigation starts.
        /// </summary>
        private bool isFirst;
        private bool isLoaded;
        private bool isClicked;

        /// <summary>
        /// Limits the createClient round to one retry. Every assignment below sets it to true, so
        /// after the first round any failure goes straight to CPDContinue.
        /// </summary>
        private bool CreateClientRequestSent = false;
        /// <summary>
        /// When true, later Loaded events of the browser do not trigger ReloadAd.
        /// </summary>
        private bool isXaml = false;

        /// <summary>
        /// Last wrapped ad HTML. It is assigned on every non-empty download, even when the browser
        /// is not loaded and nothing is navigated.
        /// </summary>
        private string source;
        /// <summary>
        /// Built by SetVersion and sent as v in both kinds of request.
        /// </summary>
        private string version;

        /// <summary>
        /// Builds the optional query fragment from the dictionary itself; the same dictionary is
        /// still kept for the size and alignment settings.
        /// </summary>
        public TorranorAdControl(string appId, TorranorAd.IaAdType adType, Grid rootGrid, int reloadTime, string distIdStr, Dictionary<TorranorAd.IaOptionalParams, string> optionalParams, bool isNokia, bool isXaml)
        {
            InitParams(appId, adType, rootGrid, reloadTime, distIdStr, GetOptionalParamsStr(optionalParams), optionalParams, isNokia, isXaml);
        }

        /// <summary>
        /// Takes a query fragment built elsewhere, for example by the public GetOptionalParamsStr,
        /// and appends it unchanged to the base URL.
        /// </summary>
        public TorranorAdControl(string appId, TorranorAd.IaAdType adType, Grid rootGrid, int reloadTime, string distIdStr, string optionalParamsStr, Dictionary<TorranorAd.IaOptionalParams, string> optionalParams, bool isNokia, bool isXaml)
        {
            InitParams(appId, adType, rootGrid, reloadTime, distIdStr, optionalParamsStr, optionalParams, isNokia, isXaml);
        }

        /// <summary>
        /// Only stores settings and subscribes to lifecycle events; no browser, timer or URL exists
        /// until InitAdControl runs. The cast of RootVisual requires the app root to be a
        /// PhoneApplicationFrame and throws InvalidCastException otherwise.
        /// </summary>
        private void InitParams(string appId, TorranorAd.IaAdType adType, Grid rootGrid, int reloadTime, string distIdStr, string optionalParamsStr, Dictionary<TorranorAd.IaOptionalParams, string> optionalParams, bool isNokia, bool isXaml)
        {
            aid = appId;
            this.adType = adType;
            iaRoot = rootGrid;
            this.optionalParams = optionalParams;
            this.optionalParamsStr = optionalParamsStr;
            this.reloadTime = reloadTime;
            this.distributionId = distIdStr;
            this.isNokia = isNokia;
            this.isXaml = isXaml;
            // Unloading the host grid detaches the app-wide handlers again; see iaRoot_Unloaded.
            iaRoot.Unloaded += iaRoot_Unloaded;
            PhoneApplicationService.Current.Deactivated += new EventHandler<DeactivatedEventArgs>(App_Deactivated);
            PhoneApplicationService.Current.Activated += new EventHandler<ActivatedEventArgs>(App_Activated);
            ((PhoneApplicationFrame)Application.Current.RootVisual).OrientationChanged += new EventHandler<OrientationChangedEventArgs>(currentPage_OrientationChanged);
        }

        /// <summary>
        /// Must follow the constructor. SetVersion fills version before SetBaseRequest appends it
        /// to the URL.
        /// </summary>
        public void InitAdControl()
        {
            SetVersion();
            SetAdSizeAndAlignment();
            SetBaseRequest(distributionId, optionalParamsStr);

            // Only configures the reload timer and does not start it; it first starts after a
            // download completes, after a failure is handled, or on App_Activated.
            SetTimer(reloadTime);
            iaWebBrowser = GetWebBrowser();
            // Adding the browser to the tree raises its Loaded event, which starts the user-agent
            // probe and then CPD.
            iaRoot.Children.Add(iaWebBrowser);
        }

        /// <summary>
        /// Interstitials skip all of this, so their alignment and size fields keep their defaults,
        /// and a null adAlignment makes AlignAd do nothing. For the other types, each size value
        /// must convert to a positive Int32: "320" gives 320, "0" or "-5" only logs a message, and
        /// "abc" throws a FormatException that is caught and logged.
        /// </summary>
        private void SetAdSizeAndAlignment()
        {
            if (!adType.Equals(TorranorAd.IaAdType.IaAdType_Interstitial))
            {
                // optional params check
                string optionalParam;


                // alignment
                if (optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_Ad_Alignment, out optionalParam))
                {
                    // Stored as given; AlignAd later matches it against fixed names and ignores
                    // anything else.
                    adAlignment = optionalParam;
                }

                // Optional width
                int tempWidth;
                if (optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_OptionalAdWidth, out optionalParam))
                {
                    try
                    {

                        tempWidth = Convert.ToInt32(optionalParam);
                        if (tempWidth > 0)
                            optionalWidth = tempWidth;
                        else
                            System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter optional width is in invalid format, will not add it to the request");

                    }
                    catch
                    {
                        System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter optional width is in invalid format, will not add it to the request");
                    }
                }

                // Optional height
                int tempHeight;
                if (optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_OptionalAdHeight, out optionalParam))
                {
                    try
                    {
                        tempHeight = Convert.ToInt32(optionalParam);
                        if (tempHeight > 0)
                            optionalHeight = tempHeight;
                        else
                            System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter optional height is in invalid format, will not add it to the request");

                    }
                    catch
                    {
                        System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter optional height is in invalid format, will not add it to the request");
                    }
                }

                // Required width
                int requiredWidth;
                // This local hides the field of the same name, so the accepted value is stored
                // through this.
                if (optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_RequiredAdWidth, out optionalParam))
                {
                    try
                    {
                        requiredWidth = Convert.ToInt32(optionalParam);
                        if (requiredWidth > 0)
                            this.requiredWidth = requiredWidth;
                        else
                            System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter required width is in invalid format, will not add it to the request");

                    }
                    catch
                    {
                        System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter required width is in invalid format, will not add it to the request");
                    }
                }


                // Required height
                if (optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_RequiredAdHeight, out optionalParam))
                {
                    try
                    {
                        int requiredHeight = Convert.ToInt32(optionalParam);
                        if (requiredHeight > 0)
                            this.requiredHeight = requiredHeight;
                        else
                            System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter required height is in invalid format, will not add it to the request");

                    }
                    catch
                    {
                        System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter required height is in invalid format, will not add it to the request");
                    }
                }

            }
        }

        /// <summary>
        /// Banner and text ads get a timer clamped to 30 to 300 seconds. For example, 10 gives 30
        /// s, 45 gives 45 s and 500 gives 300 s; 0 gives 300 s, and any negative value gives 60 s.
        /// </summary>
        private void SetTimer(int reloadTime)
        {
            if (adType.Equals(TorranorAd.IaAdType.IaAdType_Interstitial))
                timer = null;
            else
            {
                timer = new DispatcherTimer();
                if (reloadTime > 0)
                {
                    if (reloadTime < 30)
                    {
                        timer.Interval = TimeSpan.FromSeconds(30);
                    }
                    else if (reloadTime > 300)
                    {
                        timer.Interval = TimeSpan.FromSeconds(300);
                    }
                    else
                    {
                        timer.Interval = TimeSpan.FromSeconds(reloadTime);
                    }
                }
                else if (reloadTime == 0)
                {
                    timer.Interval = TimeSpan.FromSeconds(300);
                }
                else
                {
                    timer.Interval = TimeSpan.FromSeconds(60);
                }

                // The Tick handler is attached once here; starting and stopping happen elsewhere.
                timer.Tick += new EventHandler(OnTimerTick);
            }
        }

        /// <summary>
        /// Creates the collapsed browser and hooks its events; it stays collapsed until an ad load
        /// or a script notify makes it visible.
        /// </summary>
        private WebBrowser GetWebBrowser()
        {
            WebBrowser iaWebB = new WebBrowser();

            iaWebB.Visibility = Visibility.Collapsed;

            iaWebB.IsScriptEnabled = true;

            iaWebB.Loaded += new RoutedEventHandler(iaWebBrowser_Loaded);
            iaWebB.Navigating += new EventHandler<NavigatingEventArgs>(iaWebBrowser_Navigating);
            iaWebB.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(iaWebBrowser_LoadCompleted);
            iaWebB.ScriptNotify += new EventHandler<NotifyEventArgs>(iaWebBrowser_ScriptNotify);
            iaWebB.Unloaded += new RoutedEventHandler(iaWebBrowser_Unloaded);
            iaWebB.MouseMove += iaWebBrowser_MouseMove;

            // Touch.FrameReported is application-wide, so this handler sees touches anywhere in
            // the app, not only on the ad. iaRoot_Unloaded and iaRoot_Loaded remove and re-add it.
            System.Windows.Input.Touch.FrameReported += new System.Windows.Input.TouchFrameEventHandler(Touch_FrameReported);


            // With isFirst reset here, the next LoadCompleted is treated as the probe page and
            // skipped.
            isLoaded = false;
            isFirst = true;
            isClicked = false;

            if (!adType.Equals(TorranorAd.IaAdType.IaAdType_Interstitial))
            {
                iaWebB.Margin = new System.Windows.Thickness(0, 0, 0, 0);

                // Starting banner size; LoadCompleted replaces it with the required size or with
                // the size reported by the ad page.
                iaWebB.Width = 480;
                iaWebB.Height = 80;

                iaWebB.MaxHeight = 800;
                iaWebB.MaxWidth = 800;
            }


            return iaWebB;
        }

        private void SetVersion()
        {
            version = SERVER_VERSION;

            if (isNokia)
                version += nokiaVersion;

            version += windowsVersion;

            string osVersion = Environment.OSVersion.Version.ToString();
            version += osVersion.Substring(0, osVersion.IndexOf('.', 2));

            version += SDK_VERSION;
        }

        /// <summary>
        /// Only records the orientation; the browser is not resized until
        /// changeOrientationFromInterstitial is called.
        /// </summary>
        private void currentPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            mPageOrientation = e.Orientation;
        }

        /// <summary>
        /// Resizes the browser to the full screen in the orientation last recorded by
        /// currentPage_OrientationChanged, or in the current page's orientation if none was
        /// recorded yet.
        /// </summary>
        public void changeOrientationFromInterstitial()
        {
            double[] screenDims = getScreenDimensions();
            iaWebBrowser.Width = screenDims[SCREEN_DIMS_WIDTH_INDEX];
            iaWebBrowser.Height = screenDims[SCREEN_DIMS_HEIGHT_INDEX];
        }

        /// <summary>
        /// Restarts the reload countdown when the app returns, beginning a full interval.
        /// </summary>
        private void App_Activated(object sender, ActivatedEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("TorranorAd: App Running in background");
            if (timer != null)
                timer.Start();
        }

        /// <summary>
        /// Stops reloads while the app is deactivated.
        /// </summary>
        private void App_Deactivated(object sender, DeactivatedEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("TorranorAd: App Deactivated");
            if (timer != null)
                timer.Stop();
        }

        /// <summary>
        /// Any pointer movement over the browser disables it, so the rest of that gesture is not
        /// delivered to the page. Touch_FrameReported re-enables it on the next touch-up.
        /// </summary>
        void iaWebBrowser_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            iaWebBrowser.IsEnabled = false;
        }


        /// <summary>
        /// Runs for every touch frame in the app. Exceptions from GetPrimaryTouchPoint or from the
        /// browser access are swallowed, so they do not propagate into the host page's input
        /// handling.
        /// </summary>
        void Touch_FrameReported(object sender, System.Windows.Input.TouchFrameEventArgs e)
        {
            try
            {
                if (e.GetPrimaryTouchPoint(Application.Current.RootVisual).Action == System.Windows.Input.TouchAction.Up)
                {
                    if (!iaWebBrowser.IsEnabled)
                    {
                        iaWebBrowser.IsEnabled = true;
                    }
                }
            }
            catch
            {
                // do nothing
            }
        }

        void iaRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            // The timer is not restarted when the grid loads again. It restarts on App_Activated,
            // on a completed download, in HandleAdFailed, or in ReloadAd.
            if (timer != null)
                timer.Stop();

            // off the page, nothing app-wide holds the control; taken up again if it comes back
            PhoneApplicationService.Current.Deactivated -= App_Deactivated;
            PhoneApplicationService.Current.Activated -= App_Activated;
            ((PhoneApplicationFrame)Application.Current.RootVisual).OrientationChanged -= currentPage_OrientationChanged;
            System.Windows.Input.Touch.FrameReported -= Touch_FrameReported;
            iaRoot.Loaded += iaRoot_Loaded;
        }

        /// <summary>
        /// Removes itself first, so repeated unload and load cycles do not stack handlers, then
        /// reattaches what iaRoot_Unloaded detached.
        /// </summary>
        void iaRoot_Loaded(object sender, RoutedEventArgs e)
        {
            iaRoot.Loaded -= iaRoot_Loaded;
            PhoneApplicationService.Current.Deactivated += App_Deactivated;
            PhoneApplicationService.Current.Activated += App_Activated;
            ((PhoneApplicationFrame)Application.Current.RootVisual).OrientationChanged += currentPage_OrientationChanged;
            System.Windows.Input.Touch.FrameReported += Touch_FrameReported;
        }

        /// <summary>
        /// Assembles the URL in this order: the endpoint chosen by ad type, then aid, v, f and po,
        /// then nt when the network type is recognized, w and h when the root has a size, and
        /// finally the optional fragment. cid, cuid and t are added per request by GetRequestUrl.
        /// </summary>
        private void SetBaseRequest(string distIdStr, string optionalParamsStr)
        {
            iaBaseRequest = simpleM2MUrlBase;

            if (adType.Equals(TorranorAd.IaAdType.IaAdType_Interstitial))
                iaBaseRequest += "clientRequestWVFullScreenTouch?";
            else if (adType.Equals(TorranorAd.IaAdType.IaAdType_Text))
                iaBaseRequest += "clientRequestWVTextOnly?";
            else
                iaBaseRequest += "clientRequestWVBannerOnly?";

            iaBaseRequest += "aid=" + aid;

            iaBaseRequest += "&v=" + version;

            if (adType.Equals(TorranorAd.IaAdType.IaAdType_Text))
            {
                mediaType = MEDIA_TYPE_TEXT;
            }
            else
            {
                mediaType = MEDIA_TYPE_NOT_TEXT;
            }

            iaBaseRequest += "&f=" + mediaType;

            iaBaseRequest += "&po=" + distIdStr;

            string networkType = "";
            networkType = NetworkInterface.NetworkInterfaceType.ToString();

            // Network type names are matched loosely. A name containing "mob" is reported as 3G
            // and one containing "wi" as WIFI; any other, such as Ethernet or None, adds no nt
            // parameter.
            if (networkType.ToLower().Contains("mob"))
                iaBaseRequest += "&nt=3G";
            else if (networkType.ToLower().Contains("wi"))
                iaBaseRequest += "&nt=WIFI";


            // Starts empty, so a missing DeviceUniqueId skips hashing and leaves dsha and dmd
            // null, which keeps them out of the createClient body.
            byte[] deviceID = new byte[0];
            object id;
            if (DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out id))
                deviceID = (byte[])id;


            if (deviceID != null && deviceID.Length > 0)
            {
                SHA1Managed shaM = new SHA1Managed();
                byte[] shaResult = shaM.ComputeHash(deviceID);

                // BitConverter gives "AB-CD-..."; removing the dashes yields plain uppercase hex,
                // 40 characters for the 20-byte SHA-1 digest.
                dsha = BitConverter.ToString(shaResult).Replace("-", "");


                // The digest from MD5.MD5Managed gets the same dash-free hex encoding.
                MD5.MD5Managed md5 = new MD5.MD5Managed();
                byte[] md5Result = md5.ComputeHash(deviceID);

                dmd = BitConverter.ToString(md5Result).Replace("-", "");
            }

            // Width and height are swapped for landscape by the helpers below, then floored to
            // whole pixels; for example, a width of 480.6 becomes 480.
            if (Application.Current != null && Application.Current.RootVisual != null && Application.Current.RootVisual.RenderSize!=null)
            {
                if (Application.Current.RootVisual.RenderSize.Width > 0)
                    iaBaseRequest += "&w=" + System.Convert.ToInt32(Math.Floor(GetCurrentDeviceWidth()));

                if (Application.Current.RootVisual.RenderSize.Height > 0)
                    iaBaseRequest += "&h=" + System.Convert.ToInt32(Math.Floor(GetCurrentDeviceHeight()));
            }

            iaBaseRequest += optionalParamsStr;
        }

        /// <summary>
        /// The root's RenderSize is treated as portrait dimensions, so in any landscape orientation
        /// its width is returned as the height. For example, a 480x800 root gives 480 in landscape
        /// and 800 in portrait.
        /// </summary>
        double GetCurrentDeviceHeight()
        {
            PhoneApplicationFrame pf = (PhoneApplicationFrame)Application.Current.RootVisual;

            if (pf.Orientation == PageOrientation.Landscape || pf.Orientation == PageOrientation.LandscapeLeft || pf.Orientation == PageOrientation.LandscapeRight)
            {
                return Application.Current.RootVisual.RenderSize.Width;
            }
            else
            {
                return Application.Current.RootVisual.RenderSize.Height;
            }
        }

        /// <summary>
        /// Mirror of GetCurrentDeviceHeight: in landscape the root's height is returned as the
        /// width, for example 800 for a 480x800 root.
        /// </summary>
        double GetCurrentDeviceWidth()
        {
            PhoneApplicationFrame pf = (PhoneApplicationFrame)Application.Current.RootVisual;

            if (pf.Orientation == PageOrientation.Landscape || pf.Orientation == PageOrientation.LandscapeLeft || pf.Orientation == PageOrientation.LandscapeRight)
            {
                return Application.Current.RootVisual.RenderSize.Height;
            }
            else
            {
                return Application.Current.RootVisual.RenderSize.Width;
            }
        }

        /// <summary>
        /// Encodes each byte as two uppercase hex digits, high nibble first; for example, bytes
        /// 0x0F and 0xA0 give "0FA0". An empty array gives an empty string.
        /// </summary>
        public static string bytesToHex(byte[] b)
        {
            char[] hexDigit = {'0', '1', '2', '3', '4', '5', '6', '7',
                                '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};

            StringBuilder buffer = new StringBuilder();
            foreach (byte bit in b)
            {
                // The shift and mask pick the high four bits; the next line takes the low four.
                buffer.Append(hexDigit[(bit >> 4) & 0x0F]);
                buffer.Append(hexDigit[bit & 0x0F]);
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Appends cid and cuid only when known, then the current UTC tick count as t, so each
        /// request URL differs even when all other parameters are identical.
        /// </summary>
        private string GetRequestUrl()
        {
            string retUrl = iaBaseRequest;

            if (cid != null)
            {
                retUrl = retUrl + "&cid=" + cid;
            }
            if (cuid != null)
            {
                retUrl = retUrl + "&cuid=" + cuid;
            }

            // time stamp
            retUrl += "&t=" + DateTimeOffset.Now.UtcTicks.ToString();

            IaDebug.DebugError("Requesting Ad: " + retUrl);

            return retUrl;
        }



        /// <summary>
        /// Starts the download together with its watchdog. Whichever of webClient_StringCompleted
        /// and webTimeout_tick runs first does the follow-up work, because a cancelled completion
        /// returns immediately.
        /// </summary>
        private void RequestAd()
        {
            try
            {

                // A new WebClient for each request. The field is overwritten, so a later timeout
                // cancels only this latest client.
                webClient = new WebClient();
                webClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(webClient_StringCompleted);
                webClient.Headers["User-Agent"] = userAgent;




                // The watchdog is started before the download, so a request that never completes
                // still fails after webTimeout milliseconds, 8 seconds by default.
                timeout = new DispatcherTimer();

                timeout.Interval = TimeSpan.FromMilliseconds(webTimeout);
                timeout.Tick += new EventHandler(webTimeout_tick);
                timeout.Start();

                webClient.DownloadStringAsync(new Uri(GetRequestUrl()));

            }
            catch (Exception e)
            {
                IaDebug.DebugError("Error: " + e.ToString());
            }
        }

        /// <summary>
        /// Watchdog for CreateClient. It cancels the POST and, like a failed upload, either retries
        /// CPD once or moves on to the ad request with whatever cid and cuid are already known.
        /// </summary>
        private void webTimeout_CPD_tick(object sender, EventArgs e)
        {
            timeout.Stop();

            try
            {
                webClient.CancelAsync();
                if (!CreateClientRequestSent)
                {
                    CreateClientRequestSent = true;
                    CPD(); // let's try to perform CPD one more time
                }
                else
                {
                    CreateClientRequestSent = true;
                    CPDContinue();
                }
            }
            catch (Exception e1)
            {
                IaDebug.DebugError("Error: " + e1.ToString());
            }
        }




        /// <summary>
        /// Wraps a non-empty response body in a minimal HTML document and shows it if the browser
        /// is in the tree; LoadCompleted then inspects the page. An empty body neither shows
        /// anything nor starts the reload timer, and only transport or server errors reach
        /// HandleAdFailed.
        /// </summary>
        private void webClient_StringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Cancelled)
                return; // cancelled by the timeout tick, which has handled it

            timeout.Stop();

            if (!e.Cancelled && e.Error == null)
            {
                if (e.Result.Length > 0)
                {
                    source = "<!DOCTYPE html>" +
                        "<html><head></head>" +
                        "<body id=\"iaBody\">" +
                        e.Result +
                        "</body>" +
                        "</html>";


                    // Every occurrence of the text is removed, wherever it appears in the markup,
                    // not only inside a viewport tag.
                    source = source.Replace("width=device-width", ""); // physical device width not needed

                    // While the browser is unloaded, the ad is not displayed. The next Loaded
                    // event issues a new request through ReloadAd instead, unless isXaml is set.
                    if (isLoaded)
                    {
                        iaWebBrowser.NavigateToString(source);
                    }


                    // The reload countdown starts only after a successful, non-empty download.
                    if (timer != null)
                        timer.Start();
                }
            }
            else
                HandleAdFailed("Ad Failed: Server / web error");
        }






        /// <summary>
        /// Fires webTimeout milliseconds after RequestAd. The cancel makes the pending completion
        /// return early, so the failure is reported only here.
        /// </summary>
        private void webTimeout_tick(object sender, EventArgs e)
        {
            timeout.Stop();

            try
            {
                webClient.CancelAsync();

                HandleAdFailed("Ad Failed: timeout exceeded");
            }
            catch (Exception e1)
            {
                IaDebug.DebugError("Error: " + e1.ToString());
            }
        }

        /// <summary>
        /// Raises AdFailed on the calling thread, then queues UI work on the dispatcher: the timer
        /// is restarted for a full interval and banners are collapsed. An interstitial also
        /// navigates back, leaving the page it was shown on. GoBack errors, such as an empty back
        /// stack, are caught and logged.
        /// </summary>
        void HandleAdFailed(string error)
        {
            IaDebug.DebugError(error);

            if (AdFailed != null)
                AdFailed();

            try
            {
                Dispatcher dispatcher = Deployment.Current.Dispatcher;
                Action guiAction = () =>
                {
                    if (timer != null)
                    {
                        // Stop before Start, so a running timer also begins a fresh interval.
                        if (timer.IsEnabled)
                            timer.Stop();

                        timer.Start();
                    }
                    if (!adType.Equals(TorranorAd.IaAdType.IaAdType_Interstitial))
                    {
                        iaWebBrowser.Visibility = Visibility.Collapsed;
                    }
                };
                dispatcher.BeginInvoke(guiAction);

            }
            catch (Exception e)
            {
                IaDebug.DebugError("Error: " + e.ToString());
            }

            if (adType.Equals(TorranorAd.IaAdType.IaAdType_Interstitial))
            {
                // The page being left is whatever page the frame currently shows.
                PhoneApplicationPage currentPage = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage;
                try
                {
                    currentPage.NavigationService.GoBack();
                }
                catch (Exception e)
                {
                    IaDebug.DebugError("Error: " + e.ToString());
                }
            }
        }


        /// <summary>
        /// Decides whether createClient is needed: a missing cuid.txt, or one last written more
        /// than 24 hours ago, triggers it; otherwise the stored cuid is used directly. Example: for
        /// a file written 25 hours ago, the write time plus 24 h is earlier than now, so fetchCuid
        /// becomes true, yet the stored cuid is kept and sent in the POST. Read errors are
        /// swallowed and leave fetchCuid false.
        /// </summary>
        void CPD() // Client Parameters Discovery
        {
            bool fetchCuid = false;
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            string filename = "cuid.txt";
            if (store.FileExists(filename))
            {
                using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream(filename, System.IO.FileMode.Open, store))
                {
                    try
                    {
                        // Create enough space in our byte array.
                        long Length = fs.Length;
                        byte[] buffer = new byte[Length];

                        // Read and close the file.
                        fs.Read(buffer, 0, (int)Length);


                        // The whole file is decoded as UTF-8 without trimming, so the file holds
                        // exactly the value that WriteThread wrote.
                        cuid = Encoding.UTF8.GetString(buffer, 0, (int)Length);

                        DateTimeOffset storedDateTime = store.GetLastWriteTime(filename);

                        DateTimeOffset currentDateTime = DateTime.Now;


                        // CompareTo is negative when the write time plus 24 hours is still before
                        // now.
                        if (storedDateTime.AddHours(24).CompareTo(currentDateTime) < 0)
                            fetchCuid = true;
                    }
                    catch { }
                }
            }
            else
                fetchCuid = true;

            // cid has no expiry check; any stored value is used.
            string storedCid = ReadFromLocalFile("cid.txt");
            if (storedCid != null)
            {
                cid = storedCid;
            }

            if (fetchCuid)
                CreateClient();
            else
            {
                // Sets the flag as if createClient had already run, so any later createClient
                // failure does not retry.
                CreateClientRequestSent = true;
                CPDContinue();
            }
        }


        /// <summary>
        /// Returns the file's whole content decoded as UTF-8, or null when the file is missing or
        /// reading it throws.
        /// </summary>
        private string ReadFromLocalFile(string filename)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.FileExists(filename))
            {
                using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream(filename, System.IO.FileMode.Open, store))
                {
                    try
                    {
                        // Create enough space in our byte array.
                        long Length = fs.Length;
                        byte[] buffer = new byte[Length];

                        // Read and close the file.
                        fs.Read(buffer, 0, (int)Length);

                        return Encoding.UTF8.GetString(buffer, 0, (int)Length);
                    }
                    catch { }
                }
            }
            return null;
        }

        /// <summary>
        /// POSTs a form body with cn and v, plus whichever of cid, cuid, dsha and dmd are known;
        /// with only a cuid and a dsha, the body is
        /// "cn=&lt;aid&gt;&amp;v=&lt;version&gt;&amp;cuid=...&amp;dsha=...". The reply goes to
        /// webClient_UploadStringCompleted, guarded by webTimeout_CPD_tick.
        /// </summary>
        void CreateClient()
        {
            string url = simpleM2MUrlBase + "actions/createClient";

            string postData = "cn=" + aid + "&v=" + version;


            if (cid != null)
            {
                postData = postData + "&cid=" + cid;
            }
            if (cuid != null)
            {
                postData = postData + "&cuid=" + cuid;
            }

            if (dsha != null)
            {
                postData = postData + "&dsha=" + dsha;
            }
            if (dmd != null)
            {
                postData = postData + "&dmd=" + dmd;
            }



            IaDebug.DebugError("Requesting Create Client: " + url);

            try
            {

                webClient = new WebClient();
                webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(webClient_UploadStringCompleted);
                webClient.Headers["User-Agent"] = userAgent;
                webClient.Headers["Content-Type"] = "application/x-www-form-urlencoded";

                timeout = new DispatcherTimer();

                timeout.Interval = TimeSpan.FromMilliseconds(webTimeout);
                timeout.Tick += new EventHandler(webTimeout_CPD_tick);
                timeout.Start();

                webClient.UploadStringAsync(new Uri(url), "POST", postData);

            }
            catch (Exception e)
            {
                IaDebug.DebugError("Error: " + e.ToString());
            }

        }

        /// <summary>
        /// Every outcome ends in CPDContinue, possibly after one retry. A successful parse
        /// continues at once. A bad reply or a transport error re-runs CPD while
        /// CreateClientRequestSent is false, and otherwise continues without new ids.
        /// </summary>
        void webClient_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Cancelled)
                return; // cancelled by the timeout tick, which has handled it

            timeout.Stop();

            if (!e.Cancelled && e.Error == null)
            {
                if (!ParseCPDXml(e.Result))
                {
                    if (!CreateClientRequestSent)
                    {
                        CreateClientRequestSent = true;
                        CPD(); // let's try it one more time
                    }
                    else
                    {
                        CreateClientRequestSent = true;
                        CPDContinue();
                    }
                }
                else
                {
                    CreateClientRequestSent = true;

                    CPDContinue();
                }
            }
            else
            {
                if (!CreateClientRequestSent)
                {
                    CreateClientRequestSent = true;
                    CPD(); // let's try it one more time
                }
                else
                {
                    CreateClientRequestSent = true;
                    CPDContinue();
                }
            }
        }

        /// <summary>
        /// Expects a handShake element whose status attribute is exactly "OK", followed by cid and
        /// then cuid elements, such as &lt;handShake
        /// status="OK"&gt;&lt;cid&gt;..&lt;/cid&gt;&lt;cuid&gt;..&lt;/cuid&gt;&lt;/handShake&gt;.
        /// The reader only moves forward, so cuid must come after cid. On success both values are
        /// stored in the fields and written to cid.txt and cuid.txt; malformed XML, a missing
        /// element or any other status gives false.
        /// </summary>
        bool ParseCPDXml(String xmlResponse)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlResponse)))
            {
                try
                {
                    reader.ReadToFollowing("handShake");
                }
                catch (XmlException)
                {
                    return false;
                }

                // If no handShake element was found, the reader sits at the end, and GetAttribute
                // returns null, which fails the "OK" check.
                String status = reader.GetAttribute("status");

                if ("OK".Equals(status))
                {
                    try
                    {
                        reader.ReadToFollowing("cid");
                        cid = reader.ReadElementContentAsString();

                        reader.ReadToFollowing("cuid");
                        cuid = reader.ReadElementContentAsString();

                        // The writes run on background threads, so the files may not exist yet
                        // when this returns; the fields already hold the new values.
                        WriteToLocalFile("cid.txt", cid);
                        WriteToLocalFile("cuid.txt", cuid);

                    }
                    catch
                    {
                        return false;
                    }


                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Carries both arguments through ParameterizedThreadStart, which accepts only a single
        /// object.
        /// </summary>
        internal class WriteThreadParameters
        {
            public string Content;
            public string Filename;
            public WriteThreadParameters(string content, string filename)
            {
                this.Content = content;
                this.Filename = filename;
            }
        }


        /// <summary>
        /// Each call starts its own thread, so the cid and cuid writes run concurrently on separate
        /// files and the caller waits for neither.
        /// </summary>
        void WriteToLocalFile(string filename, string content)
        {
            TorranorAdControl.WriteThreadParameters wtp = new WriteThreadParameters(content, filename);
            ParameterizedThreadStart pts = new ParameterizedThreadStart(WriteThread);

            Thread tWrite = new Thread(pts);
            tWrite.Start(wtp);
        }

        void WriteThread(object obj)
        {
            WriteThreadParameters par = (WriteThreadParameters)obj;
            string content = par.Content;
            string filename = par.Filename;

            // An empty value is not written, which leaves any previous file in place.
            if (content.Length > 0)
            {
                try
                {
                    IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                    byte[] buffer = System.Text.Encoding.UTF8.GetBytes(content);
                    // FileMode.Create truncates an existing file, so the file ends up holding only
                    // the new value.
                    using (IsolatedStorageFileStream fs = store.OpenFile(filename, System.IO.FileMode.Create))
                    {
                        fs.Write(buffer, 0, buffer.Length);
                    }
                }
                catch (Exception e) { IaDebug.DebugError("Error: " + e.ToString()); }
            }
        }




        /// <summary>
        /// On the first load, shows a probe page whose onload script reports navigator.userAgent
        /// through window.external.notify as "userAgent?ua=...". Later loads, such as when the
        /// browser re-enters the visual tree, request a fresh ad unless isXaml is set. A clicked
        /// interstitial does nothing here.
        /// </summary>
        void iaWebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isClicked || !adType.Equals(TorranorAd.IaAdType.IaAdType_Interstitial))
            {
                isLoaded = true;

                if (isFirst)
                    iaWebBrowser.NavigateToString("<html><body onload=\"window.external.notify('userAgent?ua=' + navigator.userAgent);\"></body></html>");
                else
                    if (!isXaml)
                        ReloadAd();
            }
        }



        /// <summary>
        /// Requests the ad, then prepares the browser. An interstitial is sized to the full screen
        /// and shown at once, while a banner stays collapsed until the ad page loads or a script
        /// notify arrives.
        /// </summary>
        private void CPDContinue()
        {
            RequestAd();

            if (adType.Equals(TorranorAd.IaAdType.IaAdType_Interstitial))
            {
                iaWebBrowser.Width = GetCurrentDeviceWidth();
                iaWebBrowser.Height = GetCurrentDeviceHeight();

                iaWebBrowser.Margin = new System.Windows.Thickness(0, 0, 0, 0);

                iaWebBrowser.Visibility = System.Windows.Visibility.Visible;
            }
            else
                iaWebBrowser.Visibility = Visibility.Collapsed;
        }

        void iaWebBrowser_Unloaded(object sender, RoutedEventArgs e)
        {
            // Cleared so that a download finishing while the browser is out of the tree is not
            // navigated.
            isLoaded = false;
        }

        /// <summary>
        /// Splits the message at the first '?' into a method name and a query string; for
        /// "userAgent?ua=Mozilla/5.0 (X)", the method is "userAgent" and ParseParams yields the ua
        /// entry. Only that method is handled: it stores the user agent and starts CPD. Any message
        /// makes a banner visible. A missing ua key throws KeyNotFoundException, which is caught
        /// and logged.
        /// </summary>
        void iaWebBrowser_ScriptNotify(object sender, NotifyEventArgs e)
        {
            try
            {
                if (!adType.Equals(TorranorAd.IaAdType.IaAdType_Interstitial))
                {
                    iaWebBrowser.Visibility = System.Windows.Visibility.Visible;
                }

                string method;
                string queryString = "";
                string requestId = "";
                IDictionary<string, string> paramsDictionary;

                if (e.Value.Contains("?"))
                {
                    String[] parts = e.Value.Split(new char[] { '?' }, 2);
                    method = parts[0];
                    queryString = parts[1];
                }
                else
                {
                    method = e.Value;
                }


                paramsDictionary = ParseParams(queryString);

                switch (method)
                {

                    case "userAgent":
                        userAgent = paramsDictionary["ua"];
                        System.Diagnostics.Debug.WriteLine(userAgent);
                        CPD();
                        break;

                }
            }
            catch (Exception ex)
            {
                IaDebug.DebugError("Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets the host grid's alignment from one of nine fixed names; null or an unknown name
        /// leaves the current alignment unchanged.
        /// </summary>
        private void AlignAd(string adAlignment)
        {
            switch (adAlignment)
            {
                case "TOP_CENTER":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Center;
                    iaRoot.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case "BOTTOM_LEFT":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Left;
                    iaRoot.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "TOP_RIGHT":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Right;
                    iaRoot.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case "TOP_LEFT":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Left;
                    iaRoot.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case "BOTTOM_CENTER":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Center;
                    iaRoot.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "BOTTOM_RIGHT":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Right;
                    iaRoot.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "CENTER_LEFT":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Left;
                    iaRoot.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "CENTER":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Center;
                    iaRoot.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "CENTER_RIGHT":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Right;
                    iaRoot.VerticalAlignment = VerticalAlignment.Center;
                    break;
            }
        }

        /// <summary>
        /// Every navigation the ad page starts passes through here. A URL containing
        /// "torranor-skip" closes the ad: the app navigates back if it can, and otherwise the
        /// browser is collapsed. Any URL without "clientRequest" counts as a click: the browser
        /// navigation is cancelled, AdClicked is raised, and TorranorFullScreenPage.xaml is opened
        /// with isNokia and the escaped URL as query parameters. URLs containing "clientRequest"
        /// load normally.
        /// </summary>
        void iaWebBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            String uri = e.Uri.ToString();
            PhoneApplicationPage currentPage = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage;

            if (uri.Contains("torranor-skip"))
            {
                e.Cancel = true;
                if (currentPage.NavigationService.CanGoBack)
                    currentPage.NavigationService.GoBack();
                else
                    iaWebBrowser.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (!uri.Contains("clientRequest"))
            {
                e.Cancel = true;

                if (AdClicked != null)
                    AdClicked();

                isClicked = true;


                currentPage.NavigationService.Navigate(new Uri("/Torranor.Ad;component/TorranorFullScreenPage.xaml?isNokia=" + isNokia + "&url=" + Uri.EscapeDataString(uri), UriKind.Relative));
            }
        }

        /// <summary>
        /// Returns width and height for the current orientation, swapping the root's RenderSize in
        /// landscape; for a 480x800 root, landscape gives {800, 480}. When no orientation change
        /// has been recorded yet, the current page's orientation is read and cached.
        /// </summary>
        private double[] getScreenDimensions()
        {
            double[] retVal = new double[2];

            if (mPageOrientation == PageOrientation.None)
            {
                mPageOrientation = GetCurrentPage().Orientation;
            }

            if (mPageOrientation == PageOrientation.LandscapeLeft || mPageOrientation == PageOrientation.LandscapeRight || mPageOrientation == PageOrientation.Landscape)
            {
                retVal[SCREEN_DIMS_WIDTH_INDEX] = Application.Current.RootVisual.RenderSize.Height;
                retVal[SCREEN_DIMS_HEIGHT_INDEX] = Application.Current.RootVisual.RenderSize.Width;
            }
            else
            {
                retVal[SCREEN_DIMS_WIDTH_INDEX] = Application.Current.RootVisual.RenderSize.Width;
                retVal[SCREEN_DIMS_HEIGHT_INDEX] = Application.Current.RootVisual.RenderSize.Height;
            }

            return retVal;
        }

        /// <summary>
        /// The first completion belongs to the probe page and is skipped. For a real ad, the grid
        /// is aligned, a banner is sized from the page's GetIaAdWidth and GetIaAdHeight scripts,
        /// and the GetIaError script result is mapped to an event.
        /// </summary>
        void iaWebBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (isFirst)
            {
                isFirst = false;

                return;
            }





            try
            {
                AlignAd(adAlignment);

                int w = -1;
                int h = -1;
                try
                {
                    if (!adType.Equals(TorranorAd.IaAdType.IaAdType_Interstitial))
                    {
                        iaWebBrowser.Visibility = Visibility.Visible;

                        // InvokeScript results are read as strings; a null result converts to 0,
                        // which the > 0 checks below ignore. Non-numeric text throws
                        // FormatException, which the inner catch logs.
                        w = Convert.ToInt32(iaWebBrowser.InvokeScript("GetIaAdWidth") as string);
                        h = Convert.ToInt32(iaWebBrowser.InvokeScript("GetIaAdHeight") as string);
                    }
                    else
                    {
                        // we need to expand the ad size to full screen
                        double[] screenDims = getScreenDimensions();
                        w = (int)screenDims[SCREEN_DIMS_WIDTH_INDEX];
                        h = (int)screenDims[SCREEN_DIMS_HEIGHT_INDEX];
                    }
                }
                catch (Exception e2)
                {
                    IaDebug.DebugError("Error: " + e2.ToString());
                }

                if (!adType.Equals(TorranorAd.IaAdType.IaAdType_Interstitial))
                {
                    // setting size to match ad

                    double density = 1;


                    // Required sizes are applied first and then overridden by the size the page
                    // reports. For example, requiredWidth 320 with a script width of "300" ends at
                    // 300, while a script width of 0 leaves the 320 in place.
                    if (requiredWidth > 0)
                    {
                        iaWebBrowser.Width = requiredWidth * density;
                        iaRoot.Width = requiredWidth * density;
                    }
                    if (requiredHeight > 0)
                    {
                        iaWebBrowser.Height = requiredHeight * density;
                        iaRoot.Height = requiredHeight * density;
                    }

                    if (w > 0)
                    {
                        iaWebBrowser.Width = w * density;
                        iaRoot.Width = w * density;
                    }
                    if (h > 0)
                    {
                        iaWebBrowser.Height = h * density;
                        iaRoot.Height = h * density;
                    }
                }

                // A null result makes Equals throw, and the outer catch then reports a JavaScript
                // failure. Both "Unknown App Id" and "Unknown AppID" are matched; the first raises
                // AdReceived and the second DefaultAdReceived.
                string err = iaWebBrowser.InvokeScript("GetIaError") as string;
                if (err.Equals("OK") || err.Equals("Unknown App Id")) // add to unknown appid status to supply default ads
                {

                    if (AdReceived != null)
                        AdReceived();

                }
                else if (err.Equals("House Ad"))
                {
                    if (DefaultAdReceived != null)
                        DefaultAdReceived();
                }
                else if (err.Equals("Unknown AppID"))
                {
                    System.Diagnostics.Debug.WriteLine("TorranorAd: Incorrect or blocked AppID. Received default ad.");

                    if (DefaultAdReceived != null)
                        DefaultAdReceived();

                }
                else
                {
                    HandleAdFailed("Ad Failed: Incorrect error code");
                }
            }
            catch (Exception e1)
            {
                IaDebug.DebugError("Error: " + e1.ToString());
                HandleAdFailed("Ad Failed: Javascript Error");
            }
        }






        /// <summary>
        /// Returns the frame's content as a page, or null when the content is not a page or
        /// RootVisual is not a PhoneApplicationFrame.
        /// </summary>
        private PhoneApplicationPage GetCurrentPage()
        {
            try
            {
                return ((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Timer callback for banners and text ads; interstitials have no timer, so they never
        /// reach it.
        /// </summary>
        void OnTimerTick(object sender, EventArgs e)
        {
            if (!adType.Equals(TorranorAd.IaAdType.IaAdType_Interstitial))
            {
                iaWebBrowser.Visibility = Visibility.Visible;
            }

            ReloadAd();
        }


        /// <summary>
        /// Stops the timer during the request and restarts it afterwards, so the next tick comes a
        /// full interval later, even when the request is skipped or throws. The request is skipped
        /// while another element covers the ad.
        /// </summary>
        void ReloadAd()
        {
            timer.Stop();
            try
            {
                // The double negation reads as: request only when not obstructed.
                if (!IsElementObstructed(iaWebBrowser) == true)
                    RequestAd();
                else
                    System.Diagnostics.Debug.WriteLine("TorranorAd: Ad control is obstructed, will not reload ad.");
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("TorranorAd: Error: " + e.ToString());
            }
            timer.Start();
        }

        /// <summary>
        /// Walks up the visual tree from target's parent and returns the nearest
        /// PhoneApplicationPage ancestor, or null once the root is passed.
        /// </summary>
        private static PhoneApplicationPage GetPage(DependencyObject target)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(target);
            while (parent != null && !(parent is PhoneApplicationPage))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as PhoneApplicationPage;
        }

        /// <summary>
        /// Same upward walk, stopping at the nearest Panel ancestor, or returning null at the root.
        /// </summary>
        private static Panel GetPageElement(DependencyObject target)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(target);
            while (parent != null && !(parent is Panel))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as Panel;
        }

        /// <summary>
        /// Same upward walk, stopping at the nearest PhoneApplicationFrame ancestor, or returning
        /// null at the root.
        /// </summary>
        private static PhoneApplicationFrame GetFrame(DependencyObject target)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(target);
            while (parent != null && !(parent is PhoneApplicationFrame))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as PhoneApplicationFrame;
        }


        /// <summary>
        /// Maps the element's bounds into page coordinates and hit-tests that rectangle.
        /// FindElementsInHostCoordinates lists hits topmost first, so the ad counts as obstructed
        /// when the top hit is neither the target nor inside it. In any landscape orientation, and
        /// when nothing is hit, it reports not obstructed.
        /// </summary>
        private static bool IsElementObstructed(FrameworkElement target)
        {
            PhoneApplicationPage page = GetPage(target);


            GeneralTransform gt = target.TransformToVisual(page);
            Rect pos = new Rect();
            pos = gt.TransformBounds(new Rect(0, 0, target.ActualWidth, target.ActualHeight));

            if (page.Orientation == PageOrientation.LandscapeLeft || page.Orientation == PageOrientation.Landscape || page.Orientation == PageOrientation.LandscapeRight)
            {
                return false;
            }
            // If there are  elements other than our control

            IEnumerable<UIElement> objs = VisualTreeHelper.FindElementsInHostCoordinates(pos, page);
            if (objs != null && objs.Count() > 0)
            {
                // It is obstructed only if the first item is not our control
                return !IsElementChildOf(objs.First(), target);
            }
            return false;
        }

        /// <summary>
        /// Walks up from element; returns true when parent is element itself or any of its
        /// ancestors, and false once the root is passed.
        /// </summary>
        private static bool IsElementChildOf(DependencyObject element, DependencyObject parent)
        {
            DependencyObject actual = element;
            while (actual != null)
            {
                if (actual == parent)
                {
                    return true;
                }
                actual = VisualTreeHelper.GetParent(actual);
            }

            return false;
        }

        /// <summary>
        /// Validates each known key and appends a short query parameter only for accepted values;
        /// rejected values are skipped, some with a debug message. A required size takes
        /// precedence: whenever Key_RequiredAdWidth is present, Key_OptionalAdWidth is not sent,
        /// even if the required value is rejected. Example: age "25", gender "F" and keywords "red
        /// shoes" give "&amp;a=25&amp;g=F&amp;k=red%20shoes".
        /// </summary>
        public static string GetOptionalParamsStr(Dictionary<TorranorAd.IaOptionalParams, string> optionalParams)
        {
            string paramsStr = "";
            if (optionalParams != null)
            {
                string optionalParam;

                // Age
                double age;
                if (optionalParams.ContainsKey(TorranorAd.IaOptionalParams.Key_Age))
                {
                    // Age must be 1 to 3 characters long and parse to a whole number between 1 and
                    // 119: "30" passes, while "0", "120" and "2.5" fail.
                    if (optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_Age, out optionalParam) && optionalParam.Length > 0 && optionalParam.Length < 4)
                    {

                        bool parseSucceeded = double.TryParse(optionalParam, out age);
                        if (parseSucceeded && age % 1 == 0 && age > 0 && age < 120)

                            paramsStr += "&a=" + optionalParam;
                    }
                }

                // Gender
                if (optionalParams.ContainsKey(TorranorAd.IaOptionalParams.Key_Gender))
                {
                    // Only these six exact spellings pass; "male" in lower case is dropped.
                    if (optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_Gender, out optionalParam) && optionalParam.Length > 0)
                        if (optionalParam.Equals("M") || optionalParam.Equals("m") || optionalParam.Equals("F") || optionalParam.Equals("f") || optionalParam.Equals("Male") || optionalParam.Equals("Female"))
                            paramsStr += "&g=" + optionalParam;
                }

                // gps coordinates
                if (optionalParams.ContainsKey(TorranorAd.IaOptionalParams.Key_Gps_Coordinates))
                {
                    if (optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_Gps_Coordinates, out optionalParam) && optionalParam.Length > 0)
                    {
                        try
                        {
                            string[] splitted = optionalParam.Split(',');

                            if (splitted.Length == 2)
                            {
                                // Each coordinate is a signed integer of 1 to 3 digits with an
                                // optional dot followed by 1 to 4 fraction digits. For example,
                                // "40.7128,-74.0060" gives degrees 40 and -74, both in range, so
                                // the original string is sent as lg. An empty part matches the
                                // second alternative with an empty group, so int.Parse throws, and
                                // the catch logs and skips the value.
                                Regex rex = new Regex(@"^(?<deg>[-+]?[0-9]{1,3})[.][0-9]{1,4}?$|^(?<deg>[-+]?[0-9]{1,3})?$");

                                // Latitude
                                // Longitude
                                if (rex.IsMatch(splitted[0]) && rex.IsMatch(splitted[1]))
                                {
                                    Match matchLat = rex.Match(splitted[0]);
                                    Match matchLong = rex.Match(splitted[1]);

                                    // Only the integer degrees are range-checked; the fraction
                                    // digits are not parsed.
                                    int latitude = int.Parse(matchLat.Groups["deg"].Value);
                                    int longitude = int.Parse(matchLong.Groups["deg"].Value);

                                    // Latitude [-90,90]
                                    // Longitude [-180, 180]
                                    if (-90 <= latitude && latitude <= 90 && -180 <= longitude && longitude <= 180)
                                        paramsStr += "&lg=" + optionalParam;
                                }
                                else
                                {
                                    System.Diagnostics.Debug.WriteLine("TorranorAd: Optional Parameter GPS coordinates is in invalid format, will not add it to the request");
                                }
                            }
                        }
                        catch (Exception e) { IaDebug.DebugError("Error: " + e.ToString()); }
                    }
                }

                // keywords
                if (optionalParams.ContainsKey(TorranorAd.IaOptionalParams.Key_Keywords))
                {
                    // Keywords and location are escaped with Uri.EscapeDataString, so their spaces
                    // become %20 before the final space removal.
                    if (optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_Keywords, out optionalParam) && optionalParam.Length > 0)
                        paramsStr += "&k=" + Uri.EscapeDataString(optionalParam);
                }

                // Location string
                if (optionalParams.ContainsKey(TorranorAd.IaOptionalParams.Key_Location))
                {
                    if (optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_Location, out optionalParam) && optionalParam.Length > 0)
                        paramsStr += "&l=" + Uri.EscapeDataString(optionalParam);
                }

                // Required width
                int reqWidth;
                if (optionalParams.ContainsKey(TorranorAd.IaOptionalParams.Key_RequiredAdWidth))
                {
                    try
                    {
                        // "0" is logged and dropped, and a non-numeric value throws and is caught.
                        // The original string rather than the parsed number is appended, so "+320"
                        // is sent as written.
                        if (optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_RequiredAdWidth, out optionalParam) && optionalParam.Length > 0)
                        {
                            reqWidth = Convert.ToInt32(optionalParam);
                            if (reqWidth > 0)
                                paramsStr += "&rw=" + optionalParam;
                            else
                                System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter required width is in invalid format, will not add it to the request");

                        }
                    }
                    catch
                    {
                        System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter required width is in invalid format, will not add it to the request");
                    }
                }
                else if (optionalParams.ContainsKey(TorranorAd.IaOptionalParams.Key_OptionalAdWidth))
                {
                    if (optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_OptionalAdWidth, out optionalParam) && optionalParam.Length > 0)
                    {
                        try
                        {
                            int optWidth = Convert.ToInt32(optionalParam);
                            if (optWidth > 0)
                                paramsStr += "&ow=" + optionalParam;
                            else
                                System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter optional width is in invalid format, will not add it to the request");

                        }
                        catch
                        {
                            System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter optional width is in invalid format, will not add it to the request");
                        }
                    }
                }



                // Required height
                int reqHeight;
                if (optionalParams.ContainsKey(TorranorAd.IaOptionalParams.Key_RequiredAdHeight))
                {
                    try
                    {
                        if (optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_RequiredAdHeight, out optionalParam) && optionalParam.Length > 0)
                        {
                            reqHeight = Convert.ToInt32(optionalParam);
                            if (reqHeight > 0)
                                paramsStr += "&rh=" + optionalParam;
                            else
                                System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter required height is in invalid format, will not add it to the request");
                        }
                    }
                    catch
                    {
                        System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter required height is in invalid format, will not add it to the request");
                    }
                }
                else if (optionalParams.ContainsKey(TorranorAd.IaOptionalParams.Key_OptionalAdHeight))
                {
                    try
                    {
                        if (optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_OptionalAdHeight, out optionalParam) && optionalParam.Length > 0)
                        {
                            int optHeight = Convert.ToInt32(optionalParam);
                            if (optHeight > 0)
                                paramsStr += "&oh=" + optionalParam;
                            else
                                System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter optional height is in invalid format, will not add it to the request");
                        }
                    }
                    catch
                    {
                        System.Diagnostics.Debug.WriteLine("TorranorAd: Optional parameter optional height is in invalid format, will not add it to the request");
                    }
                }
            }

            // Removes any literal space left in the fragment; escaped values already carry %20
            // instead.
            paramsStr = paramsStr.Replace(" ", ""); // no spaces in URL query string

            return paramsStr;
        }

        /// <summary>
        /// Splits a query string on '&amp;' and each pair at its first '='; any later '=' signs
        /// stay in the value. For example, "a=1&amp;b=x=y" gives a → "1" and b → "x=y", with names
        /// and values URL-decoded. A segment with no '=' passes a null value to UrlDecode. A
        /// repeated name makes Dictionary.Add throw ArgumentException, and an empty string gives an
        /// empty dictionary.
        /// </summary>
        public IDictionary<string, string> ParseParams(string paramsString)
        {
            Dictionary<String, String> paramsDict = new Dictionary<String, String>();

            int nLen = paramsString.Length;

            for (int i = 0; i < nLen; i++)
            {
                int startInd = i;
                int equalityInd = -1;
                // The inner loop leaves i on the '&' or at the end of the string; the outer i++
                // then steps past the '&'.
                while (i < nLen)
                {
                    char c = paramsString[i];

                    if (c == '=')
                    {
                        if (equalityInd < 0)
                        {
                            equalityInd = i;
                        }
                    }
                    else if (c == '&')
                    {
                        break;
                    }

                    i++;
                }

                String name;
                String value;

                if (equalityInd < 0)
                {
                    name = paramsString.Substring(startInd, i - startInd);
                    value = null;
                }
                else
                {
                    name = paramsString.Substring(startInd, equalityInd - startInd);
                    value = paramsString.Substring(equalityInd + 1, i - equalityInd - 1);
                }

                paramsDict.Add(HttpUtility.UrlDecode(name), HttpUtility.UrlDecode(value));

                if (i == nLen - 1 && paramsString[i] == '&')
                    paramsDict.Add(null, string.Empty);
            }

            return paramsDict;

        }




    }
}
