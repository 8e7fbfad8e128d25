/*
 * Six members numbered implicitly from 0 (Yamb) to 5 (Min).
 */
namespace Common.Skinovi;

public enum EfekatDobitak
{
    Yamb,
    Poker,
    Kecevi,
    Full,
    Max,
    Min,
}
