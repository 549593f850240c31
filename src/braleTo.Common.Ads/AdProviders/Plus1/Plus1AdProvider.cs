/*
 * Creates a Plus1Control configured with AppId1 and AppId2 and relays its no-ad, loaded and
 * before-click events to the AdProviderBase notifications, passing on the clicked ad's URL. On
 * unload it removes all four handlers before reporting the control unloaded, so a detached control
 * stops feeding the provider.
 */
using System;
using System.Windows;
using braleTo;
using braleTo.Common.Ads.Contracts;
using braleTo.Common.Ads.Core;

namespace braleTo.Common.Ads.AdProviders.Plus1
{
    public class Plus1AdProvider : AdProviderBase
    {
        public static string Plus1Code = "Plus1";
        public override string Code { get { return Plus1Code; } }
        public override bool SupportsOnNoAdToShowEvent { get { return true; } }
        public override AdProviderType AdProviderType { get { return AdProviderType.Money; } }
        protected override FrameworkElement LoadAdControlCore()
        {
            var control = new Plus1Control
            {
                AppId = AppId1,
                PageId = AppId2
            };

            EventHandler noAdToShowDelegate = (sender, args) => OnNoAdToShow();
            control.OnNoAdToShow += noAdToShowDelegate;

            EventHandler adLoadedDelegate = (sender, args) => OnAdShown(null);
            control.AdLoaded += adLoadedDelegate;

            // Unlike the unload handler, the three relay handlers have no try/catch, so an
            // exception from a base notification reaches whatever raised the control's event.
            EventHandler<AdClickedEventArgs> beforeClickedDelegate =
                (sender, args) =>
                OnAdClicked(args.AdUrl);
            control.BeforeClicked += beforeClickedDelegate;

            RoutedEventHandler unloadedDelegate = null;
            unloadedDelegate =
                (sender, args) =>
                    {
                        try
                        {
                            control.Unloaded -= unloadedDelegate;
                            control.BeforeClicked -= beforeClickedDelegate;
                            control.OnNoAdToShow -= noAdToShowDelegate;
                            control.AdLoaded -= adLoadedDelegate;

                            OnControlUnloaded();
                        }
                        catch { }
                    };

            control.Unloaded += unloadedDelegate;
            return control;
        }
        /// <summary>
        /// Reads this network's share; a failure reading the settings is swallowed and leaves
        /// Probability unchanged.
        /// </summary>
        public override void InitializeProbability()
        {
            try
            {
                Probability = AdController.Instance.AdSettings.Plus1Probability;
            }
            catch { }
        }
    }
}
