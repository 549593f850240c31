/*
 * Turns a game's players into numbered places. PointsWithTimeLimit games rank players by points,
 * highest first. Every other game type puts players who are still in before retired ones, then
 * orders by RetiredAt, latest first. Tied players share a place number, and the next distinct
 * player gets the following number without a gap.
 */
using System.Collections.Generic;
using System.Linq;
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Players;


namespace braleTo.QuestionAction.GameLogics
{
    public abstract class GameStandingsStrategyBase
    {
        public abstract GameStandings GetGameStandings(Game game);
    }

    public class DefaultGameStandingsStrategy : GameStandingsStrategyBase
    {
        public override GameStandings GetGameStandings(Game game)
        {
            var byPoints = game.GameType == GameType.PointsWithTimeLimit;

            var orderedPlayers = byPoints
                ? game.Players.OrderByDescending(x => x.Points).ToList()
                : game.Players.OrderBy(x => x.IsRetired).ThenByDescending(x => x.RetiredAt).ToList();

            var places = new List<Place>();
            var placeNumber = 0;
            Player previousPlayer = null;

            foreach (var player in orderedPlayers)
            {
                // A new place starts at the first player or whenever the ranking key changes; for
                // example, points 10, 10, 7 give places 1, 1, 2.
                if (previousPlayer == null
                    || (byPoints
                        ? player.Points != previousPlayer.Points
                        : player.IsRetired != previousPlayer.IsRetired || player.RetiredAt != previousPlayer.RetiredAt))
                {
                    placeNumber++;
                }

                places.Add(new Place
                {
                    PlaceNumber = placeNumber,
                    PlayerId = player.Id,
                    PlayerName = player.Name,
                    IsRetired = player.IsRetired,
                    Points = player.Points
                });

                previousPlayer = player;
            }

            return new GameStandings { Places = places };
        }
    }
}
