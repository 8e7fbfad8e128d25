/*
 * Game enums. SumTyps numbers its later members implicitly from 0, while the other enums set every
 * value explicitly.
 */
namespace Common;

public enum SumTyps
{
    Brojeva = 0,
    MaxMin,
    SkalaDoJamb,
    /// <summary>
    /// This is 3 by implicit count.
    /// </summary>
    UkupnoKolona
}

public enum GameTypes
{
    SvakoZaSebe = 0,
    IstovremenoPotez = 1,
    URazlicitimVremenima = 2,
    StandardniPotez = 3,
    SoloIgranje = 4
}

public enum VrstaRangiranosti
{
    Rangirana = 0,
    Slobodna = 1,
    ParoviRangirana = 2,
    ParoviSlobodna = 3
}

public enum GameLocalStatuses
{
    Null = 0,
    Igra = 1,
    Pauzira = 2,
    Waiting = 3,
    Offline = 4,
    Napustio = 5,
    NijeZavrsio = 6,
    Pobijedio = 7,
    Izgubio = 8
}

public enum GameStatuses
{
    /// <summary>
    /// Values step by ten, and UKreiranju is 50 even though it is listed last.
    /// </summary>
    Waiting = 0,
    UToku = 10,
    Zavrseno = 20,
    Prekinuta = 30,
    Obisana = 40,
    UKreiranju = 50
}

public enum QuestGroup
{
    Angazman = 0,
    Socijalno = 1,
    Vjestina = 2,
    Sirina = 3,
    Klub = 4
}
