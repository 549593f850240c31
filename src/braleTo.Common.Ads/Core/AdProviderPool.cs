/*
 * Chooses one ad network at a time from a fixed set of providers keyed by code. It loads the
 * chosen provider's control on the UI dispatcher and passes the result to callbacks set by the
 * host; it does no UI work of its own. StartAds picks a provider by weighted random draw. When
 * that provider reports no ad, Handle works through the rest by descending weight, adding each
 * tried code to a shared list until an ad is shown or a tried provider comes up again. A
 * DispatcherTimer, configured from AdController.Instance.AdSettings, calls StartAds on each tick
 * while rotation is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using braleTo.Common.Ads.AdProviders.AdDuplexCore;
using braleTo.Common.Ads.AdProviders.AdMobi;
using braleTo.Common.Ads.AdProviders.Begun;
using braleTo.Common.Ads.AdProviders.InMobi;
using braleTo.Common.Ads.AdProviders.TorraNor;
using braleTo.Common.Ads.AdProviders.MMedia;
using braleTo.Common.Ads.AdProviders.Plus1;
using braleTo.Common.Ads.AdProviders.SupportAd;
using braleTo.Common.Ads.Contracts;
using Microsoft.Phone.Net.NetworkInformation;

namespace braleTo.Common.Ads.Core
{
    public class AdProviderPool
    {
        /// <summary>
        /// Seconds between rotations when the settings give no positive interval for the current
        /// connection type.
        /// </summary>
        private const int DefaultRotationInterval = 45; 

        /// <summary>
        /// Holds one provider instance per code, reused for every rotation, so handlers attached to
        /// an instance must be removed when its control unloads.
        /// </summary>
        private readonly Dictionary<string, IAdProvider> _adProviders = new Dictionary<string, IAdProvider>();
        /// <summary>
        /// Copied from AdSettings.RotateAds only while a network is available; while it is false
        /// nothing restarts the timer after a tick.
        /// </summary>
        private bool _rotateAds;
        private DispatcherTimer _timer;

        public AdProviderPool()
        {
            // InitializeTimer reads AdController.Instance.AdSettings, so the controller and its
            // settings must exist before a pool is constructed.
            CreateAdProviders();
            InitializeTimer();
            // Gives the Equals calls in StartAds and Handle a non-null receiver before any ad has
            // been shown.
            CurrentAdProviderCode = string.Empty;
        }

        private void CreateAdProviders()
        {
            // Dictionary.Add throws on a repeated key, so every provider code constant must be
            // distinct or construction fails.
            _adProviders.Add(AdDuplexAdProvider.AdDuplexCode, new AdDuplexAdProvider());
            _adProviders.Add(AdMobiAdProvider.AdMobiCode, new AdMobiAdProvider());
            _adProviders.Add(BegunAdProvider.BegunCode, new BegunAdProvider());
            _adProviders.Add(InMobiAdProvider.InMobiCode, new InMobiAdProvider());
            _adProviders.Add(MMediaAdProvider.MMediaCode, new MMediaAdProvider());
            _adProviders.Add(Plus1AdProvider.Plus1Code, new Plus1AdProvider());
            _adProviders.Add(TorraNorAdProvider.TorraNorCode, new TorraNorAdProvider());
            _adProviders.Add(SupportAdProvider.SupportAdCode, new SupportAdProvider());
        }

        /// <summary>
        /// Copies network ids from the AdControl, with Begun and Plus1 also taking a second id in
        /// AppId2. InitializeProbability runs on each provider only after every id is assigned, and
        /// the draws in Dice and GetNextAdProvider read the Probability values afterwards.
        /// </summary>
        public void InitializeAdProviders(AdControl adControl)
        {
            _adProviders[AdDuplexAdProvider.AdDuplexCode].AppId1 = adControl.AddDuplexAppId;
            _adProviders[AdMobiAdProvider.AdMobiCode].AppId1 = adControl.AdMobiId;
            _adProviders[BegunAdProvider.BegunCode].AppId1 = adControl.BegunPadId;
            _adProviders[BegunAdProvider.BegunCode].AppId2 = adControl.BegunBlockId;
            _adProviders[InMobiAdProvider.InMobiCode].AppId1 = adControl.InMobiId;
            _adProviders[MMediaAdProvider.MMediaCode].AppId1 = adControl.MMediaId;
            _adProviders[Plus1AdProvider.Plus1Code].AppId1 = adControl.Plus1AppId;
            _adProviders[Plus1AdProvider.Plus1Code].AppId2 = adControl.PageId;
            _adProviders[TorraNorAdProvider.TorraNorCode].AppId1 = adControl.TorraNorId;
            _adProviders[SupportAdProvider.SupportAdCode].AppId1 = adControl.HelpDevelopersAppId;

            foreach (var adNetworkProvider in _adProviders.Values)
            {
                adNetworkProvider.InitializeProbability();
            }
        }

        /// <summary>
        /// Can be called again to pick up new settings. The timer and its Tick subscription are
        /// created only once, so a repeat call changes only the interval and the rotation flag.
        /// </summary>
        public void InitializeTimer()
        {
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Tick += TimerOnTick;
            }

            var rotationInterval = DefaultRotationInterval;
            // On WiFi the WiFi interval applies, otherwise the general one, and a missing, zero or
            // negative value keeps 45. For example, WifiRotationInterval 30 on WiFi gives a 30 s
            // interval, while RotationInterval 0 off WiFi gives 45 s.
            if (DeviceNetworkInformation.IsWiFiEnabled)
            {
                var rotationIntervalSetting = AdController.Instance.AdSettings.WifiRotationInterval;
                if (rotationIntervalSetting.HasValue && rotationIntervalSetting.Value > 0)
                {
                    rotationInterval = rotationIntervalSetting.Value;
                }
            }
            else
            {
                var rotationIntervalSetting = AdController.Instance.AdSettings.RotationInterval;
                if (rotationIntervalSetting.HasValue && rotationIntervalSetting.Value > 0)
                {
                    rotationInterval = rotationIntervalSetting.Value;
                }
            }
            _timer.Interval = TimeSpan.FromSeconds(rotationInterval);

            // Without a network the flag keeps its previous value, which is false on first
            // construction.
            if (DeviceNetworkInformation.IsNetworkAvailable)
            {
                _rotateAds = AdController.Instance.AdSettings.RotateAds.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a code not registered in CreateAdProviders.
        /// </summary>
        public IAdProvider this[string code]
        {
            get
            {
                return _adProviders[code];
            }
        }

        /// <summary>
        /// Host callbacks: publish a freshly loaded control, remove one whose provider had no ad,
        /// and display a control once its provider reports an ad. Each private wrapper below does
        /// nothing when its callback is null.
        /// </summary>
        public Action<FrameworkElement> PublishAdControlAction { get; set; }
        public Action<ClearInvisibleShitEventArgs> ClearInvisibleShitAction { get; set; }
        public Action<FrameworkElement, string> ShowAdAction { get; set; }

        private void ShowAd(FrameworkElement uiElement, string code)
        {
            if (ShowAdAction != null)
            {
                ShowAdAction(uiElement, code);
            }
        }

        private void ClearInvisibleShit(FrameworkElement invisibleShit)
        {
            if (ClearInvisibleShitAction != null)
            {
                ClearInvisibleShitAction(new ClearInvisibleShitEventArgs { InvisibleShit = invisibleShit });
            }
        }

        private void PublishAdControl(FrameworkElement uiElement)
        {
            if (PublishAdControlAction != null)
            {
                PublishAdControlAction(uiElement);
            }
        }

        /// <summary>
        /// A DispatcherTimer keeps ticking until stopped. Stopping it here means the next tick
        /// waits for StartTimer, which runs when an ad is shown, when the same provider is drawn
        /// again, or when the fallback chain ends.
        /// </summary>
        private void TimerOnTick(object sender, EventArgs e)
        {
            StopTimer();
            StartAds();
        }

        private void StartTimer()
        {
            // BeginInvoke queues the start on the UI thread, so it happens after this method
            // returns; any exception there is swallowed.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    _timer.Start();
                }
                catch
                {
                }
            });


        }

        private void StopTimer()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    _timer.Stop();
                }
                catch
                {
                }
            });


        }

        public string CurrentAdProviderCode { get; set; }
        public IAdProvider CurrentAdProvider { get; set; }

        public void StartAds()
        {
            try
            {
                FrameworkElement adControl = null;
                // Dice(true) draws only among providers that raise NoAdToShow, so a missing ad can
                // be reported and handed on to Handle.
                var currentAdProvider = Dice(true);

                // Drawing the provider whose ad is already shown keeps that ad and only rearms the
                // timer, with no handlers attached.
                if (CurrentAdProviderCode.Equals(currentAdProvider.Code))
                {
                    if (_rotateAds)
                    {
                        StartTimer();
                    }
                    return;
                }

                // CurrentAdProviderCode changes only here, after the provider confirms an ad,
                // while CurrentAdProvider is set as soon as loading is queued. The closure reads
                // adControl when the event fires, so it sees whatever the dispatcher callback
                // assigned by then, and args.AdControl takes precedence when the provider supplies
                // one.
                EventHandler<AdShownEventArgs> adShownDelegate = (sender, args) =>
                    {
                        try
                        {
                            CurrentAdProviderCode = currentAdProvider.Code;

                            if (_rotateAds)
                            {
                                StartTimer();
                            }

                            if (args != null && args.AdControl != null)
                            {
                                ShowAd(args.AdControl, currentAdProvider.Code);
                            }
                            else
                            {
                                ShowAd(adControl, currentAdProvider.Code);
                            }
                        }
                        catch
                        {
                        }
                    };
                currentAdProvider.AdShown += adShownDelegate;

                // Removes the unfilled control through the host and starts the fallback chain with
                // this provider's code already marked as tried.
                EventHandler noAdToShowDelegate = (sender, args) =>
                    {
                        try
                        {
                            ClearInvisibleShit(adControl);

                            var shownProviders = new List<string>();
                            shownProviders.Add(currentAdProvider.Code);
                            Handle(shownProviders, GetProviderStrategy.Next);
                        }
                        catch
                        {
                        }
                    };
                currentAdProvider.NoAdToShow += noAdToShowDelegate;

                // Starts as null so the lambda can unsubscribe itself. Removing all three handlers
                // on unload stops them firing for this rotation when the same provider instance is
                // drawn again later.
                EventHandler unloadedDelegate = null;
                unloadedDelegate = (sender, args) =>
                    {
                        try
                        {
                            currentAdProvider.ControlUnloaded -= unloadedDelegate;
                            currentAdProvider.NoAdToShow -= noAdToShowDelegate;
                            currentAdProvider.AdShown -= adShownDelegate;
                        }
                        catch
                        {
                        }
                    };
                currentAdProvider.ControlUnloaded += unloadedDelegate;

                // If LoadAdControl or the host's publish callback throws, the no-ad handler runs
                // directly so the fallback chain still starts.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        try
                        {
                            adControl = currentAdProvider.LoadAdControl();
                            PublishAdControl(adControl);
                        }
                        catch
                        {
                            noAdToShowDelegate(currentAdProvider, EventArgs.Empty);
                        }
                    });

                CurrentAdProvider = currentAdProvider;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Performs one fallback step; each no-ad report adds the code to shownAdProviders and
        /// recurses. Trace with only Plus1 450, Begun 450 and AdDuplex 50 weighted, all failing:
        /// Begun is drawn, Plus1 is next, then AdDuplex, and with all three tried GetNextAdProvider
        /// returns a random non-current one, such as Begun; if that fails too, its code is already
        /// listed and the chain ends.
        /// </summary>
        private void Handle(List<string> shownAdProviders, GetProviderStrategy strategy)
        {
            try
            {
                FrameworkElement adControl = null;
                IAdProvider currentAdProvider = strategy == GetProviderStrategy.Dice ? Dice(true) : GetNextAdProvider(shownAdProviders);

                if (CurrentAdProviderCode.Equals(currentAdProvider.Code))
                {
                    if (_rotateAds)
                    {
                        StartTimer();
                    }
                    return;
                }

                EventHandler<AdShownEventArgs> adShownDelegate = (sender, args) =>
                    {
                        try
                        {
                            CurrentAdProviderCode = currentAdProvider.Code;

                            if (_rotateAds)
                            {
                                StartTimer();
                            }

                            // Shows the control loaded in this call and ignores args, unlike the
                            // handler in StartAds.
                            ShowAd(adControl, currentAdProvider.Code);
                        }
                        catch
                        {
                        }
                    };
                currentAdProvider.AdShown += adShownDelegate;

                EventHandler noAdToShowDelegate = (sender, args) =>
                    {
                        try
                        {
                            ClearInvisibleShit(adControl);

                            // A listed code can only come from GetNextAdProvider's random
                            // fallback, so returning here ends the recursion.
                            if (shownAdProviders.Contains(currentAdProvider.Code))
                            {
                                // every provider has been tried: the next rotation tries again
                                if (_rotateAds)
                                {
                                    StartTimer();
                                }
                                return;
                            }

                            // The same list object is passed down the chain, so each level sees
                            // every code tried before it.
                            shownAdProviders.Add(currentAdProvider.Code);
                            Handle(shownAdProviders, GetProviderStrategy.Next);
                        }
                        catch
                        {
                        }
                    };
                // A provider without this event does not continue the chain when it has no ad;
                // only an exception from LoadAdControl below does.
                if (currentAdProvider.SupportsOnNoAdToShowEvent)
                {
                    currentAdProvider.NoAdToShow += noAdToShowDelegate;
                }

                EventHandler unloadedDelegate = null;
                unloadedDelegate = (sender, args) =>
                    {
                        try
                        {
                            currentAdProvider.ControlUnloaded -= unloadedDelegate;
                            currentAdProvider.NoAdToShow -= noAdToShowDelegate;
                            currentAdProvider.AdShown -= adShownDelegate;
                        }
                        catch
                        {
                        }
                    };
                currentAdProvider.ControlUnloaded += unloadedDelegate;

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        try
                        {
                            adControl = currentAdProvider.LoadAdControl();
                            PublishAdControl(adControl);
                        }
                        catch
                        {
                            noAdToShowDelegate(currentAdProvider, EventArgs.Empty);
                        }
                    });

                CurrentAdProvider = currentAdProvider;
            }
            catch
            {
            }
           
        }

        /// <summary>
        /// Performs a weighted draw. deus is a uniform value from 0 to 999, taken by shuffling the
        /// list with random Guids. Each eligible provider's Probability extends a running total,
        /// and since the loop stops at the first match, a provider wins for values above the
        /// previous total up to its own. Example with weights 50 then 450: 0..50 picks the first,
        /// 51..500 the second, and 501..999 matches none.
        /// </summary>
        private IAdProvider Dice(bool excludeNoAdToShowProviders)
        {
            IAdProvider winner = null;

            var diceList = new List<int>();
            for (var i = 0; i < 1000; i++)
            {
                diceList.Add(i);
            }

            var deus = diceList.OrderBy(x => Guid.NewGuid()).First();

            var min = 0;
            var max = 0;
            foreach (var adNetworkProvider in _adProviders.Values.Where(x => x.Probability > 0))
            {
                if (!excludeNoAdToShowProviders || adNetworkProvider.SupportsOnNoAdToShowEvent)
                {
                    var currentMin = max;
                    max += adNetworkProvider.Probability;
                    if (deus >= min && deus <= max)
                    {
                        winner = adNetworkProvider;
                        break;
                    }
                    min = currentMin + 1;
                }
            }

            // When no range matched, for example because the weights total below 999, the
            // highest-weight eligible provider wins. First throws when none qualifies, and the
            // callers' catch blocks then end the attempt with no ad.
            if (winner == null && excludeNoAdToShowProviders != false)
            {
                winner = _adProviders.Values.OrderByDescending(x => x.Probability).First(x => x.Probability > 0 && x.SupportsOnNoAdToShowEvent);
            }
            else if (winner == null && !excludeNoAdToShowProviders)
            {
                winner = _adProviders.Values.OrderByDescending(x => x.Probability).First(x => x.Probability > 0);
            }
            return winner;
        }

        public enum GetProviderStrategy
        {
            Dice,
            Next
        }

        /// <summary>
        /// Walks positive-weight providers from highest weight down, skipping tried codes and the
        /// current provider. With none left it picks a random positive-weight provider other than
        /// the current one, which may already have been tried, and finally any positive-weight
        /// provider; First throws when there is none.
        /// </summary>
        private IAdProvider GetNextAdProvider(List<string> shownProviders)
        {
            IAdProvider result = null;
            foreach (var ap in _adProviders.Values.Where(x => x.Probability > 0).OrderByDescending(x => x.Probability))
            {
                if (shownProviders != null && shownProviders.Contains(ap.Code))
                {
                    continue;
                }

                if (ap != CurrentAdProvider)
                {
                    result = ap;
                    break;
                }
            }

            if (result == null)
            {
                result = _adProviders.Values.Where(x => x != CurrentAdProvider && x.Probability > 0).OrderBy(x => Guid.NewGuid()).FirstOrDefault();

                if (result == null)
                {
                    result = _adProviders.Values.Where(x => x.Probability > 0).OrderBy(x => Guid.NewGuid()).First();
                }
            }
            return result;
        }

        /// <summary>
        /// Only queues a timer stop; handlers on a provider that is still loading stay attached,
        /// and its AdShown handler starts the timer again while rotation is on.
        /// </summary>
        public void StopAds()
        {
            try
            {
                if (_rotateAds)
                {
                    StopTimer();
                }
            }
            catch
            {
            }
        }

     
    }
}
