/*
 * How-to-play page that logs its view and refreshes its view model on every navigation to it.
 */
namespace braleTo.QuestionAction.Views
{
    using System.Windows.Navigation;

    using Microsoft.Phone.Controls;

    using braleTo.QuestionAction.Helpers;
    using braleTo.QuestionAction.ViewModels;

    public partial class HowToPlayPage : PhoneApplicationPage
    {
        public HowToPlayPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            Logger.SendView("HowToPlay");

            // The view model is optional, and no refresh happens unless it implements
            // IRefreshableViewModel.
            IRefreshableViewModel refreshableViewModel = this.DataContext as IRefreshableViewModel;
            if (refreshableViewModel != null)
            {
                refreshableViewModel.Refresh();
            }
        }
    }
}
