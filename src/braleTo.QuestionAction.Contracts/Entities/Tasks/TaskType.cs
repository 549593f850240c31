/*
 * Three task kinds numbered 1, 2 and 4; Game.PickedTaskType limits the filtered tasks to one of
 * them.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Tasks
{
    [DataContract]
    public enum TaskType
    {
        [EnumMember]
        Question = 1,
        [EnumMember]
        Action = 2,
        [EnumMember]
        Challenge = 4
    }
}
