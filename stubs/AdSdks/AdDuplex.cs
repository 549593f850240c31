// Stand-in for the AdDuplex Windows Phone ad SDK (AdDuplex.AdControl), only the members braleTo.Common.Ads calls.
// No ad service is reachable here: a banner, once loaded, reports an ad loading error.
using System;
using System.Windows;

namespace AdDuplex
{
    public class AdControl : FrameworkElement
    {
        public AdControl()
        {
            Loaded += (sender, args) => Dispatcher.BeginInvoke(() =>
            {
                if (AdLoadingError != null)
                {
                    AdLoadingError(this, EventArgs.Empty);
                }
            });
        }

        public string AppId { get; set; }

        /// <summary>
        /// This stub never raises AdLoaded, unlike AdDuplex, which raises it once an ad loads.
        /// </summary>
        public event EventHandler AdLoaded;

        public event EventHandler AdLoadingError;
    }
}
