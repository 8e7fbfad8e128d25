/*
 * Shows a nullable int as text, or an empty string when there is no value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace YambDesktop.Converters
{
    public class IntNullToIString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A boxed int or null unboxes to int?; other types throw. ToString uses the current
            // culture, not the culture argument.
            var nullInt = (int?)value;
           
            return nullInt == null ? "" : nullInt.Value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
