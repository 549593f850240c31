// Stand-in for the Millennial Media Windows Phone ad SDK (MillennialMedia.WP7.SDK), only the members braleTo.Common.Ads calls.
// No ad service is reachable here: GetAd answers through its failure callback.
using System;
using System.Windows;

namespace MillennialMedia.WP7.SDK
{
    public class MMBannerAdView : FrameworkElement
    {
        public void GetAd(string appId, Action<MMBannerAdView> success, Action<MMBannerAdView, Exception> failure)
        {
            Dispatcher.BeginInvoke(() => failure(this, new Exception("No ad to show: no ad service is reachable.")));
        }
    }
}
