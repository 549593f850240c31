/*
 * Lists three game modes, numbered 0, 1 and 2 by declaration order; GameSettings holds a matching
 * settings object for each one.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Games
{
    [DataContract]
    public enum GameType
    {
        [EnumMember]
        Infinite,

        [EnumMember]
        Survival,

        [EnumMember]
        PointsWithTimeLimit
    }
}
