/*
 * Each time the page is navigated to, it logs a view of the result screen and asks its DataContext
 * to refresh when that object implements IRefreshableViewModel; a null or other DataContext is
 * skipped.
 */
namespace braleTo.QuestionAction.Views
{
    using System.Windows.Navigation;

    using Microsoft.Phone.Controls;

    using braleTo.QuestionAction.Helpers;
    using braleTo.QuestionAction.ViewModels;

    public partial class ResultPage : PhoneApplicationPage
    {
        public ResultPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            Logger.SendView("Result");

            IRefreshableViewModel refreshableViewModel = this.DataContext as IRefreshableViewModel;
            if (refreshableViewModel != null)
            {
                refreshableViewModel.Refresh();
            }
        }
    }
}
