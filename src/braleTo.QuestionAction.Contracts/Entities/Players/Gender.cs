/*
 * Defines two genders with the values 1 and 2. No member is 0, so an unset Gender field holds a
 * value that matches neither.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Players
{
    [DataContract]
    public enum Gender
    {
        [EnumMember]
        Male = 1,
        [EnumMember]
        Female = 2
    }
}
