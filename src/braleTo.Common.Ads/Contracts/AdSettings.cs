/*
 * Data contract for the ad configuration that AdController keeps in memory, saves to isolated
 * storage and replaces with downloaded copies that have a higher Version. Integer members hold
 * per-provider probability values, such as the one SupportAdProvider copies. Nullable members keep
 * an unset value distinct from false or zero.
 */
using System.Runtime.Serialization;

namespace braleTo.Common.Ads.Contracts
{
    [DataContract]
    public class AdSettings
    {
        /// <summary>
        /// A downloaded copy replaces the stored one only when this value is strictly greater.
        /// </summary>
        [DataMember]
        public int Version { get; set; }

        /// <summary>
        /// Downloads start from true here before the XML values are applied.
        /// </summary>
        [DataMember]
        public bool? ShowAds { get; set; }

        [DataMember]
        public int Plus1Probability { get; set; }

        [DataMember]
        public int AdmobiProbability { get; set; }

        [DataMember]
        public int InMobiProbability { get; set; }

        [DataMember]
        public int MMediaProbability { get; set; }

        [DataMember]
        public int AddduplexProbability { get; set; }

        [DataMember]
        public int BegunProbability { get; set; }

        [DataMember]
        public int TorraNorProbability { get; set; }

        [DataMember]
        public int AdCampProbability { get; set; }

        [DataMember]
        public int SupportDeveloperProbability { get; set; }

        [DataMember]
        public int CustomControlProbability { get; set; }

        [DataMember]
        public int Probability { get; set; }

        [DataMember]
        public bool? RotateAds { get; set; }

        [DataMember]
        public int? RotationInterval { get; set; }

        [DataMember]
        public int? WifiRotationInterval { get; set; }

        [DataMember]
        public int? ExitButtonSize { get; set; }

        [DataMember]
        public bool? ShowExitButton { get; set; }

        [DataMember]
        public bool? ShowAfterExit { get; set; }

        [DataMember]
        public int? ShowAfterExitSeconds { get; set; }

        [DataMember]
        public string CustomBannerUrl { get; set; }

        [DataMember]
        public string CustomBannerNavigationUrl { get; set; }
    }
}
