/*
 * Four enums for bots. Only BotKlijent sets explicit values, so reordering members of the others
 * changes their integers.
 */
namespace Common.Bot;

public enum BotKlijent
{
    Desktop = 0,
    Mobilni = 1,
    Web = 2,
    Tanki = 3,
}

public enum BotNivo
{
    Slab,
    Srednji,
    Jak,
}

public enum BotAkcija
{
    Bacaj,
    Upisi,
    Najavi,
}

/// <summary>Bot. Kako je partija prekinuta</summary>
public enum Prekid
{
    Nema,
    Predaja,
    Nestanak,
    IstekPoteza,
    IstekRoka,
    GlaveStepen,
    SilaCinjenicna,
}
