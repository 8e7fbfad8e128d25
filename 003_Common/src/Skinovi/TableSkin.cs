/*
 * Describes a score table skin as a settable object. It holds paired *Boja and *Tekst colour
 * strings for ordinary cells, Suma, Ukupno, Prijedlog and Ponistavanje cells, plus line, font,
 * spacing and rounding numbers. Every value has a default except Zaobljenost.
 */
namespace Common.Skinovi;

/// <summary>Wire-tip za jedan skin tabele.</summary>
public class TableSkin
{
    public string Id { get; set; } = "tabela-default";
    public string Naziv { get; set; } = "Standard";
    public string CelijaBoja { get; set; } = "#FFFFFF";
    public string CelijaTekst { get; set; } = "#222222";
    public string SumaBoja { get; set; } = "#EAF3FB";
    public string SumaTekst { get; set; } = "#1B4F72";
    public string UkupnoBoja { get; set; } = "#D4E6F1";
    public string UkupnoTekst { get; set; } = "#0B3C5D";
    public string PrijedlogBoja { get; set; } = "#8E44AD";
    public string PrijedlogTekst { get; set; } = "#FFFFFF";
    public string PonistavanjeBoja { get; set; } = "#FFA500";
    public string PonistavanjeTekst { get; set; } = "#222222";
    public string LinijaBoja { get; set; } = "#999999";
    public double LinijaDebljina { get; set; } = 1;
    public double FontVelicina { get; set; } = 16;
    public bool SumaBold { get; set; } = true;
    public double Razmak { get; set; } = 1;
    /// <summary>
    /// There is no initializer, so rounding starts at 0.
    /// </summary>
    public double Zaobljenost { get; set; }

    /// <summary>
    /// Returns a fresh object built from the initializers, so it can be edited freely.
    /// </summary>
    public static TableSkin Default() => new();
}
