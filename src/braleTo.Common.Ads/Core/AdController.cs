/*
 * Keeps one process-wide set of ad settings and refreshes it from an XML file on the web. The
 * first access to Instance loads settings from isolated storage under a lock, falling back to
 * defaults when none are stored. Each download parses the XML into a fresh AdSettings, then adopts
 * and stores it only if its Version is higher. Results and errors are absorbed here, and nothing
 * is returned or raised to callers.
 */
using System;
using System.Net;
using System.Xml.Linq;
using braleTo.Common.Ads.Contracts;
using braleTo.Common.Ads.DAL;
using braleTo.Common.Culture;
using braleTo.Common.Serialization;

namespace braleTo.Common.Ads.Core
{
    public class AdController
    {
        #region Constants

        private const string AdSettingsKey = "AdSettingsKey";
        /// <summary>
        /// A new Guid is appended on each call so caches cannot serve an old copy; for example
        /// "settings.xml" becomes "settings.xml?nocache=" followed by the Guid.
        /// </summary>
        private const string DownloadSettingsFormat = "{0}?nocache={1}";

        #endregion

        #region Static members

        private static readonly object CriticalSection = new object();

        /// <summary>
        /// Volatile so the unlocked null check in Instance sees the write made inside the lock.
        /// </summary>
        private static volatile AdController _instance;

        #endregion
        #region Members

        private readonly IIsolatedStorageAccessor _storageAccessor;

        #endregion
        #region Constructors

        private AdController()
        {
            _storageAccessor = new IsolatedStorageAccessor(new CommonSerializer());
        }

        #endregion
        #region Properties
                                 
        public static AdController Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The lock plus a second null check ensure only one instance is created when
                    // threads race on first access.
                    lock (CriticalSection)
                    {
                        if (_instance == null)
                        {
                            _instance = new AdController();
                            _instance.AdSettings = _instance._storageAccessor.GetData<AdSettings>(AdSettingsKey, false, false);

                            if (_instance.AdSettings == null)
                            {
                                _instance.AdSettings = DefaultSettingsProvider.GetDefaultSettings();
                            }
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Replaced by downloads whose Version is higher; it also has a public setter.
        /// </summary>
        public AdSettings AdSettings { get; set; }

        public DateTime? ExitedOn { get; set; }

        #endregion
        #region Public methods

        public void DownloadAdSettingsForCurrentCultureAsync(string downloadUriFormat)
        {
            // When IsSng returns true the format's {0} becomes ".ru", otherwise it is empty; for
            // example "settings{0}.xml" gives "settings.ru.xml" or "settings.xml".
            var isRuCulture = CultureHelper.IsSng();
            DownloadAdSettingsAsync(string.Format(downloadUriFormat, isRuCulture ? ".ru" : string.Empty));
        }

        public void DownloadAdSettingsAsync(string downloadUri)
        {
            try
            {
                // A null or empty URI returns at once without any request.
                if (string.IsNullOrEmpty(downloadUri))
                {
                    return;
                }

                // The fresh settings start with ShowAds set to true before the downloaded XML is
                // applied.
                var result = new AdSettingsResult{AdSettings = new AdSettings{ShowAds = true}};
                var webClient = new WebClient();

                DownloadStringCompletedEventHandler downloadDelegate = null;
                downloadDelegate = (sender, args) =>
                                   {
                                       try
                                       {
                                           // A transport error or an empty body marks the result
                                           // as failed and leaves the current settings untouched.
                                           if (args.Error != null || string.IsNullOrEmpty(args.Result))
                                           {
                                               result.HasError = true;
                                           }
                                           else
                                           {
                                               var adSettingsXDocument = XDocument.Parse(args.Result);
                                               if (adSettingsXDocument.Root != null)
                                               {
                                                   XmlAdSettingsProvider.RenderSettingsFromXml(result.AdSettings, adSettingsXDocument.Root);

                                                   // For example, stored Version 3 and downloaded 4
                                                   // adopts and saves the new copy, while downloaded 3
                                                   // or lower is ignored. When no settings exist, any
                                                   // download is adopted.
                                                   if (AdSettings == null || AdSettings.Version < result.AdSettings.Version)
                                                   {
                                                       AdSettings = result.AdSettings;
                                                       _storageAccessor.AddOrUpdate(AdSettingsKey, result.AdSettings, false);
                                                   }
                                               }
                                           }
                                       }
                                       catch
                                       {
                                           // Parse or storage failures mark the result as failed.
                                           // If saving is what throws, the in-memory settings have
                                           // already been replaced.
                                           result.HasError = true;
                                       }

                                       try
                                       {
                                           // The handler removes itself, so each WebClient runs
                                           // its completion logic only once.
                                           webClient.DownloadStringCompleted -= downloadDelegate;
                                       }
                                       catch
                                       {
                                       }
                                   };

                webClient.DownloadStringCompleted += downloadDelegate;

                // The request is only started here; all parsing and saving happen later in the
                // completion handler.
                webClient.DownloadStringAsync(new Uri(string.Format(DownloadSettingsFormat, downloadUri, Guid.NewGuid())));
            }
            catch
            {
            }
        }

        #endregion
    }
}
