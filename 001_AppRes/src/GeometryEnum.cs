/*
 * Declares the geometry kinds; Null is zero, so an unset GeometryEnum reads as Null.
 */
namespace AppRes
{
    public enum GeometryEnum { Null,ButtonOK, ButtonCancel, OdozgoNaDole, Slobodna, OdozdoNaGore, IzSredine, OdozgoIodozdo, Najava, Dirigovana, Rucna, Maksimumi,InstagramUser,Undo }

}
