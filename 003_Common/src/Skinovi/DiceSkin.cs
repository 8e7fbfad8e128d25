/*
 * Describes one dice skin as a plain settable object. Every property except ZKatanac has an
 * initializer, so a newly constructed instance is already a complete standard skin. Colour
 * properties hold hex strings such as "#FFFFFF". The Z-prefixed colours form a second set
 * alongside the base colours.
 */
namespace Common.Skinovi;

/// <summary>Wire-tip za jedan skin kockica.</summary>
public class DiceSkin
{
    public string Id { get; set; } = "default";
    public string Naziv { get; set; } = "Standard";
    public string BojaLica { get; set; } = "#FFFFFF";
    public string BojaLica2 { get; set; } = "";
    public string Gradijent { get; set; } = "none";
    public double GradijentCentar { get; set; } = 0.5;
    public double Zaobljenost { get; set; } = 0.18;
    public string BojaObruba { get; set; } = "#2B2723";
    public double DebljinaObruba { get; set; } = 2;
    public string BojaTacke { get; set; } = "#222222";
    public string OblikTacke { get; set; } = "krug";
    public double VelicinaTacke { get; set; } = 1.0;
    public bool ZKatanac { get; set; }
    public string ZBojaLica { get; set; } = "#ADD8E6";
    public string ZBojaLica2 { get; set; } = "";
    public string ZBojaTacke { get; set; } = "#222222";
    public string ZBojaObruba { get; set; } = "#5B9BD5";

    /// <summary>
    /// Each call builds a new instance from the initializers, so callers can change the result
    /// without affecting later defaults.
    /// </summary>
    public static DiceSkin Default() => new();
}
