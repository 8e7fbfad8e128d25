namespace Common.Skinovi;

/// <summary>Wire-tip za jedan skin apoteke (svijetleći broj na pločici).</summary>
public class ApotekaSkin
{
    /// <summary>
    /// The Atari type shows one digit only, so ApotekaView caps its number at 9.
    /// </summary>
    public const string Atari = "atari";

    /// <summary>
    /// Initializer values serve as fallbacks when the JSON omits a property.
    /// </summary>
    public string Id { get; set; } = "apoteka-default";
    public string Naziv { get; set; } = "Standard";
    public string Tip { get; set; } = "standard";
    public string BojaLica { get; set; } = "#111111";
    public string BojaLica2 { get; set; } = "";
    public string Gradijent { get; set; } = "none";
    public double GradijentCentar { get; set; } = 0.5;
    public double Zaobljenost { get; set; } = 0.18;
    public string BojaObruba { get; set; } = "#2B2723";
    public double DebljinaObruba { get; set; } = 2;
    public string BojaBroja { get; set; } = "#2ECC40";
    /// <summary>
    /// Scale of the number's font; 1 is the base size.
    /// </summary>
    public double VelicinaFonta { get; set; } = 1.0;
    /// <summary>
    /// Glow strength (0 to 1) and blur size; either at 0 or less gives no glow.
    /// </summary>
    public double JacinaOreola { get; set; } = 0.8;
    public double VelicinaOreola { get; set; } = 12;
    public string ZBojaLica { get; set; } = "#ADD8E6";
    public string ZBojaLica2 { get; set; } = "";
    public string ZBojaObruba { get; set; } = "#5B9BD5";
    public string ZBojaBroja { get; set; } = "#222222";

    /// <summary>
    /// Returns a new instance on every call, so callers can change it without affecting others.
    /// </summary>
    public static ApotekaSkin Default() => new();
}
