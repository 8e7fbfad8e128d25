// Part of the YambServer stand-in (see Program.cs): the games, by id.
using Common;

namespace YambServer;

public partial class Store
{
    readonly Dictionary<int, Game> games = new();

    public List<Game> Games()
    {
        lock (gate) return games.Values.ToList();
    }
}
