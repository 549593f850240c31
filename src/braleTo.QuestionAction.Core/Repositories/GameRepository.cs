/*
 * Keeps the in-progress game, the players of the last game and the last game result under three
 * separate keys, each saved and loaded as a whole object. GameExists reads with the false flag and
 * tests for null, while LoadGame uses the true flag, so GameExists is the way to check for a saved
 * game before loading it. FinishGame overwrites the saved game with null instead of using a
 * separate key.
 */
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Players;

namespace braleTo.QuestionAction.Core.Repositories
{
    public class GameRepository : RepositoryBase, IGameRepository
    {
        #region Constructors (1) 

        public GameRepository(IIsolatedStorageAccessor storageAccessor)
            : base(storageAccessor)
        {
        }

        #endregion Constructors 

        #region Fields (3)

        public static string GameKey = "GameKey";
        public static string LastPlayedPlayersKey = "LastPlayedPlayersKey";
        public static string GameResultKey = "GameResultKey";

        #endregion Fields 

        #region Public Methods and Operators 

        public bool GameExists()
        {
            return StorageAccessor.GetData<Game>(GameKey, false) != null;
        }

        public Game LoadGame()
        {
            return StorageAccessor.GetData<Game>(GameKey, true);
        }

        public void SaveGame(Game game)
        {
            StorageAccessor.AddOrUpdate(GameKey, game);
        }

        public void FinishGame()
        {
            // GameExists only tests the loaded value against null, so this null write is how a
            // game is marked as finished.
            StorageAccessor.AddOrUpdate(GameKey, null);
        }

        public void SaveLastPlayedPlayers(LastPlayedPlayersInfo players)
        {
            StorageAccessor.AddOrUpdate(LastPlayedPlayersKey, players);
        }

        public LastPlayedPlayersInfo GetLastPlayedPlayers()
        {
            return StorageAccessor.GetData<LastPlayedPlayersInfo>(LastPlayedPlayersKey, false);
        }

        public void SaveGameResult(GameResult gameResult)
        {
            StorageAccessor.AddOrUpdate(GameResultKey, gameResult);
        }

        public GameResult GetGameResult()
        {
            return StorageAccessor.GetData<GameResult>(GameResultKey, false);
        }

        #endregion Public Methods and Operators 
    }
}
