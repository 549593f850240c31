using System.Collections.Generic;
using System.Windows.Controls;

namespace Torranor.Nokia.Ad
{
    /// <summary>
    /// This class supports Nokia Developer, Sets initial data and controls the current ad display.
    /// </summary>
    public class TorranorAd : Torranor.Ad.TorranorAd
    {
        /// <summary>
        /// Constructor method on XAML.
        /// </summary>
        public TorranorAd() : base(true, true) { }

        /// <summary>
        /// Constructor method on the .CS file.
        /// </summary>
        /// <param name="appId">Application ID created on the Torranor portal.</param>
        /// <param name="adType">Ad type (Banner / Interstitial).</param>
        /// <param name="reloadTime">Autoreload time, set this value to 0 if youd like to have the TorranorAd runs in server controlled refresh mode.</param>
        public TorranorAd(string appId, Torranor.Ad.TorranorAd.IaAdType adType, int reloadTime) : base(appId, adType, reloadTime, true) { }

        /// <summary>
        /// Constructor method on the .CS file.
        /// </summary>
        /// <param name="appId">Application ID created on the Torranor portal.</param>
        /// <param name="adType">Ad type (Banner / Interstitial).</param>
        /// <param name="reloadTime">Autoreload time, set this value to 0 if youd like to have the TorranorAd runs in server controlled refresh mode.</param>
        /// <param name="optionalParams">A name-value pair that includes optional (non-mandatory) parameters.</param>
        public TorranorAd(string appId, Torranor.Ad.TorranorAd.IaAdType adType, int reloadTime, Dictionary<Torranor.Ad.TorranorAd.IaOptionalParams, string> optionalParams)
            : base(appId, adType, reloadTime, optionalParams, true) { }

        /// <summary>
        /// Displays a new Torranor ad in the area associated with the rootGrid
        /// parameter using an ad application.
        /// </summary>
        /// <param name="appId">Application ID created on the Torranor portal.</param>
        /// <param name="adType">Ad type (Banner / Interstitial).</param>
        /// <param name="rootGrid">Sets the XAML element base position (Grid) the ad is displayed using Row type.</param>
        /// <param name="reloadTime">Autoreload time, set this value to zero if you prefer TorranorAd to run in server controlled refresh mode.</param>
        /// <returns>True if it's a new ad request, else no request had been made.</returns>
        public static bool DisplayAd(string appId, TorranorAd.IaAdType adType, Grid rootGrid, int reloadTime)
        {
            // Null is passed for both the optional parameters and the event handlers. The trailing
            // true is the only value this wrapper supplies, so each Nokia overload differs from
            // the matching base call only by that flag. The base result is returned as is, so
            // false means no new request was made.
            return Torranor.Ad.TorranorAd.DisplayAd(appId, adType, rootGrid, reloadTime, null, null, true);
        }

        /// <summary>
        /// Displays a new Torranor ad in the area associated with the rootGrid
        /// parameter using an ad application.
        /// </summary>
        /// <param name="appId">Application ID created on the Torranor portal.</param>
        /// <param name="adType">Ad type (Banner / Interstitial).</param>
        /// <param name="rootGrid">Sets the XAML element base position (Grid) the ad is displayed using Row type.</param>
        /// <param name="reloadTime">Autoreload time, set this value to zero if you prefer TorranorAd to run in server controlled refresh mode.</param>
        /// <param name="optionalParams">A name-value pair that includes optional (non-mandatory) parameters.</param>
        /// <returns>True if it's a new ad request, else no request had been made.</returns>
        public static bool DisplayAd(string appId, TorranorAd.IaAdType adType, Grid rootGrid, int reloadTime, Dictionary<Torranor.Ad.TorranorAd.IaOptionalParams, string> optionalParams)
        {
            // Same as the plain overload, but optionalParams is forwarded as given. A null or
            // empty dictionary reaches the base unchanged, so any defaulting or validation happens
            // there, not here.
            return Torranor.Ad.TorranorAd.DisplayAd(appId, adType, rootGrid, reloadTime, optionalParams, null, true);
        }

        /// <summary>
        /// Displays a new Torranor ad in the area associated with the rootGrid
        /// parameter using an ad application.
        /// </summary>
        /// <param name="appId">Application ID created on the Torranor portal.</param>
        /// <param name="adType">Ad type (Banner / Interstitial).</param>
        /// <param name="rootGrid">Sets the XAML element base position (Grid) the ad is displayed using Row type.</param>
        /// <param name="reloadTime">Autoreload time, set this value to zero if you prefer TorranorAd to run in server controlled refresh mode.</param>
        /// <param name="eventHandlers">The custom event handler in .CS.</param>
        /// <returns>True if it's a new ad request, else no request had been made.</returns>
        public static bool DisplayAd(string appId, TorranorAd.IaAdType adType, Grid rootGrid, int reloadTime, IaAdEventHandlers eventHandlers)
        {
            // eventHandlers is declared as the Nokia handler type, so only subclasses of the Nokia
            // IaAdEventHandlers fit this overload. It is passed upward unchanged, with null in
            // place of the optional parameters.
            return Torranor.Ad.TorranorAd.DisplayAd(appId, adType, rootGrid, reloadTime, null, eventHandlers, true);
        } 

        /// <summary>
        /// Displays a new Torranor ad in the area associated with the rootGrid
        /// parameter using an ad application.
        /// </summary>
        /// <param name="appId">Application ID created on the Torranor portal.</param>
        /// <param name="adType">Ad type (Banner / Interstitial).</param>
        /// <param name="rootGrid">Sets the XAML element base position (Grid) the ad is displayed using Row type.</param>
        /// <param name="reloadTime">Autoreload time, set this value to zero if you prefer TorranorAd to run in server controlled refresh mode.</param>
        /// <param name="optionalParams">A name-value pair that includes optional (non-mandatory) parameters.</param>
        /// <param name="eventHandlers">The custom event handler in .CS.</param>
        /// <returns>True if it's a new ad request, else no request had been made.</returns>
        public static bool DisplayAd(string appId, TorranorAd.IaAdType adType, Grid rootGrid, int reloadTime, Dictionary<Torranor.Ad.TorranorAd.IaOptionalParams, string> optionalParams, IaAdEventHandlers eventHandlers)
        {
            // Full form: both optionalParams and eventHandlers are forwarded. The other three
            // overloads are this same call with null in one or both of those places. Keep the
            // argument order in step with them when the base signature changes.
            return Torranor.Ad.TorranorAd.DisplayAd(appId, adType, rootGrid, reloadTime, optionalParams, eventHandlers, true);
        }
    }
}
