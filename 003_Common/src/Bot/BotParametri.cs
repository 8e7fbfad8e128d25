using System.Collections.Generic;

namespace Common.Bot;

/// <summary>
/// Settings bag only; no member validates its values, so ranges, empty lists and zero counts reach
/// the consumer unchecked.
/// </summary>
public class BotParametri
{
    public string NickPrefiks { get; set; } = "bot_";
    public string Lozinka { get; set; } = "test1234";
    public string EmailSufiks { get; set; } = "loadtest.local";
    public string ServerUrl { get; set; } = "https://game-server.example";

    // desktop klijenti
    public int BrojDesktop { get; set; } = 3;

    // mobilni klijenti
    public int BrojMobilni { get; set; } = 3;

    // web klijenti
    public int BrojWeb { get; set; } = 3;

    /// <summary>
    /// Each list is a pool of allowed values for the matching Varijanta field; an empty list leaves
    /// nothing to pick for that field.
    /// </summary>
    public List<int> Tipovi { get; set; } = new() { 3, 0, 1, 2, 4 };
    public List<int> BrojeviIgraca { get; set; } = new() { 2, 3, 4 };
    public List<int> Kombinacije { get; set; } = new() { 1, 2, 3, 4, 5, 6, 7 };
    public List<int> Rangiranosti { get; set; } = new() { 0, 1, 2, 3 };
    /// <summary>
    /// Holds a per-move time of 0 next to 30, so zero sits in the same pool as a real limit.
    /// </summary>
    public List<int> VremenaPoPotezu { get; set; } = new() { 0, 30 };
    public List<int> BrojeviKockica { get; set; } = new() { 5, 6 };
    public List<int> Prekidi { get; set; } = new() { 0, 1, 2, 3, 4 };

    /// <summary>
    /// Faktor ubrzanja. 1 = realna brzina.
    /// </summary>
    public double Brzina { get; set; } = 1.0;

    /// <summary>
    /// Nivo opterećenja.
    /// </summary>
    public int Nivo { get; set; } = 1;

    // ---------------- generator ----------------

    /// <summary>
    /// Stepenice opterećenja: broj botova → koliko minuta drže nivo.
    /// </summary>
    public List<BotStepenica> Stepenice { get; set; } = new();

    /// <summary>
    /// Defaults to 0 here since no initializer is set.
    /// </summary>
    public int BrojTanki { get; set; }

    /// <summary>
    /// Defaults to 0 here since no initializer is set.
    /// </summary>
    public int PotezaPoMinuti { get; set; }

    /// <summary>
    /// Defaults to false here, unlike the cleanup flags below.
    /// </summary>
    public bool CistiPoslijeSerije { get; set; }

    /// <summary>
    /// Defaults to true.
    /// </summary>
    public bool SpustajNaKraju { get; set; } = true;

    /// <summary>
    /// Defaults to true.
    /// </summary>
    public bool PopuniBotove { get; set; } = true;

    /// <summary>Gornja sigurnosna kapa botova.</summary>
    public int MaxBotova { get; set; } = 60;

    /// <summary>
    /// Gornji okvir RAM-a u MB.
    /// </summary>
    public int MaxRamMb { get; set; } = 12000;

    /// <summary>
    /// Timeout serije u minutama.
    /// </summary>
    public int TimeoutSerijeMinuta { get; set; } = 180;

    /// <summary>
    /// Koliko sekundi potez smije stajati.
    /// </summary>
    public int StuckTimeoutSek { get; set; } = 120;

    /// <summary>
    /// Da li je rok izražen u minutama.
    /// </summary>
    public bool RokUMinutima { get; set; } = true;

    /// <summary>
    /// Trajanje: u minutama ako RokUMinutima, inače u danima.
    /// </summary>
    public int RokVrijednost { get; set; } = 3;

    /// <summary>
    /// Rok za testne sesije u minutama.
    /// </summary>
    public int TestniRokVaziMinuta { get; set; } = 120;

    // ---------------- čišćenje ----------------

    /// <summary>
    /// Prefiksi testnih botova za čišćenje.
    /// </summary>
    public List<string> CiscenjePrefiksi { get; set; } = new() { "bot_", "rest_", "abtest_" };

    /// <summary>
    /// Prije brisanja resetuje brojače.
    /// </summary>
    public bool ResetujBrojace { get; set; } = true;

    /// <summary>
    /// Defaults to true, like ResetujBrojace.
    /// </summary>
    public bool BrisiFajlove { get; set; } = true;

    /// <summary>Interval mjerenja u sekundama.</summary>
    public int MjereIntervalSek { get; set; } = 30;
}
