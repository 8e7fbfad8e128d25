// Part of the YambServer stand-in (see Program.cs): the clubs, by id, with their members.
using System.Text.Json;
using Common;

namespace YambServer;

public partial class Store
{
    readonly Dictionary<int, Club> klubovi = new();

    public List<Club> Clubs()
    {
        lock (gate) return klubovi.Values.ToList();
    }

    /// <summary>The ids of a club's members (none for an unknown club): who hears the club's chat and notices.</summary>
    public List<int> ClubMemberIds(int clubId)
    {
        lock (gate) return klubovi.TryGetValue(clubId, out var k) ? k.Clanovi.Select(c => c.PlayerId).ToList() : new();
    }

    /// <summary>C5: the player's clubs, each a copy carrying the player's own role.</summary>
    public List<Club> MyClubs(int playerId)
    {
        lock (gate)
            return klubovi.Values.Select(k => (k, m: k.Clanovi.FirstOrDefault(c => c.PlayerId == playerId))).Where(x => x.m != null)
                .Select(x => { var kopija = JsonSerializer.Deserialize<Club>(JsonSerializer.Serialize(x.k)); kopija.MojaUloga = x.m.Role; return kopija; }).ToList();
    }
}
