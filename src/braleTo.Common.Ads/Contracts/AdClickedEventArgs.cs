/*
 * Carries the link of a tapped ad to BeforeClicked handlers before the browser opens.
 */
using System;

namespace braleTo.Common.Ads.Contracts
{
    public class AdClickedEventArgs : EventArgs
    {
        public string AdUrl { get; set; }
    }
}
