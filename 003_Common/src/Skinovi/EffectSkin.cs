using System.Collections.Generic;

namespace Common.Skinovi;

/// <summary>Klasifikacija dobitka za efekat preko cijelog borda.</summary>
public enum EfekatDobitak
{
    Yamb,
    Poker,
    Kecevi,
    Full,
    Max,
    Min
}

/// <summary>
/// Rules that decide whether a move triggers the whole-board celebration, and for how long.
/// </summary>
public static class EfekatPravila
{
    /// <summary>Koji red na tabli smatra se dobitkom za cio-bord efekat (false za ostale redove).</summary>
    public static bool DobitakZaRed(RowTyps red, out EfekatDobitak dobitak)
    {
        switch (red)
        {
            case RowTyps.jamb: dobitak = EfekatDobitak.Yamb; return true;
            case RowTyps.poker: dobitak = EfekatDobitak.Poker; return true;
            case RowTyps.kecevi: dobitak = EfekatDobitak.Kecevi; return true;
            case RowTyps.full: dobitak = EfekatDobitak.Full; return true;
            case RowTyps.maksimum: dobitak = EfekatDobitak.Max; return true;
            case RowTyps.minimum: dobitak = EfekatDobitak.Min; return true;
            // The out value is only a placeholder here. Callers must check the false return.
            default: dobitak = EfekatDobitak.Yamb; return false;
        }
    }

    /// <summary>Da li skin dozvoljava prikaz zadate "vrste" dobitka?</summary>
    public static bool Prikazi(EffectSkin s, EfekatDobitak d) => d switch
    {
        EfekatDobitak.Yamb => s.PrikaziYamb,
        EfekatDobitak.Poker => s.PrikaziPoker,
        EfekatDobitak.Kecevi => s.PrikaziKecevi,
        EfekatDobitak.Full => s.PrikaziFull,
        EfekatDobitak.Max => s.PrikaziMax,
        _ => s.PrikaziMin,
    };

    /// <summary>
    /// Yamb has its own duration, and every other win shares TrajanjeOstali.
    /// </summary>
    public static int Trajanje(EffectSkin s, EfekatDobitak d) =>
        d == EfekatDobitak.Yamb ? s.TrajanjeYamb : s.TrajanjeOstali;

    /// <summary>Da li vrijednost unutar datog dobitka "slavi" (Kećevi/Full mogu biti ograničeni na MAX).</summary>
    public static bool VrijednostSlavi(EffectSkin s, EfekatDobitak d, int v)
    {
        // A zero or negative value never celebrates, whatever the row.
        if (v <= 0) return false;

        // Max celebrates only at 30 and Min only at 5. Kecevi needs 5 and Full needs 58 only when
        // their SamoMax flags are set. The catch-all arm here is Full, while in Prikazi it is Min.
        return d switch
        {
            EfekatDobitak.Max => v == 30,
            EfekatDobitak.Min => v == 5,
            EfekatDobitak.Yamb => true,
            EfekatDobitak.Poker => true,
            EfekatDobitak.Kecevi => !s.SamoMaxKecevi || v == 5,
            _ => !s.SamoMaxFull || v == 58,
        };
    }

    /// <summary>Trajanje animacije u ms za pretpregled.</summary>
    public static int TrajanjePretpregleda(EffectSkin s)
    {
        // Null or "nema" gives 0. A non-positive Yamb duration falls back to TrajanjeOstali.
        if (s == null || s.Tip == "nema") return 0;
        if (s.TrajanjeYamb <= 0) return s.TrajanjeOstali;
        return s.TrajanjeYamb;
    }

    /// <summary>
    /// Da li potez sa datim redom i vrijednošću treba da okine slavlje preko cijelog borda?
    /// Vraća i trajanje (ms), inače 0.
    /// </summary>
    public static bool Slavi(EffectSkin s, RowTyps red, int vrijednost, out int trajanjeMs)
    {
        // Set before any check so every false return leaves 0.
        trajanjeMs = 0;
        if (s == null || s.Tip == "nema") return false;
        if (!DobitakZaRed(red, out var d)) return false;
        if (!Prikazi(s, d)) return false;
        if (!VrijednostSlavi(s, d, vrijednost)) return false;

        trajanjeMs = Trajanje(s, d);
        return true;
    }
}

public class EffectSkin
{
    public string Id { get; set; } = "efekat-default";
    public string Naziv { get; set; } = "Bez efekata";
    /// <summary>
    /// "nema" turns off every celebration in EfekatPravila.
    /// </summary>
    public string Tip { get; set; } = "nema";
    /// <summary>
    /// Each instance gets its own list, so editing one skin's colours leaves the others unchanged.
    /// </summary>
    public List<string> Boje { get; set; } = new() { "#E2574C", "#F0A500", "#4CAF50", "#3A7BD5", "#8E6FBE", "#D4AF37" };
    public int BrojCestica { get; set; } = 30;
    public double Brzina { get; set; } = 1.0;
    public double VelicinaCestice { get; set; } = 1.0;
    public double Gravitacija { get; set; } = 1.0;
    public bool Rotacija { get; set; } = true;
    public bool Fade { get; set; } = true;
    public string Domet { get; set; } = "polje";
    public string ValBojaSredina { get; set; } = "";
    public string ValBojaIvica { get; set; } = "";
    public double ValSirinaSredine { get; set; } = 0.2;
    public int PauzaMs { get; set; } = 2000;

    // Trajanje slavlja u ms: za Yamb i za ostale dobitke.
    public int TrajanjeYamb { get; set; } = 2500;
    public int TrajanjeOstali { get; set; } = 1500;

    // Selektivni prikaz — koji tip dobitka se slavi (sve true na defaultu).
    public bool PrikaziYamb { get; set; } = true;
    public bool PrikaziPoker { get; set; } = true;
    public bool PrikaziKecevi { get; set; } = true;
    public bool PrikaziFull { get; set; } = true;
    public bool PrikaziMax { get; set; } = true;
    public bool PrikaziMin { get; set; } = true;

    // Samo max (5 za Kećeve, 58 za Full) slavi cio bord.
    public bool SamoMaxKecevi { get; set; } = true;
    public bool SamoMaxFull { get; set; }

    public static EffectSkin Default() => new();
}
