/*
 * Holds an app id and, when its support button is clicked, opens the store detail page for that
 * application. The id is fixed at construction and read only in the click handler.
 */
using Microsoft.Phone.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace braleTo.Common.Ads.AdProviders.SupportAd
{
    public partial class SupportControl : UserControl
    {
        private readonly string _appId;

        public SupportControl(string appId)
        {
            // Stored before InitializeComponent and used only when the button is clicked.
            _appId = appId;

            InitializeComponent();
        }

        void OnSupportDevelopersClicked(object sender, RoutedEventArgs e)
        {
            var marketplaceTask = new MarketplaceDetailTask
                                  {
                                      ContentType = MarketplaceContentType.Applications,
                                      ContentIdentifier = _appId
                                  };
            marketplaceTask.Show();
        }
    }
}
