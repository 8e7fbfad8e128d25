// Part of the YambServer stand-in (see Program.cs): chat messages.
using Common;

namespace YambServer;

static class ApiMessages
{
    record MessageBody(int PlayerId, MessageTyp MessageTyp, int ContextKomeId, string Msg);
    record CloseBody(int PlayerId, int OtherPlayerId);

    public static void MapMessages(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        app.MapPost("api/messages", async (MessageBody b, HttpContext ctx) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            var (status, msgId) = await store.AddMessage(me, b.MessageTyp, b.ContextKomeId, b.Msg);
            return status == 200 ? Results.Ok(new { msgId }) : Results.StatusCode(status);
        });
        app.MapGet("api/messages/pending", (HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(store.TakePending(me.PlayerId)) : Results.Unauthorized());
        app.MapGet("api/messages/private", (HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(store.PrivateHistory(me.PlayerId)) : Results.Unauthorized());
        app.MapPost("api/messages/private/close", (CloseBody b, HttpContext ctx) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            store.ClosePrivate(me.PlayerId, b.OtherPlayerId);
            return Results.Ok();
        });
    }
}
