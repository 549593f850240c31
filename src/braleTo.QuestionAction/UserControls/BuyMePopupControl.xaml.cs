/*
 * Popup whose buy handler opens the app's store detail page through MarketplaceDetailTask.
 */
namespace braleTo.QuestionAction.UserControls
{
    using System.Windows.Controls;
    using Microsoft.Phone.Tasks;

    public partial class BuyMePopupControl : UserControl
    {
        public BuyMePopupControl()
        {
            InitializeComponent();
        }

        private void OnBuyClick(object sender, System.Windows.RoutedEventArgs e)
        {
            new MarketplaceDetailTask().Show();
        }
    }
}
