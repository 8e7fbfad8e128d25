// Part of the YambServer stand-in (see Program.cs): the rank lists, computed in Store.Rang.cs.
// The caller is the player of the bearer token (his own rows); the playerId the client also sends
// is not trusted.
namespace YambServer;

static class ApiRang
{
    public static void MapRang(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        app.MapGet("api/rangliste", (HttpContext ctx, string brojIgraca = "2", int kombinacija = Store.KombinacijaKompozit, string period = "global", string scope = "svi") =>
            Results.Ok(store.RangLista(store.Me(ctx)?.PlayerId ?? 0, brojIgraca, kombinacija, period, scope)));
    }
}
