using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Players;

namespace braleTo.QuestionAction.Core.Repositories
{
    /// <summary>
    /// No method takes a key or id, so this repository addresses a single saved game, player list
    /// and result at a time.
    /// </summary>
    public interface IGameRepository
    {
        /// <summary>
        /// Provera da li postoji sacuvana igra.
        /// </summary>
        bool GameExists();

        /// <summary>
        /// Učitavanje sačuvane igre
        /// </summary>
        Game LoadGame();

        /// <summary>
        /// Čuvanje igre
        /// </summary>
        void SaveGame(Game game);

        /// <summary>
        /// Zavrsena je igra.
        /// </summary>
        void FinishGame();

        void SaveLastPlayedPlayers(LastPlayedPlayersInfo players);

        LastPlayedPlayersInfo GetLastPlayedPlayers();

        void SaveGameResult(GameResult gameResult);

        GameResult GetGameResult();
    }
}
