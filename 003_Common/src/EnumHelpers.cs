/*
 * Shared enums plus one class of timing constants. Several enums fix some numbers explicitly, and
 * members after an explicit one count up by one from it. Reordering those implicit members changes
 * their stored integers.
 */
namespace Common;

public enum KombinacijaName
{
    Null = 0,
    Kombinacija_1,
    Kombinacija_2,
    Kombinacija_3,
    Kombinacija_4,
    Kombinacija_5,
    Kombinacija_6,
    Kombinacija_7
}

public enum WebLogLovel
{
    Times = 1,
    /// <summary>
    /// Implicit values follow Times = 1, so MoreInfo is 2 and CodeError is 6.
    /// </summary>
    MoreInfo, Info, Important, SQLError, CodeError
}

public enum RowTyps
{
    kecevi = 1, dvojke = 2, trojke = 3, cetvorke = 4, petice = 5, sestice = 6, maksimum = 7, minimum = 8,
    /// <summary>
    /// These continue from minimum = 8, so skala is 9 and jamb is 13.
    /// </summary>
    skala, triling, full, poker, jamb
}

public static class KotrljanjePravila
{
    /// <summary>
    /// PunKrugMs is exactly four times IntervalPromjeneMs (280 / 70 = 4).
    /// </summary>
    public const int PunKrugMs = 280;
    public const int IntervalPromjeneMs = 70;
    public const int PostaviPrijeKrajaMs = 160;
}

public enum ColumnTyps
{

    OdozgoNaDole = 0,
    Slobodna,
    OdozdoNaGore,
    OdozgoIodozdo,
    IzSredine,
    Najava,
    Dirigovana,
    Rucna,
    Maksimumi,
    /// <summary>
    /// Sume is fixed at 100, apart from the 0 to 8 run of the other members.
    /// </summary>
    Sume = 100
}

public enum InternalEventTyp
{
    LoginIsStarted = 0,
    LoginPlayerIsSeted = 1,
    LoginIsEnded = 2,
    LogOffIsEnded = 3,
    LanguageChanged = 4,
    ThemaChanged = 5,
    GameStatusChanged = 6,
    ProtivnikInOneGameAdded = 7,
    RemovePlayerFromGame = 8,
    TokenNumberChanged = 9,
    PramionToChanged = 10,
    NewGameAdded = 11,
    AddOnePlayer = 12,
    RemoveOnePlayer = 13,
    PlayersPoReduChanged = 14,
    LobiNapredak = 15,
    SpisakIgracaOsvjezen = 16,
    OnConected = 17,
    ServerSignalRHub = 18,
    OnFavoritesLoaded = 19,
    OnPlayerResolved = 20
}

public enum MessageTyp
{
    Global = 0,
    MyGame = 1,
    OnePlayer = 2,
    System = 3,
    Club = 4,
    ClubAnnounce = 5
}

public enum Ucestalost
{
    Nikad, Rijetko, Procenat, Uglavnom, Uvijek
}

public enum SettingsEnum
{
    EndedGamesDisplay = 0,
    CanceledGamesDisplay = 1,
    OffPlayersDisplay = 2,
    OldMessageDisplayInDays = 3,
    Language = 4,
    Thema = 5,
    WinCelebration = 6,
    NotifOff = 7
}
