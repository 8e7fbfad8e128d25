// Part of the YambServer stand-in (see Program.cs): playing a started game
// and the anti-bot check, from Store.Play.cs. The caller is always the token's player; the ids
// the client sends beside it are only read where they name someone else (GET api/games/{id}/moves: whose moves).
using Common;

namespace YambServer;

static class ApiPlay
{
    public record PotezDto(int PlayerId, int PotezSlucaja, int PotezReda);
    public record NastavakDto(int PlayerId, bool Nastavlja);
    public record ProvjeraDto(int PlayerId, int GameId, string Token);

    public static void MapPlay(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        app.MapGet("api/games/{gameId:int}/kockice", (HttpContext ctx, int gameId) =>
            store.Me(ctx) is { } me ? Results.Json(store.StanjePoteza(gameId, me.PlayerId)) : Results.Unauthorized());

        // The value, the move number and the throws are the server's own.
        app.MapPost("api/games/{gameId:int}/moves", async (HttpContext ctx, int gameId, PotezDto d) =>
            store.Me(ctx) is { } me
                ? Results.StatusCode(await store.Upisi(gameId, me.PlayerId, (ColumnTyps)d.PotezSlucaja, (RowTyps)d.PotezReda))
                : Results.Unauthorized());

        app.MapGet("api/games/{gameId:int}/moves", (HttpContext ctx, int gameId, int playerId, int afterMoveNo = 0) =>
            store.Me(ctx) is null ? Results.Unauthorized() : Results.Ok(store.Potezi(gameId, playerId, afterMoveNo)));

        app.MapGet("api/games/{gameId:int}/snapshot", (HttpContext ctx, int gameId) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized()
                : store.Pogled(gameId, me.PlayerId, false) is { } g ? Results.Ok(g) : Results.NotFound());

        app.MapPost("api/games/{gameId:int}/end", async (HttpContext ctx, int gameId) =>
            store.Me(ctx) is null ? Results.Unauthorized() : Results.StatusCode(await store.Kraj(gameId)));

        // A game not yet started is left as api/games/{id}/leave leaves it.
        app.MapPost("api/games/{gameId:int}/resign", async (HttpContext ctx, int gameId) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            bool ceka = store.FindGame(gameId)?.Status == GameStatuses.Waiting;
            return Results.StatusCode(ceka ? await store.Napusti(gameId, me.PlayerId, me.PlayerId) : await store.Izbaci(gameId, me.PlayerId));
        });

        app.MapPost("api/games/{gameId:int}/predaja-nastavak", async (HttpContext ctx, int gameId, NastavakDto d) =>
            store.Me(ctx) is { } me ? Results.StatusCode(await store.Nastavak(gameId, me.PlayerId, d.Nastavlja)) : Results.Unauthorized());

        // A finished game, with its sheets empty; the moves come through GET api/games/{id}/moves.
        app.MapGet("api/games/{gameId:int}/replay", (HttpContext ctx, int gameId) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized()
                : store.Pogled(gameId, me.PlayerId, true) is { } g ? Results.Ok(g) : Results.NotFound());

        app.MapPost("api/antibot/verify", (HttpContext ctx, ProvjeraDto d) =>
            store.Me(ctx) is { } me ? Results.Ok(new { Prosao = store.ProvjeriBota(d.GameId, me.PlayerId, d.Token) }) : Results.Unauthorized());
    }
}
