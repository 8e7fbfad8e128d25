// Part of the YambServer stand-in (see Program.cs): games.
namespace YambServer;

static class ApiGames
{
    public static void MapGames(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        // G1: the client always sends playerId=0; the caller comes from the token.
        app.MapGet("api/games", (HttpContext ctx) => store.Me(ctx) is null ? Results.Unauthorized() : Results.Ok(store.Games()));
    }
}
