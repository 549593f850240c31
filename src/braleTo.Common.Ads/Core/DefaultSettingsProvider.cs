/*
 * Builds a new AdSettings on each call with version 0, nonzero weights only for AddDuplex (50),
 * Plus1 (450) and Begun (450), and ads shown.
 */
using braleTo.Common.Ads.Contracts;

namespace braleTo.Common.Ads.Core
{
    public class DefaultSettingsProvider
    {
        public static AdSettings GetDefaultSettings()
        {
            return new AdSettings
            {
                Version = 0,

                AddduplexProbability = 50,
                CustomControlProbability = 0,
                Plus1Probability = 450,
                BegunProbability = 450,
                SupportDeveloperProbability = 0,
                Probability = 0,

                ShowAds = true
            };
        }
    }
}
