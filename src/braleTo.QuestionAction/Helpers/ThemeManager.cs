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

    /// <summary>
    /// Applies a phone theme to the application whatever theme the phone is set to.
    /// </summary>
    public static class ThemeManager
    {
        /// <summary>
        /// Sets the dark theme's colours in the application's resources.
        /// </summary>
        public static void ToDarkTheme()
        {
            // Only the background color resource is replaced; other theme resources keep the
            // phone's values. ExecuteOnConstructor calls this before merging the resolution theme
            // dictionary.
            Application.Current.Resources["PhoneBackgroundColor"] = System.Windows.Media.Colors.Black;
        }
    }
}
