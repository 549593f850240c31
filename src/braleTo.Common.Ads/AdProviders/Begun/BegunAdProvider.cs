/*
 * Creates the Begun ad control for the ad rotation and contains BegunAdv, which drives the ad page
 * inside a WebBrowser through script calls. BegunAdProvider configures a BegunAdvertising control
 * with AppId1 and AppId2, maps its string events onto the base notifications on the UI dispatcher,
 * and detaches its handlers on unload. BegunAdv loads the page and opens outside http links in the
 * system browser. It listens for script notifications of the form "BegunM:event:message" and
 * answers AdInit with setup parameters and AdLoaded with startAd. Script calls are sent only after
 * AdInit has arrived.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Begun.Ads.WindowsPhone7;
using braleTo.Common.Ads.Contracts;
using braleTo.Common.Ads.Core;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;

namespace braleTo.Common.Ads.AdProviders.Begun
{
    public class BegunAdProvider : AdProviderBase
    {
        public static string BegunCode = "Begun";
        public override string Code { get { return BegunCode; } }
        /// <summary>
        /// True because the AdError event from the control is mapped to OnNoAdToShow below.
        /// </summary>
        public override bool SupportsOnNoAdToShowEvent { get { return true; } }
        public override AdProviderType AdProviderType { get { return AdProviderType.Money; } }
        public override void InitializeProbability()
        {
            try
            {
                Probability = AdController.Instance.AdSettings.BegunProbability;
            }
            catch { }
        }
        protected override FrameworkElement LoadAdControlCore()
        {
            // AdControlHeight comes from the base; PadId and BlockId reach BegunAdv only once the
            // template is applied and the network check passes.
            var begunAdControl = new BegunAdvertising
                                     {
                                         Height = AdControlHeight,
                                         PadId = AppId1,
                                         BlockId = AppId2
                                     };


            RoutedEventHandler begunLoadedDelegate = (sender, args) =>
                                                         {
                                                             try
                                                             {
                                                                 // tell who ever is interested, that we are loaded
                                                                 OnControlLoaded();
                                                                 // The control collapses itself in OnApplyTemplate
                                                                 // and toggles visibility on AdStarted and AdStopped;
                                                                 // this makes it visible once loaded.
                                                                 begunAdControl.Visibility = Visibility.Visible;
                                                             }
                                                             catch
                                                             {
                                                             }
                                                         };

            begunAdControl.Loaded += begunLoadedDelegate;

            // Subscribing here, before the template is applied, matters: BegunAdvertising hands
            // BegunAdv the AdvEvent delegate as it stands when BegunAdv is created, and handlers
            // added later are not reached by page events.
            BegunAdvEventHandler begunDelegate = (sender, args) =>
            {
                // Events without a type are dropped before anything is dispatched.
                if (args == null || args.EventType == null)
                {
                    return;
                }
                // Events can arrive on a thread-pool thread, since the network check raises
                // AdError from there, so the mapping runs on the UI dispatcher.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        // Only the click type is matched case-insensitively; AdError and AdStarted
                        // must match exactly, and any other type, such as AdInit or AdLoaded, is
                        // ignored here.
                        if (args.EventType.Equals("AdClickThru", StringComparison.OrdinalIgnoreCase))
                        {
                            OnAdClicked(args.EventMessage);
                        }
                        else if (args.EventType.Equals("AdError"))
                        {
                            OnNoAdToShow();
                        }
                        else if (args.EventType.Equals("AdStarted"))
                        {
                            OnAdShown(null);
                        }
                    }
                    catch
                    {
                    }
                });
            };
            begunAdControl.AdvEvent += begunDelegate;


            RoutedEventHandler begunUnloadedDelegate = null;
            // Removes all three handlers before reporting, so a control that has left the tree no
            // longer raises notifications into this provider.
            begunUnloadedDelegate = (sender, args) =>
                                        {
                                            try
                                            {
                                                begunAdControl.Unloaded -= begunUnloadedDelegate;
                                                begunAdControl.AdvEvent -= begunDelegate;
                                                begunAdControl.Loaded -= begunLoadedDelegate;

                                                // tell everyone that we have finished
                                                OnControlUnloaded();
                                            }
                                            catch
                                            {
                                            }
                                        };
            begunAdControl.Unloaded += begunUnloadedDelegate;

            return begunAdControl;
        }
    }
}

namespace Begun.Ads.WindowsPhone7
{
    public class BegunAdv
    {
        private const string BEGUNM = "BegunM";
        /// <summary>
        /// Chosen once per instance, so every read of URI carries the same number and the
        /// Navigating check can recognise the ad page's own address.
        /// </summary>
        private int rnd = new Random().Next();
        private bool isLoaded = false;
        /// <summary>
        /// Rebuilt on each read, with the current background colour as decimal R|G|B components;
        /// for example, pure white gives 255|255|255.
        /// </summary>
        private string URI
        {
            get
            {
                var backgroundBrush = Utils.FetchBackGroundColor();
                return "http://appsmobile.begun.ru/windows.html?" + rnd + "&bgColor=" + string.Format("{0}|{1}|{2}", backgroundBrush.Color.R, backgroundBrush.Color.G, backgroundBrush.Color.B);
            }
        }
        private BegunAdvEventHandler AdvEvent;
        private WebBrowser web;
        public WebBrowser advertising
        {
            get
            {
                return web;
            }
        }

        /// <summary>
        /// Sends lat and lon in invariant culture so the decimal separator is always a dot; a null
        /// value sends nothing, and call ignores it until AdInit has arrived.
        /// </summary>
        internal GpsLocation? CurrentLocation
        {
            set
            {
                var vars = new Dictionary<string, object>();
                if (!value.HasValue)
                {
                    return;
                }
                vars.Add("lat", value.Value.Latitude.ToString(CultureInfo.InvariantCulture));
                vars.Add("lon", value.Value.Longitude.ToString(CultureInfo.InvariantCulture));

                call("setAdditionalParams", vars);
            }
        }

        /// <summary>
        /// The whole setup sits inside a try; if the URI is rejected, AdError is raised and no
        /// navigation or script handlers are attached.
        /// </summary>
        public BegunAdv(WebBrowser wb, string PadId, string BlockId, BegunAdvEventHandler e)
        {
            try
            {
                web = wb;
                web.IsScriptEnabled = true;
                web.IsHitTestVisible = false;
                AdvEvent = e;
                try
                {
                    web.Navigate(new Uri(URI));
                }
                catch (UriFormatException)
                {
                    OnAdvEvent("AdError", "invalid url format");
                    return;
                }

                web.Navigating += (sender, args) =>
                {
                    try
                    {
                        // Non-http(s) URIs and the ad page's own address pass through unchanged;
                        // every other http(s) navigation is cancelled and opened in the system
                        // browser instead.
                        if (!Utils.IsHttpURI(args.Uri.ToString()) || string.Equals(args.Uri.ToString(), URI, StringComparison.OrdinalIgnoreCase)) //shloud be http or https
                        {
                            return;
                        }
                        args.Cancel = true;
                        var task = new Microsoft.Phone.Tasks.WebBrowserTask { Uri = args.Uri };
                        task.Show();
                    }
                    catch (Exception)
                    { //nop 
                    }
                };

                web.ScriptNotify += (sender, args) =>
                {
                    try
                    {
                        // Example: "BegunM:AdLoaded" splits into BegunM and AdLoaded, raises
                        // AdLoaded with an empty message and then calls startAd; a notification
                        // without a second segment throws on pars[1] and is ignored by the catch.
                        var pars = args.Value.ToString().Split(new char[] { ':' });
                        if (pars[0] != BEGUNM)
                        {
                            return;
                        }
                        // The event is raised before the switch, so listeners see AdInit and
                        // AdLoaded before the replies below are sent.
                        OnAdvEvent(pars[1], (pars.Length > 2) ? pars[2] : "");

                        switch (pars[1])
                        {
                            //AdInit pars[2] - not in use 
                            case "AdInit":
                                // Must be set before call("initAd"), because both call overloads
                                // return without doing anything while isLoaded is false.
                                this.isLoaded = true;
                                var initAdParams = new Dictionary<string, object>();
                                initAdParams.Add("environmentVars", "pad_id:" + PadId + "|block_id:" + BlockId + "|ua:HTC-8500/1.2 Mozilla/4.0 (compatible; MSIE 6.0; Windows CE; IEMobile 7.6) UP.Link/6.3.1.17.0");
                                // The layout size sent is the browser's current rendered size, as
                                // text.
                                initAdParams.Add("layoutWidth", this.web.ActualWidth.ToString());
                                initAdParams.Add("layoutHeight", this.web.ActualHeight.ToString());
                                var additionalParams = new Dictionary<string, object>();
                                initAdParams.Add("additionalParams", additionalParams);
                                var deviceid = Utils.GetDeviceUniqueID();
                                var wliveid = Utils.GetUserWindowsLiveAnonymousID();
                                var device = Utils.GetDeviceName();
                                var devicemanufacturer = Utils.GetDeviceManufacturer();
                                additionalParams.Add("deviceid", deviceid);
                                additionalParams.Add("wliveid", wliveid);
                                additionalParams.Add("device", device);
                                additionalParams.Add("devicemanufacturer", devicemanufacturer);
                                call("initAd", initAdParams);
                                break;
                            case "AdLoaded":
                                call("startAd");
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                };
            }
            catch (Exception)
            {
                //nop
            }
        }

        /// <summary>
        /// Runs BegunM.func() in the page through eval; a SystemException from InvokeScript is
        /// swallowed, so a failed call simply has no effect.
        /// </summary>
        internal void call(string func)
        {
            if (!this.isLoaded)
            {
                return;
            }
            try
            {
                web.InvokeScript("eval", new String[] { BEGUNM + "." + func + "()" });
            }
            catch (SystemException)
            {
            }
        }

        /// <summary>
        /// Like the parameterless overload, but passes the dictionary, serialized by Utils.ToJson,
        /// as the single argument, as in call("initAd", initAdParams).
        /// </summary>
        internal void call(string func, Dictionary<string, object> p)
        {
            if (!this.isLoaded)
            {
                return;
            }
            try
            {
                web.InvokeScript("eval", new String[] { BEGUNM + "." + func + "(" + Utils.ToJson(p) + ")" });
            }
            catch (SystemException)
            {
            }
        }

        /// <summary>
        /// Forwards to the handler given to the constructor; if there is none, the arguments are
        /// built and dropped.
        /// </summary>
        private void OnAdvEvent(string evntType, string evntMsg)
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
    }
}
