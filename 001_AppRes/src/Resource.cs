using System.Globalization;

namespace AppRes
{
    /// <summary>
    /// The program's texts and shapes: reads the ResourceManager of AppRes.Properties.Resources in the
    /// selected culture.
    /// </summary>
    public static class Resource
    {
        /// <summary>The selected UI culture; null until a language is chosen.</summary>
        public static CultureInfo culture { get; set; }

        /// <summary>The text for the key in the selected culture, or null for a key that isn't held.</summary>
        public static string GetString(string key)
            => Properties.Resources.ResourceManager.GetString(key, culture);

        /// <summary>Svg path data for a GeometryEnum name; empty for any other name.</summary>
        public static string GetGeometryByName(string name)
        {
            if (!Enum.TryParse(name, out GeometryEnum _))
                return string.Empty;
            return GetString(name) ?? string.Empty;
        }

        public static string TiSiNaPotezu => GetString(nameof(TiSiNaPotezu));
        public static string IgracJeNaPotezu => GetString(nameof(IgracJeNaPotezu));
        public static string CekaSe => GetString(nameof(CekaSe));
        public static string StoNemaBacanja => GetString(nameof(StoNemaBacanja));
        public static string StoNajavaPrvoBacanje => GetString(nameof(StoNajavaPrvoBacanje));
        public static string StoDirigovano => GetString(nameof(StoDirigovano));
        public static string StoImaNajavu => GetString(nameof(StoImaNajavu));
        public static string StoPoljeNeMoze => GetString(nameof(StoPoljeNeMoze));
        public static string StoSamoIzbor => GetString(nameof(StoSamoIzbor));
        public static string StoSavjetNajavi => GetString(nameof(StoSavjetNajavi));
        public static string StoSavjetBaciSve => GetString(nameof(StoSavjetBaciSve));
    }
}
