/*
 * Chooses whose turn is next, either in seating order or at random, and both strategies share the
 * same round bookkeeping. Each picked player's id goes into the game's CurrentRoundSeenPlayerIds,
 * and once every filtered player is in that list it is cleared so a new round starts.
 */
using System.Collections.Generic;
using System.Linq;
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Players;


namespace braleTo.QuestionAction.GameLogics
{
    public abstract class PickNextPlayerStrategyBase
    {
        public abstract Player Pick(Game game);
    }

    public class OrderedPickNextPlayerStrategy : PickNextPlayerStrategyBase
    {
        public override Player Pick(Game game)
        {
            Player nextPlayer = null;
            // With no current player yet, the first filtered player opens the game.
            if (game.CurrentPlayerId == null || game.CurrentPlayerId == System.Guid.Empty)
            {
                nextPlayer = game.FilteredPlayers.First();
            }
            else
            {
                int currentPlayerIndex = -1;
                
                // The current player's position is looked up in the full Players list, not the
                // filtered one. If the id is absent, the index stays -1 and the scan starts at 0.
                for (int i = 0; i < game.Players.Count; i++)
                {
                    if (game.Players[i].Id == game.CurrentPlayerId.Value)
                    {
                        currentPlayerIndex = i;
                        break;
                    }
                }

                int nextPlayerIndex = currentPlayerIndex == game.Players.Count - 1 ? 0 : currentPlayerIndex + 1;

                // The scan wraps with the modulo and skips retired players. For example, with 4
                // players and the current one at index 3 it starts at 0, and if player 0 is
                // retired it picks player 1.
                for (int i = nextPlayerIndex; i < game.Players.Count; i = (i + 1) % game.Players.Count)
                {
                    if (!game.Players[i].IsRetired)
                    {
                        nextPlayer = game.Players[i];
                        break;
                    }
                }
            }

            if (nextPlayer != null)
            {
                game.CurrentRoundSeenPlayerIds.Add(nextPlayer.Id);

                if (game.FilteredPlayers.Count == game.FilteredPlayers.Count(x => game.CurrentRoundSeenPlayerIds.Contains(x.Id)))
                {
                    game.CurrentRoundSeenPlayerIds.Clear();
                }
            }

            return nextPlayer;

        }
    }

    public class RandomPickNextPlayerStrategy : PickNextPlayerStrategyBase
    {
        /// <summary>
        /// One static Random is shared by all picks instead of a new generator being created per
        /// call.
        /// </summary>
        private static readonly System.Random Random = new System.Random();

        public override Player Pick(Game game)
        {
            // When a non-retired current player exists, the candidates are the filtered players
            // minus that player and minus anyone already seen this round. For example, filtered A,
            // B, C with A current and seen {A, B} leaves only C. Otherwise every filtered player
            // is a candidate.
            var playersToSelect = game.CurrentPlayerId != null && game.CurrentPlayerId != System.Guid.Empty &&
                                  !game.CurrentPlayer.IsRetired
                                      ? game.FilteredPlayers.Except(new List<Player>()
                                                                    {
                                                                        game.FilteredPlayers.Single(
                                                                            x => x.Id == game.CurrentPlayerId)
                                                                    }).Where(
                                                                        x =>
                                                                        !game.CurrentRoundSeenPlayerIds.Contains(x.Id)).
                                            ToList()
                                      : game.FilteredPlayers;

            // Random.Next excludes its upper bound, so the index ranges from 0 to Count - 1.
            var pickedPlayer = playersToSelect.ElementAt(Random.Next(0, playersToSelect.Count));

            game.CurrentRoundSeenPlayerIds.Add(pickedPlayer.Id);

            if (game.FilteredPlayers.Count ==
                game.FilteredPlayers.Count(x => game.CurrentRoundSeenPlayerIds.Contains(x.Id)))
            {
                game.CurrentRoundSeenPlayerIds.Clear();
            }

            return pickedPlayer;
        }
    }
}
