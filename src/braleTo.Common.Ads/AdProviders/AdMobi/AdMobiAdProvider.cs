/*
 * Builds a fixed 320×50 WebBrowser banner whose inline HTML page wraps the ad in an iframe, with
 * AppId1 as the site id. It ties the browser's events to the AdProviderBase notifications. Page
 * load reports an ad shown. Any navigation is cancelled and reported as a click, then opened in
 * the system browser. Unloading detaches the handlers and reports the control unloaded. Nothing
 * here reports a missing ad.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Tasks;
using braleTo.Common.Ads.Contracts;
using braleTo.Common.Ads.Core;

namespace braleTo.Common.Ads.AdProviders.AdMobi
{
    public class AdMobiAdProvider : AdProviderBase
    {
        public static string AdMobiCode = "AdMobi";
        public override string Code { get { return AdMobiCode; } }
        public override bool SupportsOnNoAdToShowEvent { get { return false; } }
        public override AdProviderType AdProviderType { get { return AdProviderType.Money; } }
        /// <summary>
        /// Copies this network's share from the shared ad settings; if reading the settings throws,
        /// the exception is swallowed and Probability keeps its previous value.
        /// </summary>
        public override void InitializeProbability()
        {
            try
            {
                Probability = AdController.Instance.AdSettings.AdmobiProbability;
            }
            catch { }
        }
        protected override FrameworkElement LoadAdControlCore()
        {
            const int WebBrowserWidth = 320;
            const int WebBrowserHeight = 50;
            // The doubled braces are string.Format escapes that emit literal CSS braces; {0} is
            // the only placeholder and receives AppId1.
            const string AdMobiHtmlCodeFormat = "<html><head><meta name=\"viewport\" content=\"width=320,user-scalable=yes\"/><style>* {{\r\n   padding:0;\r\n   margin:0;\r\n}}</style></head><body bgcolor=\"black\"><iframe src=\"http://www.adver.mobi/cgi-bin/b.pl?siteid={0}&m=5\" width=\"320px\" height=\"50px\" frameborder=\"0\" scrolling=\"no\"></iframe></body></html>";

            var wb = new WebBrowser
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Stretch,
                Width = WebBrowserWidth,
                Height = WebBrowserHeight,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                AllowDrop = false
            };

            // Fires when the wrapper page has loaded; that alone counts as the ad being shown,
            // since the iframe's content is never inspected.
            LoadCompletedEventHandler loadCompletedDelegate = (sender, args) => { OnAdShown(null); };
            wb.LoadCompleted += loadCompletedDelegate;
            wb.NavigateToString(string.Format(AdMobiHtmlCodeFormat, AppId1));

            EventHandler<NavigatingEventArgs> wbDelegate = null;
            wbDelegate =
                (source, args) =>
                {
                    try
                    {
                        // Cancelling keeps the banner-sized browser on its page; a null Uri is
                        // reported to OnAdClicked as an empty URL.
                        args.Cancel = true;
                        var url = string.Empty;
                        if (args.Uri != null)
                        {
                            url = args.Uri.ToString();
                        }
                        OnAdClicked(url);
                       
                        var task = new WebBrowserTask { Uri = args.Uri };
                        task.Show();
                    }
                    catch
                    {
                    }
                };
            wb.Navigating += wbDelegate;

            RoutedEventHandler unloadedDelegate = null;
            // The handlers are kept in locals so the same instances can be removed later; the
            // removal is posted to the dispatcher, while OnControlUnloaded runs at once.
            unloadedDelegate = (sender, args) =>
                                   {
                                       try
                                       {
                                           // tell everyone that we have finished
                                          
                                           var dispatcher = Deployment.Current.Dispatcher;
                                           Action a = () =>
                                               {
                                                   try
                                                   {
                                                       wb.Navigating -= wbDelegate;
                                                       wb.LoadCompleted -= loadCompletedDelegate;
                                                       wb.Unloaded -= unloadedDelegate;
                                                   }
                                                   catch
                                                   {
                                                   }
                                               };
                                           dispatcher.BeginInvoke(a);
                                           OnControlUnloaded();
                                       }
                                       catch
                                       {
                                       }
                                   };
            wb.Unloaded += unloadedDelegate;


            return wb;
        }
    }
}
