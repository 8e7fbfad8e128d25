namespace Common
{
    /// <summary>
    /// Tanki most za lokalizaciju u Common biblioteci. Aplikacija ga pri startu postavlja na svoj
    /// servis za prevode, a klase u Common-u (npr. KombinacijeKolona) ga koriste za
    /// nazive kolona i opise kombinacija.
    /// </summary>
    public static class Lokalizacija
    {
        /// <summary>Lookup ključa u aktuelnom jeziku; ako servis nije postavljen, sam ključ.</summary>
        public static System.Func<string, string> GetString { get; set; } = key => key;

        /// <summary>Svg path podatak za ključ; default je prazno (Common nema WPF Geometry).</summary>
        public static System.Func<string, string> GetGeometry { get; set; } = name => string.Empty;
    }
}
