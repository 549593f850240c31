/*
 * Empty data contract for the Infinite mode, which gives GameSettings a slot for every GameType
 * member.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Settings
{
    [DataContract]
    public class InfiniteGameTypeSettings
    {
    }
}
