/*
 * Picks a random task for the current player from the game's filtered tasks, preferring ones whose
 * ids are not in that player's SeenTaskIds. Once all have been seen it falls back to the whole
 * filtered set, and it does not record the pick itself.
 */
using System;
using System.Linq;
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Tasks;


namespace braleTo.QuestionAction.GameLogics
{
    public abstract class PickTaskStrategyBase
    {
        public abstract Task PickTask(Game game);
    }

    public class RandomPickTaskStrategy : PickTaskStrategyBase
    {
        public override Task PickTask(Game game)
        {
            var notSeenTasks = game.FilteredGameTasks.Where(x => !game.CurrentPlayer.SeenTaskIds.Contains(x.Id)).ToList();

            var tasksToChooseFrom = notSeenTasks.Count == 0 ? game.FilteredGameTasks : notSeenTasks;

            // Ordering by fresh Guids shuffles the list; an empty task set makes First throw
            // InvalidOperationException.
            return tasksToChooseFrom.OrderBy(x => Guid.NewGuid()).First();
        }
    }
}
