/*
 * Stores the game configuration under SettingsKey and the settings of the most recent game under
 * LastPlayedSettings, each written whole by AddOrUpdate. Both loads pass false as the read flag,
 * the same form SetDefaultSettings pairs with a null check, so callers should expect null before
 * anything is saved. SetDefaultSettings fills in the configuration only when it is absent and
 * leaves stored choices untouched.
 */
using braleTo.QuestionAction.Contracts.Entities.Settings;

namespace braleTo.QuestionAction.Core.Repositories
{
    public class GameGameSettingRepository : RepositoryBase, IGameSettingRepository
    {
        #region Constructors (1) 

        public GameGameSettingRepository(IIsolatedStorageAccessor storageAccessor)
            : base(storageAccessor)
        {
        }

        #endregion Constructors 

         #region Fields (2) 

        public static string SettingsKey = "SettingsKey";
        public static string LastPlayedSettings="LastPlayedSettings";

        #endregion Fields 

        #region Public Methods and Operators 

        public void SaveSettings(GameSettings gameSettings)
        {
            StorageAccessor.AddOrUpdate(SettingsKey, gameSettings);
        }

        public GameSettings LoadSettings()
        {
            return StorageAccessor.GetData<GameSettings>(SettingsKey, false);
        }

        public void SaveLastPlayedGameSettings(LastPlayedGameSettings lastPlayedGameSettings)
        {
            StorageAccessor.AddOrUpdate(LastPlayedSettings, lastPlayedGameSettings);
        }

        public LastPlayedGameSettings GetLastPlayedGameSettings()
        {
            return StorageAccessor.GetData<LastPlayedGameSettings>(LastPlayedSettings, false);
        }

        public void SetDefaultSettings()
        {
            var settings = StorageAccessor.GetData<GameSettings>(SettingsKey, false);
            if (settings == null)
            {
                // Defaults: the next turn is chosen at random, the points-with-time-limit mode
                // gets a 30-minute limit, survival mode allows 3 skips per player, and infinite
                // mode uses its default settings.
                settings = new GameSettings
                {
                    NextTurnType = NextTurnType.Random,
                    InfiniteGameTypeSettings = new InfiniteGameTypeSettings(),
                    PointsWithTimeLimitSettings = new PointsWithTimeLimitSettings{GameTimeLimitMinutes = 30},
                    SurvivalGameTypeSettings = new SurvivalGameTypeSettings{MaxSkipsPerPlayer = 3}
                };
                StorageAccessor.AddOrUpdate(SettingsKey, settings);
            }                
        }

        #endregion Public Methods and Operators 
    }
}
