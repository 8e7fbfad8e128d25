/*
 * Chooses a brush for a bound bool: a fixed hex color when true, LightBlue when false.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace YambDesktop.Converters
{
    public class IsDirigovanaToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A new BrushConverter is created and the hex string parsed on each true conversion.
            BrushConverter conv = new BrushConverter();
           
            //Ovdje da vidimo da li je value  !!!!DIRIGOVANA!!!! kocka u pitanju
            if ((bool)value == true)
            {
               return conv.ConvertFromString("#FF2800");

            }
            return Brushes.LightBlue;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
