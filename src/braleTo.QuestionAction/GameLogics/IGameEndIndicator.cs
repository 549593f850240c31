/*
 * Declares a single check of whether a given Game has finished.
 */
using braleTo.QuestionAction.Contracts.Entities.Games;

namespace braleTo.QuestionAction.GameLogics
{
    public interface IGameEndIndicator
    {
        bool IsGameFinished(Game game);
    }
}
