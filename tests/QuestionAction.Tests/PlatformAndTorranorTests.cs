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
    [Collection("Storage")]
    public class PlatformAndTorranorTests
    {
        private static PhoneApplicationFrame NewPhone()
        {
            new Application();
            new PhoneApplicationService();
            var frame = new PhoneApplicationFrame();
            Application.Current.RootVisual = frame;
            return frame;
        }

        private static void ClearSdkStorage()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (var file in new[] { "cid.txt", "cuid.txt" })
                    if (store.FileExists(file)) store.DeleteFile(file);
        }

        /// <summary>An HTTP proxy on 127.0.0.1 of the test's own: the SDK's requests to its ad server come here.</summary>
        private sealed class AdServer : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly IWebProxy _oldProxy = WebRequest.DefaultWebProxy;
            public readonly List<string> Requests = new List<string>();
            public string AdError = "OK";

            public AdServer()
            {
                _listener.Start();
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)_listener.LocalEndpoint).Port);
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await _listener.AcceptTcpClientAsync(); } catch { return; }
                    using (client)
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        var requestLine = reader.ReadLine();
                        string line;
                        while (!string.IsNullOrEmpty(line = reader.ReadLine())) { }
                        lock (Requests) Requests.Add(requestLine);
                        var body = requestLine.Contains("/actions/createClient")
                            ? "<handShake status=\"OK\">\n  <cid>C-17</cid>\n  <cuid>U-42</cuid>\n</handShake>"
                            : "<a href=\"http://ads.example/landing\">ad</a><script>function GetIaError() { return '" + AdError +
                              "'; } function GetIaAdWidth() { return '300'; } function GetIaAdHeight() { return '50'; }</script>";
                        var bytes = Encoding.UTF8.GetBytes(body);
                        var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nConnection: close\r\nContent-Length: " + bytes.Length + "\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }

            public void Dispose()
            {
                _listener.Stop();
                WebRequest.DefaultWebProxy = _oldProxy;
            }
        }

        [Theory]
        [InlineData("OK", "received")]
        [InlineData("House Ad", "default")]
        [InlineData("Unexpected", "failed")]
        public void TorranorBannerRequestsAnAdAndReadsTheAnswer(string adError, string expected)
        {
            ClearSdkStorage();
            var frame = NewPhone();
            var grid = new Grid();
            frame.Content = new PhoneApplicationPage { Content = grid };
            string outcome = null;
            try
            {
                using (var server = new AdServer { AdError = adError })
                {
                    var ad = new TorranorAd("QA_App", TorranorAd.IaAdType.IaAdType_Banner, 60,
                        new Dictionary<TorranorAd.IaOptionalParams, string> { { TorranorAd.IaOptionalParams.Key_OptionalAdWidth, "480" } });
                    ad.AdReceived += s => outcome = "received";
                    ad.DefaultAdReceived += s => outcome = "default";
                    ad.AdFailed += s => outcome = "failed";
                    grid.Children.Add(ad);

                    Assert.True(Dispatcher.RunUntil(() => outcome != null, TimeSpan.FromSeconds(15)));

                    Assert.Equal(expected, outcome);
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
                }
            }
            finally
            {
                Dispatcher.Wait(TimeSpan.FromMilliseconds(200)); // the SDK writes its ids on threads of its own
                ClearSdkStorage();
            }
        }

        [Fact]
        public void FullScreenPageIsBuiltFromItsMarkupThroughNavigation()
        {
            var frame = NewPhone();
            var landing = "http://ads.example/landing?id=7";
            frame.Navigate(new Uri("/Torranor.Ad;component/TorranorFullScreenPage.xaml?isNokia=False&url=" + Uri.EscapeDataString(landing), UriKind.Relative));
            Dispatcher.Run();

            var page = Assert.IsType<TorranorFullScreenPage>(frame.Content);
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
