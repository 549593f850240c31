/*
 * Shows an ad inside a UserControl by passing an app id, ad type, reload time and optional
 * targeting values to a TorranorAdControl. It then raises that control's received,
 * default-received, failed and clicked callbacks as its own events, with itself as the sender.
 * Markup use waits for Loaded and builds the values from dependency properties, the public
 * constructors call InitAd at once, and the static DisplayAd builds a private instance.
 * Interstitials navigate to a full-screen page, and their events go through static forwarders to
 * the most recent interstitial instance, which is kept in a static field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Text;

namespace Torranor.Ad
{
    public class TorranorAd : UserControl
    {
        /// <summary>
        /// Sentinel returned by validateSingleRequiredParam when a value passes. Callers compare
        /// with Equals, so any other string is treated as an error message.
        /// </summary>
        private const String VALIDATE_SINGLE_REQ_PARAM_OK = "OK";
        /// <summary>
        /// Grid handed to TorranorAdControl to render into; for banner and text ads it also becomes
        /// this control's Content.
        /// </summary>
        private Grid iaGrid;
        private string appId;
        /// <summary>
        /// Copied from the caller or from AdType; validation accepts only the three defined
        /// members.
        /// </summary>
        private IaAdType adType;
        private int reloadTime;
        /// <summary>
        /// True only for the two constructors that wait for Loaded, so ads built in code or by
        /// DisplayAd tell TorranorAdControl they did not come from markup.
        /// </summary>
        private bool isXaml;
        private Dictionary<IaOptionalParams, string> optionalParams;
        /// <summary>
        /// Shared by every interstitial path and overwritten by each new interstitial, so the
        /// static forwarders raise events on whichever instance was registered last.
        /// </summary>
        private static TorranorAd staticInterstitialAd;
        /// <summary>
        /// Guards iaAd_Loaded so a DisplayAd instance creates its ad control once, even when Loaded
        /// fires again after the element is removed from and re-added to the tree.
        /// </summary>
        private bool staticAdControlCreated;

        /// <summary>
        /// Numbering starts at 1, so an unset value of 0 falls outside the range ValidateParameters
        /// accepts.
        /// </summary>
        public enum IaAdType
        {
            IaAdType_Banner = 1,
            IaAdType_Text,
            IaAdType_Interstitial,
        }

        /// <summary>
        /// Keys of the optional parameter dictionary. Only the Key_Distribution_Id and required
        /// width and height entries are read in this class; the whole dictionary is also passed on
        /// to TorranorAdControl.
        /// </summary>
        public enum IaOptionalParams
        {
            Key_Age = 1,
            Key_Distribution_Id,
            Key_Gender,
            Key_Gps_Coordinates,
            Key_Keywords,
            Key_Location,
            Key_Ad_Alignment,
            Key_RequiredAdWidth,
            Key_RequiredAdHeight,
            Key_OptionalAdWidth,
            Key_OptionalAdHeight
        }

        public delegate void IaAdReceived(object sender);
        public delegate void IaDefaultAdReceived(object sender);
        public delegate void IaAdFailed(object sender);
        public delegate void IaAdClicked(object sender);

        /// <summary>
        /// The markup-facing properties are read only inside TorranorAd_Loaded, so a change made
        /// after Loaded has no effect until Loaded runs again.
        /// </summary>
        public static readonly DependencyProperty AppIDProperty =
                    DependencyProperty.Register("AppID", typeof(string), typeof(TorranorAd), null);

        public string AppID
        {
            get { return GetValue(AppIDProperty) as string; }
            set { SetValue(AppIDProperty, value); }
        }

        public static readonly DependencyProperty AdTypeProperty =
            DependencyProperty.Register("AdType", typeof(TorranorAd.IaAdType), typeof(TorranorAd), null);

        public TorranorAd.IaAdType AdType
        {
            get { return (TorranorAd.IaAdType)GetValue(AdTypeProperty); }
            set { SetValue(AdTypeProperty, value); }
        }

        /// <summary>
        /// Passed through unchanged to TorranorAdControl; no range is checked here.
        /// </summary>
        public static readonly DependencyProperty ReloadTimeProperty =
            DependencyProperty.Register("ReloadTime", typeof(int), typeof(TorranorAd), null);

        public int ReloadTime
        {
            get { return (int)GetValue(ReloadTimeProperty); }
            set { SetValue(ReloadTimeProperty, value); }
        }

        /// <summary>
        /// The string properties are added to the parameter dictionary only when non-null, so an
        /// empty string is still sent.
        /// </summary>
        public static readonly DependencyProperty AgeProperty =
                    DependencyProperty.Register("Age", typeof(string), typeof(TorranorAd), null);

        public string Age
        {
            get { return GetValue(AgeProperty) as string; }
            set { SetValue(AgeProperty, value); }
        }

        public static readonly DependencyProperty DistributionIDProperty =
                    DependencyProperty.Register("DistributionID", typeof(string), typeof(TorranorAd), null);

        public string DistributionID
        {
            get { return GetValue(DistributionIDProperty) as string; }
            set { SetValue(DistributionIDProperty, value); }
        }

        public static readonly DependencyProperty GenderProperty =
                    DependencyProperty.Register("Gender", typeof(string), typeof(TorranorAd), null);

        public string Gender
        {
            get { return GetValue(GenderProperty) as string; }
            set { SetValue(GenderProperty, value); }
        }

        public static readonly DependencyProperty GPSProperty =
                    DependencyProperty.Register("GPS", typeof(string), typeof(TorranorAd), null);

        public string GPS
        {
            get { return GetValue(GPSProperty) as string; }
            set { SetValue(GPSProperty, value); }
        }

        public static readonly DependencyProperty KeywordsProperty =
                    DependencyProperty.Register("Keywords", typeof(string), typeof(TorranorAd), null);

        public string Keywords
        {
            get { return GetValue(KeywordsProperty) as string; }
            set { SetValue(KeywordsProperty, value); }
        }

        public static readonly DependencyProperty LocationProperty =
                    DependencyProperty.Register("Location", typeof(string), typeof(TorranorAd), null);

        public string Location
        {
            get { return GetValue(LocationProperty) as string; }
            set { SetValue(LocationProperty, value); }
        }

        public enum IaAdAlignment
        {
            CENTER = 1, TOP_RIGHT, TOP_LEFT, BOTTOM_LEFT, BOTTOM_CENTER, BOTTOM_RIGHT, CENTER_LEFT, TOP_CENTER, CENTER_RIGHT
        }

        public static readonly DependencyProperty AdAlignmentProperty =
            DependencyProperty.Register("AdAlignment", typeof(IaAdAlignment), typeof(TorranorAd), null);

        public IaAdAlignment AdAlignment
        {
            get { return (IaAdAlignment)GetValue(AdAlignmentProperty); }
            set { SetValue(AdAlignmentProperty, value); }
        }

        /// <summary>
        /// The four size properties treat 0 as not set and leave the key out; any other value is
        /// sent as its decimal string and, for the required pair, must then parse as a non-negative
        /// integer.
        /// </summary>
        public static readonly DependencyProperty RequiredAdWidthProperty =
                    DependencyProperty.Register("RequiredAdWidth", typeof(int), typeof(TorranorAd), null);

        public int RequiredAdWidth
        {
            get { return (int)GetValue(RequiredAdWidthProperty); }
            set { SetValue(RequiredAdWidthProperty, value); }
        }

        public static readonly DependencyProperty RequiredAdHeightProperty =
                    DependencyProperty.Register("RequiredAdHeight", typeof(int), typeof(TorranorAd), null);

        public int RequiredAdHeight
        {
            get { return (int)GetValue(RequiredAdHeightProperty); }
            set { SetValue(RequiredAdHeightProperty, value); }
        }

        public static readonly DependencyProperty OptionalAdWidthProperty =
                    DependencyProperty.Register("OptionalAdWidth", typeof(int), typeof(TorranorAd), null);

        public int OptionalAdWidth
        {
            get { return (int)GetValue(OptionalAdWidthProperty); }
            set { SetValue(OptionalAdWidthProperty, value); }
        }

        public static readonly DependencyProperty OptionalAdHeightProperty =
                    DependencyProperty.Register("OptionalAdHeight", typeof(int), typeof(TorranorAd), null);

        public int OptionalAdHeight
        {
            get { return (int)GetValue(OptionalAdHeightProperty); }
            set { SetValue(OptionalAdHeightProperty, value); }
        }

        public event IaAdReceived AdReceived;
        public event IaDefaultAdReceived DefaultAdReceived;
        public event IaAdFailed AdFailed;
        public event IaAdClicked AdClicked;

        /// <summary>
        /// Static counterpart of isNokia for the static DisplayAd path. Overloads without an
        /// isNokia argument leave whatever value an earlier call stored.
        /// </summary>
        protected static bool staticIsNokia = false;
        protected bool isNokia = false;

        /// <summary>
        /// Used only by the static DisplayAd. It attaches no Loaded handler, so TorranorAd_Loaded
        /// never runs for these instances; DisplayAd wires iaAd_Loaded or the interstitial path
        /// instead.
        /// </summary>
        private TorranorAd(bool internalConstructor)
        {
            //Empty constructor used only for inner usage
            //Don't add any initializations to this constructor
        }

        /// <summary>
        /// Markup-style construction for callers that need to set isNokia: initialisation waits for
        /// Loaded, like the public parameterless constructor.
        /// </summary>
        protected TorranorAd(bool isNokia, bool constructorDifferentiator)
        {
     
            this.isNokia = isNokia;
            this.isXaml = true;
            Loaded += new RoutedEventHandler(TorranorAd_Loaded);
        }

        public TorranorAd()
        {
            this.isXaml = true;
            Loaded += new RoutedEventHandler(TorranorAd_Loaded);
        }

        /// <summary>
        /// Code-built ads initialise immediately, with isXaml left false.
        /// </summary>
        protected TorranorAd(string appId, IaAdType adType, int reloadTime, bool isNokia)
        {
            this.isNokia = isNokia;
            InitAd(appId, adType, reloadTime, null);
        }

        protected TorranorAd(string appId, IaAdType adType, int reloadTime, Dictionary<IaOptionalParams, string> optionalParams, bool isNokia)
        {
            this.isNokia = isNokia;
            InitAd(appId, adType, reloadTime, optionalParams);
        }

        public TorranorAd(string appId, IaAdType adType, int reloadTime) : this(appId, adType, reloadTime, null)
        {
        }

        public TorranorAd(string appId, IaAdType adType, int reloadTime, Dictionary<IaOptionalParams, string> optionalParams)
        {
            InitAd(appId, adType, reloadTime, optionalParams);
        }

        /// <summary>
        /// The protected and isNokia-taking overloads store the flag in staticIsNokia and then
        /// forward to the full overload, filling the missing dictionary or handlers with null.
        /// </summary>
        protected static bool DisplayAd(string appId, IaAdType adType, Grid rootGrid, int reloadTime, bool isNokia)
        {
            staticIsNokia = isNokia;
            return TorranorAd.DisplayAd(appId, adType, rootGrid, reloadTime, null, null);
        }

        protected static bool DisplayAd(string appId, IaAdType adType, Grid rootGrid, int reloadTime, Dictionary<IaOptionalParams, string> optionalParams, bool isNokia)
        {
            staticIsNokia = isNokia;
            return TorranorAd.DisplayAd(appId, adType, rootGrid, reloadTime, optionalParams, null);
        }

        public static bool DisplayAd(string appId, IaAdType adType, Grid rootGrid, int reloadTime, IaAdEventHandlers eventHandlers, bool isNokia)
        {
            staticIsNokia = isNokia;
            return TorranorAd.DisplayAd(appId, adType, rootGrid, reloadTime, null, eventHandlers);
        }

        public static bool DisplayAd(string appId, IaAdType adType, Grid rootGrid, int reloadTime, Dictionary<IaOptionalParams, string> optionalParams, IaAdEventHandlers eventHandlers, bool isNokia)
        {
            staticIsNokia = isNokia;
            return TorranorAd.DisplayAd(appId, adType, rootGrid, reloadTime, optionalParams, eventHandlers);
        }

        public static bool DisplayAd(string appId, IaAdType adType, Grid rootGrid, int reloadTime, Dictionary<IaOptionalParams, string> optionalParams)
        {
            return TorranorAd.DisplayAd(appId, adType, rootGrid, reloadTime, optionalParams, null);
        }

        public static bool DisplayAd(string appId, IaAdType adType, Grid rootGrid, int reloadTime, IaAdEventHandlers eventHandlers)
        {
            return TorranorAd.DisplayAd(appId, adType, rootGrid, reloadTime, null, eventHandlers);
        }

        public static bool DisplayAd(string appId, IaAdType adType, Grid rootGrid, int reloadTime)
        {
            return TorranorAd.DisplayAd(appId, adType, rootGrid, reloadTime, null, null);
        }

        /********************************************
         *      
         *      Static methods
         * 
         * *****************************************/

        public static bool DisplayAd(string appId, IaAdType adType, Grid rootGrid, int reloadTime, Dictionary<IaOptionalParams, string> optionalParams, IaAdEventHandlers eventHandlers)
        {
            // Returns false with no side effects when the network is down, appId is null or empty,
            // or adType is outside 1–3.
            if (!ValidateParameters(appId, adType))
            {
                return false;        
            }

            // Interstitials are shown on their own page, so only banner and text ads need a grid
            // to host them.
            if (adType != IaAdType.IaAdType_Interstitial && rootGrid == null)
            {
                System.Diagnostics.Debug.WriteLine("TorranorAd: rootGrid is null");
                return false;
            }

            TorranorAd iaAd = new TorranorAd(true);

            iaAd.appId = appId;
            iaAd.adType = adType;
            iaAd.reloadTime = reloadTime;
            iaAd.optionalParams = optionalParams;

            iaAd.iaGrid = new Grid();

            // Plain assignment rather than +=, binding all four abstract handlers of the supplied
            // object to the fresh instance's events.
            if (eventHandlers != null)
            {
                iaAd.AdFailed = new IaAdFailed(eventHandlers.AdFailedEventHandler);
                iaAd.AdClicked = new IaAdClicked(eventHandlers.AdClickedEventHandler);
                iaAd.AdReceived = new IaAdReceived(eventHandlers.AdReceivedEventHandler);
                iaAd.DefaultAdReceived = new IaDefaultAdReceived(eventHandlers.DefaultAdReceivedEventHandler);
            }
            
            // Each DisplayAd call subscribes a new instance to application Closing, whose handler
            // forces a garbage collection.
            Microsoft.Phone.Shell.PhoneApplicationService.Current.Closing += new EventHandler<Microsoft.Phone.Shell.ClosingEventArgs>(iaAd.Current_Closing);

            if (adType == TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                // Registering the instance first lets the static forwarders wired below raise its
                // events.
                staticInterstitialAd = iaAd;
                
                TorranorAdControl staticAdControl = new TorranorAdControl(appId, adType, iaAd.iaGrid,
                                                                                reloadTime, GetDistIdStr(adType, optionalParams), optionalParams, staticIsNokia, false);
                staticAdControl.DefaultAdReceived += new TorranorAdControl.IaDefaultAdReceived(StaticAdControl_DefaultAdReceived);
                staticAdControl.AdReceived += new TorranorAdControl.IaAdReceived(StaticAdControl_AdReceived);
                staticAdControl.AdFailed += new TorranorAdControl.IaAdFailed(StaticAdControl_AdFailed);
                staticAdControl.AdClicked += new TorranorAdControl.IaAdClicked(StaticAdControl_AdClicked);

                // Navigates away from the current page to the full-screen interstitial page.
                InitInterstitial(appId, optionalParams);
            }
            else
            {
                // The ad control is created only once the element is in the visual tree; see
                // iaAd_Loaded.
                iaAd.Loaded += new RoutedEventHandler(iaAd_Loaded);
                iaAd.Content = iaAd.iaGrid;
                rootGrid.Children.Add(iaAd);
            }

            return true;
        }

        private static void iaAd_Loaded(object sender, RoutedEventArgs e)
        {
            TorranorAd iaAd = (TorranorAd)sender;

            if (!iaAd.staticAdControlCreated)
            {
                iaAd.staticAdControlCreated = true;
                // Uses staticIsNokia rather than the instance flag, and passes false for isXaml
                // because this instance came from DisplayAd.
                var adControl = new TorranorAdControl(iaAd.appId, iaAd.adType, iaAd.iaGrid, iaAd.reloadTime, GetDistIdStr(iaAd.adType, iaAd.optionalParams), iaAd.optionalParams, staticIsNokia, false);
                adControl.DefaultAdReceived += new TorranorAdControl.IaDefaultAdReceived(iaAd.adControl_DefaultAdReceived);
                adControl.AdReceived += new TorranorAdControl.IaAdReceived(iaAd.adControl_AdReceived);
                adControl.AdFailed += new TorranorAdControl.IaAdFailed(iaAd.adControl_AdFailed);
                adControl.AdClicked += new TorranorAdControl.IaAdClicked(iaAd.adControl_AdClicked);
                // Content was already set to iaGrid by DisplayAd, so the control renders into a
                // grid that is on screen.
                adControl.InitAdControl();
            }
        }

        /// <summary>
        /// Builds a fresh dictionary on each Loaded, so Add never meets a duplicate key. For
        /// example, Age "30" and RequiredAdWidth 320 give Key_Age="30" and
        /// Key_RequiredAdWidth="320", plus the alignment entry that is always added.
        /// </summary>
        private void TorranorAd_Loaded(object sender, RoutedEventArgs e)
        {
            Dictionary<IaOptionalParams, string> optionalParams = new Dictionary<IaOptionalParams, string>();
            if (Age != null)
                optionalParams.Add(IaOptionalParams.Key_Age, Age);
            if (DistributionID != null)
                optionalParams.Add(IaOptionalParams.Key_Distribution_Id, DistributionID);
            if (Gender != null)
                optionalParams.Add(IaOptionalParams.Key_Gender, Gender);
            if (GPS != null)
                optionalParams.Add(IaOptionalParams.Key_Gps_Coordinates, GPS);
            if (Keywords != null)
                optionalParams.Add(IaOptionalParams.Key_Keywords, Keywords);
            if (Location != null)
                optionalParams.Add(IaOptionalParams.Key_Location, Location);

            if (OptionalAdWidth != 0)
                optionalParams.Add(IaOptionalParams.Key_OptionalAdWidth, OptionalAdWidth.ToString());
            if (OptionalAdHeight != 0)
                optionalParams.Add(IaOptionalParams.Key_OptionalAdHeight, OptionalAdHeight.ToString());
            if (RequiredAdWidth != 0)
                optionalParams.Add(IaOptionalParams.Key_RequiredAdWidth, RequiredAdWidth.ToString());
            if (RequiredAdHeight != 0)
                optionalParams.Add(IaOptionalParams.Key_RequiredAdHeight, RequiredAdHeight.ToString());

            // Sent as the enum member name, for example "TOP_LEFT", and added even when
            // AdAlignment was never set.
            optionalParams.Add(IaOptionalParams.Key_Ad_Alignment, this.AdAlignment.ToString());

            // Runs on every Loaded event, so a re-loaded control builds a new grid and ad control
            // each time.
            InitAd(AppID, AdType, ReloadTime, optionalParams);
        }

        protected void InitAd(string appId, IaAdType adType, int reloadTime, Dictionary<IaOptionalParams, string> optionalParams)
        {
            // Size values are checked before network, app id and type, and a failure in either
            // check leaves the control without content.
            if (!validateRequiredParams(optionalParams))
            {
                return;
            }
            
            if (!ValidateParameters(appId, adType)) return;

            // Removing before adding keeps this instance to a single Closing subscription when
            // InitAd runs more than once.
            Microsoft.Phone.Shell.PhoneApplicationService.Current.Closing -= Current_Closing;
            Microsoft.Phone.Shell.PhoneApplicationService.Current.Closing += new EventHandler<Microsoft.Phone.Shell.ClosingEventArgs>(Current_Closing);

            if (adType == TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                // This instance becomes the target of the static interstitial forwarders; its own
                // fields and handlers are the ones recorded.
                staticInterstitialAd = this;
                staticInterstitialAd.appId = appId;
                staticInterstitialAd.adType = adType;
                staticInterstitialAd.reloadTime = reloadTime;
                staticInterstitialAd.optionalParams = optionalParams;

                staticInterstitialAd.iaGrid = new Grid();

                staticInterstitialAd.AdFailed = this.AdFailed;
                staticInterstitialAd.AdClicked = this.AdClicked;
                staticInterstitialAd.AdReceived = this.AdReceived;
                staticInterstitialAd.DefaultAdReceived = this.DefaultAdReceived;

                // Unlike DisplayAd, this path creates no TorranorAdControl here and goes straight
                // to the full-screen page.
                InitInterstitial(appId, optionalParams);
            }
            else
            {
                // A new grid on each call, so Content is replaced by the latest ad control's grid.
                iaGrid = new Grid();
                TorranorAdControl adControl = new TorranorAdControl(appId, adType, iaGrid, reloadTime, 
                                                                          GetDistIdStr(adType, optionalParams), 
                                                                          optionalParams, this.isNokia, this.isXaml);

                adControl.DefaultAdReceived += new TorranorAdControl.IaDefaultAdReceived(adControl_DefaultAdReceived);
                adControl.AdReceived += new TorranorAdControl.IaAdReceived(adControl_AdReceived);
                adControl.AdFailed += new TorranorAdControl.IaAdFailed(adControl_AdFailed);
                adControl.AdClicked += new TorranorAdControl.IaAdClicked(adControl_AdClicked);

                // Content is assigned after InitAdControl, so the grid is attached to the control
                // only once setup has run.
                adControl.InitAdControl();
                this.Content = iaGrid;
            }

        }

        /// <summary>
        /// Re-raises the inner control's callback with this control as sender, so subscribers never
        /// see TorranorAdControl. Each forwarder does nothing when no one has subscribed.
        /// </summary>
        protected void adControl_AdReceived()
        {
            if (AdReceived != null)
                AdReceived(this);
        }

        private void adControl_DefaultAdReceived()
        {
            if (DefaultAdReceived != null)
                DefaultAdReceived(this);
        }

        protected void adControl_AdFailed()
        {
            if (AdFailed != null)
                AdFailed(this);
        }

        protected void adControl_AdClicked()
        {
            if (AdClicked != null)
                AdClicked(this);
        }

        /*******************************************

        Handling Interstitial ads
         
        *******************************************/
        protected static void StaticAdControl_AdClicked()
        {
            // Assumes an interstitial has been registered in staticInterstitialAd; the event goes
            // to the instance registered last.
            if (staticInterstitialAd.AdClicked != null)
                staticInterstitialAd.AdClicked(staticInterstitialAd);
        }

        protected static void StaticAdControl_AdFailed()
        {
            if (staticInterstitialAd.AdFailed != null)
                staticInterstitialAd.AdFailed(staticInterstitialAd);
        }

        protected static void StaticAdControl_AdReceived()
        {
            if (staticInterstitialAd.AdReceived != null)
                staticInterstitialAd.AdReceived(staticInterstitialAd);
        }

        protected static void StaticAdControl_DefaultAdReceived()
        {
            if (staticInterstitialAd.DefaultAdReceived != null)
                staticInterstitialAd.DefaultAdReceived(staticInterstitialAd);
        }

        /*******************************************
        
        Handling Interstitial ads
         
        *******************************************/

        private static void InitInterstitial(string appId, Dictionary<IaOptionalParams, string> optionalParams)
        {
            // Takes the page currently shown in the application's root PhoneApplicationFrame and
            // uses its NavigationService.
            Microsoft.Phone.Controls.PhoneApplicationPage currentPage = 
                ((Microsoft.Phone.Controls.PhoneApplicationFrame)Application.Current.RootVisual).Content as Microsoft.Phone.Controls.PhoneApplicationPage;

            // Parameters travel in the page URI: appId, the static Nokia flag as "True" or
            // "False", the resolved distribution id and the optional parameters formatted by
            // TorranorAdControl.GetOptionalParamsStr.
            currentPage.NavigationService.Navigate(new Uri(
                               "/Torranor.Ad;component/TorranorFullScreenPage.xaml?aid=" + appId +
                               "&isNokia=" + staticIsNokia + "&distId=" + GetDistIdStr(TorranorAd.IaAdType.IaAdType_Interstitial, optionalParams) + "&optParams=" + TorranorAdControl.GetOptionalParamsStr(optionalParams),
                               UriKind.Relative));                                      
        }

        /*******************************************

            Validations
         *******************************************/

        private static bool ValidateParameters(string appId, IaAdType adType)
        {

            // The network is checked first, so when offline a missing appId is not reported.
            if (!CheckForInternetConnection())
            {
                System.Diagnostics.Debug.WriteLine("TorranorAd: Internet connection is not available");
                return false;
            }

            if (appId == null || appId.Length <= 0)
            {
                System.Diagnostics.Debug.WriteLine("TorranorAd: appId is null or empty");
                return false;
            }

            // Range check against the enum's first and last members, so a value of 0 or 4 is
            // rejected.
            if (adType < IaAdType.IaAdType_Banner || adType > IaAdType.IaAdType_Interstitial)
            {
                System.Diagnostics.Debug.WriteLine("TorranorAd: adType is missing or not valid");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes spaces from a supplied id and swaps it to suit the ad type. For example, "6 59"
        /// with a text ad becomes "659" and then "788", and "788" with a banner becomes "659". Any
        /// other non-empty id is returned unchanged. A missing or all-space id gives "788" for text
        /// ads and "659" for every other type.
        /// </summary>
        private static string GetDistIdStr(IaAdType adType, Dictionary<IaOptionalParams, string> optionalParams)
        {

            /*
             * DistrID 659 -> Portrait(IdnListType{Portrait_Ad_Image,
             * Portrait_Interstitial, SideMenu_Portrait_Interstitial}) 
             * DistrID 788 -> Landscap(IdnListType{Landscape_Ad_Image, Landscape_Interstitial,SideMenu_Landscape_Interstitial})
             * 
             * if text ad, should be changed to the opposite.
             * 
             * if not provided, will be 659 for type {Image, Interstitial, SideMenu_Interstitial}
             * else if text, will be 788
             * else (image/interstitial) will be 659
            */
            String distId = "";

            //the user did provide distr ID
            if (optionalParams != null && optionalParams.ContainsKey(IaOptionalParams.Key_Distribution_Id))
            {
                // TryGetValue overwrites distId, so the later empty check works from the supplied
                // value once spaces are removed.
                if (optionalParams.TryGetValue(IaOptionalParams.Key_Distribution_Id, out distId))
                {
                    distId = distId.Replace(" ", "");
                    if (distId.Length > 0)
                    {
                        //for text the user provided excluded, then change dist id to the other
                        if (distId.Equals("659") && adType == IaAdType.IaAdType_Text) //portrait
                            distId = "788";
                        else if (distId.Equals("788") && adType != IaAdType.IaAdType_Text) //landscape
                            distId = "659";
                        return distId;
                    }
                }
            }

            //the user didn't provide distr ID
            if (distId.Length == 0) {
                if (adType == IaAdType.IaAdType_Text)
                    distId = "788"; //landscape
                else
                    distId = "659"; //portrait
            }

            return distId;
        }



        private void Current_Closing(object sender, Microsoft.Phone.Shell.ClosingEventArgs e)
        {
            // Forces a garbage collection as the application closes; nothing else is released
            // here.
            GC.Collect();
        }



        public static bool CheckForInternetConnection()
        {                        
            // Reports whether any network interface is available, not whether a particular server
            // can be reached.
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();   
        }

        
        #region Validation methods

        /// <summary>
        /// Returns the OK sentinel when the dictionary is null or lacks the key, so the required
        /// sizes are optional. Otherwise the value must be non-empty and parse as a non-negative
        /// int: "-5" yields "Key_RequiredAdWidth parameter is negative ('-5')" and "abc" yields the
        /// not-integer message.
        /// </summary>
        private string validateSingleRequiredParam(Dictionary<IaOptionalParams, string> optionalParams, IaOptionalParams reqParam)
        {
            string value = "";
            if (optionalParams != null && optionalParams.TryGetValue(reqParam, out value))
            {
                if (value.Length <= 0)
                {
                    return reqParam.ToString() + " is empty";
                }

                try
                {
                    if (int.Parse(value) < 0)
                    {
                        return reqParam.ToString() + " parameter is negative ('" + value + "')";
                    }
                }
                catch (System.FormatException)
                {
                    return reqParam.ToString() + " parameter is not integer ('" + value + "')";
                }
            } 

            return VALIDATE_SINGLE_REQ_PARAM_OK;
        }

        /// <summary>
        /// Checks width and height independently so both messages appear together in one framed
        /// debug block before it returns false.
        /// </summary>
        private bool validateRequiredParams(Dictionary<IaOptionalParams, string> optionalParams)
        {
            bool wasError = false;

            StringBuilder sb = new StringBuilder("----------------------------------------\n");

            string widthResult = validateSingleRequiredParam(optionalParams, IaOptionalParams.Key_RequiredAdWidth);
            if (!widthResult.Equals(VALIDATE_SINGLE_REQ_PARAM_OK))
            {
                sb.Append("TorranorAd: ").Append(widthResult).Append("\n");
                wasError = true;
            }

            string heightResult = validateSingleRequiredParam(optionalParams, IaOptionalParams.Key_RequiredAdHeight);
            if (!heightResult.Equals(VALIDATE_SINGLE_REQ_PARAM_OK))
            {
                sb.Append("TorranorAd: ").Append(heightResult).Append("\n");
                wasError = true;
            }

            if (wasError)
            {
                sb.Append("TorranorAd: Ad request won't be sent!\n----------------------------------------");
                
                System.Diagnostics.Debug.WriteLine(sb);

                return false;
            }

            return true;
        }

        #endregion
    }

    /// <summary>
    /// Derives from TorranorAd only to reach the protected static forwarders and expose them to
    /// other classes in the assembly.
    /// </summary>
    class StaticEventTriggers : TorranorAd
    {
        public static void DefaultAdReceived()
        {
            StaticAdControl_DefaultAdReceived();
        }

        public static void AdReceived()
        {
            StaticAdControl_AdReceived();
        }

        public static void AdFailed()
        {
            StaticAdControl_AdFailed();
        }

        public static void AdClicked()
        {
            StaticAdControl_AdClicked();
        }
    }


    /// <summary>
    /// Callers subclass this to receive all four ad events from the static DisplayAd; each handler
    /// gets the TorranorAd instance as sender.
    /// </summary>
    public abstract class IaAdEventHandlers
    {
        public IaAdEventHandlers() { }

        public abstract void AdFailedEventHandler(object sender);
        public abstract void AdReceivedEventHandler(object sender);
        public abstract void DefaultAdReceivedEventHandler(object sender);
        public abstract void AdClickedEventHandler(object sender);
           
    }
}
