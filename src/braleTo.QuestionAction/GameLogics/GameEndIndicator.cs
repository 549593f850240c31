/*
 * Decides whether a game is over. PointsWithTimeLimit and Survival games end when exactly one
 * player is not retired, and timed games also end once the time limit has passed at a round
 * boundary. Any other game type never ends here.
 */
using System.Linq;
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Players;


namespace braleTo.QuestionAction.GameLogics
{
    public class GameEndIndicator : IGameEndIndicator
    {
        public bool IsGameFinished(Game game)
        {
            var isFinished = false;

            if (game.GameType == GameType.PointsWithTimeLimit)
            {
                if (game.Players.Count(player => !player.IsRetired) == 1)
                {
                    isFinished = true;
                }
                else
                {
                    // The limit must be strictly exceeded. An empty CurrentRoundSeenPlayerIds
                    // marks a round boundary, because the pick strategies clear it once every
                    // filtered player has been seen, so an overdue game still finishes its current
                    // round.
                    if (game.TimeSpentPlaying > System.TimeSpan.FromMinutes(game.GameSettings.PointsWithTimeLimitSettings.GameTimeLimitMinutes)
                        && game.CurrentRoundSeenPlayerIds.Count == 0)
                    {
                        isFinished = true;
                    }    
                }
            }
            else if (game.GameType == GameType.Survival)
            {
                if (game.Players.Count(player => !player.IsRetired) == 1)
                {
                    isFinished = true;
                }
            }

            return isFinished;
        }
    }
}
