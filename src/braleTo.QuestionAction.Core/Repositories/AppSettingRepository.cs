/*
 * Persists app-wide settings through the shared storage accessor. One CommonSettings object lives
 * under CommonSettingsKey, and other values go under whatever key the caller passes.
 * UpdateCommonSetting runs a read, change-in-place, write-back cycle, so the action's changes are
 * kept only because the whole object is written again afterwards. SetDefaultSettings seeds
 * CommonSettings only when nothing is stored yet. Calling it at startup therefore gives
 * GetSettings and UpdateCommonSetting an object to read without overwriting a user's saved
 * choices.
 */
using System;
using braleTo.QuestionAction.Contracts.Entities.Settings;

namespace braleTo.QuestionAction.Core.Repositories
{
    public interface IAppSettingRepository
    {
        #region Public Methods and Operators 

        CommonSettings GetSettings();

        void SaveSettings(CommonSettings settings);

        void UpdateCommonSetting(Action<CommonSettings> updateAction);

        void SaveSetting<TSettingType>(TSettingType setting, string settingKey);

        TSettingType GetSetting<TSettingType>(string settingKey, bool throwOnError = false);

        void SetDefaultSettings();

        #endregion Public Methods and Operators 
    }

    public class AppSettingRepository : RepositoryBase, IAppSettingRepository
    {
        #region Constructors (1) 

        public AppSettingRepository(IIsolatedStorageAccessor storageAccessor)
            : base(storageAccessor)
        {
        }

        #endregion Constructors 

        #region Fields (2) 

        public static string CommonSettingsKey = "CommonSettingsKey";
        public static string RateLapDateTimeKey = "RateLapDateTimeKey";

        #endregion Fields 

        #region Public Methods and Operators 

        public void UpdateCommonSetting(Action<CommonSettings> updateAction)
        {
            CommonSettings settings = StorageAccessor.GetData<CommonSettings>(CommonSettingsKey, true);
            // The action must mutate the object it is given; assigning a new object to its own
            // parameter has no effect on what gets saved.
            updateAction(settings);
            StorageAccessor.AddOrUpdate(CommonSettingsKey, settings);
        }

        public CommonSettings GetSettings()
        {
            return StorageAccessor.GetData<CommonSettings>(CommonSettingsKey, true);
        }

        public void SaveSettings(CommonSettings settings)
        {
            StorageAccessor.AddOrUpdate(CommonSettingsKey, settings);
        }

        public void SaveSetting<TSettingType>(TSettingType setting, string settingKey)
        {
           StorageAccessor.AddOrUpdate(settingKey,setting);
        }

        public TSettingType GetSetting<TSettingType>(string settingKey, bool throwOnError=false)
        {
            return StorageAccessor.GetData<TSettingType>(settingKey, throwOnError);
        }

        public void SetDefaultSettings()
        {
            // Passes false and tests for null, so only an absent entry leads to defaults; any
            // stored object, even one with both flags off, is kept as is.
            var settings = StorageAccessor.GetData<CommonSettings>(CommonSettingsKey, false);
            if (settings == null)
            {
                settings = new CommonSettings
                    {
                        ShowToggleTaskVisibilityConfirm = true,
                        AutoLoadLastPlayers=true

                    };
                StorageAccessor.AddOrUpdate(CommonSettingsKey,settings);
            }
        }

        #endregion Public Methods and Operators 
    }
}
