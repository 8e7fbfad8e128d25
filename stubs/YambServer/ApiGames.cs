// Part of the YambServer stand-in (see Program.cs): the lobby and a game's life up to its start,
// from Store.Games.cs. The caller is always the token's player; the
// ids the client sends beside it are only read where they name someone else.
using Common;

namespace YambServer;

static class ApiGames
{
    public record NovaPartijaDto(int VrstaPoteza, int PlayerCount, int OwnerId, int Rangiranost, int Kombinacija, int BrojKockica,
        int VrijemePoPotezu, int RokZavrsetkaSati, List<int> IzabraneKolone);
    public record IgracDto(int PlayerId);
    public record StatusDto(int Status);
    public record PozivDto(int InviterId, int InviteeId, int GameId, bool Accepted);

    public static void MapGames(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        // The client always sends playerId=0; the caller comes from the token.
        app.MapGet("api/games", (HttpContext ctx) => store.Me(ctx) is null ? Results.Unauthorized() : Results.Ok(store.Games()));

        app.MapPost("api/games", async (HttpContext ctx, NovaPartijaDto d) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            var (status, id) = await store.NovaPartija(me.PlayerId, (GameTypes)d.VrstaPoteza, d.PlayerCount, (VrstaRangiranosti)d.Rangiranost,
                (KombinacijaName)d.Kombinacija, d.BrojKockica, d.VrijemePoPotezu, d.RokZavrsetkaSati, d.IzabraneKolone?.Select(k => (ColumnTyps)k).ToList());
            return status == 200 ? Results.Ok(new { GameId = id }) : Results.StatusCode(status);
        });

        // A game that is no more answers the JSON null, which the bot reads as ended.
        app.MapGet("api/games/{gameId:int}", (HttpContext ctx, int gameId) =>
            store.Me(ctx) is null ? Results.Unauthorized()
            : store.Games().FirstOrDefault(g => g.GameId == gameId) is { } game ? Results.Ok(game) : Results.Text("null", "application/json"));

        app.MapPost("api/games/{gameId:int}/join", async (HttpContext ctx, int gameId) =>
            store.Me(ctx) is { } me ? Results.StatusCode(await store.Pridruzi(gameId, me.PlayerId)) : Results.Unauthorized());

        // playerId is the caller, or the player the owner removes.
        app.MapPost("api/games/{gameId:int}/leave", async (HttpContext ctx, int gameId, IgracDto d) =>
            store.Me(ctx) is { } me ? Results.StatusCode(await store.Napusti(gameId, me.PlayerId, d.PlayerId)) : Results.Unauthorized());

        app.MapPost("api/games/{gameId:int}/move-up", async (HttpContext ctx, int gameId, IgracDto d) =>
            store.Me(ctx) is { } me ? Results.StatusCode(await store.PomjeriGore(gameId, me.PlayerId, d.PlayerId)) : Results.Unauthorized());

        // Only one's own status, and only the ones a player sets himself (ready, playing, paused).
        app.MapPut("api/games/{gameId:int}/players/{playerId:int}/local-status", async (HttpContext ctx, int gameId, int playerId, StatusDto d) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            var status = (GameLocalStatuses)d.Status;
            bool smije = me.PlayerId == playerId && status is GameLocalStatuses.Igra or GameLocalStatuses.Pauzira or GameLocalStatuses.Waiting;
            return Results.Ok(smije && await store.PostaviLokalniStatus(gameId, playerId, status));
        });

        app.MapPost("api/games/{gameId:int}/start", async (HttpContext ctx, int gameId) =>
            store.Me(ctx) is { } me ? Results.StatusCode(await store.Zapocni(gameId, me.PlayerId)) : Results.Unauthorized());

        app.MapDelete("api/games/{gameId:int}", async (HttpContext ctx, int gameId) =>
            store.Me(ctx) is { } me ? Results.StatusCode(await store.Obrisi(gameId, me.PlayerId)) : Results.Unauthorized());

        // Answers the code, never an error status (the client reads any error as "no waiting game").
        app.MapPost("api/invite", async (HttpContext ctx, PozivDto d) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            var (code, gameId) = await store.Pozovi(me.PlayerId, d.InviteeId);
            return Results.Ok(new { Code = code, GameId = gameId });
        });

        app.MapPost("api/invite/respond", (HttpContext ctx, PozivDto d) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            store.OdgovoriNaPoziv(d.GameId, me.PlayerId, d.Accepted);
            return Results.Ok();
        });

        app.MapPost("api/games/{gameId:int}/watch", (HttpContext ctx, int gameId) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            return store.Gledaj(gameId, me.PlayerId) is { } g ? Results.Ok(g) : Results.StatusCode(409);
        });

        app.MapPost("api/games/{gameId:int}/unwatch", (HttpContext ctx, int gameId) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            store.NeGledaj(gameId, me.PlayerId);
            return Results.Ok();
        });

        // From the caller's side.
        app.MapGet("api/games/h2h", (HttpContext ctx, int opponentId) =>
            store.Me(ctx) is { } me ? Results.Ok(store.H2H(me.PlayerId, opponentId)) : Results.Unauthorized());
    }
}
