/*
 * Turns a bound message string into a FlowDocument with one Paragraph, rendering emoji as 18-unit
 * images through EmojiText and the rest as text in Segoe UI, with Segoe UI Emoji as the font
 * fallback.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Documents;

namespace YambDesktop.Converters
{
    public class FlowDocumentCoverter : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value throws here; null produces a paragraph with one empty Run.
            var msg = (string)value;
            FlowDocument fd = new FlowDocument();
            Paragraph p = new Paragraph();
            p.FontFamily = new System.Windows.Media.FontFamily("Segoe UI, Segoe UI Emoji");
            EmojiText.Popuni(p, msg, 18);
            fd.Blocks.Add(p);

            return fd;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        
    }
}
