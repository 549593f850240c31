/*
 * Used one way in bindings: a null value maps to null, and a type with no matching resource key
 * yields null from GetString. ConvertBack throws NotSupportedException.
 */
namespace braleTo.QuestionAction.UserControls
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using braleTo.QuestionAction.Resources;

    /// <summary>
    /// A game type to its description (AppResources GameType_{type}_Description).
    /// </summary>
    public class GameTypeDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : AppResources.ResourceManager.GetString(string.Format("GameType_{0}_Description", value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
