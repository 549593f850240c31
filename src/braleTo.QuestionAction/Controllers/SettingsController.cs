/*
 * Passes settings requests straight through to IAppSettingRepository: reading the CommonSettings,
 * saving them whole, and applying a change through an action all go to the repository.
 */
using System;
using braleTo.QuestionAction.Contracts.Entities.Settings;
using braleTo.QuestionAction.Core.Repositories;

namespace braleTo.QuestionAction.Controllers
{
    public class SettingsController : ISettingsController
    {
        private readonly IAppSettingRepository _appSettingRepository;

        public SettingsController(IAppSettingRepository appSettingRepository)
        {
            _appSettingRepository = appSettingRepository;
        }

        public CommonSettings GetCommonSettings()
        {
            return _appSettingRepository.GetSettings();
        }

        public void SaveCommonSettings(CommonSettings settings)
        {
            _appSettingRepository.SaveSettings(settings);
        }

        /// <summary>
        /// The action receives the settings object to change in place, for example x =&gt;
        /// x.ShowToggleTaskVisibilityConfirm = false.
        /// </summary>
        public void UpdateCommonSetting(Action<CommonSettings> updateAction)
        {
            _appSettingRepository.UpdateCommonSetting(updateAction);
        }
    }
}
