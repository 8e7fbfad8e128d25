/*
 * Maps a bound bool to Visible or Collapsed; the converter parameter "valueRotate" inverts the
 * mapping, so true hides the element.
 */
using System.Globalization;
using System.Windows;

namespace YambDesktop.Converters
{
    public class BoolToVisibility : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed bool; the unboxing cast throws on anything else, including
            // null.
            var boolValue = (bool)value;
            if (parameter != null)
            {
	            if (((string)parameter).Equals("valueRotate"))
		            boolValue = !boolValue;
            }
            return boolValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
