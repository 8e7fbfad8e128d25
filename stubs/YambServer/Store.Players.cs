// Part of the YambServer stand-in (see Program.cs): players' own lists, such as favourites.
using Common;

namespace YambServer;

public partial class Store
{
    readonly Dictionary<int, HashSet<int>> favoriti = new();

    public List<int> FavoriteIds(int playerId)
    {
        lock (gate) return favoriti.TryGetValue(playerId, out var f) ? f.ToList() : new();
    }

    public List<Player> Favorites(int playerId)
    {
        lock (gate) return FavoriteIds(playerId).Where(accounts.ContainsKey).Select(id => accounts[id].Player).ToList();
    }
}
