/*
 * Backs the settings screen. Refresh, which the constructor also runs, loads common settings, game
 * settings and the rated flag from repositories. Edits made through bindings change only the
 * loaded objects in memory, and each settings object is written back only when its save command
 * runs. Other commands open a purchase prompt kept in BuyMePopup, which ReturnToGameCommand later
 * completes. The rest ask for confirmation before restoring tasks, start store rating, or open the
 * task package view for one package code.
 */
namespace braleTo.QuestionAction.ViewModels
{
    using System;
    using System.Windows.Controls;
    using System.Collections.ObjectModel;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using braleTo.QuestionAction.Contracts.Entities.Settings;
    using braleTo.QuestionAction.Contracts.Entities.Tasks;
    using braleTo.QuestionAction.Controllers;
    using braleTo.QuestionAction.Core.Repositories;
    using Coding4Fun.Toolkit.Controls;
    using braleTo.QuestionAction.Resources;
    using braleTo.QuestionAction.UserControls;
    using CommonServiceLocator;

    public class SettingsViewModel : QuestionActionViewModelBase, ISettingsViewModel, IRefreshableViewModel
    {
        #region Private fields declaration
        private readonly IAppSettingRepository _appSettingRepository;
        private readonly IGameSettingRepository _gameSettingRepository;
        private readonly ITaskRepository _taskRepository;
        private readonly INavigationController _navigationController;
        private readonly IMarketplaceController _marketplaceController;
        private readonly IRateRepository _rateRepository;

        /// <summary>
        /// Replaced on every Refresh, so any unsaved in-memory edits are discarded when Refresh
        /// runs.
        /// </summary>
        private CommonSettings _commonSettings;
        private GameSettings _gameSettings;
        private ObservableCollection<Task> _tasks;

        /// <summary>
        /// Backing value for HasRated, taken from the rate repository; only this class can set it.
        /// </summary>
        private bool _hasRated;
        #endregion

        #region Constructors
        public SettingsViewModel(IAppSettingRepository appSettingRepository, IGameSettingRepository gameSettingRepository, ITaskRepository taskRepository, INavigationController navigationController, IMarketplaceController marketplaceController, IRateRepository rateRepository)
        {
            _appSettingRepository = appSettingRepository;
            _gameSettingRepository = gameSettingRepository;
            _taskRepository = taskRepository;
            _navigationController = navigationController;
            _marketplaceController = marketplaceController;
            _rateRepository = rateRepository;

            InitializeCommands();
            // Loads everything at once so bound controls have values before the screen is first
            // shown.
            Refresh();
        }
        #endregion

        #region Properties

        #region Commands
        public System.Windows.Input.ICommand SaveCommonSettingsCommand { get; set; }
        public System.Windows.Input.ICommand SaveGameSettingsCommand { get; set; }
        public System.Windows.Input.ICommand RestoreDefaultTasksCommand { get; set; }
        public System.Windows.Input.ICommand BuyMeCommand { get; set; }
        public System.Windows.Input.ICommand NavigateToTaskPackageCommand { get; set; }
        public System.Windows.Input.ICommand ReturnToGameCommand { get; set; }
        public System.Windows.Input.ICommand RateGameCommand { get; set; }
        #endregion

       
        public bool HasRated
        {
            get { return _hasRated; }
            private set { _hasRated = value; RaisePropertyChanged(() => HasRated); }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Each call reloads from the repositories and raises change notifications for all three
        /// properties.
        /// </summary>
        public void Refresh()
        {
            CommonSettings = _appSettingRepository.GetSettings();
            GameSettings = _gameSettingRepository.LoadSettings();
            HasRated = _rateRepository.HasRated();
        }
        #endregion

        #region Private methods
        private void InitializeCommands()
        {
            SaveCommonSettingsCommand = new RelayCommand(OnSaveCommonSettingsCommand);
            SaveGameSettingsCommand = new RelayCommand(OnSaveGameSettingsCommand);
            RestoreDefaultTasksCommand = new RelayCommand(OnRestoreDefaultTasksCommand);
            BuyMeCommand = new RelayCommand(OnBuyMeCommand);
            NavigateToTaskPackageCommand = new RelayCommand<string>(OnNavigateToTaskPackageCommand);
            ReturnToGameCommand = new RelayCommand(OnReturnToGameCommand);
            RateGameCommand = new RelayCommand(RateGame);
        }

        private void RateGame()
        {
            _marketplaceController.RateApp();
        }
        private void OnReturnToGameCommand()
        {
             // Signals completion of the prompt created by OnBuyMeCommand, passing an empty
             // result. BuyMePopup is null until that command has run.
             BuyMePopup.OnCompleted(new PopUpEventArgs<string, PopUpResult>());
        }

        private void OnNavigateToTaskPackageCommand(string taskPackageCode)
        {
            // Case-insensitive match against the enum name. Only the HandMade package code leads
            // anywhere, and any other code is ignored.
            if (taskPackageCode.Equals(TaskPackageCodes.HandMade.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                // The package code is set on the ITaskPackageViewModel instance resolved from the
                // service locator before navigating, so that view knows which package to show.
                ServiceLocator.Current.GetInstance<ITaskPackageViewModel>().PackageCode = taskPackageCode;
                _navigationController.NavigateTo(Contracts.Entities.Views.ViewName.TaskPackage);
            }
        }

        /// <summary>
        /// Kept between commands so that ReturnToGameCommand can complete the prompt opened here.
        /// Each BuyMe call replaces it with a new prompt.
        /// </summary>
        public MessagePrompt BuyMePopup { get; set; }

        private void OnBuyMeCommand()
        {
            BuyMePopup = new MessagePrompt()
            {
                 Body = new BuyMePopupControl()
            };

            // If the template is not found, the prompt keeps its default template instead of
            // failing.
            var template = Resources.XamlResourceHelper.GetResourceFromMergedDictionaries<ControlTemplate>("MsgPromptNoOkButton");
            if (template != null)
            {
                BuyMePopup.Template = template;
            }

            BuyMePopup.Show();
        }

        private void OnRestoreDefaultTasksCommand()
        {
            var dialog = new MessagePrompt { Message = AppResources.Settings_RestoreDefaultTasks_Question, IsCancelVisible = true, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            var template = XamlResourceHelper.GetResourceFromMergedDictionaries<ControlTemplate>("MsgPromptNoBorderWithOkButton");

            if (template != null)
            {
                dialog.Template = template;
            }

            // Tasks are restored only in the Completed handler and only on OK, so any other result
            // leaves task visibility as it was.
            dialog.Completed += (sender, args) =>
            {
                if (args.PopUpResult == PopUpResult.Ok)
                {
                    _taskRepository.RestoreTasksVisibility();
                }
            };

            dialog.Show();
        }

        private void OnSaveCommonSettingsCommand()
        {
            // Writes the currently bound object, including any edits made through bindings since
            // the last Refresh.
            _appSettingRepository.SaveSettings(CommonSettings);
        }

        private void OnSaveGameSettingsCommand()
        {
            _gameSettingRepository.SaveSettings(GameSettings);
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Notifies only when the collection is replaced; ObservableCollection reports changes
        /// inside the collection itself.
        /// </summary>
        public ObservableCollection<Task> Tasks
        {
            get { return _tasks; }
            set
            {
                _tasks = value;
                RaisePropertyChanged(() => Tasks);
            }
        }

        public CommonSettings CommonSettings
        {
            get { return _commonSettings; }
            set
            {
                _commonSettings = value;
                RaisePropertyChanged(() => CommonSettings);
            }
        }

        public GameSettings GameSettings
        {
            get { return _gameSettings; }
            set
            {
                _gameSettings = value;
                RaisePropertyChanged(() => GameSettings);
            }
        }

        #endregion
    }
}
