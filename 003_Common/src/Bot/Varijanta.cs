/*
 * Mutable data holder with settable properties for one variant: string Kljuc and Opis, integer
 * settings such as Tip, BrojIgraca and BrojKockica, and the TraziPremium flag.
 */
namespace Common.Bot;

public class Varijanta
{
    public Varijanta() { }
    public string Kljuc { get; set; }
    public string Opis { get; set; }
    public int Tip { get; set; }
    public int BrojIgraca { get; set; }
    public int Kombinacija { get; set; }
    public int Rangiranost { get; set; }
    public int VrijemePoPotezu { get; set; }
    public int BrojKockica { get; set; }
    public int Prekid { get; set; }
    public int Rok { get; set; }
    public int BrojKolona { get; set; }
    public bool TraziPremium { get; set; }
}
