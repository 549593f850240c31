/*
 * Event data naming the type of a shown ad and the element that displays it.
 */
using System;
using System.Windows;

namespace braleTo.Common.Ads.Contracts
{
    public class AdShownEventArgs: EventArgs
    {
        public string AdType { get; set; }
        public FrameworkElement AdControl { get; set; }
    }
}
