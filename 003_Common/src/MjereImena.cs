/*
 * String constants naming timing measures. Seven share the potez. prefix and three share servis.,
 * so splitting on the text before the dot gives two groups.
 */
namespace Common;

public static class MjereImena
{
    public const string PotezTapDoCrtanja = "potez.tap-do-crtanja";
    public const string PotezSlanje = "potez.slanje";
    public const string PotezServerUkupno = "potez.server-ukupno";
    public const string PotezServerBaza = "potez.server-baza";
    public const string PotezServerPush = "potez.server-push";
    public const string PotezDoProtivnika = "potez.tap-do-protivnika";
    public const string PotezDoSljedecegNaPotezu = "potez.do-sljedeceg-na-potezu";
    public const string TickMoveTimeout = "servis.move-timeout-tick";
    public const string TickAbsence = "servis.absence-tick";
    public const string TickKorespondentna = "servis.korespondentna-tick";
}
