/*
 * Carries the inputs for starting a game: the selected players, the GameType to play and a list of
 * task package code strings.
 */
using braleTo.QuestionAction.Contracts.Entities.Players;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Games
{
    [DataContract]
    public class StartNewGameRequest
    {
        [DataMember]
        public IList<Player> SelectedPlayers { get; set; }

        [DataMember]
        public GameType GameType { get; set; }

        [DataMember]
        public List<string> TaskPackageCodes { get; set; }
    }
}
