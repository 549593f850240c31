/*
 * Creates a 480×60 Millennial Media banner view that requests its ad with AppId1 only when it
 * enters the visual tree. A returned ad reports shown, and a failed request reports no ad.
 * Unloading removes both handlers and reports the control unloaded, so a view added to the tree
 * again makes no new request.
 */
using System.Net.NetworkInformation;
using System.Windows;
using MillennialMedia.WP7.SDK;
using Microsoft.Phone.Net.NetworkInformation;
using braleTo.Common.Ads.Contracts;
using braleTo.Common.Ads.Core;

namespace braleTo.Common.Ads.AdProviders.MMedia
{
    public class MMediaAdProvider : AdProviderBase
    {
        public static string MMediaCode = "MMedia";

        protected override FrameworkElement LoadAdControlCore()
        {
            var adControl = new MMBannerAdView();

            // The loaded notification comes before the ad request, so listeners learn of the
            // control before any shown or no-ad report.
            RoutedEventHandler loadedDelegate = (sender, args) =>
            {
                OnControlLoaded();
                var view = ((MMBannerAdView)sender);
                // The success and failure callbacks go in with the request rather than being
                // subscribed, so they are not part of the unload cleanup.
                view.GetAd(AppId1,
                                adView => OnAdShown(null),
                                (adView, error) => OnNoAdToShow());
                adControl.Visibility = Visibility.Visible;

            };

            RoutedEventHandler unloadedDelegate = null;
            unloadedDelegate = (sender, args) =>
                                   {
                                       try
                                       {
                                           adControl.Loaded -= loadedDelegate;
                                           adControl.Unloaded -= unloadedDelegate;
                                           OnControlUnloaded();
                                       }
                                       catch
                                       {
                                       }
                                   };

            adControl.Loaded += loadedDelegate;
            adControl.Unloaded += unloadedDelegate;

            adControl.Width = 480;
            adControl.Height = 60;

            return adControl;
        }
        /// <summary>
        /// An exception while reading the settings is swallowed, leaving Probability unchanged.
        /// </summary>
        public override void InitializeProbability()
        {
            try
            {
                Probability = AdController.Instance.AdSettings.MMediaProbability;
            }
            catch { }
        }
        public override string Code { get { return MMediaCode; } }
        public override bool SupportsOnNoAdToShowEvent { get { return true; } }
        public override AdProviderType AdProviderType { get { return AdProviderType.Money; } }
    }
}
