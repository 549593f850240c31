/*
 * Tests the ad library: settings downloaded from a local one-request HTTP listener and kept or
 * dropped by version, XML parsing of settings, the weighted provider pick, and the banner control
 * choosing, showing and falling over between providers. Every test sets the settings of the shared
 * AdController. The constructor captures the settings in force, and Dispose puts them back and
 * deletes the stored copy. Downloads run under a SynchronizationContext that runs the completion
 * inline and signals when the operation is over, so a test can block on it. Banner tests instead
 * pump the dispatcher until OnAdShown fires or the timeout passes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;
using Begun.Ads.WindowsPhone7;
using braleTo.Common.Ads;
using braleTo.Common.Ads.AdProviders.Plus1;
using braleTo.Common.Ads.AdProviders.SupportAd;
using braleTo.Common.Ads.Contracts;
using braleTo.Common.Ads.Core;
using braleTo.Common.Ads.DAL;
using braleTo.Common.Serialization;
using Microsoft.Phone.Controls;
using Xunit;

namespace QuestionAction.Tests
{
    // The ad library (braleTo.Common.Ads): settings download and parsing, the provider pool, the banner control, Plus1.
    // All here share AdController.Instance, so they run in the storage collection, one at a time.
    [Collection("Storage")]
    public class AdTests : IDisposable
    {
        /// <summary>
        /// Storage key under which a downloaded settings object is saved. Tests read it back to see
        /// whether a download was stored, and Dispose deletes it so the next test starts with
        /// nothing stored.
        /// </summary>
        const string AdSettingsKey = "AdSettingsKey";
        /// <summary>
        /// Body the listener serves as Plus1's answer in the fall-over test, where Plus1 has to
        /// report that it has no ad.
        /// </summary>
        const string Plus1NoAd = "<!-- i4jgij4pfd4ssd -->";
        /// <summary>
        /// Upper bound for every wait on a download completion or a shown banner. A wait that runs
        /// out makes Assert.True fail instead of hanging the run.
        /// </summary>
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Reads back the stored settings and deletes them in Dispose.
        /// </summary>
        readonly IsolatedStorageAccessor _storage = new IsolatedStorageAccessor(new CommonSerializer());
        /// <summary>
        /// Runs before any test body, so it holds the settings that were in force before this test
        /// changed the shared controller.
        /// </summary>
        readonly AdSettings _saved = AdController.Instance.AdSettings;

        public void Dispose()
        {
            // The settings are restored first, so the next test in the collection starts from the
            // same state. The stored copy is then removed, so a later null check is not fooled by
            // an earlier download.
            AdController.Instance.AdSettings = _saved;
            _storage.Remove(AdSettingsKey);
        }

        [Fact]
        public void DownloadedNewerSettingsReplaceTheCurrentOnesAndAreStored()
        {
            // Starts from the defaults. The asserts below expect version 3 afterwards, so the
            // served version-3 answer has to count as newer than them.
            AdController.Instance.AdSettings = DefaultSettingsProvider.GetDefaultSettings();

            Download("200 OK", "<AdSettings Version=\"3\" Plus1Probability=\"7\" ShowAds=\"false\" />");

            // The same checks run on the in-memory settings and on the copy read back from
            // storage, so the two must agree.
            foreach (var settings in new[] { AdController.Instance.AdSettings, _storage.GetData<AdSettings>(AdSettingsKey) })
            {
                Assert.Equal(3, settings.Version);
                Assert.Equal(7, settings.Plus1Probability);
                Assert.False(settings.ShowAds);
                // The answer has no BegunProbability attribute, and both copies are expected to
                // hold 0 for it.
                Assert.Equal(0, settings.BegunProbability);
            }
        }

        /// <summary>
        /// Three ways a download must be ignored: a lower version (2 against the current 5), XML
        /// cut off mid-attribute so it cannot parse, and a 500 status whose body would otherwise be
        /// newer (9) and valid.
        /// </summary>
        [Theory]
        [InlineData("200 OK", "<AdSettings Version=\"2\" Plus1Probability=\"7\" />")]
        [InlineData("200 OK", "<AdSettings Version=\"9\" Plus1Probability=")]
        [InlineData("500 Internal Server Error", "<AdSettings Version=\"9\" Plus1Probability=\"7\" />")]
        public void OlderOrBrokenSettingsLeaveTheCurrentOnes(string status, string answer)
        {
            var current = new AdSettings { Version = 5, Plus1Probability = 1 };
            AdController.Instance.AdSettings = current;

            Download(status, answer);

            // Assert.Same checks the reference and not only the values: the controller must not
            // have swapped in a new object.
            Assert.Same(current, AdController.Instance.AdSettings);
            Assert.Equal(1, current.Plus1Probability);
            // Null here means nothing was saved under the key by the failed or older download.
            Assert.Null(_storage.GetData<AdSettings>(AdSettingsKey, false, false));
        }

        /// <summary>
        /// Russian and Ukrainian cultures both ask for the ".ru" file and English asks for the
        /// plain one. For example, under ru-RU the pattern url + "/adsettings{0}.xml" must produce
        /// a request line that starts with "GET /adsettings.ru.xml?".
        /// </summary>
        [Theory]
        [InlineData("ru-RU", "/adsettings.ru.xml?")]
        [InlineData("uk-UA", "/adsettings.ru.xml?")]
        [InlineData("en-US", "/adsettings.xml?")]
        public void SettingsForTheCurrentCultureComeFromItsUri(string culture, string path)
        {
            var old = CultureInfo.CurrentCulture;
            // The culture is switched only around the call. The finally block restores it even if
            // the download throws, so no other test runs under it.
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try
            {
                Download("200 OK", "<AdSettings Version=\"1\" />", url => AdController.Instance.DownloadAdSettingsForCurrentCultureAsync(url + "/adsettings{0}.xml"));
            }
            finally
            {
                CultureInfo.CurrentCulture = old;
            }
            // _requestLine is written by the listener thread before it answers. Download has
            // already waited for the completion, which needs that answer, so the field is set by
            // now.
            Assert.StartsWith("GET " + path, _requestLine);
        }

        [Fact]
        public void XmlSettingsProviderReadsEveryAttribute()
        {
            var settings = new AdSettings { ShowAds = true };
            // Gives each of the twenty attributes a distinct value, so a mix-up between two
            // properties shows up as a mismatch. The XML spells AdMobiProbability while the
            // property is AdmobiProbability.
            XmlAdSettingsProvider.RenderSettingsFromXml(settings, XElement.Parse(
                "<AdSettings Version='20' Plus1Probability='1' AdMobiProbability='2' InMobiProbability='3' AddduplexProbability='4' " +
                "BegunProbability='5' AdCampProbability='6' TorraNorProbability='7' SupportDeveloperProbability='8' MMediaProbability='9' " +
                "RotationInterval='10' WifiRotationInterval='11' ExitButtonSize='12' ShowAfterExitSeconds='13' ShowAds='false' " +
                "ShowExitButton='true' ShowAfterExit='true' RotateAds='true' CustomBannerUrl='http://b/' CustomBannerNavigationUrl='http://n/' />"));

            // The expected values are listed in the same order as the property array below.
            // Comparing the two arrays reports every mismatch in one failure.
            Assert.Equal(new object[] { 20, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, false, true, true, true, "http://b/", "http://n/" },
                new object[]
                {
                    settings.Version, settings.Plus1Probability, settings.AdmobiProbability, settings.InMobiProbability,
                    settings.AddduplexProbability, settings.BegunProbability, settings.AdCampProbability, settings.TorraNorProbability,
                    settings.SupportDeveloperProbability, settings.MMediaProbability, settings.RotationInterval, settings.WifiRotationInterval,
                    settings.ExitButtonSize, settings.ShowAfterExitSeconds, settings.ShowAds, settings.ShowExitButton, settings.ShowAfterExit,
                    settings.RotateAds, settings.CustomBannerUrl, settings.CustomBannerNavigationUrl
                });

            // absent or unreadable attributes keep what the settings had
            XmlAdSettingsProvider.RenderSettingsFromXml(settings, XElement.Parse("<AdSettings Version='new' ShowAds='maybe' CustomBannerUrl='' />"));
            // "new" is not a number and "maybe" is not a boolean, so Version and ShowAds keep 20
            // and false. InMobiProbability is absent and keeps 3, and the empty CustomBannerUrl
            // keeps the old address.
            Assert.Equal(20, settings.Version);
            Assert.False(settings.ShowAds);
            Assert.Equal(3, settings.InMobiProbability);
            Assert.Equal("http://b/", settings.CustomBannerUrl);
        }

        [Fact]
        public void PoolPicksByProbabilityAmongProvidersThatCanSayTheyHaveNoAd()
        {
            // SupportDeveloperProbability is the largest weight here, yet the assert below admits
            // only InMobi and MMedia, so Support never wins this pick.
            AdController.Instance.AdSettings = new AdSettings { ShowAds = true, InMobiProbability = 900, MMediaProbability = 100, SupportDeveloperProbability = 1000 };

            var picked = Enumerable.Range(0, 200).Select(i =>
            {
                var pool = new AdProviderPool();
                // A fresh pool and banner for each of the 200 draws. Each draw is initialized,
                // started, and has its current provider read straight away.
                pool.InitializeAdProviders(new AdControl());
                pool.StartAds();
                return pool.CurrentAdProvider.Code;
            }).ToList();
            // Processes what the 200 started pools queued before the test ends, so none of it runs
            // during a later test.
            Dispatcher.Run();

            Assert.All(picked, code => Assert.Contains(code, new[] { "InMobi", "MMedia" }));
            // MMedia carries 100 of the 1000 weight shared with InMobi, about 20 of 200 picks. The
            // range 1–60 tolerates chance but fails if the weights are ignored, since an even
            // split would give about 100.
            Assert.InRange(picked.Count(code => code == "MMedia"), 1, 60);
        }

        [Fact]
        public void BannerShowsThePlus1AdParsedFromItsAnswer()
        {
            // Plus1 holds 1000 of 1001 weight. The Support entry of 1 keeps a provider available
            // behind it.
            AdController.Instance.AdSettings = new AdSettings { ShowAds = true, Plus1Probability = 1000, SupportDeveloperProbability = 1 };
            UIElement[] children;

            // The served ad has a title, content and link but no image. The asserts expect the
            // text part shown and the image part collapsed.
            var shown = ShowBanner("<ad><title>Truth or dare</title><content>Tonight</content><link>http://ad.example/</link></ad>", out children);

            Assert.Equal(Plus1AdProvider.Plus1Code, shown.AdType);
            var plus1 = Assert.IsType<Plus1Control>(shown.AdControl);
            // The banner's grid must hold the Plus1 control and nothing else.
            Assert.Equal(new UIElement[] { plus1 }, children);
            Assert.Equal("Truth or dare", ((TextBlock)plus1.FindName("Header")).Text);
            Assert.Equal("Tonight", ((TextBlock)plus1.FindName("Content")).Text);
            Assert.Equal(Visibility.Visible, ((UIElement)plus1.FindName("Text")).Visibility);
            Assert.Equal(Visibility.Collapsed, ((UIElement)plus1.FindName("Image")).Visibility);
        }

        [Fact]
        public void Plus1RequestThatCannotBeMade_ReportedToItsCaller()
        {
            Exception error = null;

            // A file URI with a null second argument. The error is checked as soon as the call
            // returns, so the callback must have run with its exception before then.
            Plus1Control.GetStringFromUrl(new Uri("file:///plus1/ad.xml"), null, (result, exception) => error = exception);

            Assert.IsType<InvalidCastException>(error);
        }

        [Fact]
        public void BannerFallsOverToTheNextProviderWhenOneHasNoAd()
        {
            // Plus1 answers that it has no ad, the Millennial Media SDK has none without a network: the Support button shows
            AdController.Instance.AdSettings = new AdSettings { ShowAds = true, Plus1Probability = 600, MMediaProbability = 400, SupportDeveloperProbability = 1 };
            UIElement[] children;

            // Plus1 gets the no-ad body. Per the test's comment, MMedia has no ad either, so the
            // banner must reach Support despite its weight of 1.
            var shown = ShowBanner(Plus1NoAd, out children);

            Assert.Equal(SupportAdProvider.SupportAdCode, shown.AdType);
            Assert.IsType<SupportControl>(shown.AdControl);
            // After falling over, only the Support control is left in the banner's grid.
            Assert.Equal(new UIElement[] { shown.AdControl }, children);
        }

        [Fact]
        public void BegunRunsItsPageInTheBrowserOfItsDefaultTemplate()
        {
            // On a machine with a network interface up the SDK opens its page (the stand-in browser loads nothing) and
            // waits for the page's script: it reports nothing, so the banner keeps it and does not fall over
            AdController.Instance.AdSettings = new AdSettings { ShowAds = true, BegunProbability = 1000, SupportDeveloperProbability = 1 };
            // An Application is created only if none exists yet, since an earlier test may already
            // have made one.
            if (Application.Current == null) new Application();
            var banner = new AdControl { BegunPadId = "1", BegunBlockId = "2", HelpDevelopersAppId = "4" };
            var shown = false;
            banner.OnAdShown += (sender, args) => shown = true;
            var frame = new PhoneApplicationFrame { Content = banner };
            WebBrowser browser = null;

            // Polls through banner grid, BegunAdvertising, first visual child, and the element
            // named wBrowser. Each step may still be null until the template is applied, and the
            // wait ends once the browser has a Source.
            Assert.True(Dispatcher.RunUntil(() =>
            {
                var begun = ((Grid)banner.Content).Children.OfType<BegunAdvertising>().SingleOrDefault();
                var root = begun == null ? null : (Grid)VisualTreeHelper.GetChild(begun, 0);
                browser = root == null ? null : (WebBrowser)root.FindName("wBrowser");
                return browser != null && browser.Source != null;
            }, Timeout));
            // Drains whatever the page load queued before the checks below.
            Dispatcher.Run();

            Assert.StartsWith("http://appsmobile.begun.ru/windows.html?", browser.Source.ToString());
            Assert.EndsWith("&bgColor=0|0|0", browser.Source.ToString());
            Assert.IsType<Rectangle>(((Grid)browser.Parent).FindName("AlwaysWithWings"));
            // OnAdShown never fired and the Begun control is still the only child, so the banner
            // did not fall over to another provider.
            Assert.False(shown);
            Assert.IsType<BegunAdvertising>(((Grid)banner.Content).Children.Single());
            // Takes the banner off the frame and runs the dispatcher, so work caused by the unload
            // finishes inside this test.
            frame.Content = null;
            Dispatcher.Run();
        }

        [Fact]
        public void BannerShowsNoAdWhenShowAdsIsOff()
        {
            // MMedia has all the weight, yet ShowAds false must keep the banner empty.
            AdController.Instance.AdSettings = new AdSettings { ShowAds = false, MMediaProbability = 1000, SupportDeveloperProbability = 1 };
            var banner = new AdControl();
            var shown = false;
            banner.OnAdShown += (sender, args) => shown = true;

            var frame = new PhoneApplicationFrame { Content = banner };
            // Runs the dispatcher once with no stop condition. Whatever the banner queued on load
            // has run before the checks.
            Dispatcher.Run();

            Assert.False(shown);
            // No provider control was added to the banner's grid.
            Assert.Empty(((Grid)banner.Content).Children);
            frame.Content = null;
        }

        #region Helpers

        /// <summary>Puts a banner on the screen, with the machine's web proxy pointed at a listener that gives Plus1's answer.</summary>
        static AdShownEventArgs ShowBanner(string plus1Answer, out UIElement[] children)
        {
            if (Application.Current == null) new Application();
            // Saved so the finally block can restore it. The listener answers one request, so the
            // banner's first request through the default proxy gets the Plus1 answer, whatever
            // host it names.
            var proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Serve("200 OK", plus1Answer));
            try
            {
                AdShownEventArgs shown = null;
                // Ids for Plus1, the page, MMedia and Support. Their values only need to be
                // non-empty for the providers to be tried.
                var banner = new AdControl { Plus1AppId = "1", PageId = "2", MMediaId = "3", HelpDevelopersAppId = "4" };
                banner.OnAdShown += (sender, args) => shown = args;
                var frame = new PhoneApplicationFrame { Content = banner };

                // Pumps the dispatcher until an ad is reported or the timeout passes.
                Assert.True(Dispatcher.RunUntil(() => shown != null, Timeout));
                // The children are copied before the banner is taken off the frame.
                children = ((Grid)banner.Content).Children.ToArray();
                frame.Content = null;
                Dispatcher.Run();
                return shown;
            }
            finally
            {
                // Restored even if an assert above failed, so no other test sends requests to a
                // dead listener.
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        /// <summary>AdController's download from a listener of the test's own, waited for until its completion has run.</summary>
        static void Download(string status, string answer, Action<string> download = null)
        {
            var context = new CompletionContext();
            var old = SynchronizationContext.Current;
            // Installed only while the download is started. An asynchronous operation begun now is
            // expected to capture this context and post its completion to it later.
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                var url = "http://127.0.0.1:" + Serve(status, answer);
                (download ?? (u => AdController.Instance.DownloadAdSettingsAsync(u + "/adsettings.xml")))(url);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(old);
            }
            // The wait succeeds only once OperationCompleted has run, after the completion
            // callback has been posted.
            Assert.True(context.Completed.WaitOne(Timeout));
        }

        /// <summary>Runs the completion inline and says when the async operation is over.</summary>
        class CompletionContext : SynchronizationContext
        {
            public readonly ManualResetEvent Completed = new ManualResetEvent(false);
            /// <summary>
            /// Runs the callback at once on the posting thread instead of queueing it, since no
            /// message loop is running here.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { d(state); }
            /// <summary>
            /// Signals the waiting test when the operation reports that it is over.
            /// </summary>
            public override void OperationCompleted() { Completed.Set(); }
        }

        /// <summary>
        /// Request line of the latest request served. Static is enough because tests in the
        /// collection run one at a time.
        /// </summary>
        static string _requestLine;

        /// <summary>A one-request HTTP listener on 127.0.0.1 (also usable as a proxy); returns its port.</summary>
        static int Serve(string status, string answer)
        {
            // Port 0 lets the system pick a free port, which the method returns.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A background thread, so a listener that never gets its request does not keep the
            // test process alive.
            new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    _requestLine = reader.ReadLine();
                    // Skips the header lines up to the blank line that ends them. Any request body
                    // is ignored.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    var body = Encoding.UTF8.GetBytes(answer);
                    // Content-Length counts the UTF-8 bytes of the body, not the characters of the
                    // string. Connection: close tells the client the connection ends after this
                    // answer.
                    var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/xml\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
                // Stops after one client, so a second request to this port is refused.
                listener.Stop();
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        #endregion
    }
}
