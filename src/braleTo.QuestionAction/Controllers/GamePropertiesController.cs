/*
 * Answers the UI's questions about the game held by the game controller: whether retire, skip, the
 * standings and the timer apply, who the current player is and what the task is, and what the
 * last-played and default settings are. CurrentGame is read through the controller on each access,
 * so the answers follow the game as it is replaced or cleared. With no game loaded, the visibility
 * checks return false, the player and task lookups return null, and the game type falls back to
 * Infinite.
 */
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Players;
using braleTo.QuestionAction.Contracts.Entities.Settings;
using braleTo.QuestionAction.Contracts.Entities.Tasks;
using braleTo.QuestionAction.Core.Repositories;

namespace braleTo.QuestionAction.Controllers
{
    public class GamePropertiesController : IGamePropertiesController
    {
        private readonly IGameController _gameController;
        private readonly IGameSettingRepository _gameSettingRepository;
        private readonly IGameRepository _gameRepository;

        public Game CurrentGame
        {
            get { return _gameController.CurrentGame; }
        }

        public GamePropertiesController(
            IGameController gameController,
            IGameSettingRepository gameSettingRepository,
            IGameRepository gameRepository)
        {
            _gameController = gameController;
            _gameSettingRepository = gameSettingRepository;
            _gameRepository = gameRepository;
        }

        public bool IsRetireVisible
        {
            get { return CurrentGame != null && CurrentGame.GameType != GameType.Infinite; }
        }

        public bool IsSkipVisible
        {
            get { return CurrentGame != null && CurrentGame.GameType != GameType.Infinite; }
        }

        /// <summary>
        /// Delegates to GetAvailableSkipsNumber, which returns 0 with no game, so skipping is
        /// disabled until a game with skip settings is loaded.
        /// </summary>
        public bool IsSkipEnabled
        {
            get { return _gameController.GetAvailableSkipsNumber() > 0; }
        }

        public Player GetCurrentPlayer()
        {
            if (CurrentGame == null)
            {
                return null;
            }

            return CurrentGame.CurrentPlayer;
        }

        public Task GetCurrentTask()
        {
            if (CurrentGame == null)
            {
                return null;
            }

            return CurrentGame.CurrentTask;
        }

        public GameType GetCurrentGameType()
        {
            if (CurrentGame == null)
            {
                return GameType.Infinite;
            }

            return CurrentGame.GameType;
        }

        public LastPlayedGameSettings GetLastPlayedGameSettings()
        {
            return _gameSettingRepository.GetLastPlayedGameSettings();
        }

        public GameSettings GetDefaultSettings()
        {
            return _gameSettingRepository.LoadSettings();
        }

        /// <summary>
        /// Asks the repository, not the in-memory game, so a saved game counts as pending even
        /// before it is loaded.
        /// </summary>
        public bool HasPendingGame()
        {
            return _gameRepository.GameExists();
        }

        public bool IsTimerAvailable()
        {
            return CurrentGame != null && CurrentGame.GameType == GameType.PointsWithTimeLimit;
        }

        public bool StandingsVisible()
        {
            return CurrentGame != null && CurrentGame.GameType != GameType.Infinite;
        }
    }
}
