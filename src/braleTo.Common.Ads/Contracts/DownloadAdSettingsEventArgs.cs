/*
 * Event data wrapping an AdSettingsResult, marked as a data contract for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace braleTo.Common.Ads.Contracts
{
    [DataContract]
    public class DownloadAdSettingsEventArgs: EventArgs
    {
        [DataMember]
        public AdSettingsResult AdSettingsResult { get; set; }
    }
}
