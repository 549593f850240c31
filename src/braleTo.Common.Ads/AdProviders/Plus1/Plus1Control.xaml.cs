/*
 * Shows one text and/or image ad fetched from the Plus1 service whenever the control loads, and
 * opens its link in the phone browser on tap. On Loaded the control builds a request URI from
 * AppId, PageId and a base64 device id, then calls GetStringFromUrl. It parses the reply as XML
 * with title, content, link and pictureUrlPng elements, queuing UI updates on the dispatcher
 * because the reply arrives off the UI thread. A reply equal to the no-ad marker collapses the
 * control and raises OnNoAdToShow instead. When both a title and an image arrive, a five-second
 * timer flips between the text and image views until Unloaded stops it and aborts the last
 * request.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Info;
using Microsoft.Phone.Tasks;
using braleTo.Common.Ads.Contracts;

namespace braleTo.Common.Ads.AdProviders.Plus1
{
    public partial class Plus1Control
    {
        #region Constants

        /// <summary>
        /// Sent both as the request's UserAgent property and as a User-Agent header.
        /// </summary>
        private const string UserAgent = "Windows Phone";
        /// <summary>
        /// {0} takes AppId and {1} takes PageId, inserted without escaping.
        /// </summary>
        private const string UriRequestFormat = "http://ro.plus1.wapstart.ru?area=application&version=2&id={0}&pageId={1}";
        /// <summary>
        /// The exact reply body meaning no ad is available; it is compared ignoring case.
        /// </summary>
        private const string NoAdCodePhrase = "<!-- i4jgij4pfd4ssd -->";

        #endregion

        #region Static members

        /// <summary>
        /// Defaults to an empty string, which yields an empty id value in the request URI.
        /// </summary>
        public static readonly DependencyProperty AppIdProperty = DependencyProperty.Register(
            "AppId",
            typeof(string),
            typeof(Plus1Control),
            new PropertyMetadata(""));

        public static readonly DependencyProperty PageIdProperty = DependencyProperty.Register(
            "PageId",
            typeof(string),
            typeof(Plus1Control),
            new PropertyMetadata(""));

        /// <summary>
        /// Shared by all instances for the life of the process and sent with every request.
        /// </summary>
        public static List<Cookie> Cookies = new List<Cookie>();
        /// <summary>
        /// Holds only the most recent request from any instance; each call to GetStringFromUrl
        /// overwrites it.
        /// </summary>
        private static HttpWebRequest _lastRequest;

        #endregion

        #region Members

        /// <summary>
        /// Drives the text/image alternation and is started only when an ad has both a title and an
        /// image.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer
                                                  {
                                                      Interval = TimeSpan.FromSeconds(5)
                                                  };

        /// <summary>
        /// The handlers are kept in fields so they can be detached later: the tick handler in
        /// OnUnloaded, and the tap handlers before new ones are attached for the next ad.
        /// </summary>
        private EventHandler _timerTick;
        private EventHandler<System.Windows.Input.GestureEventArgs> _layoutRootTap;
        private EventHandler<System.Windows.Input.GestureEventArgs> _imageTap;

        public event EventHandler OnNoAdToShow;
        public event EventHandler AdLoaded;
        public event EventHandler<AdClickedEventArgs> BeforeClicked;

        /// <summary>
        /// Opens the current ad's link when invoked, letting outside code trigger the same
        /// navigation as a tap. It stays null until an ad with a link element has loaded.
        /// </summary>
        public Action CurrentAction;

        #endregion

        #region Constructors

        public Plus1Control()
        {
            InitializeComponent();
            // A new ad is requested on every Loaded, so a control re-added to the visual tree
            // fetches again.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #endregion

        #region Event handling

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            try
            {
                // Stops the alternation and detaches the tick handler, but leaves the Text and
                // Image visibilities as they are.
                _timer.Stop();
                _timer.Tick -= _timerTick;
                if (_lastRequest != null)
                {
                    // Aborting makes the pending EndGetResponse throw, so the callback gets an
                    // exception and the Loaded handler returns without touching the UI.
                    _lastRequest.Abort();
                }
            }
            catch (Exception)
            {

            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            try
            {
                // For example, AppId "123" and PageId "7" give a query ending in
                // "&id=123&pageId=7".
                var finalUri = string.Format(UriRequestFormat, AppId, PageId);

                try
                {
                    object uniqueId;
                    // If the property is unavailable or is not a byte array, the catch below
                    // swallows the error and the request goes out without a login value.
                    if (DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out uniqueId))
                    {
                        var base64Id = Convert.ToBase64String((byte[])uniqueId);
                        if (!string.IsNullOrEmpty(base64Id))
                        {
                            // Base64 can contain '+', '/' and '=', so it is escaped for the query
                            // string; for example "a+b=" becomes "a%2Bb%3D".
                            finalUri = string.Format("{0}{1}", finalUri, "&login=" + Uri.EscapeDataString(base64Id));
                        }
                    }
                }
                catch (Exception)
                {
                }

                var uri = new Uri(finalUri);
                // This callback runs on the response thread, so every UI change below is queued on
                // the dispatcher.
                GetStringFromUrl(uri, LayoutRoot, (resultString, exception) =>
                                                  {
                                                      try
                                                      {
                                                          // A failed request leaves the control unchanged and
                                                          // raises neither AdLoaded nor OnNoAdToShow.
                                                          if (exception != null) return;

                                                          // Any other text goes to XML parsing, including the
                                                          // marker wrapped in whitespace. Parse failures end
                                                          // in the outer catch with no event raised.
                                                          if (!resultString.Equals(NoAdCodePhrase, StringComparison.InvariantCultureIgnoreCase))
                                                          {
                                                              var doc = XDocument.Parse(resultString);
                                                              // Elements are looked up as direct children of the
                                                              // root by unqualified name.
                                                              if (doc.Root != null)
                                                              {
                                                                  var titleElement = doc.Root.Element("title");
                                                                  var contentElement = doc.Root.Element("content");
                                                                  var linkElement = doc.Root.Element("link");

                                                                  // Each value stays empty when its element is
                                                                  // missing, and these values decide the visibility
                                                                  // rules below.
                                                                  var title = string.Empty;
                                                                  var content = string.Empty;
                                                                  var link = string.Empty;
                                                                  var imageUri = string.Empty;

                                                                  Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                                                                                {
                                                                                                                    var imageElement = doc.Root.Element("pictureUrlPng");
                                                                                                                    if (titleElement != null)
                                                                                                                    {
                                                                                                                        title = titleElement.Value;
                                                                                                                        Header.Text = title;
                                                                                                                    }

                                                                                                                    if (contentElement != null)
                                                                                                                    {
                                                                                                                        content = contentElement.Value;
                                                                                                                        Content.Text = content;
                                                                                                                    }

                                                                                                                    if (linkElement != null)
                                                                                                                    {
                                                                                                                        link = linkElement.Value;
                                                                                                                        CurrentAction = () => GotoAd(link);
                                                                                                                        // The handler from an earlier load is removed first,
                                                                                                                        // so repeated loads leave a single tap handler on
                                                                                                                        // LayoutRoot.
                                                                                                                        LayoutRoot.Tap -= _layoutRootTap;
                                                                                                                        LayoutRoot.Tap += _layoutRootTap = (element, args) => GotoAd(link);
                                                                                                                    }

                                                                                                                    if (imageElement != null)
                                                                                                                    {
                                                                                                                        imageUri = imageElement.Value;
                                                                                                                    }

                                                                                                                    if (!string.IsNullOrEmpty(imageUri))
                                                                                                                    {
                                                                                                                        Image.Source = new BitmapImage(new Uri(imageUri));
                                                                                                                        Image.Tap -= _imageTap;
                                                                                                                        // Image taps use the same link. Without a link
                                                                                                                        // element the link is empty, so GotoAd raises
                                                                                                                        // BeforeClicked with an empty URL and then opens
                                                                                                                        // nothing.
                                                                                                                        Image.Tap += _imageTap = (element, args) => GotoAd(link);
                                                                                                                    }

                                                                                                                    // Image only shows the image view, and title or
                                                                                                                    // content without an image shows the text view.
                                                                                                                    // Title plus image alternates. Content plus image
                                                                                                                    // without a title matches none of these blocks and
                                                                                                                    // keeps the visibilities declared in XAML.
                                                                                                                    if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(content) && !string.IsNullOrEmpty(imageUri))
                                                                                                                    {
                                                                                                                        Text.Visibility = Visibility.Collapsed;
                                                                                                                        Image.Visibility = Visibility.Visible;
                                                                                                                    }

                                                                                                                    if ((!string.IsNullOrEmpty(title) || !string.IsNullOrEmpty(content)) && string.IsNullOrEmpty(imageUri))
                                                                                                                    {
                                                                                                                        Text.Visibility = Visibility.Visible;
                                                                                                                        Image.Visibility = Visibility.Collapsed;
                                                                                                                    }

                                                                                                                    // Each tick inverts both views; for example, text
                                                                                                                    // visible with image collapsed becomes text
                                                                                                                    // collapsed with image visible five seconds later.
                                                                                                                    if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(imageUri))
                                                                                                                    {
                                                                                                                        _timer.Tick += _timerTick = (timer, args) =>
                                                                                                                                       {
                                                                                                                                           Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                                                                                                                                                     {
                                                                                                                                                                                         Text.Visibility = Text.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                                                                                                                                                                                         Image.Visibility = Image.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                                                                                                                                                                                     });
                                                                                                                                       };
                                                                                                                        _timer.Start();
                                                                                                                    }

                                                                                                                    // The control becomes visible only after its content
                                                                                                                    // is filled, and AdLoaded is then raised on the UI
                                                                                                                    // thread.
                                                                                                                    LayoutRoot.Visibility = Visibility.Visible;

                                                                                                                    if (AdLoaded != null)
                                                                                                                    {
                                                                                                                        AdLoaded(this, new EventArgs());
                                                                                                                    }
                                                                                                                });
                                                              }
                                                          }
                                                          else
                                                          {
                                                              try
                                                              {
                                                                  // The collapse is queued on the UI thread, but
                                                                  // OnNoAdToShow is raised at once on the response
                                                                  // thread. Handlers can therefore run before the
                                                                  // collapse and off the UI thread.
                                                                  Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                                                                            {
                                                                                                                LayoutRoot.Visibility = Visibility.Collapsed;
                                                                                                            });

                                                                  if (OnNoAdToShow != null)
                                                                  {
                                                                      OnNoAdToShow.Invoke(this, new EventArgs());
                                                                  }
                                                              }
                                                              catch
                                                              {
                                                              }
                                                          }
                                                      }
                                                      catch (Exception)
                                                      {
                                                      }
                                                  });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raises BeforeClicked with the raw link before opening the browser. Failures such as an
        /// empty or malformed link are swallowed after the event has already fired.
        /// </summary>
        private void GotoAd(string link)
        {
            try
            {
                if (BeforeClicked != null)
                {
                    BeforeClicked.Invoke(this, new AdClickedEventArgs { AdUrl = link });
                }
                new WebBrowserTask { Uri = new Uri(link) }.Show();
            }
            catch
            {
                
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Backed by a dependency property so it can be set in XAML; it is read once on each Loaded
        /// to build the request URI.
        /// </summary>
        public string AppId
        {
            get { return (string)GetValue(AppIdProperty); }
            set { SetValue(AppIdProperty, value); }
        }

        public string PageId
        {
            get { return (string)GetValue(PageIdProperty); }
            set { SetValue(PageIdProperty, value); }
        }

        #endregion
    }
}
