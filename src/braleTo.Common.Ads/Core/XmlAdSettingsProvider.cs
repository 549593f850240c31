/*
 * Overlays attribute values from one XML element onto an existing AdSettings instance in place.
 * Each setting is read under its AdSettingNames key through the GetIntAttribute, GetBoolAttribute
 * or GetStringAttribute helpers and is written only when a value comes back, so an absent
 * attribute keeps what the object already held. RotationInterval, WifiRotationInterval and
 * RotateAds are the AdSettings fields that AdProviderPool.InitializeTimer reads through
 * AdController.Instance.AdSettings.
 */
using System;
using System.Xml.Linq;
using braleTo.Common.Ads.Contracts;
using braleTo.Common.Ads.Helpers;

namespace braleTo.Common.Ads.Core
{
    public class XmlAdSettingsProvider
    {
        /// <summary>
        /// Changes adSettings and returns nothing. Applied to an object from
        /// DefaultSettingsProvider.GetDefaultSettings, XML overrides only the keys it contains: for
        /// example, Plus1Probability 300 replaces 450 while Begun keeps 450.
        /// </summary>
        public static void RenderSettingsFromXml(AdSettings adSettings, XElement root)
        {
           // Version is overwritten like any other integer; this method does not compare it with
           // the existing value.
           var globalSettingsVersion = root.GetIntAttribute(AdSettingNames.Version);
           if (globalSettingsVersion.HasValue)
           {
               adSettings.Version = globalSettingsVersion.Value;
           }

            var valuePlus1Probability = root.GetIntAttribute(AdSettingNames.Plus1Probability);
            if (valuePlus1Probability.HasValue)
            {
                adSettings.Plus1Probability = valuePlus1Probability.Value;
            }

            var valueInMobiProbability = root.GetIntAttribute(AdSettingNames.InMobiProbability);
            if (valueInMobiProbability.HasValue)
            {
                adSettings.InMobiProbability = valueInMobiProbability.Value;
            }

            var valueMMediaProbability = root.GetIntAttribute(AdSettingNames.MMediaProbability);
            if (valueMMediaProbability.HasValue)
            {
                adSettings.MMediaProbability = valueMMediaProbability.Value;
            }

            var valueAdmobiProbability = root.GetIntAttribute(AdSettingNames.AdMobiProbability);
            if (valueAdmobiProbability.HasValue)
            {
                adSettings.AdmobiProbability = valueAdmobiProbability.Value;
            }

            var valueAddduplexProbability = root.GetIntAttribute(AdSettingNames.AddduplexProbability);
            if (valueAddduplexProbability.HasValue)
            {
                adSettings.AddduplexProbability = valueAddduplexProbability.Value;
            }

            var valueBegunProbability = root.GetIntAttribute(AdSettingNames.BegunProbability);
            if (valueBegunProbability.HasValue)
            {
                adSettings.BegunProbability = valueBegunProbability.Value;
            }

            var valueTorraNorProbability = root.GetIntAttribute(AdSettingNames.TorraNorProbability);
            if (valueTorraNorProbability.HasValue)
            {
                adSettings.TorraNorProbability = valueTorraNorProbability.Value;
            }

            var valueAdCampProbability = root.GetIntAttribute(AdSettingNames.AdCampProbability);
            if (valueAdCampProbability.HasValue)
            {
                adSettings.AdCampProbability = valueAdCampProbability.Value;
            }

            var valueSupportDeveloperProbability = root.GetIntAttribute(AdSettingNames.SupportDeveloperProbability);
            if (valueSupportDeveloperProbability.HasValue)
            {
                adSettings.SupportDeveloperProbability = valueSupportDeveloperProbability.Value;
            }

            // Stored as given, including zero or negative values, which InitializeTimer treats as
            // unset and replaces with 45 seconds.
            var valueRotationInterval = root.GetIntAttribute(AdSettingNames.RotationInterval);
            if (valueRotationInterval.HasValue)
            {
                adSettings.RotationInterval = valueRotationInterval.Value;
            }

            var valueWifiRotationInterval = root.GetIntAttribute(AdSettingNames.WifiRotationInterval);
            if (valueWifiRotationInterval.HasValue)
            {
                adSettings.WifiRotationInterval = valueWifiRotationInterval.Value;
            }

            var valueExitButtonSize = root.GetIntAttribute(AdSettingNames.ExitButtonSize);
            if (valueExitButtonSize.HasValue)
            {
                adSettings.ExitButtonSize = valueExitButtonSize.Value;
            }

            // GetBoolAttribute returns a nullable, so an explicit false still overrides a true,
            // while an absent attribute leaves the flag unchanged.
            var valueShowAds = root.GetBoolAttribute(AdSettingNames.ShowAds);
            if (valueShowAds.HasValue)
            {
                adSettings.ShowAds = valueShowAds.Value;
            }

            var valueShowExitButton = root.GetBoolAttribute(AdSettingNames.ShowExitButton);
            if (valueShowExitButton.HasValue)
            {
                adSettings.ShowExitButton = valueShowExitButton.Value;
            }

            var valueShowAfterExit = root.GetBoolAttribute(AdSettingNames.ShowAfterExit);
            if (valueShowAfterExit.HasValue)
            {
                adSettings.ShowAfterExit = valueShowAfterExit.Value;
            }

            var valueShowAfterExitSeconds = root.GetIntAttribute(AdSettingNames.ShowAfterExitSeconds);
            if (valueShowAfterExitSeconds.HasValue)
            {
                adSettings.ShowAfterExitSeconds = valueShowAfterExitSeconds.Value;
            }

            // In the pool this flag takes effect only when InitializeTimer runs while a network is
            // available.
            var valueRotateAds = root.GetBoolAttribute(AdSettingNames.RotateAds);
            if (valueRotateAds.HasValue)
            {
                adSettings.RotateAds = valueRotateAds.Value;
            }

            // Null or empty strings are skipped, so an empty attribute cannot clear a URL that is
            // already set.
            var customBannerUrl = root.GetStringAttribute(AdSettingNames.CustomBannerUrl);
            if (!string.IsNullOrEmpty(customBannerUrl))
            {
                adSettings.CustomBannerUrl = customBannerUrl;
            }

            var customBannerNavigationUrl = root.GetStringAttribute(AdSettingNames.CustomBannerNavigationUrl);
            if (!string.IsNullOrEmpty(customBannerNavigationUrl))
            {
                adSettings.CustomBannerNavigationUrl = customBannerNavigationUrl;
            }
        }
    }
}
