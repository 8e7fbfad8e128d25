/*
 * Gives a green brush for a true bound value and a gray one for false.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace YambDesktop.Converters
{
    public class IsOnlineColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
           
            // The value must be a bool; the cast throws on null or any other type.
            if ((bool)value == true)
            {
               return Brushes.Green;

            }
            return Brushes.Gray;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
