/*
 * Wraps the AdDuplex control as a provider for the ad pool. It reports its code and marks itself
 * as an ad exchange that supports the no-ad event. The control's load and error events are mapped
 * to the base class's AdShown and NoAdToShow notifications. When the control unloads, its handlers
 * are detached and ControlUnloaded is raised.
 */
using System;
using System.Windows;
using braleTo.Common.Ads.Contracts;
using braleTo.Common.Ads.Core;

namespace braleTo.Common.Ads.AdProviders.AdDuplexCore
{
    public class AdDuplexAdProvider : AdProviderBase
    {
        public static string AdDuplexCode = "AdDuplex";
        public override string Code { get { return AdDuplexCode; } }
        public override bool SupportsOnNoAdToShowEvent { get { return true; } }
        public override AdProviderType AdProviderType { get { return AdProviderType.AdExchange; } }
        public override void InitializeProbability()
        {
            try
            {
                // Any exception while reading the settings is swallowed, leaving Probability at
                // its previous value (zero if it was never set).
                Probability = AdController.Instance.AdSettings.AddduplexProbability;
            }
            catch { }
        }
        protected override FrameworkElement LoadAdControlCore()
        {
            var adControl = new global::AdDuplex.AdControl { AppId = AppId1 };

            // AdShown is raised with a null control, so listeners get only this provider's code.
            EventHandler adLoadedDelegate = (sender, args) => OnAdShown(null);
            adControl.AdLoaded += adLoadedDelegate;

            EventHandler adLoadingErrorDelegate = (sender, args) => OnNoAdToShow();
            adControl.AdLoadingError += adLoadingErrorDelegate;

            RoutedEventHandler unloadedDelegate = null;
            // The variable is declared first and assigned afterwards so the lambda can refer to
            // itself and unsubscribe. Removing all three handlers lets the control drop its
            // references to this provider, and any exception during cleanup is swallowed.
            unloadedDelegate = (sender, args) =>
                                   {
                                       try
                                       {
                                           adControl.Unloaded -= unloadedDelegate;
                                           adControl.AdLoaded -= adLoadedDelegate;
                                           adControl.AdLoadingError -= adLoadingErrorDelegate;
                                           OnControlUnloaded();
                                       }
                                       catch
                                       {
                                       }
                                   };
            adControl.Unloaded += unloadedDelegate;

            return adControl;
        }
    }
}
