/*
 * Holds string constants used as award keys. Because they are compile-time const values, other
 * assemblies copy them in at build time and must be rebuilt if a value changes.
 */
namespace Common;

/// <summary>
/// Stabilni Kljuc odlikovanja - konstante da se ne lomi pri svakom preimenovanju.
/// </summary>
public static class Awards
{
    public const string SedmicniIzazov = "sedmicni-izazov";
    public const string Plasman1 = "plasman-1";
    public const string Plasman2 = "plasman-2";
    public const string Plasman3 = "plasman-3";
    /// <summary>
    /// Its stored key reuses the plasman- prefix shared with the three placement keys above.
    /// </summary>
    public const string ParoviPrvak = "plasman-par";
    public const string Regruter = "regruter";
    public const string Pionir = "pionir";
    public const string Kolekcionar = "kolekcionar";
    public const string Sampion = "sampion";
    public const string Veteran = "veteran";
    public const string Drustveni = "drustveni";
    public const string Dobrotvor = "dobrotvor";
    public const string Majstor = "majstor";
    public const string Poker = "poker";
    public const string Kecevi = "kecevi";
    public const string PremiumStaz = "premstaz";
}
