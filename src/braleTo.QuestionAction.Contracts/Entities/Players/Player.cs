/*
 * Serializable record of one participant: identity, gender, retirement state, the ids of tasks
 * already seen, and point and skip counters. Game leaves players whose IsRetired is true out of
 * every filtered list. OnDeserializedMethod turns SeenTaskIds into a List so it can grow after
 * loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Players
{
    [DataContract]
    public class Player
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Gender Gender { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool IsRetired { get; set; }

        /// <summary>
        /// This is a non-nullable DateTime, so it holds DateTime.MinValue when it was never set.
        /// </summary>
        [DataMember]
        public DateTime RetiredAt { get; set; }

        [DataMember]
        public IList<Guid> SeenTaskIds { get; set; }

        [DataMember]
        public int Points { get; set; }

        [DataMember]
        public int Skips { get; set; }

        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context)
        {
            if (SeenTaskIds != null)
            {
                SeenTaskIds = SeenTaskIds.ToList();
            }
        }
    }
}
