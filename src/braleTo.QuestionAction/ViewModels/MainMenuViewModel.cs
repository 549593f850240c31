/*
 * Drives the main menu screen. The constructor stores four controllers and builds the command
 * objects once, and the view binds to those commands and to HasPendingGame. Commands either
 * forward to a controller (navigation, resuming or clearing a game, rating) or open a phone task
 * that leaves the app for the store or the web browser. HasPendingGame reflects the stored game
 * only as of the last Refresh call, and the constructor does not call Refresh, so the flag stays
 * false until then.
 */
namespace braleTo.QuestionAction.ViewModels
{
    using System;
    using global::Microsoft.Phone.Tasks;
    using GoogleAnalytics;
    using braleTo.QuestionAction.Controllers;
    using braleTo.QuestionAction.Core.Repositories;
    using braleTo.QuestionAction.Helpers;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using braleTo.QuestionAction.Resources;
    using Contracts.Entities.Views;
    using System.Windows;

    public class MainMenuViewModel : ViewModelBase, IMainMenuViewModel, IRefreshableViewModel
    {
        #region Private fields declaration
        private readonly INavigationController _navigationController;
        private readonly IGamePropertiesController _gamePropertiesController;
        private readonly IGameController _gameController;
        private readonly IMarketplaceController _marketplaceController;

        /// <summary>
        /// Backing value for HasPendingGame; it is false until the first Refresh.
        /// </summary>
        private bool _hasPendingGame;
        #endregion

        #region Constructors
        public MainMenuViewModel(
            INavigationController navigationController,
            IGamePropertiesController gamePropertiesController,
            IGameController gameController,
            IMarketplaceController marketplaceController,
            IAppSettingRepository appSettingRepository)
        {
            _navigationController = navigationController;
            _gamePropertiesController = gamePropertiesController;
            _gameController = gameController;
            _marketplaceController = marketplaceController;
           
            // Commands are created here so they exist before the view binds to them.
            InitializeCommands();
        }
        #endregion

        #region Properties

        #region Commands
        public System.Windows.Input.ICommand NavigateContinueGameCommand { get; set; }
        public System.Windows.Input.ICommand NavigateStartGameCommand { get; set; }
        public System.Windows.Input.ICommand NavigateAddinsCommand { get; set; }
        public System.Windows.Input.ICommand NavigateSettingsCommand { get; set; }
        public System.Windows.Input.ICommand NavigateAlbumsCommand { get; set; }
        public System.Windows.Input.ICommand NavigateHowToPlayCommand { get; set; }
        public System.Windows.Input.ICommand RateCommand { get; set; }
        public System.Windows.Input.ICommand NavigateToRateCommand { get; set; }
        public System.Windows.Input.ICommand AskForRateCommand { get; set; }
        public System.Windows.Input.ICommand NavigateToAppCommand { get; set; }
        public System.Windows.Input.ICommand NavigateToVKCommand { get; set; }
        public System.Windows.Input.ICommand HandleNavigationCommand { get; set; }
        #endregion

        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged, so bound
        /// controls re-read it after each Refresh.
        /// </summary>
        public bool HasPendingGame
        {
            get { return _hasPendingGame; }
            set
            {
                _hasPendingGame = value;
                RaisePropertyChanged(() => HasPendingGame);
            }
        }
        #endregion


        #region Public methods
        public void Refresh()
        {
            // Asks the game properties controller on every call instead of caching the answer, so
            // a game that was resumed, finished or cleared elsewhere shows up here.
            HasPendingGame = _gamePropertiesController.HasPendingGame();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Simple navigations are inline lambdas, while commands that take a parameter or show a
        /// dialog go to the handler methods below. NavigateStartGameCommand and
        /// NavigateToAppCommand take a string command parameter from the view.
        /// </summary>
        private void InitializeCommands()
        {
            NavigateContinueGameCommand = new RelayCommand(() => _gameController.ResumePendingGame());
            NavigateStartGameCommand = new RelayCommand<string>(OnNavigateStartGameCommand);
            NavigateSettingsCommand = new RelayCommand(() => _navigationController.NavigateTo(ViewName.Settings));
            NavigateHowToPlayCommand = new RelayCommand(() => _navigationController.NavigateTo(ViewName.HowToPlay));
            RateCommand = new RelayCommand(OnRateCommand);
            NavigateToRateCommand = new RelayCommand(OnNavigateToRateCommand);
            NavigateToAppCommand = new RelayCommand<string>(OnNavigateToAppCommand);
            NavigateToVKCommand = new RelayCommand(OnNavigateToVkCommand);
            NavigateAlbumsCommand = new RelayCommand(() => _navigationController.NavigateTo(ViewName.Albums));
        }

        private void OnNavigateToVkCommand()
        {
            // Analytics errors are swallowed so that a tracking failure cannot stop the browser
            // from opening.
            try
            {
                GoogleAnalytics.EasyTracker.GetTracker().SendEvent(
                "Social",
                "NavigateToVK",
                "VK",
                0);
            }
            catch (Exception) { }

            // WebBrowserTask hands the address to the phone's browser, which takes the user out of
            // the app.
            var wb = new Microsoft.Phone.Tasks.WebBrowserTask { Uri = new Uri("http://vk.com/braleTo") };
            wb.Show();
        }
        /// <summary>
        /// appId is used both as the analytics event label and as the store identifier, so the view
        /// must pass the target application's marketplace ID as the command parameter.
        /// </summary>
        private void OnNavigateToAppCommand(string appId)
        {
            Logger.SendEvent(
                "Social",
                "NavigateToLink",
                appId,
                0);

            var mt = new Microsoft.Phone.Tasks.MarketplaceDetailTask
            {
                /* Specify the content type. */
                ContentType = MarketplaceContentType.Applications,

                /* Specify the application ID. */
                ContentIdentifier = appId               
            };

            // Opens the store details page for that application.
            mt.Show();
        }

        private void OnNavigateToRateCommand()
        {
            _marketplaceController.RateApp();
        }

        /// <summary>
        /// Asks for confirmation first. Only OK leads to the store rating flow, by way of
        /// NavigateToRateCommand and the marketplace controller.
        /// </summary>
        private void OnRateCommand()
        {

            var messageBoxResult = MessageBox.Show(AppResources.Rate_Text, AppResources.Rate_RateLinkText, MessageBoxButton.OKCancel);
            if (messageBoxResult == MessageBoxResult.OK)
            {
                // Going through the command has the same effect as calling OnNavigateToRateCommand
                // directly, because that command has no CanExecute condition.
                NavigateToRateCommand.Execute(null);
            }
        }

        /// <summary>
        /// The parameter works as a flag, not as a value. Any non-empty string, even "false", asks
        /// to overwrite an existing game after confirmation, while null or empty goes straight to
        /// the lobby.
        /// </summary>
        private void OnNavigateStartGameCommand(string overwriteExisting)
        {
            if (!string.IsNullOrEmpty(overwriteExisting))
            {
                var messageBoxResult = MessageBox.Show(AppResources.MainMenu_OverwriteExistingQuestion, AppResources.MainMenu_OverwriteExistingTitle, MessageBoxButton.OKCancel);
                if (messageBoxResult == MessageBoxResult.OK)
                {
                    // The old game is cleared before navigating, so the lobby starts without it.
                    // Cancel leaves both the game and the current screen unchanged.
                    _gameController.ClearExistingGame();
                    _navigationController.NavigateTo(ViewName.Lobby);
                }
            }
            else
            {
                _navigationController.NavigateTo(ViewName.Lobby);
            }
        }
        #endregion

    }
}
