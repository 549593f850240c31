/*
 * Hosts the settings view; every arrival, including a return via Back, sends a "Settings" view to
 * Logger and then refreshes the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using braleTo.QuestionAction.Resources;
using braleTo.QuestionAction.ViewModels;
using braleTo.QuestionAction.Helpers;

namespace braleTo.QuestionAction.Views
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            Logger.SendView("Settings");

            // The as cast yields null when DataContext is unset or does not implement
            // IRefreshableViewModel, so the refresh is skipped rather than throwing.
            var refreshableViewModel = DataContext as IRefreshableViewModel;
            if (refreshableViewModel != null)
                refreshableViewModel.Refresh();
            
        }
    }
}
