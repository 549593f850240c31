// Stand-in for the InMobi Windows Phone ad SDK (InMobi.WP.AdSDK), only the members braleTo.Common.Ads calls.
// No ad service is reachable here: a banner, once loaded, reports that its ad request failed.
using System;
using System.Windows;

namespace InMobi.WP.AdSDK
{
    public enum LogLevels
    {
        DEBUG
    }

    public static class SDKUtility
    {
        public static LogLevels LogLevel { get; set; }
    }

    public delegate void AdRequestErrorHandler(object sender, EventArgs e);

    public class IMAdRequest
    {
    }

    public class IMAdView : FrameworkElement
    {
        public IMAdView()
        {
            Loaded += (sender, args) => Dispatcher.BeginInvoke(() =>
            {
                if (OnAdRequestFailed != null)
                {
                    OnAdRequestFailed(this, EventArgs.Empty);
                }
            });
        }

        public int AdSize { get; set; }

        public string AppId { get; set; }

        public IMAdRequest IMAdRequest { get; set; }

        public event AdRequestErrorHandler OnAdRequestFailed;

        /// <summary>
        /// This stub never raises this event, unlike InMobi's SDK, which raises it when an ad
        /// loads.
        /// </summary>
        public event EventHandler OnAdRequestLoaded;
    }
}
