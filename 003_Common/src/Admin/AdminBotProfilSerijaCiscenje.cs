/*
 * Four request objects with no logic. Each begins with the same admin id, nick and optional IP
 * fields, then carries its own payload: a profile edit or delete flag, a series action, a variant
 * action for a profile, or cleanup flags with a prefix list.
 */
namespace Common.Admin;

public class AdminBotProfilZahtjev
{
    public int AdminId { get; set; }
    public string AdminNick { get; set; }
    public string? Ip { get; set; }
    public int ProfilId { get; set; }
    public string Ime { get; set; }
    public string? Opis { get; set; }
    public string Parametri { get; set; }
    public bool Obrisi { get; set; }
}
public class AdminBotSerijaZahtjev
{
    public int AdminId { get; set; }
    public string AdminNick { get; set; }
    public string? Ip { get; set; }
    public int SerijaId { get; set; }
    public string Akcija { get; set; }
}
public class AdminBotVarijanteZahtjev
{
    public int AdminId { get; set; }
    public string AdminNick { get; set; }
    public string? Ip { get; set; }
    public string Akcija { get; set; }
    public int ProfilId { get; set; }
}
public class AdminBotCiscenjeZahtjev
{
    public int AdminId { get; set; }
    public string AdminNick { get; set; }
    public string? Ip { get; set; }
    public bool ResetujBrojace { get; set; }
    public bool BrisiFajlove { get; set; }
    public bool Potvrda { get; set; }
    /// <summary>
    /// Starts as an empty list, so a request with no prefixes set carries an empty list, not null.
    /// </summary>
    public List<string> Prefiksi { get; set; } = new();
}
