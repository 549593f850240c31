using System.Linq;
using braleTo.QuestionAction.Contracts.Entities.Tasks;
using braleTo.QuestionAction.Core.Repositories;
using CommonServiceLocator;

namespace QuestionAction.Tests
{
    /// <summary>Every key the repositories store under: the tests clear them before and after.</summary>
    static class TestStorage
    {
        /// <summary>
        /// Every album code plus the fixed keys; a key a repository adds but this list lacks would
        /// outlive a test.
        /// </summary>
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

        /// <summary>Clears the storage of the locators' repositories.</summary>
        public static void Clear()
        {
            Clear(Get<IIsolatedStorageAccessor>());
        }

        /// <summary>Clears the storage, then stores what the launch does: the default albums and settings.</summary>
        public static void ClearAndStoreDefaults()
        {
            // Clearing first means UploadIfNotExists stores every default album.
            Clear();
            Get<ITaskRepository>().UploadDefaultTasks(TaskAddAction.UploadIfNotExists);
            Get<IGameSettingRepository>().SetDefaultSettings();
            Get<IAppSettingRepository>().SetDefaultSettings();
        }

        static T Get<T>() => ServiceLocator.Current.GetInstance<T>();
    }
}
