/*
 * Declares queries about the game in progress: which controls to show or enable, the current
 * player, task and game type, timer and standings availability, and the last-played and default
 * settings.
 */
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Players;
using braleTo.QuestionAction.Contracts.Entities.Settings;
using braleTo.QuestionAction.Contracts.Entities.Tasks;

namespace braleTo.QuestionAction.Controllers
{
    public interface IGamePropertiesController
    {
        bool IsRetireVisible { get; }

        bool IsSkipVisible { get; }

        bool IsSkipEnabled { get; }

        bool HasPendingGame();

        Player GetCurrentPlayer();

        Task GetCurrentTask();

        GameType GetCurrentGameType();

        bool IsTimerAvailable();

        LastPlayedGameSettings GetLastPlayedGameSettings();

        GameSettings GetDefaultSettings();

        bool StandingsVisible();
    }
}
