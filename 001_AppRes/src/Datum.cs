/*
 * Formats a DateTime as a short date, a date with short time, a short time or a long time, using
 * the standard specifiers d, g, t and T, always in the culture chosen by Kultura.
 */
using System.Globalization;

namespace AppRes
{
    public static class Datum
    {
        /// Printanje: 27.6.2025
        public static string Kratki(DateTime vrijednost)
        {
            return vrijednost.ToString("d", Kultura());
        }

        /// Printanje: 27.6.2025 11:33
        public static string SaVremenom(DateTime vrijednost)
        {
            return vrijednost.ToString("g", Kultura());
        }

        /// Printanje: 11:33
        public static string Vrijeme(DateTime vrijednost)
        {
            return vrijednost.ToString("t", Kultura());
        }

        /// Printanje: 11:33:59
        public static string VrijemeSaSekundama(DateTime vrijednost)
        {
            return vrijednost.ToString("T", Kultura());
        }

        private static CultureInfo Kultura()
        {
            // Falls back to the thread's current culture while Resource.culture is null.
            return Resource.culture ?? CultureInfo.CurrentCulture;
        }
    }
}
