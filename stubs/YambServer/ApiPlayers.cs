// Part of the YambServer stand-in (see Program.cs): players (online list, own data, favourites).
// The caller is the player of the bearer token; the ids the client also sends are not trusted.
namespace YambServer;

static class ApiPlayers
{
    record MyData(int Tokens, DateTime? PremiumTo, List<int> LicniRezultat, string Email);

    public static void MapPlayers(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        app.MapGet("api/players/online", (HttpContext ctx) =>
            store.Me(ctx) is null ? Results.Unauthorized() : Results.Ok(store.OnlinePlayers()));
        app.MapGet("api/players/{id:int}/mydata", (int id, HttpContext ctx) =>
            store.MyAccount(ctx) is { } a ? Results.Ok(new MyData(a.Tokens, a.PremiumTo, a.Player.LicniRezultati, a.Email)) : Results.Unauthorized());
        app.MapGet("api/favorites", (HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(store.Favorites(me.PlayerId)) : Results.Unauthorized());
        app.MapGet("api/favorites/ids", (HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(store.FavoriteIds(me.PlayerId)) : Results.Unauthorized());
    }
}
