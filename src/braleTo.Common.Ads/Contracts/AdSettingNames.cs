/*
 * Lists the string names of the ad settings, each equal to its field name. Most match an
 * AdSettings property name exactly. AdMobiProbability differs in case from
 * AdSettings.AdmobiProbability, and AdSettings.Probability has no entry here.
 */
namespace braleTo.Common.Ads.Contracts
{
    public class AdSettingNames
    {
        /// <summary>
        /// All names share a single static string declaration.
        /// </summary>
        public static string
            Version = "Version",
            Plus1Probability = "Plus1Probability",
            AdMobiProbability = "AdMobiProbability",
            InMobiProbability = "InMobiProbability",
            AddduplexProbability = "AddduplexProbability",
            BegunProbability = "BegunProbability",
            AdCampProbability = "AdCampProbability",
            TorraNorProbability = "TorraNorProbability",
            SupportDeveloperProbability = "SupportDeveloperProbability",
            MMediaProbability = "MMediaProbability",
            CustomControlProbability = "CustomControlProbability",
            RotationInterval = "RotationInterval",
            WifiRotationInterval = "WifiRotationInterval",
            ExitButtonSize = "ExitButtonSize",
            ShowAds = "ShowAds",
            ShowExitButton = "ShowExitButton",
            ShowAfterExit = "ShowAfterExit",
            ShowAfterExitSeconds = "ShowAfterExitSeconds",
            RotateAds = "RotateAds",
            CustomBannerUrl = "CustomBannerUrl", 
            CustomBannerNavigationUrl = "CustomBannerNavigationUrl"; 
    }
}
