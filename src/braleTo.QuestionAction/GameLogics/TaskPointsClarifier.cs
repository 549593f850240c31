/*
 * Scores every task as exactly 1 point without reading the task, so all tasks are worth the same.
 */
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Tasks;
using braleTo.QuestionAction.Controllers;
using CommonServiceLocator;
using TaskType = braleTo.QuestionAction.Contracts.Entities.Tasks.TaskType;


namespace braleTo.QuestionAction.GameLogics
{
    public class TaskPointsClarifier : ITaskPointsClarifier
    {
        public int ClarifyTaskPoints(Task task)
        {
            return 1;
        }
    }
}
