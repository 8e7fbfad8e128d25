// Part of the YambServer stand-in (see Program.cs): clubs.
namespace YambServer;

static class ApiClubs
{
    public static void MapClubs(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        app.MapGet("api/clubs/tags", () => store.Clubs());
        app.MapGet("api/clubs/my", (HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(store.MyClubs(me.PlayerId)) : Results.Unauthorized());
    }
}
