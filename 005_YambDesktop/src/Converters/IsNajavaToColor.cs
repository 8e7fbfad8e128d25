/*
 * Chooses a brush for a bound bool: a fixed hex color parsed by BrushConverter when true,
 * LightBlue when false.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace YambDesktop.Converters
{
    public class IsNajavaToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BrushConverter conv = new BrushConverter();

            //Ovdje da vidimo da li je value najava
            if ((bool)value == true)
            {
               return conv.ConvertFromString("#FDA50F");

            }
            return Brushes.LightBlue;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
