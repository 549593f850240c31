/*
 * Hosts the Begun ad in a templated control that stays collapsed until the page reports AdStarted
 * and collapses again on AdStopped. When the template is applied, it reads the network type on a
 * thread-pool thread. If Utils.monitorNetStateOk accepts that type, a BegunAdv is created on the
 * UI thread around the wBrowser template part; otherwise AdError is raised. stopAd, startAd and
 * location updates reach the ad only once that BegunAdv exists.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using System.Threading;

namespace Begun.Ads.WindowsPhone7
{
    public class BegunAdvertising : ContentControl
    {
        private const string Advertising = "Advertising";

        #region Public properties

        public static readonly DependencyProperty PadIdProperty =
            DependencyProperty.Register("PadId", typeof(string), typeof(BegunAdvertising), null);
        public static readonly DependencyProperty BlockIdProperty =
            DependencyProperty.Register("BlockId", typeof(string), typeof(BegunAdvertising), null);
        public static readonly DependencyProperty GpsLocationProperty =
            DependencyProperty.Register(
            "GpsLocation",
            typeof(GpsLocation?),
            typeof(BegunAdvertising),
            new PropertyMetadata(PropertyChanged));

        public string BlockId
        {
            get { return GetValue(BlockIdProperty) as string; }
            set { SetValue(BlockIdProperty, value); }
        }

        public string PadId
        {
            get { return GetValue(PadIdProperty) as string; }
            set { SetValue(PadIdProperty, value); }
        }

        /// <summary>
        /// SetValue stores the value; it reaches the ad only when adv exists, and BegunAdv itself
        /// ignores it until its page has sent AdInit.
        /// </summary>
        public GpsLocation? GpsLocation
        {
            get { return (GpsLocation?)GetValue(GpsLocationProperty); }
            set
            {
                SetValue(GpsLocationProperty, value);
                if (adv == null)
                {
                    return;
                }
                adv.CurrentLocation = value;
            }
        }

        #endregion

        #region Public events

        /// <summary>
        /// Private and assigned rather than subscribed in OnApplyTemplate, so it holds that one
        /// handler; CheckCurrentNetworkType raises it from a thread-pool thread.
        /// </summary>
        private event EventHandler NetworkInterfaceTypeChanged;

        public event BegunAdvEventHandler AdvEvent;

        #endregion

        #region Private fields

        /// <summary>
        /// Written on the thread-pool thread just before the event is raised, and read by the
        /// handler on that same thread.
        /// </summary>
        private NetworkInterfaceType _currentNetworkType;

        private BegunAdv adv;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public BegunAdvertising()
        {
            // Selects this type's default style, which has to supply the wBrowser and
            // AlwaysWithWings template parts used in OnApplyTemplate.
            DefaultStyleKey = typeof(BegunAdvertising);
        }

        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BegunAdvertising)d).PropertyChanged();
        }

        void PropertyChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PropertyChanged();
        }

        void PropertyChanged()
        {
        }

        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();
                // Starts collapsed so an empty frame is not shown before the page reports
                // AdStarted.
                Visibility = Visibility.Collapsed;
                AdvEvent += new BegunAdvEventHandler((sender, args) =>
                {
                    try
                    {
                        switch (args.EventType)
                        {
                            case "AdStarted":
                                Visibility = Visibility.Visible;
                                break;
                            case "AdStopped":
                                Visibility = Visibility.Collapsed;
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        // silent catch
                    }
                });
                NetworkInterfaceTypeChanged = delegate(object source, EventArgs args)
                {
                    if (Utils.monitorNetStateOk(_currentNetworkType))
                    {
                        // BegunAdv works on the WebBrowser, which belongs to the UI thread, so
                        // construction is posted to the dispatcher instead of running on the pool
                        // thread.
                        base.Dispatcher.BeginInvoke(delegate
                        {
                            try
                            {
                                // AdvEvent is passed as its current delegate, so only handlers
                                // subscribed by now, including the visibility handler above,
                                // receive page events.
                                adv = new BegunAdv((GetTemplateChild("wBrowser") as WebBrowser), PadId, BlockId, AdvEvent);
                                Rectangle rectangle = GetTemplateChild("AlwaysWithWings") as Rectangle;
                                // BegunAdv makes the browser not hit-testable, so taps land on
                                // this overlay rectangle, which asks the page to set its location.
                                rectangle.MouseLeftButtonUp += delegate(object sender, System.Windows.Input.MouseButtonEventArgs args2)
                                {
                                    adv.call("setLocation");
                                };

                            }
                            catch (Exception)
                            {
                                // nop
                            }
                        });
                    }
                    else
                    {
                        // Raised on the pool thread; the visibility handler ignores AdError, and
                        // other subscribers have to marshal to the UI thread themselves.
                        this.OnAdvEvent("AdError", "Check internet connection!");
                    }
                };

                CheckCurrentNetworkType();
            }
            catch (Exception)
            {
                // nop
            }
        }

        /// <summary>
        /// Raising happens inside a try, so an exception from any subscriber is swallowed.
        /// </summary>
        private void OnAdvEvent(string evntType, string evntMsg)
        {
            try
            {
                BegunAdvEventArgs args = new BegunAdvEventArgs();
                args.EventType = evntType;
                args.EventMessage = evntMsg;
                if (AdvEvent == null)
                {
                    return;
                }
                AdvEvent(this, args);
            }
            catch (Exception)
            {
                // nop
            }
        }

        /// <summary>
        /// Neither this nor startAd does anything before BegunAdv exists, and BegunAdv drops the
        /// call until its page has sent AdInit.
        /// </summary>
        public void stopAd()
        {
            try
            {
                if (adv == null)
                {
                    return;
                }
                adv.call("stopAd");
            }
            catch (Exception)
            {
                // nop
            }
        }

        public void startAd()
        {
            try
            {
                if (adv == null)
                {
                    return;
                }
                adv.call("startAd");
            }
            catch (Exception)
            {
                // nop
            }
        }

        private void CheckCurrentNetworkType()
        {
            try
            {
                // Must do this on a background thread, since NetworkInterfaceType takes some time (and we don't want to do it repeatedly)
                ThreadPool.QueueUserWorkItem(delegate(object o)
                {
                    try
                    {
                        _currentNetworkType = NetworkInterface.NetworkInterfaceType;
                        if (NetworkInterfaceTypeChanged == null)
                        {
                            return;
                        }
                        NetworkInterfaceTypeChanged(this, EventArgs.Empty);
                    }
                    catch (Exception)
                    {
                        // silent catch
                    }
                });
            }
            catch (Exception)
            {
                // silent catch
            }
        }
    }
}
