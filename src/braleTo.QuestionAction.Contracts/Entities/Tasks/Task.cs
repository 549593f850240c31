/*
 * Serializable definition of one question, action or challenge, with the attributes that decide
 * who may get it. Game.FilteredGameTasks reads TaskType, IsVisible, OnlyFor, MinimalPlayersNeeded
 * and TaskObject to decide eligibility. A null in any of the nullable fields adds no restriction.
 */
using braleTo.QuestionAction.Contracts.Entities.Players;
using System;
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Tasks
{
    [DataContract]
    public class Task
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool IsVisible { get; set; }

        [DataMember]
        public bool CanBeRemoved { get; set; }

        [DataMember]
        public bool AdultsOnly { get; set; }

        [DataMember]
        public TaskType TaskType { get; set; }

        [DataMember]
        public QuestionTaskCategory? QuestionTaskCategory { get; set; }

        [DataMember]
        public ActionTaskCategory? ActionTaskCategory { get; set; }

        [DataMember]
        public Gender? OnlyFor { get; set; }

        [DataMember]
        public int? MinimalPlayersNeeded { get; set; }

        /// <summary>
        /// Stored as a byte, so its range is 0 to 255.
        /// </summary>
        [DataMember]
        public byte Severity { get; set; }

        [DataMember]
        public TaskObject? TaskObject { get; set; }
    }
}
