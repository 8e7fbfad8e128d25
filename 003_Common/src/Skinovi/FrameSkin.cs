/*
 * Describes one frame skin as a settable object whose initializers make a new instance the default
 * frame. Zaobljenost and BrojBedzeva start at zero.
 */
namespace Common.Skinovi;

/// <summary>Wire-tip za jedan skin rama.</summary>
public class FrameSkin
{
    public string Id { get; set; } = "ram-default";
    public string Naziv { get; set; } = "Ram";
    public string Boja1 { get; set; } = "#D4AF37";
    public string Boja2 { get; set; } = "";
    public string Gradijent { get; set; } = "none";
    public double GradijentCentar { get; set; } = 0.5;
    public double Debljina { get; set; } = 6;
    public double Zaobljenost { get; set; }
    public int BrojBedzeva { get; set; }

    public static FrameSkin Default() => new();
}
