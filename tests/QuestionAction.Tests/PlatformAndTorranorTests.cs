/*
 * Tests the Torranor ad SDK inside a simulated phone. Each banner test starts from an empty id
 * store and a new application, frame and page. The SDK's HTTP traffic goes through a loopback
 * proxy that gives canned answers to handshakes and ad requests. WithBanner subscribes to the
 * banner's three outcome events, runs the test body while the proxy is live, then waits briefly
 * and clears storage. The proxy logs each request line and can hold back a set number of
 * handshakes or ad requests to force the SDK's timeouts. The last test builds the SDK's
 * full-screen page by navigating to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Torranor.Ad;
using Xunit;

namespace QuestionAction.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, so this class and any other class in
    /// the "Storage" collection never touch the shared isolated store or the global proxy at the
    /// same time.
    /// </summary>
    [Collection("Storage")]
    public class PlatformAndTorranorTests
    {
        /// <summary>
        /// A new Application, PhoneApplicationService and frame are made for each call, so no page
        /// or lifetime handler from an earlier test stays attached; the frame must be the root
        /// visual for pages and the SDK's controls to be shown.
        /// </summary>
        private static PhoneApplicationFrame NewPhone()
        {
            new Application();
            new PhoneApplicationService();
            var frame = new PhoneApplicationFrame();
            Application.Current.RootVisual = frame;
            return frame;
        }

        /// <summary>
        /// Deletes the two files named after the handshake's cid and cuid values, if present, so
        /// every test starts without ids stored by an earlier run.
        /// </summary>
        private static void ClearSdkStorage()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (var file in new[] { "cid.txt", "cuid.txt" })
                    if (store.FileExists(file)) store.DeleteFile(file);
        }

        /// <summary>An HTTP proxy on 127.0.0.1 of the test's own: the SDK's requests to its ad server come here.</summary>
        private sealed class AdServer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the OS pick a free port; the chosen port is read back from LocalEndpoint
            /// when the proxy is installed.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Captured at construction so Dispose can put the process-wide default proxy back.
            /// </summary>
            private readonly IWebProxy _oldProxy = WebRequest.DefaultWebProxy;
            public readonly List<string> Requests = new List<string>();
            public string AdError = "OK";
            public string HandShake = "<handShake status=\"OK\">\n  <cid>C-17</cid>\n  <cuid>U-42</cuid>\n</handShake>";
            /// <summary>
            /// Each counter is checked and then decremented per matching request, so a value of 1
            /// holds only the first one: 1 &gt; 0 holds it and leaves 0, and the next request sees
            /// 0 &gt; 0 and is answered.
            /// </summary>
            public int SlowHandShakes, SlowAdRequests; // so many of each get no answer

            public AdServer()
            {
                _listener.Start();
                // Every WebRequest that uses the default proxy now reaches this listener, so the
                // SDK's ad server URLs need no change.
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)_listener.LocalEndpoint).Port);
                Task.Run(Serve);
            }

            /// <summary>
            /// The loop ends only when AcceptTcpClientAsync throws, which happens once Dispose
            /// stops the listener.
            /// </summary>
            private async Task Serve()
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await _listener.AcceptTcpClientAsync(); } catch { return; }
                    // Each connection is answered on its own task, so a held slow request does not
                    // block the next one.
                    _ = Task.Run(() => Answer(client));
                }
            }

            private void Answer(TcpClient client)
            {
                using (client)
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var requestLine = reader.ReadLine();
                    string line;
                    // Header lines are read and dropped up to the blank line that ends them;
                    // request bodies are never read.
                    while (!string.IsNullOrEmpty(line = reader.ReadLine())) { }
                    // Through a proxy the request line carries the full URL, so the path and query
                    // can be matched in it directly.
                    var handShake = requestLine.Contains("/actions/createClient");
                    bool slow;
                    // The lock keeps the request log and the counters consistent, because
                    // connections are answered on parallel tasks.
                    lock (Requests)
                    {
                        Requests.Add(requestLine);
                        slow = handShake ? SlowHandShakes-- > 0 : SlowAdRequests-- > 0;
                    }
                    if (slow)
                    {
                        // no answer: held until the SDK gives up and closes the connection
                        stream.ReadTimeout = 30000;
                        // The read ends when the SDK closes the socket (Read returns 0) or after
                        // 30 s, when the timeout throws IOException.
                        try { while (stream.Read(new byte[256], 0, 256) > 0) { } } catch (IOException) { }
                        return;
                    }
                    // The ad body's script functions return AdError and a 300 by 50 size; the
                    // tests expect the SDK to read these to choose its event and the browser's
                    // width.
                    var body = handShake
                        ? HandShake
                        : "<a href=\"http://ads.example/landing\">ad</a><script>function GetIaError() { return '" + AdError +
                          "'; } function GetIaAdWidth() { return '300'; } function GetIaAdHeight() { return '50'; }</script>";
                    var bytes = Encoding.UTF8.GetBytes(body);
                    // Content-Length counts the UTF-8 body bytes, not characters, and the
                    // connection closes after one reply.
                    var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nConnection: close\r\nContent-Length: " + bytes.Length + "\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }

            public void Dispose()
            {
                _listener.Stop();
                WebRequest.DefaultWebProxy = _oldProxy;
            }
        }

        /// <summary>A banner of the SDK on a page of a new phone, its requests going to the given server; what it reports is listed.</summary>
        private static void WithBanner(AdServer server, Action<TorranorAd, List<string>> test)
        {
            // Stored ids are cleared before the phone is built, so the first request the SDK sends
            // is a handshake.
            ClearSdkStorage();
            var frame = NewPhone();
            var grid = new Grid();
            frame.Content = new PhoneApplicationPage { Content = grid };
            var outcomes = new List<string>();
            try
            {
                // Disposing the server inside the try stops the listener and restores the proxy
                // before the finally waits and clears storage.
                using (server)
                {
                    var ad = new TorranorAd("QA_App", TorranorAd.IaAdType.IaAdType_Banner, 60,
                        new Dictionary<TorranorAd.IaOptionalParams, string> { { TorranorAd.IaOptionalParams.Key_OptionalAdWidth, "480" } });
                    ad.AdReceived += s => outcomes.Add("received");
                    ad.DefaultAdReceived += s => outcomes.Add("default");
                    ad.AdFailed += s => outcomes.Add("failed");
                    grid.Children.Add(ad);
                    test(ad, outcomes);
                }
            }
            finally
            {
                Dispatcher.Wait(TimeSpan.FromMilliseconds(200)); // the SDK writes its ids on threads of its own
                // Clearing again after the wait removes the ids the SDK wrote during this test.
                ClearSdkStorage();
            }
        }

        /// <summary>
        /// Each AdError value the script returns maps to one event: OK to AdReceived, House Ad to
        /// DefaultAdReceived, anything else to AdFailed.
        /// </summary>
        [Theory]
        [InlineData("OK", "received")]
        [InlineData("House Ad", "default")]
        [InlineData("Unexpected", "failed")]
        public void TorranorBannerRequestsAnAdAndReadsTheAnswer(string adError, string expected)
        {
            var server = new AdServer { AdError = adError };
            WithBanner(server, (ad, outcomes) =>
            {
                Assert.True(Dispatcher.RunUntil(() => outcomes.Count > 0, TimeSpan.FromSeconds(15)));

                // Single also checks that exactly one outcome was reported.
                Assert.Equal(expected, outcomes.Single());
                // the handshake was parsed: the ad request carries the client ids it gave
                var adRequest = server.Requests.Last();
                Assert.Contains("/simpleM2M/clientRequestWVBannerOnly?aid=QA_App", adRequest);
                Assert.Contains("&cid=C-17&cuid=U-42", adRequest);
                Assert.Contains("&ow=480", adRequest);
                if (expected == "received")
                {
                    // the ad's own size was read from its script
                    var browser = (WebBrowser)((Grid)ad.Content).Children.Single();
                    Assert.Equal(300, browser.Width);
                    Assert.Equal(Visibility.Visible, browser.Visibility);
                }
            });
        }

        /// <summary>
        /// Neither reply has a status attribute: one is plain text, the other XML with only a cid.
        /// </summary>
        [Theory]
        [InlineData("Service Unavailable")]
        [InlineData("<handShake><cid>C-17</cid></handShake>")]
        public void TorranorHandshakeWithoutAStatus_TriedAgain_ThenTheAdIsAskedForWithoutIds(string handShake)
        {
            var server = new AdServer { HandShake = handShake };
            WithBanner(server, (ad, outcomes) =>
            {
                Assert.True(Dispatcher.RunUntil(() => outcomes.Count > 0, TimeSpan.FromSeconds(15)));

                Assert.Equal(new[] { "received" }, outcomes);
                // Expected log: [0] first handshake, [1] handshake sent again, [2] ad request
                // without ids; the ad still arrives because AdError stays OK.
                Assert.Equal(3, server.Requests.Count);
                Assert.Contains("/actions/createClient", server.Requests[1]);
                Assert.DoesNotContain("&cid=", server.Requests[2]);
            });
        }

        [Fact]
        public void TorranorSlowServer_HandshakeSentAgainOnItsTimeout_AdRequestTimeoutReportedOnce()
        {
            // The first handshake and the first ad request are held with no answer.
            var server = new AdServer { SlowHandShakes = 1, SlowAdRequests = 1 };
            WithBanner(server, (ad, outcomes) =>
            {
                // each request gives up after 8 s: the handshake is sent again, the ad request's timeout is a failure
                Assert.True(Dispatcher.RunUntil(() => outcomes.Count > 0, TimeSpan.FromSeconds(30)));
                // Handshake held, handshake sent again and answered, then the ad request held
                // until it times out.
                Assert.Equal(3, server.Requests.Count);
                // The extra second checks that no further outcome follows the first failure.
                Dispatcher.Wait(TimeSpan.FromSeconds(1));

                Assert.Equal(new[] { "failed" }, outcomes);
                Assert.Contains("/actions/createClient", server.Requests[1]);
                // The ids from the second, answered handshake are used.
                Assert.Contains("&cid=C-17&cuid=U-42", server.Requests[2]);
            });
        }

        [Fact]
        public void TorranorBannerOffItsPage_NotRestartedByTheAppsActivation_TakenUpAgainOnItsReturn()
        {
            WithBanner(new AdServer(), (ad, outcomes) =>
            {
                Assert.True(Dispatcher.RunUntil(() => outcomes.Count > 0, TimeSpan.FromSeconds(15)));
                // the SDK's control is the app's one Activated handler; its reload timer runs once the ad is shown
                var activated = (Delegate)typeof(PhoneApplicationService).GetField("Activated", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PhoneApplicationService.Current);
                var control = activated.GetInvocationList().Single().Target;
                var timer = (DispatcherTimer)control.GetType().GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
                Assert.True(timer.IsEnabled);

                var frame = (PhoneApplicationFrame)Application.Current.RootVisual;
                var page = frame.Content;
                // Replacing the frame's content takes the banner's page off screen; Dispatcher.Run
                // lets the page change finish before activation is raised.
                frame.Content = new PhoneApplicationPage();
                Dispatcher.Run();
                PhoneApplicationService.Current.RaiseActivated();
                Assert.False(timer.IsEnabled);

                // Putting the original page back restarts the timer, and Deactivated stops it
                // again.
                frame.Content = page;
                Dispatcher.Run();
                Assert.True(timer.IsEnabled);
                PhoneApplicationService.Current.RaiseDeactivated();
                Assert.False(timer.IsEnabled);
            });
        }

        [Fact]
        public void FullScreenPageIsBuiltFromItsMarkupThroughNavigation()
        {
            var frame = NewPhone();
            var landing = "http://ads.example/landing?id=7";
            // The page is reached by its component URI in the SDK assembly; the landing URL is
            // escaped so its own query survives as one parameter.
            frame.Navigate(new Uri("/Torranor.Ad;component/TorranorFullScreenPage.xaml?isNokia=False&url=" + Uri.EscapeDataString(landing), UriKind.Relative));
            Dispatcher.Run();

            var page = Assert.IsType<TorranorFullScreenPage>(frame.Content);
            // LayoutRoot is a private field filled from the page's markup; its parent being the
            // page shows the markup was loaded into this instance.
            var layoutRoot = (Grid)typeof(TorranorFullScreenPage).GetField("LayoutRoot", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
            Assert.NotNull(layoutRoot);
            Assert.Same(page, layoutRoot.Parent);
            // the page's own browser with its navigation bar, opened at the ad's landing page once loaded
            var browser = layoutRoot.Children.OfType<WebBrowser>().Single();
            Assert.Single(layoutRoot.Children.OfType<Canvas>());
            Assert.Equal(new Uri(landing), browser.Source);
        }
    }
}
