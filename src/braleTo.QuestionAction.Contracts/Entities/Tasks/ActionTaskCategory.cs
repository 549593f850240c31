/*
 * Categories for action tasks, numbered 1, 2 and 4 so that each one occupies its own bit.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Tasks
{
    [DataContract]
    public enum ActionTaskCategory
    {
        [EnumMember]
        DareTo = 1,
        [EnumMember]
        Role = 2,
        [EnumMember]
        Experiment = 4
    }
}
