/*
 * Supplies a local "support the developers" ad to the ad rotation, built from SupportControl
 * rather than from a network request. LoadAdControlCore creates the control and wires its Loaded
 * event to report the ad as loaded and shown. Its Unloaded event detaches both handlers and
 * reports the unload. The provider's probability is copied from SupportDeveloperProbability in the
 * current AdController settings.
 */
using System.Windows;
using braleTo.Common.Ads.Contracts;
using braleTo.Common.Ads.Core;

namespace braleTo.Common.Ads.AdProviders.SupportAd
{
    public class SupportAdProvider : AdProviderBase
    {
        public static string SupportAdCode = "Support";

        public override string Code
        {
            get { return SupportAdCode; }
        }

        /// <summary>
        /// Both handlers are removed on the first unload, so a control that is later re-added to
        /// the tree reports nothing again.
        /// </summary>
        protected override FrameworkElement LoadAdControlCore()
        {
            // AppId1 becomes the store id that SupportControl opens when its button is clicked.
            var supportControl = new SupportControl(AppId1);
            RoutedEventHandler loadedDelegate = (sender, args) =>
                                                {
                                                    OnControlLoaded();
                                                    OnAdShown(null);
                                                };

            supportControl.Loaded += loadedDelegate;
            // Declared as null first so the lambda can refer to itself when unsubscribing.
            RoutedEventHandler unloadedDelegate = null;
            unloadedDelegate = (sender, args) =>
                               {
                                   try
                                   {
                                       supportControl.Unloaded -= unloadedDelegate;
                                       supportControl.Loaded -= loadedDelegate;
                                       OnControlUnloaded();
                                   }
                                   catch
                                   {
                                   }
                               };
            supportControl.Unloaded += unloadedDelegate;
            return supportControl;
        }

        public override void InitializeProbability()
        {
            try
            {
                // If reading the settings throws, Probability keeps its previous value.
                Probability = AdController.Instance.AdSettings.SupportDeveloperProbability;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tells callers this provider never raises a no-ad-to-show event.
        /// </summary>
        public override bool SupportsOnNoAdToShowEvent
        {
            get { return false; }
        }

        public override AdProviderType AdProviderType
        {
            get { return braleTo.Common.Ads.Contracts.AdProviderType.CustomLocalControl; }
        }
    }
}
