/*
 * Looks up a club's tag info in GlobalCache by club id and turns it into the piece a name label
 * needs, chosen by the converter parameter. Cetka parses a color string into a brush, falling back
 * to gray or to a supplied brush.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Businnes;
using Businnes.Service;

namespace YambDesktop.Converters
{
    // Klupski tag prikazan blizu imena (npr. [XAT]).
    // Tag s bojom · mode parametar:
    // "text" -> [XAT] · "brush" -> boja pozadine · "vis" -> Visible/Collapsed
    // "textbrush" -> boja teksta kad pozadina = boja-kluba
    public class ClubTag : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-int value becomes id 0, which is looked up like any other id.
            int clubId = value is int v ? v : 0;
            // A missing parameter means "text"; any unrecognized mode also falls to the default
            // text branch.
            string mode = parameter as string ?? "text";

            // On a miss, info stays null, and every branch below has its own no-club result.
            GlobalCache.Instance.ClubTagovi.TryGetValue(clubId, out ClubTagInfo info);

            switch (mode)
            {
                case "vis":
                    return info != null ? Visibility.Visible : Visibility.Collapsed;
                case "brush":
                    return Cetka(info?.Color);
                case "textbrush":
                    // Without club info the text is white; with info but a bad or empty TextColor,
                    // Cetka also returns white through its fallback argument.
                    return info != null ? Cetka(info.TextColor, Brushes.White) : Brushes.White;
                default:
                    return info != null ? "[" + info.Tag + "]" : "";
            }
        }

        internal static Brush Cetka(string hex, Brush rezerva = null)
        {
            Brush fallback = rezerva ?? Brushes.Gray;
            if (string.IsNullOrWhiteSpace(hex)) return fallback;
            // ColorConverter accepts forms such as "#RRGGBB" or a named color; an unparsable
            // string throws, which is logged before the fallback is returned.
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)); }
            catch (Exception ex) { Dnevnik.Greska(ex); return fallback; }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
