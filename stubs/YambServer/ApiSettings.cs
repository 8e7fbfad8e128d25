// Part of the YambServer stand-in (see Program.cs): player settings.
using Common;

namespace YambServer;

static class ApiSettings
{
    public record VrijednostDto(string Value);

    public static void MapSettings(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        // {"4":"sr", ...}, the SettingsEnum numbers as keys.
        app.MapGet("api/players/{id:int}/settings", (int id, HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(store.Settings(me.PlayerId)) : Results.Unauthorized());

        // One's own settings only; false for a key SettingsEnum doesn't have.
        app.MapPut("api/players/{id:int}/settings/{key:int}", (int id, int key, HttpContext ctx, VrijednostDto d) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            if (me.PlayerId != id) return Results.StatusCode(403);
            if (!Enum.IsDefined((SettingsEnum)key)) return Results.Ok(false);
            store.SaveSetting(me.PlayerId, key, d.Value ?? "");
            return Results.Ok(true);
        });
    }
}
