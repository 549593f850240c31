/*
 * Game page that reports ad impressions to analytics, logs its view and refreshes its view model
 * on each navigation to it.
 */
namespace braleTo.QuestionAction.Views
{
    using System;
    using System.Windows;
    using System.Windows.Markup;
    using System.Windows.Navigation;

    using Microsoft.Phone.Controls;

    using braleTo.Common.Ads.Contracts;
    using braleTo.QuestionAction.Helpers;
    using braleTo.QuestionAction.Resources;
    using braleTo.QuestionAction.ViewModels;

    public partial class GamePage : GamePageBase
    {
        public GamePage()
        {
            InitializeComponent();

            // Paired with the removal in OnUnloaded so that the ad control stops calling into an
            // unloaded page.
            AdControl.OnAdShown += this.AdControlOnAdShown;

            Unloaded += this.OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            try
            {
                // The handler detaches itself, so this cleanup runs once; any error during it is
                // swallowed.
                Unloaded -= this.OnUnloaded;

                if (AdControl != null)
                {
                    AdControl.OnAdShown -= this.AdControlOnAdShown;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends an "AD"/"AdShown" event labelled with the ad type, or with "unknown" when no args
        /// arrive. Any failure is ignored so that tracking cannot disrupt the game.
        /// </summary>
        private void AdControlOnAdShown(object sender, AdShownEventArgs adShownEventArgs)
        {
            try
            {
                var adType = "unknown";
                if (adShownEventArgs != null)
                {
                    adType = adShownEventArgs.AdType;
                }

                GoogleAnalytics.EasyTracker.GetTracker().SendEvent("AD", "AdShown", adType, 0);
            }
            catch
            {
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            Logger.SendView("Game");
            
            IRefreshableViewModel refreshableViewModel = DataContext as IRefreshableViewModel;
            if (refreshableViewModel != null)
            {
                refreshableViewModel.Refresh();
            }
        }
    }
}
