/*
 * Creates a Torranor banner sized through optional width and height parameters of 480 and 80. It
 * relays the click, received, failed and default-ad events to the AdProviderBase notifications.
 * Each relay handler catches its own exceptions, so a failing notification is swallowed. Unloading
 * removes all five handlers and then reports the control unloaded.
 */
using System.Collections.Generic;
using System.Windows;
using Torranor.Ad;
using braleTo.Common.Ads.Contracts;
using braleTo.Common.Ads.Core;
using Microsoft.Phone.Net.NetworkInformation;

namespace braleTo.Common.Ads.AdProviders.TorraNor
{
    public class TorraNorAdProvider : AdProviderBase
    {
        public static string TorraNorCode = "TorraNor";

        protected override FrameworkElement LoadAdControlCore()
        {
            // The SDK takes the size as strings keyed by its own enum, rather than through the
            // control's Width and Height.
            var optionalParams = new Dictionary<TorranorAd.IaOptionalParams, string>
                                     {
                                         {TorranorAd.IaOptionalParams.Key_OptionalAdWidth, "480"},
                                         {TorranorAd.IaOptionalParams.Key_OptionalAdHeight, "80"}
                                     };
            var adControl = new TorranorAd(AppId1, TorranorAd.IaAdType.IaAdType_Banner, 180, optionalParams);

            // The click callback receives only the sender, so the click is reported with an empty
            // URL.
            TorranorAd.IaAdClicked bannerClickedDelegate =
                sender =>
                    {
                        try
                        {
                            OnAdClicked(string.Empty);
                        }
                        catch { }
                    };
            adControl.AdClicked += bannerClickedDelegate;

            TorranorAd.IaAdReceived bannerDisplayedEventHandler =
                sender =>
                    {
                        try
                        {
                            OnAdShown(null);
                        }
                        catch { }
                    };
            adControl.AdReceived += bannerDisplayedEventHandler;


            TorranorAd.IaAdFailed loadingFailedEventHandler =
                sender =>
                    {
                        try
                        {
                            OnNoAdToShow();
                        }
                        catch { }
                    };
            adControl.AdFailed += loadingFailedEventHandler;

            // A default ad is handled like a failure: both report OnNoAdToShow, which matches
            // SupportsOnNoAdToShowEvent being true.
            TorranorAd.IaDefaultAdReceived defaultAdReceived =
                sender =>
                {
                    try
                    {
                        OnNoAdToShow();
                    }
                    catch { }
                };
            adControl.DefaultAdReceived += defaultAdReceived;

            RoutedEventHandler unloadedDelegate = null;
            // Handlers are held in locals so the same instances can be removed, which stops the
            // control from reaching this provider once it leaves the tree.
            unloadedDelegate =
                (sender, args) =>
                    {
                        try
                        {
                            adControl.AdClicked -= bannerClickedDelegate;
                            adControl.AdReceived -= bannerDisplayedEventHandler;
                            adControl.AdFailed -= loadingFailedEventHandler;
                            adControl.DefaultAdReceived -= defaultAdReceived;
                            adControl.Unloaded -= unloadedDelegate;
                            OnControlUnloaded();
                        }
                        catch { }
                    };

            adControl.Unloaded += unloadedDelegate;
          
            return adControl;
        }

        /// <summary>
        /// An exception while reading the settings is swallowed, leaving Probability unchanged.
        /// </summary>
        public override void InitializeProbability()
        {
            try
            {
                Probability = AdController.Instance.AdSettings.TorraNorProbability;
            }
            catch { }
        }
        public override string Code { get { return TorraNorCode; } }
        public override bool SupportsOnNoAdToShowEvent { get { return true; } }
        public override AdProviderType AdProviderType { get { return AdProviderType.Money; } }
    }
}
