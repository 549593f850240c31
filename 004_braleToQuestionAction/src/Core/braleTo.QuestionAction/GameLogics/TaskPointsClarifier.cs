using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Tasks;
using braleTo.QuestionAction.Controllers;
using Microsoft.Practices.ServiceLocation;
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
