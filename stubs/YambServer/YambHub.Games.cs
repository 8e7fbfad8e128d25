// Part of the YambServer stand-in (see Program.cs): the hub's game calls, from
// Store.Play.cs. The caller is the player the connection signed in as (Login).
using Common;
using Microsoft.AspNetCore.SignalR;

namespace YambServer;

public partial class YambHub
{
    /// <summary>The server rolls the dice not held (DiceRolled; KockiceZakljucane after the last throw).</summary>
    public Task Baci(int gameId, bool[] zadrzane) => store.Baci(Ja(), gameId, zadrzane);

    public void Najavi(int gameId, int red) => store.Najavi(Ja(), gameId, (RowTyps)red);

    /// <summary>The playerId sent is the caller's own.</summary>
    public void OdabranPotez(int gameId, int playerId, bool odabran) => store.OdabranPotez(Ja(), gameId, odabran);

    public Task IstekaoRok(int gameId) => store.IstekaoRok(gameId);

    int Ja() => store.IgracVeze(Context.ConnectionId) is > 0 and var id ? id : throw new HubException("Sign in first.");
}
