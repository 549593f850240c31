/*
 * Pairs a GameType with its GameSettings, the same two values a Game carries, as one serializable
 * unit.
 */
using braleTo.QuestionAction.Contracts.Entities.Games;
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Settings
{
    [DataContract]
    public class LastPlayedGameSettings
    {
        [DataMember]
        public GameType GameType { get; set; }

        [DataMember]
        public GameSettings GameSettings { get; set; }
    }
}
