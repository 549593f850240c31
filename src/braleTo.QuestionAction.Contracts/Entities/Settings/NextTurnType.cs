/*
 * Two ways of choosing the next turn, with the values 0 and 1, stored in
 * GameSettings.NextTurnType.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Settings
{
    [DataContract]
    public enum NextTurnType
    {
        [EnumMember]
        Ordered,
        [EnumMember]
        Random
    }
}
