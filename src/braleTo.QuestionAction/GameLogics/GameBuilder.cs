/*
 * Assembles a new Game from a start request and rejects requests whose task pool could not serve
 * every player. BuildGame copies the selected players and game type and loads the stored settings.
 * It then fetches tasks from the task repository and drops those needing more players than were
 * chosen. The remaining visible tasks are checked by type and by gender, throwing
 * NotEnoughTasksToPlayException on the first gap. Timed games also get a starting time checkpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Players;
using braleTo.QuestionAction.Contracts.Entities.Tasks;
using braleTo.QuestionAction.Contracts.Exceptions;
using braleTo.QuestionAction.Core.Repositories;
using CommonServiceLocator;


namespace braleTo.QuestionAction.GameLogics
{
    public class GameBuilder : IGameBuilder
    {
        private readonly IGameSettingRepository _gameSettingRepository;
        private readonly ITaskRepository _taskRepository;

        public GameBuilder(IGameSettingRepository gameSettingRepository, ITaskRepository taskRepository)
        {
            _gameSettingRepository = gameSettingRepository;
            _taskRepository = taskRepository;
        }

        public Game BuildGame(StartNewGameRequest request)
        {
            var newGameDetails = new Game
                                 {
                                     Players = request.SelectedPlayers, 
                                     GameSettings = _gameSettingRepository.LoadSettings(),
                                     GameType = request.GameType,
                                     CurrentRoundSeenPlayerIds = new List<Guid>()
                                 };

            // The rate repository is resolved through the service locator rather than injected.
            // Its HasRated answer is passed straight to GetAllTasks along with the chosen package
            // codes.
            var rateRepository = ServiceLocator.Current.GetInstance<IRateRepository>();
            bool hasRated = rateRepository.HasRated();

            // A task with no MinimalPlayersNeeded always stays. One needing 4 players is dropped
            // when only 3 are selected and kept when 4 or more are.
            newGameDetails.GameTasks = _taskRepository.GetAllTasks(hasRated, request.TaskPackageCodes)
                .Where(x => x.MinimalPlayersNeeded == null || (x.MinimalPlayersNeeded != null && x.MinimalPlayersNeeded.Value <= newGameDetails.Players.Count))
                .ToList();

            bool containsMen = newGameDetails.Players.Any(x => x.Gender == Gender.Male);
            bool containsWomen = newGameDetails.Players.Any(x => x.Gender == Gender.Female);

            // Before any gender check, the pool must hold at least one visible action and one
            // visible question; hidden tasks count toward neither.
            if (newGameDetails.GameTasks.Count(x => x.IsVisible && x.TaskType == TaskType.Action) == 0 ||
                newGameDetails.GameTasks.Count(x => x.IsVisible && x.TaskType == TaskType.Question) == 0)
            {
                throw new NotEnoughTasksToPlayException();
            }

            // For each gender present among the players, at least one visible action and one
            // visible question must be either unrestricted (OnlyFor null) or meant for that
            // gender. For example, all-male players with only female-only actions fail here.
            if (containsMen)
            {
                if (newGameDetails.GameTasks.Count(x => x.IsVisible && x.TaskType == TaskType.Action && (x.OnlyFor == null || x.OnlyFor.Value == Gender.Male)) == 0)
                {
                    throw new NotEnoughTasksToPlayException();
                }
            }

            if (containsMen)
            {
                if(newGameDetails.GameTasks.Count(x => x.IsVisible && x.TaskType == TaskType.Question && (x.OnlyFor == null || x.OnlyFor.Value == Gender.Male)) == 0)
                {
                    throw new NotEnoughTasksToPlayException();
                }                
            }

            if (containsWomen)
            {
                if(newGameDetails.GameTasks.Count(x => x.IsVisible && x.TaskType == TaskType.Action && (x.OnlyFor == null || x.OnlyFor.Value == Gender.Female)) == 0)
                {
                    throw new NotEnoughTasksToPlayException();
                }
            }

            if (containsWomen)
            {
                if (newGameDetails.GameTasks.Count(x => x.IsVisible && x.TaskType == TaskType.Question && (x.OnlyFor == null || x.OnlyFor.Value == Gender.Female)) == 0)
                {
                    throw new NotEnoughTasksToPlayException();
                }
            }

		    // Only PointsWithTimeLimit games get CheckpointTimeSpent, stamped in UTC at build
		    // time; other game types leave it unset.
		    if (newGameDetails.GameType== GameType.PointsWithTimeLimit)
            {
                newGameDetails.CheckpointTimeSpent = DateTime.UtcNow;
            }

            return newGameDetails;
        }
    }
}
