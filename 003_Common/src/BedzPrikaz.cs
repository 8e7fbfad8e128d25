/*
 * Turns a badge's group key into a sort rank, a numbered title, a plain title, a metric word and
 * colours, and formats its count. ChipBoja on a badge reads the tier from the ImageRef text after
 * the last hyphen and maps it through ChipPoNivou. When no tier is recognised it falls back to the
 * group colour, and then to a default dark colour. Each switch has a catch-all arm, so unknown or
 * null groups still get a value.
 */
namespace Common;

/// <summary>
/// Logika prikaza bedža (naziv, redoslijed i ukrasna boja) na jednom mjestu.
///
/// Nivo se izvodi iz ImageRef-a ("grupa-nivo", npr. sampion-emerald) parsiranjem
/// dijela iza zadnje crtice.
/// </summary>
public static class BedzPrikaz
{
    /// <summary>
    /// A lower rank sorts earlier. A null badge makes Grupa null, which hits the default arm and
    /// gives 16, the same as any unknown group.
    /// </summary>
    public static int Znacaj(PlayerBadgeDto b)
        => b?.Grupa switch
        {
            "plasman-1" => 0,
            "plasman-par" => 1,
            "plasman-2" => 2,
            "plasman-3" => 3,
            "sampion" => 4,
            "kecevi" => 5,
            "majstor" => 6,
            "poker" => 7,
            "izazov" => 8,
            "veteran" => 9,
            "premstaz" => 10,
            "pionir" => 11,
            "kolekcionar" => 12,
            "drustveni" => 13,
            "dobrotvor" => 14,
            "regruter" => 15,
            _ => 16
        };

    /// <summary>Naziv bedža sa brojem.</summary>
    public static string Naziv(PlayerBadgeDto b) => b?.Grupa switch
    {
        "pionir" => $"Pionir #{b.Broj} / 100",
        "sampion" => $"Šampion ({b.Broj} pobjeda)",
        "veteran" => $"Veteran ({b.Broj} dana)",
        "drustveni" => $"Društveni ({b.Broj} igrača)",
        "dobrotvor" => $"Dobrotvor ({b.Broj:n0} tokena)",
        "majstor" => $"Majstor ({b.Broj}× Yamb)",
        "poker" => $"Poker ({b.Broj}× četiri šestice)",
        "kecevi" => $"Kecevi ({b.Broj}× pet jedinica)",
        "premstaz" => $"Premium staž ({b.Broj} dana)",
        "kolekcionar" => $"Kolekcionar (×{b.Broj})",
        "plasman-1" => $"Mjesečni plasman - 1. mjesto (×{b.Broj})",
        "plasman-2" => $"Mjesečni plasman - 2. mjesto (×{b.Broj})",
        "plasman-3" => $"Mjesečni plasman - 3. mjesto (×{b.Broj})",
        "plasman-par" => $"Mjesečni parovi - 1. mjesto (×{b.Broj})",
        "regruter" => $"Regruter (×{b.Broj})",
        _ => $"Sedmični izazov (×{b?.Broj})"
    };

    /// <summary>Naziv bez broja u naslovu.</summary>
    public static string CistNaziv(string grupa) => grupa switch
    {
        "sampion" => "Šampion",
        "veteran" => "Veteran",
        "premstaz" => "Premium staž",
        "drustveni" => "Društveni",
        "dobrotvor" => "Dobrotvor",
        "majstor" => "Majstor",
        "poker" => "Poker",
        "kecevi" => "Kecevi",
        "kolekcionar" => "Kolekcionar",
        "regruter" => "Regruter",
        "izazov" => "Sedmični izazov",
        "pionir" => "Pionir",
        "plasman-1" => "Mjesečni plasman - 1. mjesto",
        "plasman-2" => "Mjesečni plasman - 2. mjesto",
        "plasman-3" => "Mjesečni plasman - 3. mjesto",
        "plasman-par" => "Mjesečni parovi",
        _ => "Medalja"
    };

    /// <summary>Metrika uz broj (npr. 25000 "tokena").</summary>
    public static string MetrikaRijec(string grupa) => grupa switch
    {
        "sampion" => "pobjeda",
        "veteran" => "aktivnih dana",
        "premstaz" => "dana premiuma",
        "drustveni" => "različitih protivnika",
        "dobrotvor" => "tokena",
        "majstor" => "Yamb-ova",
        "poker" => "maksimalnih pokera",
        "kecevi" => "maksimalnih keceva",
        "kolekcionar" => "otključanih izgleda",
        "regruter" => "dovedenih igrača",
        "izazov" => "riješenih sedmica",
        "plasman-1" => "osvojenih 1. mjesta",
        "plasman-2" => "osvojenih 2. mjesta",
        "plasman-3" => "osvojenih 3. mjesta",
        "plasman-par" => "osvojenih 1. mjesta (parovi)",
        _ => "osvajanja"
    };

    /// <summary>Boja pilule po nivou iz ImageRef-a; bez nivoa po grupi.</summary>
    public static string ChipBoja(PlayerBadgeDto b)
    {
        // For a null badge, the string overload gets null and returns "#151518". Pionir badges
        // skip tier parsing and always use their group colour.
        if (b == null || b.Grupa == "pionir") return ChipBoja(b?.Grupa);   // pionir nije tieran
        var r = b.ImageRef ?? string.Empty;
        // Only the last hyphen counts. For "sampion-emerald", i is 7 and the tier is "emerald",
        // which maps to "#14543A".
        var i = r.LastIndexOf('-');
        // With no hyphen the whole ref is treated as tier-less. A ref ending in a hyphen yields an
        // empty tier, which ChipPoNivou sends to the group colour.
        if (i < 0) return ChipBoja(b.Grupa);   // nema nivoa u refu
        return ChipPoNivou(r[(i + 1)..], b.Grupa);
    }

    /// <summary>
    /// An unrecognised tier name falls back to the string overload of ChipBoja for the badge's
    /// group.
    /// </summary>
    private static string ChipPoNivou(string nivo, string grupa) => nivo switch
    {
        "bronze"   => "#6E3B1F",        // smeđa bronza
        "silver"   => "#4A4F55",        // siva
        "gold"     => "#7A5A12",        // zlatna
        "emerald"  => "#14543A",        // smaragdna zelena
        "sapphire" => "#123A6B",        // safirna plava
        "platinum" => "#495259",        // hladna srebrna
        "amethyst" => "#4A1D6B",        // ametistna ljubičasta
        "ruby"     => "#6E1526",        // rubinska crvena
        "rosegold" => "#7A3B44",        // rosegold roze
        "obsidian" => "#23202B",        // obsidijanski crna
        _          => ChipBoja(grupa)
    };

    /// <summary>
    /// All four plasman groups share one red. Any other unlisted key, or null, gets "#151518".
    /// </summary>
    public static string ChipBoja(string grupa) => grupa switch
    {
        "pionir" => "#2E1652",
        "sampion" => "#8A6D1F",
        "veteran" => "#37424E",
        "drustveni" => "#2A7B8C",
        "dobrotvor" => "#8E3A6B",
        "majstor" => "#6A2C91",
        "poker" => "#6E2233",
        "kecevi" => "#1F5673",
        "premstaz" => "#0E7C86",
        "kolekcionar" => "#2C3E76",
        "plasman-1" or "plasman-2" or "plasman-3" or "plasman-par" => "#C0392B",
        "regruter" => "#1F6F5C",
        _ => "#151518"
    };

    /// <summary>Boja broja unutar pilule: zlatni samo za pionira (#), bijeli za sve
    /// ostale (×).</summary>
    public static string BrojBoja(string grupa) => grupa == "pionir" ? "#FFD34D" : "#fff";

    /// <summary>Skraćuje broj za prikaz: 280 -> 280; 5400 -> 5.4k; 75000 -> 75k; 1.2M.</summary>
    public static string Skrati(int n)
    {
        // Values are divided as doubles and rounded to one optional decimal with the current
        // culture's separator. So 2000000 gives "2M", while 999999 rounds to "1000k" rather than
        // "1M".
        if (n >= 1000000) return (n / 1000000.0).ToString("0.#") + "M";
        if (n >= 1000) return (n / 1000.0).ToString("0.#") + "k";
        // Values below 1000, including negatives, are printed unchanged.
        return n.ToString();
    }

    /// <summary>
    /// Only dobrotvor counts are shortened. For a null badge the default arm concatenates a null
    /// count, so the result is just "×".
    /// </summary>
    public static string BrojTekst(PlayerBadgeDto b) => b?.Grupa switch
    {
        "pionir" => "#" + b.Broj,
        "dobrotvor" => "×" + Skrati(b.Broj),   // ×12.5k umjesto ×12500
        _ => "×" + b?.Broj
    };
}
