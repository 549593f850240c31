/*
 * Declares a single method that returns an integer point value for a Task.
 */
using braleTo.QuestionAction.Contracts.Entities.Tasks;

namespace braleTo.QuestionAction.GameLogics
{
    public interface ITaskPointsClarifier
    {
        int ClarifyTaskPoints(Task task);
    }
}
