/*
 * Backs a lobby screen where players are gathered, a game type and task packages are chosen, and a
 * new game is started through the game controller. Refresh resets the roster and error text,
 * reloads the unlocked task packages (all preselected), and merges in the last played players.
 * Each add, remove or gender toggle of a roster player saves a snapshot of the whole roster
 * through the game repository. Starting a game is enabled only while at least one package is
 * selected, and the player count is checked only when the command runs. Popups are MessagePrompt
 * instances that take a template from merged resources when one is found.
 */
namespace braleTo.QuestionAction.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Coding4Fun.Toolkit.Controls;

    using GalaSoft.MvvmLight.Command;

    using GoogleAnalytics;

    using braleTo.QuestionAction.Contracts.Entities.Games;
    using braleTo.QuestionAction.Contracts.Entities.Players;
    using braleTo.QuestionAction.Contracts.Entities.Tasks;
    using braleTo.QuestionAction.Contracts.Exceptions;
    using braleTo.QuestionAction.Controllers;
    using braleTo.QuestionAction.Core.Repositories;
    using braleTo.QuestionAction.Entities;
    using braleTo.QuestionAction.Resources;
    using braleTo.QuestionAction.UserControls;

    /// <summary>
    /// Roster, game type and package selection stay null or default until Refresh runs, apart from
    /// the game type, which the constructor loads.
    /// </summary>
    public class LobbyViewModel : QuestionActionViewModelBase, ILobbyViewModel, IRefreshableViewModel
    {
        #region Private Fields

        private readonly IGameController _gameController;

        private readonly IGamePropertiesController _gamePropertiesController;

        private readonly IMarketplaceController _marketplaceController;

        private readonly IGameRepository _gameRepository;

        private readonly ITaskRepository _taskRepository;

        private string _newPlayerName;

        private Gender _newPlayerGender;

        private ObservableCollection<PlayerNPC> _players;

        private GameType _selectedGameType;

        private bool _isLoadLastPlayedPlayersVisible;

        private string _errorMessage;

        private ObservableCollection<TaskPackageNPC> _taskPackages;

        #endregion

        #region Constructors and Destructors

        public LobbyViewModel(IGameController gameController, IGamePropertiesController gamePropertiesController, IMarketplaceController marketplaceController, IGameRepository gameRepository, ITaskRepository taskRepository)
        {
            _gameController = gameController;
            _gamePropertiesController = gamePropertiesController;
            _marketplaceController = marketplaceController;
            _gameRepository = gameRepository;
            _taskRepository = taskRepository;

            InitializeDefaultValues();
            // Commands must exist before LoadGameTypeData runs, because the SelectedGameType
            // setter casts StartNewGameCommand and calls RaiseCanExecuteChanged on it, which would
            // throw on a null command.
            InitializeCommands();

            LoadGameTypeData();
        }
        #endregion

        /// <summary>
        /// AddNewPlayerCommand is created without a can-execute predicate, so an empty name is
        /// rejected inside OnAddNewPlayerCommand rather than by disabling the command.
        /// </summary>
        public string NewPlayerName
        {
            get
            {
                return _newPlayerName;
            }

            set
            {
                _newPlayerName = value;
                RaisePropertyChanged(() => NewPlayerName);
                ((RelayCommand)AddNewPlayerCommand).RaiseCanExecuteChanged();
            }
        }

        public Gender NewPlayerGender
        {
            get
            {
                return _newPlayerGender;
            }

            set
            {
                _newPlayerGender = value;
                RaisePropertyChanged(() => NewPlayerGender);
            }
        }

        public ObservableCollection<PlayerNPC> Players
        {
            get
            {
                return _players;
            }

            set
            {
                _players = value;
                RaisePropertyChanged(() => Players);
            }
        }

        /// <summary>
        /// Raising CanExecuteChanged here makes the view re-query OnCanStartNewGame, although that
        /// check looks only at package selection.
        /// </summary>
        public GameType SelectedGameType
        {
            get
            {
                return _selectedGameType;
            }

            set
            {
                _selectedGameType = value;
                RaisePropertyChanged(() => SelectedGameType);
                ((RelayCommand)StartNewGameCommand).RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<TaskPackageNPC> TaskPackages
        {
            get
            {
                return _taskPackages;
            }

            set
            {
                _taskPackages = value;
                RaisePropertyChanged(() => TaskPackages);
            }
        }

        /// <summary>
        /// A new collection is created on every call and the change handler is attached to it, so
        /// error clearing in PlayersOnCollectionChanged works for the fresh roster.
        /// </summary>
        public void Refresh()
        {
            Players = new ObservableCollection<PlayerNPC>();
            Players.CollectionChanged += PlayersOnCollectionChanged;

            NewPlayerName = string.Empty;
            NewPlayerGender = Gender.Male;
            ErrorMessage = string.Empty;

            // The rate repository is resolved through the service locator at call time, and
            // whether the user has rated is passed to GetTaskPackages before locked packages are
            // filtered out.
            var rateRepository = CommonServiceLocator.ServiceLocator.Current.GetInstance<IRateRepository>();
            var hasRated = rateRepository.HasRated();

            TaskPackages = FillPackages(_taskRepository.GetTaskPackages(hasRated).Where(x => x.IsLocked == false).ToList());

            LoadLastPlayedPlayers();
        }

        /// <summary>
        /// Each package becomes a view item carrying only its code, with IsSelected set to true, so
        /// after a refresh every unlocked package is included in the next game.
        /// </summary>
        private ObservableCollection<TaskPackageNPC> FillPackages(System.Collections.Generic.IEnumerable<TaskPackage> taskPackages)
        {
            var taskPackageNPCs = taskPackages.Select(taskPackage => new TaskPackageNPC
                {
                    Code = taskPackage.Code,
                    IsSelected = true
                }).ToList();

            return new ObservableCollection<TaskPackageNPC>(taskPackageNPCs);
        }

        /// <summary>
        /// The loaded info is kept in LastPlayedPlayersInfo so that LoadLastPlayedPlayersCommand
        /// can merge the same players again later without another read.
        /// </summary>
        private void LoadLastPlayedPlayers()
        {
            this.LastPlayedPlayersInfo = _gameController.GetLastPlayedPlayers();
            FillLastPlayedPlayers();
        }
        #region Public Properties

        public LastPlayedPlayersInfo LastPlayedPlayersInfo { get; set; }

        #endregion

        #region ICommands

        public ICommand AddNewPlayerCommand { get; set; }

        public ICommand RemovePlayerCommand { get; set; }

        public ICommand StartNewGameCommand { get; set; }

        public ICommand RefreshCommandsCommand { get; set; }

        public ICommand ToggleGenderCommand { get; set; }

        public ICommand PickGameTypeCommand { get; set; }

        public ICommand ShowGameTypeInformationCommand { get; set; }

        public ICommand TogglePlayerGenderCommand { get; set; }

        public ICommand LoadLastPlayedPlayersCommand { get; set; }

        public ICommand BuyCommand { get; set; }
        public ICommand ReturnToGameCommand { get; set; }

        public ICommand IncludeAlbumCommand { get; set; }
        
        public ICommand ExcludeAlbumCommand { get; set; }

        #endregion

        /// <summary>
        /// Uses the game type of the last played settings, or Infinite when no settings are
        /// returned.
        /// </summary>
        public void LoadGameTypeData()
        {
            // Get Last played settings
            // Select last played game type.
            var lastPlayedGameSettings = _gamePropertiesController.GetLastPlayedGameSettings();
            if (lastPlayedGameSettings != null)
            {
                SelectedGameType = lastPlayedGameSettings.GameType;
            }
            else
            {
                SelectedGameType = GameType.Infinite;
            }
        }

        public bool IsLoadLastPlayedPlayersVisible
        {
            get
            {
                return _isLoadLastPlayedPlayersVisible;
            }

            set
            {
                _isLoadLastPlayedPlayersVisible = value;
                RaisePropertyChanged(() => IsLoadLastPlayedPlayersVisible);
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }

            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        /// <summary>
        /// Kept as a property so OnReturnToGameCommand can complete the prompt that OnBuyCommand
        /// opened.
        /// </summary>
        public MessagePrompt BuyMePopup { get; set; }

        #region Private Methods

        private void InitializeDefaultValues()
        {
            NewPlayerGender = Gender.Male;
        }

        private void InitializeCommands()
        {
            AddNewPlayerCommand = new RelayCommand(OnAddNewPlayerCommand);

            RemovePlayerCommand = new RelayCommand<PlayerNPC>(OnRemovePlayerCommand);

            ToggleGenderCommand = new RelayCommand(OnToggleGenderCommand);

            StartNewGameCommand = new RelayCommand(OnStartNewGameCommand, OnCanStartNewGame);

            PickGameTypeCommand = new RelayCommand<String>(OnPickGameTypeCommand);

            ShowGameTypeInformationCommand = new RelayCommand<GameType>(OnShowGameTypeInformationCommand);

            TogglePlayerGenderCommand = new RelayCommand<PlayerNPC>(OnTogglePlayerGenderCommand);

            LoadLastPlayedPlayersCommand = new RelayCommand(OnLoadLastPlayedPlayersCommand);

            BuyCommand = new RelayCommand(OnBuyCommand);

            ReturnToGameCommand = new RelayCommand(OnReturnToGameCommand);

            IncludeAlbumCommand = new RelayCommand<TaskPackageNPC>(OnIncludeAlbum);

            ExcludeAlbumCommand = new RelayCommand<TaskPackageNPC>(OnExcludeAlbum);
        }

        /// <summary>
        /// After the flag changes, the start command is re-queried, so excluding the last selected
        /// package disables starting a game.
        /// </summary>
        private void OnExcludeAlbum(TaskPackageNPC taskPackage)
        {
            taskPackage.IsSelected = false;
            ((RelayCommand)StartNewGameCommand).RaiseCanExecuteChanged();
        }

        private void OnIncludeAlbum(TaskPackageNPC taskPackage)
        {
            taskPackage.IsSelected = true;
            ((RelayCommand)StartNewGameCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Completes the open buy prompt with empty event args; it needs BuyMePopup to have been
        /// set by OnBuyCommand first.
        /// </summary>
        private void OnReturnToGameCommand()
        {
            BuyMePopup.OnCompleted(new PopUpEventArgs<string, PopUpResult>());
        }

        private void OnBuyCommand()
        {
            // Any analytics exception is swallowed, so a tracking failure never stops the prompt
            // from opening.
            try
            {
                EasyTracker.GetTracker().SendEvent("Navigation", "Show", "BuyFromLobby", 0);
            }
            catch (Exception)
            {
            }   

            BuyMePopup = new MessagePrompt { Body = new BuyMePopupControl() };

            // If the template is not found, the prompt keeps its default template.
            var msgPromptNoOkButtonTemplate
               = XamlResourceHelper.GetResourceFromMergedDictionaries<ControlTemplate>("MsgPromptNoOkButton");
            if (msgPromptNoOkButtonTemplate != null)
            {
                BuyMePopup.Template = msgPromptNoOkButtonTemplate;
            }

            BuyMePopup.Show();
        }

        /// <summary>
        /// Returns false while TaskPackages is null, before the first Refresh, or when no package
        /// is selected. Player count is left to ValidateForErrors.
        /// </summary>
        private bool OnCanStartNewGame()
        {
            var canExecute = true;
            if (TaskPackages == null || !TaskPackages.Any(x => x.IsSelected))
            {
                canExecute = false;
            }
            
            return canExecute;
        }

        private void OnLoadLastPlayedPlayersCommand()
        {
            FillLastPlayedPlayers();
        }

        /// <summary>
        /// Players are merged by Id, so running this again adds nothing twice. For example, a
        /// roster of A and B merged with saved A and C adds only C, giving A, B and C. Players must
        /// already be set, which Refresh does before calling here.
        /// </summary>
        private void FillLastPlayedPlayers()
        {
            if (LastPlayedPlayersInfo == null)
            {
                return;
            }

            foreach (var player in LastPlayedPlayersInfo.Players)
            {
                if (!Players.Any(x => x.Id == player.Id))
                {
                    Players.Add(Mapper.Map(player));
                }
            }
        }

        /// <summary>
        /// A gender change on an existing player does not change the collection itself, so no
        /// CollectionChanged fires. The full roster is mapped and saved afterwards.
        /// </summary>
        private void OnTogglePlayerGenderCommand(PlayerNPC player)
        {
            player.Gender = player.Gender == Gender.Male ? Gender.Female : Gender.Male;

            var lastPlayedPlayerInfo = new LastPlayedPlayersInfo  
                                 {
                                     Players = Mapper.Map(Players)
                                 };
            _gameRepository.SaveLastPlayedPlayers(lastPlayedPlayerInfo);
        }

        /// <summary>
        /// The roster is saved even if the player was not in the collection and Remove changed
        /// nothing.
        /// </summary>
        private void OnRemovePlayerCommand(PlayerNPC player)
        {
            Players.Remove(player);

            var lastPlayedPlayerInfo = new LastPlayedPlayersInfo
            {
                Players = Mapper.Map(Players)
            };
            _gameRepository.SaveLastPlayedPlayers(lastPlayedPlayerInfo);
        }

        private void OnShowGameTypeInformationCommand(GameType gameType)
        {
            var popup = new MessagePrompt { Body = new GameTypeInfoPopupControl { DataContext = gameType } };	
            popup.VerticalAlignment = VerticalAlignment.Center;
            
            // Uses the template with an OK button. Without it the prompt keeps its default look.
            var msgPromptWithOkButtonTemplate = XamlResourceHelper.GetResourceFromMergedDictionaries<ControlTemplate>("MsgPromptNoBorderWithOkButton");
            if (msgPromptWithOkButtonTemplate != null)
            {
                popup.Template = msgPromptWithOkButtonTemplate;
            }

            popup.Show();
        }

        /// <summary>
        /// Parsing ignores case, so "infinite" selects GameType.Infinite. A string naming no
        /// GameType member makes Enum.Parse throw.
        /// </summary>
        private void OnPickGameTypeCommand(string gameTypeString)
        {
            SelectedGameType = (GameType)Enum.Parse(typeof(GameType), gameTypeString, true);
        }

        /// <summary>
        /// Runs only when the roster passes validation. The request carries the mapped roster, the
        /// codes of the selected packages only, and the current game type. Only
        /// NotEnoughTasksToPlayException is turned into a popup here, and any other exception from
        /// StartNewGame propagates.
        /// </summary>
        private void OnStartNewGameCommand()
        {
            var isValid = ValidateForErrors();
            if (isValid)
            {
                try
                {
                    try
                    {
                        // The event value is the player count, and tracking errors are ignored so
                        // they cannot block the game start.
                        EasyTracker.GetTracker().SendEvent("Game", "NewGame", "Players", Players.Count);
                    }
                    catch (Exception)
                    {
                    }

                    _gameController.StartNewGame(new Contracts.Entities.Games.StartNewGameRequest
                        {
                            SelectedPlayers = Mapper.Map(Players),
                            TaskPackageCodes =
                                TaskPackages.Where(x => x.IsSelected).Select(x => x.Code).ToList(),
                            GameType = SelectedGameType
                        });
                }
                catch (NotEnoughTasksToPlayException)
                {
                    // The cancel button is hidden so the user can only acknowledge that the chosen
                    // packages do not supply enough tasks.
                    var msgBox = new MessagePrompt()
                                     {
                                         IsCancelVisible = false,
                                         VerticalAlignment = VerticalAlignment.Center,
                                         Body = new NotEnoughTasksPopupControl()
                                     };

                    var msgPromptWithOkButtonTemplate
                        = XamlResourceHelper.GetResourceFromMergedDictionaries<ControlTemplate>(
                            "MsgPromptNoBorderWithOkButton");

                    if (msgPromptWithOkButtonTemplate != null)
                    {
                        msgBox.Template = msgPromptWithOkButtonTemplate;
                    }

                    msgBox.Show();
                }
            }
        }

        /// <summary>
        /// Returns true only with two or more players. A null or empty roster sets
        /// Lobby_NoPlayersSelected, and a single player sets Lobby_NeedMorePlayers. Passing false
        /// checks silently without touching ErrorMessage.
        /// </summary>
        private bool ValidateForErrors(bool setErrorMessageProperty = true)
        {
            bool hasErrors = false;
            if (Players == null || Players.Count == 0)
            {
                if (setErrorMessageProperty)
                {
                    ErrorMessage = AppResources.Lobby_NoPlayersSelected;
                }

                hasErrors = true;
            }
            else if (Players.Count == 1)
            {
                if (setErrorMessageProperty)
                {
                    ErrorMessage = AppResources.Lobby_NeedMorePlayers;
                }

                hasErrors = true;
            }

            // hasErrors is inverted so that callers receive "is valid".
            return !hasErrors;
        }

        private void OnToggleGenderCommand()
        {
            NewPlayerGender = NewPlayerGender == Gender.Female ? Gender.Male : Gender.Female;
        }

        /// <summary>
        /// Re-checks only while an error is shown and only ever clears it. For example, with one
        /// player and the "need more players" message visible, adding a second player makes
        /// validation pass and empties ErrorMessage.
        /// </summary>
        private void PlayersOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                if (ValidateForErrors(false))
                {
                    ErrorMessage = string.Empty;
                }
            }
        }

        /// <summary>
        /// Does nothing for a null or empty name. Each new player gets a fresh Guid, so two players
        /// with the same name stay distinct for the Id-based merge in FillLastPlayedPlayers. The
        /// name field is cleared and the roster is saved afterwards.
        /// </summary>
        private void OnAddNewPlayerCommand()
        {
            if (string.IsNullOrEmpty(NewPlayerName))
            {
                return;
            }

            // Covers a call before Refresh has created the roster, though a collection created
            // here has no change handler attached.
            if (Players == null)
            {
                Players = new ObservableCollection<PlayerNPC>();
            }

            Players.Add(new PlayerNPC { Gender = NewPlayerGender, Id = Guid.NewGuid(), Name = NewPlayerName });

            NewPlayerName = string.Empty;

            var lastPlayedPlayerInfo = new LastPlayedPlayersInfo  
                                 {
                                     Players = Mapper.Map(Players)
                                 };
            _gameRepository.SaveLastPlayedPlayers(lastPlayedPlayerInfo);
        }

        #endregion
    }
}
