// Part of the YambServer stand-in (see Program.cs): the hub at /hubs/yamb. A connection starts
// anonymous; Login(token) ties it to the token's player, who is online while any such connection
// lives. The game calls (Baci, Najavi, OdabranPotez, IstekaoRok) go in YambHub.Games.cs.
using Microsoft.AspNetCore.SignalR;

namespace YambServer;

public partial class YambHub : Hub
{
    readonly Store store;

    public YambHub(Store store) => this.store = store;

    /// <summary>The player id, or 0 for an unknown token.</summary>
    public Task<int> Login(string token) => store.Bind(Context.ConnectionId, token);

    public Task UdjiULobi() => Groups.AddToGroupAsync(Context.ConnectionId, Store.GrupaLobi);
    public Task IzadjiIzLobija() => Groups.RemoveFromGroupAsync(Context.ConnectionId, Store.GrupaLobi);
    public Task UdjiUSpisakIgraca() => Groups.AddToGroupAsync(Context.ConnectionId, Store.GrupaIgraci);
    public Task IzadjiIzSpiskaIgraca() => Groups.RemoveFromGroupAsync(Context.ConnectionId, Store.GrupaIgraci);
    public Task GledamKlub(int clubId) => Groups.AddToGroupAsync(Context.ConnectionId, Store.GrupaKlub(clubId));
    public Task NeGledamKlub(int clubId) => Groups.RemoveFromGroupAsync(Context.ConnectionId, Store.GrupaKlub(clubId));

    public override async Task OnDisconnectedAsync(Exception exception)
    {
        await store.Disconnected(Context.ConnectionId);
        await base.OnDisconnectedAsync(exception);
    }
}
