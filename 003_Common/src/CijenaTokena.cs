/*
 * Holds one token package with its token count, euro price and icon, and formats display labels
 * for it. The icon URI is TokenManager.PutanjaIkona with the icon name appended.
 */
namespace Common;

public class CijenaTokena
{
    /// <summary>
    /// Read from Lokalizacija on every access, so labels follow the current language. labelEvra is
    /// a fixed, writable field.
    /// </summary>
    public static string labelTokena => Lokalizacija.GetString("LabelTokena");
    public static string labelEvra = "Euro";

    public int BrojTokena { get; set; }
    public double EvroCijena { get; set; }
    public string? Ikona { get; set; }

    /// <summary>
    /// Null when no icon is set.
    /// </summary>
    public string? ImageUri =>
        !string.IsNullOrEmpty(Ikona) ? TokenManager.PutanjaIkona + Ikona : null;

    public CijenaTokena() { }

    public CijenaTokena(int brojtokena, double evrocijena, string ikona)
    {
        BrojTokena = brojtokena;
        EvroCijena = evrocijena;
        Ikona = ikona;
    }

    public string PonudaName => $"{BrojTokena} {labelTokena} - {EvroCijena} {labelEvra}";
    public string TokenLabel => $"{BrojTokena} {labelTokena}";
    public string EuroLabel => $"{EvroCijena} {labelEvra}";
}
