/*
 * Copies player data field by field between the stored Player type and the bindable PlayerNPC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using braleTo.QuestionAction.Contracts.Entities.Players;

namespace braleTo.QuestionAction.Entities
{
    public static class Mapper
    {
        public static PlayerNPC Map(Player player)
        {
            return new PlayerNPC { Id = player.Id, Name = player.Name, Gender = player.Gender };
        }

        public static IList<Player> Map(IEnumerable<PlayerNPC> players)
        {
            // Players created here start with an empty SeenTaskIds list rather than null.
            return players.Select(x => new Player { Id = x.Id, Name = x.Name, Gender = x.Gender, SeenTaskIds = new List<Guid>() }).ToList();
        }
    }
}
