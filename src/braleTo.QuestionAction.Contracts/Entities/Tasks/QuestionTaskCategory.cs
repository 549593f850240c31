/*
 * Categories for question tasks. Each value is a distinct power of two from 1 to 64, so a
 * combination such as Truth | Party equals 17 and can be split back into its members.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Tasks
{
    [DataContract]
    public enum QuestionTaskCategory
    {
        [EnumMember]
        Truth = 1,
        [EnumMember]
        Meaningful = 2,
        [EnumMember]
        Relationship = 4,
        [EnumMember]
        Singles = 8,
        [EnumMember]
        Party = 16,
        [EnumMember]
        General = 32,
        [EnumMember]
        Spicy = 64
    }
}
