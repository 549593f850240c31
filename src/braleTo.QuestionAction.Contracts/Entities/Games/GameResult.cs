/*
 * Describes the outcome of a game. GameResult ties a game id and its GameType to GameStandings.
 * Each Place in the standings records a place number, a player's id and name, a retirement flag
 * and optional points. After deserialization, GameStandings converts Places to a List, the same
 * way Game treats its collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Games
{
    [DataContract]
    public class GameResult
    {
        [DataMember]
        public Guid GameId { get; set; }

        [DataMember]
        public GameStandings GameStandings { get; set; }

        [DataMember]
        public GameType GameType { get; set; }
    }

    [DataContract]
    public class GameStandings
    {
        [DataMember]
        public IList<Place> Places { get; set; }

        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context)
        {
            if (Places != null)
            {
                Places = Places.ToList();
            }
        }
    }

    [DataContract]
    public class Place
    {
        [DataMember]
        public int PlaceNumber { get; set; }

        [DataMember]
        public Guid PlayerId { get; set; }

        [DataMember]
        public string PlayerName { get; set; }

        [DataMember]
        public bool IsRetired { get; set; }

        /// <summary>
        /// This is nullable, so a place can carry no score even though Player.Points is a plain
        /// int.
        /// </summary>
        [DataMember]
        public int? Points { get; set; }
    }
}
