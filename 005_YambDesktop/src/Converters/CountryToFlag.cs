/*
 * Builds a flag bitmap for a country key by loading a PNG from the server's flags folder, and logs
 * and returns null if the image cannot be set up.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Businnes;

namespace YambDesktop.Converters
{
    // Ključ zastave je ime fajla na serveru (/flags/<ključ>.png); prazan ključ daje "yamb".
    public class CountryToFlag : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null gives no image at all, unlike an empty or whitespace string, which falls back
            // to the default key.
            if (value == null) return null;
            // A non-string value also yields a null id and the default key; trimming and
            // lower-casing make " BA " and "ba" both request ba.png.
            string id = (value as string)?.Trim().ToLowerInvariant();
            if (string.IsNullOrEmpty(id)) id = "yamb";

            try
            {
                var img = new BitmapImage();
                img.BeginInit();
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.UriSource = new System.Uri(GlobalCache.ServerUrl + "/flags/" + id + ".png", System.UriKind.Absolute);
                img.EndInit();
                return img;
            }
            catch (System.Exception ex)
            {
                Dnevnik.Greska(ex);
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
