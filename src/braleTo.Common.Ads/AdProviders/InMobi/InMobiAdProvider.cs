using System;
using System.Windows;
using System.Windows.Controls;
using braleTo.Common.Ads.Core;

namespace braleTo.Common.Ads.AdProviders.InMobi
{
    public class InMobiAdProvider : AdProviderBase
    {
        public static string InMobiCode = "InMobi";
        protected override FrameworkElement LoadAdControlCore()
        {
		//Setting InMobi SDK Log Level to Debug
			global::InMobi.WP.AdSDK.SDKUtility.LogLevel = global::InMobi.WP.AdSDK.LogLevels.DEBUG;
			var adControl = new global::InMobi.WP.AdSDK.IMAdView() { AdSize = 12, AppId = AppId1, Name = "InMobiView" };
			
            RoutedEventHandler controlLoadedDelegate = delegate { OnControlLoaded(); };
            adControl.Loaded += controlLoadedDelegate;
			
			global::InMobi.WP.AdSDK.AdRequestErrorHandler failedDelegate =
				delegate { OnNoAdToShow(); };
			
			EventHandler successDelegate =
                delegate { OnAdShown(null); };

			adControl.OnAdRequestFailed += failedDelegate;
			adControl.OnAdRequestLoaded += successDelegate;
			
            RoutedEventHandler unloadedDelegate = null;

            unloadedDelegate = delegate
                                   {
                                       try
                                       {
                                           adControl.Unloaded -= unloadedDelegate;
                                           adControl.Loaded -= controlLoadedDelegate;
										   adControl.OnAdRequestFailed -= failedDelegate;
										   adControl.OnAdRequestLoaded -= successDelegate;
                                           OnControlUnloaded();
                                       }
                                       catch
                                       {
                                       }
                                   };

            adControl.Unloaded += unloadedDelegate;
			adControl.IMAdRequest = new global::InMobi.WP.AdSDK.IMAdRequest();
			return adControl;
        }


        public override void InitializeProbability()
        {
            try
            {

                Probability = AdController.Instance.AdSettings.InMobiProbability;
            }
            catch { }
        }

        #region Public properties

        public override string Code
        {
            get
            {
                return InMobiCode;
            }
        }

        public override bool SupportsOnNoAdToShowEvent
        {
            get
            {
                return true;
            }
        }

        public override Contracts.AdProviderType AdProviderType
        {
            get
            {
                return Contracts.AdProviderType.Money;
            }
        }

        #endregion
    }
}
