/*
 * Names the two in-game screens; Game.IsPickView and Game.IsDoItView test for them.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Games
{
    [DataContract]
    public enum GameViewName
    {
        [EnumMember]
        PickQuestionAction = 0,
        [EnumMember]
        DoIt = 1
    }
}
