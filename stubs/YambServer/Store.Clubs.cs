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

    /// <summary>C5: the player's clubs, each a copy carrying the player's own role.</summary>
    public List<Club> MyClubs(int playerId)
    {
        lock (gate)
            return klubovi.Values.Select(k => (k, m: k.Clanovi.FirstOrDefault(c => c.PlayerId == playerId))).Where(x => x.m != null)
                .Select(x => { var kopija = JsonSerializer.Deserialize<Club>(JsonSerializer.Serialize(x.k)); kopija.MojaUloga = x.m.Role; return kopija; }).ToList();
    }
}
