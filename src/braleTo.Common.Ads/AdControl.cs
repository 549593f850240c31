/*
 * Hosts rotating ads inside a single grid. On load, and only if the shared AdController settings
 * say ads are shown, it builds an AdProviderPool and passes it three callbacks: one adds a
 * provider's control to the grid, one keeps only the control that showed an ad, and one removes a
 * cleared control. The pool also receives this control itself when it initializes. Unloading stops
 * the pool, drops it and empties the grid, so the next load builds a fresh pool.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using braleTo.Common.Ads.Contracts;
using braleTo.Common.Ads.Core;

namespace braleTo.Common.Ads
{
    public class AdControl : UserControl
    {
        #region Members

        /// <summary>
        /// The only child container; it becomes Content in the constructor and holds every control
        /// the pool publishes.
        /// </summary>
        private readonly Grid _layoutRoot = new Grid();
        /// <summary>
        /// Null until the first load with ads enabled, and null again after unload; OnLoaded relies
        /// on this so repeated Loaded events never build a second pool.
        /// </summary>
        private AdProviderPool _adProviderPool;

        public event EventHandler<AdShownEventArgs> OnAdShown;

        #endregion

        #region Constructors

        public AdControl()
        {
            Content = _layoutRoot;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #endregion

        #region Properties

        public string AddDuplexAppId { get; set; }

        public string AdMobiId { get; set; }

        public string BegunPadId { get; set; }

        public string BegunBlockId { get; set; }

        public string InMobiId { get; set; }

        public string MMediaId { get; set; }

        public string Plus1AppId { get; set; }

        public string PageId { get; set; }

        public string TorraNorId { get; set; }

        public string HelpDevelopersAppId { get; set; }

        #endregion

        #region Event handling

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // GetValueOrDefault treats a null ShowAds as false, so ads stay off until the setting
            // is explicitly true.
            if (_adProviderPool != null || !AdController.Instance.AdSettings.ShowAds.GetValueOrDefault())
            {
                return;
            }

            _adProviderPool = new AdProviderPool
                              {
                                  PublishAdControlAction = PublishAdControl,
                                  ShowAdAction = ShowAd,
                                  ClearInvisibleShitAction = ClearInvisibleShit
                              };
            // The object initializer sets the callbacks before InitializeAdProviders and StartAds
            // run, so they are in place by the time either call executes.
            _adProviderPool.InitializeAdProviders(this);
            _adProviderPool.StartAds();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (_adProviderPool != null)
            {
                _adProviderPool.StopAds();
                _adProviderPool = null;
            }

            _layoutRoot.Children.Clear();
        }

        private void PublishAdControl(FrameworkElement adControl)
        {
            _layoutRoot.Children.Add(adControl);
        }

        private void ShowAd(FrameworkElement adControl, string code)
        {
            // Dispatched to the UI thread because grid children may only be changed there.
            Dispatcher.BeginInvoke(() =>
                                   {
                                       // Removes every child except the shown control, so after
                                       // several providers publish, only the one that delivered an
                                       // ad remains. ToList takes a snapshot first, because
                                       // removing items while enumerating the live collection
                                       // would break the enumeration.
                                       foreach (var shownAd in _layoutRoot.Children.Where(x => x != adControl).ToList())
                                       {
                                           _layoutRoot.Children.Remove(shownAd);
                                       }

                                       if (OnAdShown != null)
                                       {
                                           OnAdShown(this, new AdShownEventArgs { AdType = code, AdControl = adControl });
                                       }
                                   });
        }

        private void ClearInvisibleShit(ClearInvisibleShitEventArgs args)
        {
            // Also dispatched, so the removal happens on the UI thread whichever thread raised it.
            Dispatcher.BeginInvoke(() => _layoutRoot.Children.Remove(args.InvisibleShit));
        }

        #endregion
    }
}
