/*
 * Wraps a serializable list of players. After deserialization the list is converted to a
 * List<Player>, so it accepts additions and removals.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Players
{
    [DataContract]
    public class LastPlayedPlayersInfo
    {
        [DataMember]
        public IList<Player> Players { get; set; }

        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context)
        {
            if (Players != null)
            {
                Players = Players.ToList();
            }
        }
    }
}
