/*
 * Holds two application-wide boolean options as a data contract; both are false until assigned.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Settings
{
    [DataContract]
    public class CommonSettings
    {
        [DataMember]
        public bool AutoLoadLastPlayers { get; set; }

        [DataMember]
        public bool ShowToggleTaskVisibilityConfirm { get; set; }
    }
}
