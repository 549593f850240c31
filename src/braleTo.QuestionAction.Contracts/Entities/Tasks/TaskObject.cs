/*
 * Says whom a task targets. Game keeps OppositeGender and SameGender tasks only when a matching
 * active other player exists.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Tasks
{
    [DataContract]
    public enum TaskObject
    {
        [EnumMember]
        Dynamic,
        [EnumMember]
        NotDynamic,
        [EnumMember]
        OppositeGender,
        [EnumMember]
        SameGender
    }
}
