/*
 * Declares reading and saving CommonSettings, plus updating them through an Action that receives a
 * CommonSettings instance.
 */
using System;
using braleTo.QuestionAction.Contracts.Entities.Settings;

namespace braleTo.QuestionAction.Controllers
{
    public interface ISettingsController
    {
        CommonSettings GetCommonSettings();
        void SaveCommonSettings(CommonSettings settings);
        void UpdateCommonSetting(Action<CommonSettings> updateAction);
    }
}
