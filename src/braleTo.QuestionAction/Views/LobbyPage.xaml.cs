/*
 * Lobby page that logs its view and asks its view model to reload each time the page is navigated
 * to.
 */
namespace braleTo.QuestionAction.Views
{
    using System.Windows.Navigation;

    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;

    using braleTo.QuestionAction.Helpers;
    using braleTo.QuestionAction.ViewModels;

    public partial class LobbyPage : PhoneApplicationPage
    {
        public LobbyPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            Logger.SendView("Lobby");

            // Refresh runs only when the DataContext implements IRefreshableViewModel; any other
            // data context is left as it is.
            IRefreshableViewModel refreshableViewModel = this.DataContext as IRefreshableViewModel;
            if (refreshableViewModel != null)
            {
                refreshableViewModel.Refresh();
            }
        }
    }
}
