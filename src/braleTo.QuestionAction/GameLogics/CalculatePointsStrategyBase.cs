/*
 * Awards points for a task. The default strategy adds the task's points, as given by the
 * ITaskPointsClarifier resolved from the service locator, to the player. It does this only when
 * completed is true; otherwise the player's points stay unchanged.
 */
using braleTo.QuestionAction.Contracts.Entities.Players;
using braleTo.QuestionAction.Contracts.Entities.Tasks;
using CommonServiceLocator;


namespace braleTo.QuestionAction.GameLogics
{
    public abstract class CalculatePointsStrategyBase
    {
        public abstract void ApplyPoints(Task task, Player player, bool completed);
    }

    public class DefaultCalculatePointsStrategy : CalculatePointsStrategyBase
    {
        public override void ApplyPoints(Task task, Player player, bool completed)
        {
            if (completed)
            {
                player.Points += ServiceLocator.Current.GetInstance<ITaskPointsClarifier>().ClarifyTaskPoints(task);
            }
        }
    }
}
