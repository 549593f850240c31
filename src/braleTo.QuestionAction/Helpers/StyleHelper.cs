using System.Windows;
using Microsoft.Phone.Controls;


namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Theme options
    /// </summary>
    public enum Theme
    {
        /// <summary>
        /// Light theme
        /// </summary>
        Light,

        /// <summary>
        /// Dark theme
        /// </summary>
        Dark,
    }

    /// <summary>
    /// Accent color options
    /// </summary>
    public enum AccentColor
    {
        /// <summary>
        /// Blue accent color
        /// </summary>
        Blue,

        /// <summary>
        /// Brown accent color
        /// </summary>
        Brown,

        /// <summary>
        /// Green accent color
        /// </summary>
        Green,

        /// <summary>
        /// Pink accent color
        /// </summary>
        Pink,

        /// <summary>
        /// Purple accent color
        /// </summary>
        Purple,

        /// <summary>
        /// Red accent color
        /// </summary>
        Red,

        /// <summary>
        /// Teal accent color
        /// </summary>
        Teal,

        /// <summary>
        /// Lime color.  Only appropriate for Windows Phone OS 7.1.
        /// </summary>
        Lime,

        /// <summary>
        /// Magenta accent color
        /// </summary>
        Magenta,

        /// <summary>
        /// Mango accent color
        /// </summary>
        Mango,

        /// <summary>
        /// The Nokia blue accent color. Only appropriate for Windows Phone OS 7.1 and 8.
        /// </summary>
        NokiaBlue,

        /// <summary>
        /// A gray accent color. Only appropriate for Windows Phone OS 8.
        /// </summary>
        Gray,

        /// <summary>
        /// Corporate color for OrangeUK. Only appropriate for Windows Phone OS 8.
        /// </summary>
        OrangeUK,

        /// <summary>
        /// Corporate color for O2. Only appropriate for Windows Phone OS 8.
        /// </summary>
        O2Blue,

    }
}
