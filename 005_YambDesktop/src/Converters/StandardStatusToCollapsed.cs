using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace YambDesktop.Converters
{
    /// <summary>
    /// Player.DisplayLocalStatus to Visibility: the standard status of a player at the table
    /// ("Igra", playing) and the catch-all "nesto" are not shown; paused, left, offline and
    /// waiting are.
    /// </summary>
    public class StandardStatusToCollapsed : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string status = value as string;
            return string.IsNullOrEmpty(status) || status == "Igra" || status == "nesto"
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
