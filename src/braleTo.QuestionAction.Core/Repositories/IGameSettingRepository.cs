/*
 * Declares storage for game settings: save and load the current settings, reset them to defaults,
 * and keep the last played game's settings separately.
 */
using braleTo.QuestionAction.Contracts.Entities.Settings;

namespace braleTo.QuestionAction.Core.Repositories
{
    public interface IGameSettingRepository
    {
        void SaveSettings(GameSettings gameSettings);
        GameSettings LoadSettings();
        void SetDefaultSettings();
        void SaveLastPlayedGameSettings(LastPlayedGameSettings lastPlayedGameSettings);
        LastPlayedGameSettings GetLastPlayedGameSettings();
    }
}
