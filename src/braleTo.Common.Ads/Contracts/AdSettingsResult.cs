/*
 * Pairs downloaded ad settings with a flag that is set when fetching or parsing them failed.
 */
using System.Runtime.Serialization;

namespace braleTo.Common.Ads.Contracts
{
    [DataContract]
    public class AdSettingsResult
    {
        [DataMember]
        public bool HasError { get; set; }

        [DataMember]
        public AdSettings AdSettings { get; set; }
    }
}
