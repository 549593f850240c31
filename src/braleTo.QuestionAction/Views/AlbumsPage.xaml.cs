/*
 * Albums page that logs its view on each arrival, refreshes a refreshable view model and hands
 * flick gestures on to the view model.
 */
namespace braleTo.QuestionAction.Views
{
    using System.Windows.Navigation;

    using Microsoft.Phone.Controls;

    using braleTo.QuestionAction.Helpers;
    using braleTo.QuestionAction.ViewModels;

    public partial class AlbumsPage : PhoneApplicationPage
    {
        public AlbumsPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            Logger.SendView("Albums");

            IRefreshableViewModel refreshableViewModel = this.DataContext as IRefreshableViewModel;
            if (refreshableViewModel != null)
            {
                refreshableViewModel.Refresh();
            }
        }

        /// <summary>
        /// Casts DataContext directly, so a view model that is not an IAlbumsViewModel throws here;
        /// the gesture args become the command parameter.
        /// </summary>
        private void OnFlick(object sender, FlickGestureEventArgs e)
        {
            (
                (IAlbumsViewModel)this.DataContext).OnFlickCommand.Execute(e);
        }
    }
}
