/*
 * Serializable bundle of tasks, identified by a string code and an int version, with flags for
 * premium and locked state. Tasks is already a List, so it needs no conversion after
 * deserialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Tasks
{
    [DataContract]
    public class TaskPackage
    {
        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public bool OpenedIfRated { get; set; }

        [DataMember]
        public int Version { get; set; }

        [DataMember]
        public bool IsPremium { get; set; }

        [DataMember]
        public bool IsLocked { get; set; }

        [DataMember]
        public List<Task> Tasks { get; set; }

        /// <summary>
        /// Left out of both data-contract and XML serialization, so it reads false after every load
        /// until it is set again.
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public bool IsEditable { get; set; }
    }
}
