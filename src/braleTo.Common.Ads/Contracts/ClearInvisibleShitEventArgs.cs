/*
 * Event data carrying one FrameworkElement in its InvisibleShit property.
 */
using System;
using System.Windows;

namespace braleTo.Common.Ads.Contracts
{
    public class ClearInvisibleShitEventArgs: EventArgs
    {
        public FrameworkElement InvisibleShit { get; set; }
    }
}
