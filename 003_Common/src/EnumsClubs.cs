/*
 * Club enums with explicit integer values. ClubEventTyp starts at 1, so its default value 0
 * matches no member.
 */
namespace Common;

public enum ClubRole
{
    Clan = 0,
    Zamjenik = 1,
    Admin = 2,
}

public enum ClubJoinPolicy
{
    Otvoren = 0,
    NaZahtjev = 1,
}

public enum ClubStatus
{
    Aktivan = 0,
    Mirujuci = 1,
}

public enum ClubEventTyp
{
    Osnovan = 1,
    Nivo = 2,
    Podesavanja = 3,
    Ime = 4,
    Avatar = 5,
    Usao = 6,
    Otisao = 7,
    Izbacen = 8,
    Uloga = 9,
}
