/*
 * AdminBotVarijanta is one variant row holding state, counts, per-client flags, last play time and
 * a message. AdminBotVarijante holds summary counters and keeps the rows in Redovi.
 */
namespace Common.Admin;

public class AdminBotVarijanta
{
    public string Kljuc { get; set; }
    public string Opis { get; set; }
    public int Stanje { get; set; }
    public int Partija { get; set; }
    public int Botova { get; set; }
    public bool BioDesktop { get; set; }
    public bool BioMobilni { get; set; }
    public bool BioWeb { get; set; }
    public DateTime? ZadnjeIgranoUtc { get; set; }
    public string? VerzijaProsla { get; set; }   // verzija na kojoj je zadnji put bila USPJESNO odigrana
    public bool Zastarjelo { get; set; }
    public string Poruka { get; set; }
}

public class AdminBotVarijante
{
    public int Ukupno { get; set; }
    public int Prosle { get; set; }
    public int Pale { get; set; }
    public int NisuIgrane { get; set; }
    public int Zastarjele { get; set; }
    public int PokrivenoDesktop { get; set; }
    public int PokrivenoMobilni { get; set; }
    public int PokrivenoWeb { get; set; }
    /// <summary>
    /// The counters above are set independently of this list, and no code here derives them from
    /// it.
    /// </summary>
    public List<AdminBotVarijanta> Redovi { get; set; } = new();
}
