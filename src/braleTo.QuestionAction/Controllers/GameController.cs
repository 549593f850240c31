/*
 * Runs a question-or-action game session: it builds or reloads a Game, resolves the turn-order
 * strategy from the game's settings, and moves the current game through picking a task,
 * completing, skipping or surrendering, and ending. Each state change is written back through the
 * game repository via Persist, so a suspended app can resume with ResumePendingGame,
 * AwakeGameIfNeeded or UnpauseGame. For the PointsWithTimeLimit game type, a one-second dispatcher
 * timer adds elapsed time to the game and pushes the remaining whole minutes to the view model.
 * The companion properties controller reads CurrentGame back from this class.
 */
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Players;
using braleTo.QuestionAction.Contracts.Entities.Settings;
using braleTo.QuestionAction.Contracts.Entities.Tasks;
using braleTo.QuestionAction.Contracts.Entities.Views;
using braleTo.QuestionAction.Contracts.Exceptions;
using braleTo.QuestionAction.Core.Repositories;
using braleTo.QuestionAction.GameLogics;
using braleTo.QuestionAction.ViewModels;
using CommonServiceLocator;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Windows.ApplicationModel.Store;

namespace braleTo.QuestionAction.Controllers
{
    public class GameController : IGameController
    {
        /// <summary>
        /// A single shared instance, so repeated picks draw from one sequence instead of separately
        /// seeded generators.
        /// </summary>
        private static readonly Random Random = new Random();

        private readonly IGameRepository _gameRepository;
        private readonly IGameSettingRepository _gameSettingRepository;
        private readonly INavigationController _navigationController;
        private readonly ITaskRepository _taskRepository;
        private readonly IGameEndIndicator _gameEndIndicator;
        private readonly IGameBuilder _gameBuilder;

        /// <summary>
        /// Both are resolved from the service locator on first use rather than injected;
        /// GamePropertiesController's constructor itself takes an IGameController.
        /// </summary>
        private IGameViewModel _gameViewModel;
        private IGamePropertiesController _gamePropertiesController;

        private readonly DispatcherTimer _gameTimer;

        private PickTaskStrategyBase _pickTaskStrategy;
        private CalculatePointsStrategyBase _calculatePointsStrategy;
        private GameStandingsStrategyBase _gameStandingsStrategy;

        private IGameViewModel GameViewModel
        {
            get
            {
                return _gameViewModel ?? (_gameViewModel = ServiceLocator.Current.GetInstance<IGameViewModel>());
            }
        }

        public IGamePropertiesController GamePropertiesController
        {
            get
            {
                return _gamePropertiesController ?? (_gamePropertiesController = ServiceLocator.Current.GetInstance<IGamePropertiesController>());
            }
        }

        public GameController(
            IGameRepository gameRepository,
            IGameSettingRepository gameSettingRepository,
            INavigationController navigationController,
            ITaskRepository taskRepository,
            IGameEndIndicator gameEndIndicator,
            IGameBuilder gameBuilder)
        {
            _gameRepository = gameRepository;
            _gameSettingRepository = gameSettingRepository;
            _navigationController = navigationController;
            _taskRepository = taskRepository;
            _gameEndIndicator = gameEndIndicator;
            _gameBuilder = gameBuilder;

            _gameTimer = new DispatcherTimer();
            _gameTimer.Interval = new TimeSpan(0, 0, 1);
            _gameTimer.Tick += TimerOnTick;
        }

        public Game CurrentGame { get; set; }
        public GameResult GameResult { get; set; }
        /// <summary>
        /// Has no default; it is null until LoadStrategies runs, so any call that picks a player
        /// needs CurrentGame loaded first.
        /// </summary>
        public PickNextPlayerStrategyBase PickNextPlayerStrategy { get; set; }

        public PickTaskStrategyBase PickTaskStrategy {
            get { return _pickTaskStrategy ?? (_pickTaskStrategy = new RandomPickTaskStrategy()); }
        }

        public CalculatePointsStrategyBase CalculatePointsStrategy
        {
            get { return _calculatePointsStrategy ?? (_calculatePointsStrategy = new DefaultCalculatePointsStrategy()); }
        }

        public GameStandingsStrategyBase GameStandingsStrategy
        {
            get { return _gameStandingsStrategy ?? (_gameStandingsStrategy = new DefaultGameStandingsStrategy()); }
        }

        public GameResult GetGameResult()
        {
            // Prefers the result kept in memory by CheckGameStatusAndContinue in this session, and
            // otherwise falls back to the stored one.
            return this.GameResult ?? _gameRepository.GetGameResult();
        }

        /// <summary>
        /// Returns the skips the current player has left, or 0 when there is no player or no game
        /// settings. For example, a maximum of 3 with 1 used gives 2. If Skips is above the
        /// maximum, the result is negative, and IsSkipEnabled still reads that as disabled.
        /// </summary>
        public int GetAvailableSkipsNumber()
        {
            var result = 0;

            var currentPlayer = GamePropertiesController.GetCurrentPlayer();

            if (currentPlayer != null)
            {
                var currentPlayerUsedSkips = currentPlayer.Skips;

                if (CurrentGame != null && CurrentGame.GameSettings != null)
                {
                    var maxSkipsPerPlayer = CurrentGame.GameSettings.SurvivalGameTypeSettings.MaxSkipsPerPlayer;

                    result = maxSkipsPerPlayer - currentPlayerUsedSkips;
                }
            }

            return result;
        }

        public void StartNewGame(StartNewGameRequest request)
        {
            var game = _gameBuilder.BuildGame(request);
            this.CurrentGame = game;

            // CurrentGame must be assigned first, because LoadStrategies reads its NextTurnType
            // and the first player is picked with the strategy it resolves.
            LoadStrategies();

            this.CurrentGame.CurrentPlayerId = PickNextPlayerStrategy.Pick(game).Id;

            _gameSettingRepository.SaveLastPlayedGameSettings(new LastPlayedGameSettings
            {
                GameType = game.GameType,
                GameSettings = game.GameSettings
            });

            Persist();

            if (game.GameType == GameType.PointsWithTimeLimit)
            {
                // Calls the tick once by hand, so the remaining time shows at once instead of
                // after the first one-second interval.
                TimerOnTick(_gameTimer, null);
                _gameTimer.Start();
            }

            _navigationController.NavigateTo(ViewName.Game);
        }

        private void LoadStrategies()
        {
            // The strategy is looked up by the enum's ToString name, so each NextTurnType value
            // needs a strategy registered under that exact key.
            PickNextPlayerStrategy = ServiceLocator.Current.GetInstance<PickNextPlayerStrategyBase>(this.CurrentGame.GameSettings.NextTurnType.ToString());
        }

        public void ResumePendingGame()
        {
            this.CurrentGame = _gameRepository.LoadGame();

            LoadStrategies();

            UnpauseGame();
        }

        /// <summary>
        /// Points are awarded only in timed games, with true marking the task as done. The return
        /// value is true when this turn ended the game.
        /// </summary>
        public bool CompleteCurrentTask()
        {
            if (this.CurrentGame.GameType == GameType.PointsWithTimeLimit)
            {
                CalculatePointsStrategy.ApplyPoints(GamePropertiesController.GetCurrentTask(), GamePropertiesController.GetCurrentPlayer(), true);
            }

            return CheckGameStatusAndContinue();
        }

        public bool SkipCurrentTask()
        {
            var currentPlayer = GamePropertiesController.GetCurrentPlayer();
            // Skips are counted in every game type, because the skip limit applies beyond the
            // timed mode. The false argument to ApplyPoints marks the task as not done.
            currentPlayer.Skips++;

            if (this.CurrentGame.GameType == GameType.PointsWithTimeLimit)
            {
                CalculatePointsStrategy.ApplyPoints(GamePropertiesController.GetCurrentTask(), currentPlayer, false);
            }

            return CheckGameStatusAndContinue();
        }

        public bool Surrender()
        {
            GamePropertiesController.GetCurrentPlayer().IsRetired = true;
            GamePropertiesController.GetCurrentPlayer().RetiredAt = DateTime.UtcNow;

            return CheckGameStatusAndContinue();
        }

        public void ToggleTaskVisibility()
        {
            // Single throws unless exactly one game task carries the current task id.
            var taskToBan = this.CurrentGame.GameTasks.Single(x => x.Id == this.CurrentGame.CurrentTaskId);

            // Hiding the last visible task of a type is refused, so each type keeps at least one
            // visible task to pick from. Making a hidden task visible again is always allowed.
            if (taskToBan.IsVisible && this.CurrentGame.GameTasks.Count(x => x.IsVisible && x.TaskType == taskToBan.TaskType) == 1)
            {
                throw new CannotMakeInvisibleAllTasksException();
            }

            taskToBan.IsVisible = !taskToBan.IsVisible;
            // The flag is changed both on the game's own copy and in the task store, and then the
            // game is saved.
            _taskRepository.ToggleTaskVisibility(taskToBan.Id, taskToBan.IsVisible);

            Persist();
        }

        public void ClearExistingGame()
        {
            // The game is cleared before the repository finishes it, and the timer is stopped so
            // later ticks have no game to update.
            this.CurrentGame = null;
            _gameTimer.Stop();

            _gameRepository.FinishGame();
        }

        public void UnlockTaskPackages()
        {
            UnlockTaskPackagesInner();
        }

        /// <summary>
        /// This method is async void and is not awaited by UnlockTaskPackages, so that call returns
        /// before the store lookup ends. The store listing is loaded only when some premium package
        /// is still locked.
        /// </summary>
        public async void UnlockTaskPackagesInner()
        {
            var taskPackages = _taskRepository.GetTaskPackages(false);
            var premiumLockedTaskPackages = taskPackages.Where(x => x.IsPremium && x.IsLocked).ToList();

            try
            {
                if (premiumLockedTaskPackages.Any())
                {
                    var list = await CurrentApp.LoadListingInformationAsync();

                    foreach (var premiumLockedTaskPackage in premiumLockedTaskPackages)
                    {
                        // A package matches a durable store product whose ProductId equals its
                        // Code, ignoring case.
                        var productListing = list.ProductListings.FirstOrDefault(p =>
                            p.Value.ProductId.Equals(premiumLockedTaskPackage.Code, StringComparison.InvariantCultureIgnoreCase) &&
                            p.Value.ProductType == ProductType.Durable);

                        // A package is unlocked only while its product license is active. Any
                        // exception, including one from a package with no matching listing, ends
                        // the loop silently, and the remaining packages stay locked.
                        if (CurrentApp.LicenseInformation.ProductLicenses[productListing.Value.ProductId].IsActive)
                        {
                            UnlockTaskPackage(premiumLockedTaskPackage.Code);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void UnlockTaskPackage(string taskPackageCode)
        {
            var taskPackage = _taskRepository.GetTaskPackage(taskPackageCode);
            // Only the IsLocked flag is changed before the package is saved back.
            taskPackage.IsLocked = false;

            _taskRepository.SaveTaskPackage(taskPackage);
        }

        /// <summary>
        /// Reloads and restarts a game only when none is in memory, which happens after the app was
        /// suspended. An existing in-memory game is left as it is.
        /// </summary>
        public void AwakeGameIfNeeded()
        {
            if (this.CurrentGame == null)
            {
                this.CurrentGame = _gameRepository.LoadGame();

                LoadStrategies();

                if (this.CurrentGame.GameType == GameType.PointsWithTimeLimit)
                {
                    // The checkpoint is reset to now before the first tick, so time while the app
                    // was away is not added to TimeSpentPlaying.
                    this.CurrentGame.CheckpointTimeSpent = DateTime.UtcNow;
                    TimerOnTick(_gameTimer, null);
                    _gameTimer.Start();
                }

                Persist();
            }
        }

        public void PauseGame()
        {
            if (this.CurrentGame != null)
            {
                if (this.CurrentGame.GameType == GameType.PointsWithTimeLimit)
                {
                    // Stopping the timer alone does not freeze the clock. The next start resets
                    // CheckpointTimeSpent, which is what drops the paused time.
                    _gameTimer.Stop();
                }

                Persist();
            }
        }

        public void UnpauseGame()
        {
            if (this.CurrentGame == null)
            {
                this.CurrentGame = _gameRepository.LoadGame();
            }

            // Strategies are reloaded even when the game was already in memory, so the turn-order
            // strategy always matches the current settings.
            LoadStrategies();

            if (this.CurrentGame.GameType == GameType.PointsWithTimeLimit)
            {
                this.CurrentGame.CheckpointTimeSpent = DateTime.UtcNow;
                TimerOnTick(_gameTimer, null);
                _gameTimer.Start();
            }

            Persist();

            _navigationController.NavigateTo(ViewName.Game);
        }

        public LastPlayedPlayersInfo GetLastPlayedPlayers()
        {
            return _gameRepository.GetLastPlayedPlayers();
        }

        public GameStandings GetGameStandings()
        {
            return GameStandingsStrategy.GetGameStandings(this.CurrentGame);
        }

        public void PickQuestionOrAction(TaskType taskType)
        {
            // PickedTaskType is set before the strategy runs, so it is part of the game state the
            // strategy receives.
            this.CurrentGame.PickedTaskType = taskType;
            this.CurrentGame.CurrentTaskId = PickTaskStrategy.PickTask(this.CurrentGame).Id;

            BuildTaskDescription();

            // When a player is given a task they have already seen, all their seen ids of that
            // type are cleared and the current one is added back. For example, seen actions {3, 5}
            // with 5 picked become {5}, while seen question ids are kept.
            if (this.CurrentGame.CurrentPlayer.SeenTaskIds.Contains(this.CurrentGame.CurrentTaskId.Value))
            {
                MarkTasksAsNotSeen(this.CurrentGame, taskType);
            }

            this.CurrentGame.CurrentPlayer.SeenTaskIds.Add(this.CurrentGame.CurrentTaskId.Value);

            this.CurrentGame.CurrentGameViewName = GameViewName.DoIt;

            Persist();
        }

        /// <summary>
        /// Fills CurrentTaskFilteredDescription. A task with a TaskObject has every "%s" in its
        /// description replaced by the name of one randomly chosen other player from the list that
        /// matches the task's target: same gender, opposite gender, or anyone.
        /// </summary>
        private void BuildTaskDescription()
        {
            if (this.CurrentGame.CurrentTask != null && this.CurrentGame.CurrentTask.TaskObject != null)
            {
                if (this.CurrentGame.CurrentTask.TaskObject == TaskObject.SameGender)
                {
                    // Random.Next(0, Count) yields an index from 0 to Count-1. An empty list gives
                    // 0, and ElementAt then throws.
                    var playerIndex = Random.Next(0, this.CurrentGame.FilteredSameGenderOtherPlayers.Count);
                    this.CurrentGame.CurrentTaskFilteredDescription = this.CurrentGame.CurrentTask.Description.Replace("%s", this.CurrentGame.FilteredSameGenderOtherPlayers.ElementAt(playerIndex).Name);
                }
                else if (this.CurrentGame.CurrentTask.TaskObject == TaskObject.OppositeGender)
                {
                    var playerIndex = Random.Next(0, this.CurrentGame.FilteredOppositeGenderOtherPlayers.Count);
                    this.CurrentGame.CurrentTaskFilteredDescription = this.CurrentGame.CurrentTask.Description.Replace("%s", this.CurrentGame.FilteredOppositeGenderOtherPlayers.ElementAt(playerIndex).Name);
                }
                else
                {
                    var playerIndex = Random.Next(0, this.CurrentGame.FilteredOtherPlayers.Count);
                    this.CurrentGame.CurrentTaskFilteredDescription = this.CurrentGame.CurrentTask.Description.Replace("%s", this.CurrentGame.FilteredOtherPlayers.ElementAt(playerIndex).Name);
                }
            }
            else
            {
                this.CurrentGame.CurrentTaskFilteredDescription = this.CurrentGame.CurrentTask.Description;
            }
        }

        public Player GetNextPlayer()
        {
            return PickNextPlayerStrategy.Pick(this.CurrentGame);
        }

        private void TimerOnTick(object sender, EventArgs e)
        {
            try
            {
                var now = DateTime.UtcNow;
                // Adds the time since the last checkpoint and then moves the checkpoint, so each
                // span is counted exactly once.
                this.CurrentGame.TimeSpentPlaying = this.CurrentGame.TimeSpentPlaying.Add(now.Subtract(this.CurrentGame.CheckpointTimeSpent));
                this.CurrentGame.CheckpointTimeSpent = now;

                var remainingTimeFromFullMinute = TimeSpan.FromMinutes(this.CurrentGame.GameSettings.PointsWithTimeLimitSettings.GameTimeLimitMinutes).Subtract(this.CurrentGame.TimeSpentPlaying);
                // Rounds up to whole minutes and clamps negatives to 0. For example, a 30-minute
                // limit with 12m20s played leaves 17m40s, which becomes 18 and is shown as
                // "00:18".
                var remainingTime = (int)Math.Ceiling(remainingTimeFromFullMinute.TotalMinutes);

                if (remainingTimeFromFullMinute.TotalMinutes < 0)
                {
                    remainingTime = 0;
                }

                var timeSpanObject = TimeSpan.FromMinutes(remainingTime);
                // Only the Hours and Minutes components of the TimeSpan are printed.
                var remainingTimeFormatted = string.Format("{0:D2}:{1:D2}", timeSpanObject.Hours, timeSpanObject.Minutes);

                GameViewModel.SetFormattedRemainingTime(remainingTimeFormatted);
            }
            catch
            { }
        }

        private bool CheckGameStatusAndContinue()
        {
            var isGameFinished = _gameEndIndicator.IsGameFinished(this.CurrentGame);

            if (isGameFinished)
            {
                // The standings are read before ClearExistingGame sets CurrentGame to null, since
                // they are computed from it.
                GameResult = new GameResult
                {
                    GameId = this.CurrentGame.Id,
                    GameType = this.CurrentGame.GameType,
                    GameStandings = GetGameStandings()
                };

                _gameRepository.SaveGameResult(GameResult);
                ClearExistingGame();
                _navigationController.NavigateTo(ViewName.Result);
            }
            else
            {
                // When the game goes on, the next player is picked, the view returns to choosing a
                // question or action, and the game is saved.
                this.CurrentGame.CurrentPlayerId = PickNextPlayerStrategy.Pick(this.CurrentGame).Id;
                this.CurrentGame.CurrentGameViewName = GameViewName.PickQuestionAction;
                Persist();
            }

            return isGameFinished;
        }

        private void Persist()
        {
            // Does nothing when no game is loaded, so callers can persist without checking.
            if (this.CurrentGame != null)
            {
                _gameRepository.SaveGame(this.CurrentGame);
            }
        }

        private void MarkTasksAsNotSeen(Game game, TaskType taskType)
        {
            // Removes every id of the given type from the player's seen list. Except also
            // collapses any repeated ids among those that remain.
            game.CurrentPlayer.SeenTaskIds = game.CurrentPlayer.SeenTaskIds.Except(game.GameTasks.Where(x => x.TaskType == taskType).Select(x => x.Id)).ToList();
        }
    }
}
