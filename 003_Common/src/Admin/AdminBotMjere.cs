/*
 * AdminBotMjera is one measurement row that ends in latency percentiles in milliseconds.
 * AdminBotMjere groups such rows into two lists, alongside measure names and series.
 */
namespace Common.Admin;

public class AdminBotMjera
{
    public string? Mjera { get; set; }
    public string? Izvor { get; set; }
    public DateTime StampUtc { get; set; }
    public string? Pojas { get; set; }
    public int Online { get; set; }
    public int Igra { get; set; }
    public int PartijaUToku { get; set; }
    public decimal PotezaUSek { get; set; }
    public int Uzoraka { get; set; }
    public int P50Ms { get; set; }
    public int P95Ms { get; set; }
    public int P99Ms { get; set; }
    public int MaxMs { get; set; }
}

public class AdminBotMjere
{
    /// <summary>
    /// All four lists start empty rather than null, so consumers can enumerate them even when
    /// nothing was set.
    /// </summary>
    public List<AdminBotMjera> PoPojasu { get; set; } = new();
    public List<AdminBotMjera> PoVremenu { get; set; } = new();
    public List<string> Mjere { get; set; } = new();
    public List<AdminBotSerija> Serije { get; set; } = new();
}
