// Part of the YambServer stand-in (see Program.cs): the weekly quests, kept in
// Store.Quests.cs. The caller is the player of the bearer token; the playerId the client also
// sends is not trusted.
namespace YambServer;

static class ApiQuests
{
    record ClaimBody(string QuestId);

    public static void MapQuests(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        app.MapGet("api/quests", (HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(store.Quests(me.PlayerId)) : Results.Unauthorized());
        // A claim that credits nothing answers 0: the client reads any other status as a failure it does not catch.
        app.MapPost("api/quests/claim", async (ClaimBody b, HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(new { Iznos = await store.ClaimQuest(me.PlayerId, b.QuestId) }) : Results.Unauthorized());
    }
}
