using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Provides options for overriding how the theme manager behaves by default.
    /// This can be used to ensure systemtray colors are respected, but this means 
    /// the other SystemColors will be ignored. An alternative option is to allow all 
    /// SystemColors, but none of the SystemTray colors will be applied by default, meaning 
    /// you must do this manually.
    /// </summary>
    public enum ThemeManagerOverrideOptions
    {
        /// <summary>
        /// All theme colors, including both SystemTray and other SystemColors will be applied by default
        /// </summary>
        None,

        /// <summary>
        /// SystemTray colors will not be automatically applied, and must be set manually.
        /// </summary>
        SystemTrayColors,

        /// <summary>
        /// SystemTray and application bar colors will not be automatically applied, and must be set manually.
        /// </summary>
        SystemTrayAndApplicationBars,
    }
}
