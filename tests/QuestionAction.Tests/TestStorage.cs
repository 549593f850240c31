using System.Linq;
using braleTo.QuestionAction.Core.Repositories;

namespace QuestionAction.Tests
{
    /// <summary>Every key the repositories store under: the tests clear them before and after.</summary>
    static class TestStorage
    {
        static readonly string[] Keys = TaskRepository.TaskPackageCodes.Concat(new[]
        {
            TaskRepository.TasksKey, AppSettingRepository.CommonSettingsKey, GameGameSettingRepository.SettingsKey,
            GameGameSettingRepository.LastPlayedSettings, GameRepository.GameKey, GameRepository.LastPlayedPlayersKey,
            GameRepository.GameResultKey, RateRepository.Rated
        }).ToArray();

        public static void Clear(IIsolatedStorageAccessor storage)
        {
            foreach (var key in Keys) storage.Remove(key);
        }
    }
}
