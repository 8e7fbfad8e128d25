// Part of the YambServer stand-in (see Program.cs): the whole server state, in memory. Store.cs
// holds the accounts, the bearer tokens, the hub connections and the helpers every area uses; each
// area keeps its own state in its own Store.<Area>.cs.
using System.Security.Cryptography;
using Common;
using Microsoft.AspNetCore.SignalR;

namespace YambServer;

public partial class Store
{
    /// <summary>Hub groups: who watches the lobby, the online-player list, a club page.</summary>
    public const string GrupaLobi = "lobi", GrupaIgraci = "igraci";
    public static string GrupaKlub(int clubId) => "klub-" + clubId;

    /// <summary>One registered player: Player is what other clients see, the rest stays here.</summary>
    public class Account
    {
        public Player Player;
        public string Email;
        public byte[] Salt, Hash;
        public string RefCode;
        public int InvitedBy;
        public int Tokens;
        public DateTime? PremiumTo;
        /// <summary>When the player last went offline (the return bonus, Store.Shop.cs).</summary>
        public DateTime? OtisaoUtc;
        public DateTime CreatedUtc = DateTime.UtcNow;
    }

    readonly object gate = new();
    readonly IHubContext<YambHub> hub;
    readonly IConfiguration config;
    readonly Dictionary<int, Account> accounts = new();
    readonly Dictionary<string, int> tokens = new();
    readonly Dictionary<string, (int PlayerId, string Token)> connections = new();
    int lastId;

    public Store(IHubContext<YambHub> hub, IConfiguration config)
    {
        this.hub = hub;
        this.config = config;
    }

    /// <summary>A new id, one sequence for every kind of record.</summary>
    public int NewId()
    {
        lock (gate) return ++lastId;
    }

    public Account FindAccount(string nick)
    {
        lock (gate) return accounts.Values.FirstOrDefault(a => string.Equals(a.Player.NickName, nick?.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The caller's account, from the bearer token of the request; null without a valid one.</summary>
    public Account MyAccount(HttpContext ctx)
    {
        string token = Bearer(ctx);
        lock (gate) return token != null && tokens.TryGetValue(token, out int id) ? accounts[id] : null;
    }

    public static string Bearer(HttpContext ctx)
    {
        string auth = ctx.Request.Headers.Authorization.ToString();
        return auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..].Trim() : null;
    }

    /// <summary>The caller's player, from the bearer token of the request; null without a valid one.</summary>
    public Player Me(HttpContext ctx) => MyAccount(ctx)?.Player;

    public List<Player> OnlinePlayers()
    {
        lock (gate) return accounts.Values.Where(a => a.Player.IsOnline).Select(a => a.Player).ToList();
    }

    /// <summary>Hub Login: ties the connection to the token's player. 0 for an unknown token, which leaves it anonymous.</summary>
    public async Task<int> Bind(string connectionId, string token)
    {
        Player cameOnline = null;
        int playerId;
        lock (gate)
        {
            if (token == null || !tokens.TryGetValue(token, out playerId)) return 0;
            connections[connectionId] = (playerId, token);
            var player = accounts[playerId].Player;
            if (!player.IsOnline) { cameOnline = player; Dosao(accounts[playerId]); }
            player.IsOnline = true;
        }
        if (cameOnline != null) await NotifyGroup(GrupaIgraci, "UpdateOnline", cameOnline);
        return playerId;
    }

    /// <summary>Drops the connections that match; a player left with none goes offline.</summary>
    async Task Unbind(Func<string, (int PlayerId, string Token), bool> which)
    {
        var wentOffline = new List<int>();
        lock (gate)
        {
            foreach (var c in connections.Where(c => which(c.Key, c.Value)).ToList())
            {
                connections.Remove(c.Key);
                if (!connections.Values.Any(o => o.PlayerId == c.Value.PlayerId))
                {
                    accounts[c.Value.PlayerId].Player.IsOnline = false;
                    accounts[c.Value.PlayerId].OtisaoUtc = DateTime.UtcNow;
                    wentOffline.Add(c.Value.PlayerId);
                }
            }
        }
        foreach (int id in wentOffline) await NotifyGroup(GrupaIgraci, "UpdateIsOffLine", id);
    }

    public Task Disconnected(string connectionId) => Unbind((id, _) => id == connectionId);

    /// <summary>Sign-out: the token stops working and the connections it bound are let go.</summary>
    public Task Logout(string token)
    {
        lock (gate) tokens.Remove(token ?? "");
        return Unbind((_, c) => c.Token == token);
    }

    public Task Notify(int playerId, string method, params object[] args)
    {
        List<string> ids;
        lock (gate) ids = connections.Where(c => c.Value.PlayerId == playerId).Select(c => c.Key).ToList();
        return hub.Clients.Clients(ids).SendCoreAsync(method, args);
    }

    public Task NotifyAll(string method, params object[] args) => hub.Clients.All.SendCoreAsync(method, args);

    public Task NotifyGroup(string group, string method, params object[] args) => hub.Clients.Group(group).SendCoreAsync(method, args);

    /// <summary>A random code of letters and digits (tokens, links, referral codes).</summary>
    public static string Code(int length) => RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", length);
}
