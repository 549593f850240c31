/*
 * Declares a single method that builds a Game from a StartNewGameRequest.
 */
using braleTo.QuestionAction.Contracts.Entities.Games;

namespace braleTo.QuestionAction.GameLogics
{
    public interface IGameBuilder
    {
        Game BuildGame(StartNewGameRequest request);
    }
}
