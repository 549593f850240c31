/*
 * Groups the turn-order choice with one settings object for each GameType member: Infinite,
 * Survival and PointsWithTimeLimit. Each nested object stays null until assigned.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Settings
{
    [DataContract]
    public class GameSettings
    {
        [DataMember]
        public NextTurnType NextTurnType { get; set; }

        [DataMember]
        public InfiniteGameTypeSettings InfiniteGameTypeSettings { get; set; }

        [DataMember]
        public PointsWithTimeLimitSettings PointsWithTimeLimitSettings { get; set; }

        [DataMember]
        public SurvivalGameTypeSettings SurvivalGameTypeSettings { get; set; }
    }
}
