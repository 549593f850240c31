/*
 * Declares the operations for running a game: starting a new one from a request or resuming a
 * pending one, choosing a task by type, resolving the current task, pausing, and reading players,
 * standings and results.
 */
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Players;
using braleTo.QuestionAction.Contracts.Entities.Tasks;

namespace braleTo.QuestionAction.Controllers
{
    public interface IGameController
    {
        Contracts.Entities.Games.Game CurrentGame { get; set; }
        GameResult GameResult { get; set; }

        void StartNewGame(StartNewGameRequest request);
        void ResumePendingGame();

        void PickQuestionOrAction(TaskType taskType);

        /// <summary>
        /// Surrender, CompleteCurrentTask and SkipCurrentTask report their outcome only as a bool,
        /// with no further detail.
        /// </summary>
        bool Surrender();

        bool CompleteCurrentTask();

        bool SkipCurrentTask();
        
        void ToggleTaskVisibility();

        Player GetNextPlayer();

        LastPlayedPlayersInfo GetLastPlayedPlayers();

        GameStandings GetGameStandings();

        GameResult GetGameResult();

        int GetAvailableSkipsNumber();

        void PauseGame();

        void UnpauseGame();

        void ClearExistingGame();

        void UnlockTaskPackages();

        void UnlockTaskPackage(string taskPackageCode);

        void AwakeGameIfNeeded();
    }
}
