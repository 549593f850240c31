/*
 * Main menu page that logs its view, refreshes its view model on arrival and empties the back
 * stack when the user navigates back from it.
 */
namespace braleTo.QuestionAction.Views
{
    using System.Windows.Navigation;

    using Microsoft.Phone.Controls;
    using CommonServiceLocator;

    using braleTo.QuestionAction.Core.Repositories;
    using braleTo.QuestionAction.Helpers;
    using braleTo.QuestionAction.ViewModels;

    public partial class MainMenuPage : PhoneApplicationPage
    {
        private IAppSettingRepository _appSettingRepository;

        public MainMenuPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resolved from the service locator on first read and cached afterwards.
        /// </summary>
        public IAppSettingRepository AppSettingRepository
        {
            get
            {
                return _appSettingRepository
                       ?? (_appSettingRepository = ServiceLocator.Current.GetInstance<IAppSettingRepository>());
            }
        }

        /// <summary>
        /// Removes back entries in jurnal history
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs args)
        {
            // Only cancelable back navigations are handled here, and base is not called for them;
            // every other navigation goes to base.
            if ((args.IsCancelable) && (args.NavigationMode == NavigationMode.Back))
            {
                if (NavigationService.CanGoBack)
                {
                    // Keeps going while removals succeed, and stops once the stack is empty or a
                    // removal fails.
                    while (this.RemoveBackEntry())
                    {
                        this.RemoveBackEntry();
                    }
                }
            }
            else
            {
                base.OnNavigatingFrom(args);
            }
        }

        /// <summary>
        /// Returns true when an entry was removed, and false when none was returned or the call
        /// threw.
        /// </summary>
        private bool RemoveBackEntry()
        {
            bool ret = false;

            try
            {
                var entry = NavigationService.RemoveBackEntry();

                if(entry != null)
                {
                    ret = true;
                }
            }
            catch
            {
            }

            return ret;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            Logger.SendView("MainMenu");
            
            IRefreshableViewModel refreshableViewModel = this.DataContext as IRefreshableViewModel;
            if (refreshableViewModel != null)
            {
                refreshableViewModel.Refresh();
            }
        }
    }
}
