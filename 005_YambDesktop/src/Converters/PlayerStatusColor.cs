/*
 * Combines two bound values from a MultiBinding, the online flag and the ignore flag, into one
 * status brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace YambDesktop.Converters
{
    // Siva (offline), zelena (online), narandžasta (online + ignoriše)
    public class PlayerStatusColor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Missing entries or entries that are not bool, such as DependencyProperty.UnsetValue
            // during binding setup, count as false, so a partly bound status shows gray instead of
            // throwing.
            bool jeOnline = values.Length > 0 && values[0] is bool b0 && b0;
            bool ignorise = values.Length > 1 && values[1] is bool b1 && b1;
            if (!jeOnline) return Brushes.Gray;
            return ignorise ? Brushes.Orange : Brushes.Green;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
