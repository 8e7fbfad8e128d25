// Part of the YambServer stand-in (see Program.cs): chat messages.
namespace YambServer;

static class ApiMessages
{
    public static void MapMessages(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        app.MapGet("api/messages/pending", (HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(store.TakePending(me.PlayerId)) : Results.Unauthorized());
        app.MapGet("api/messages/private", (HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(store.PrivateHistory(me.PlayerId)) : Results.Unauthorized());
    }
}
