// Part of the YambServer stand-in (see Program.cs): player settings.
namespace YambServer;

static class ApiSettings
{
    public static void MapSettings(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        // ST1: {"4":"sr", ...}, the SettingsEnum numbers as keys.
        app.MapGet("api/players/{id:int}/settings", (int id, HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(store.Settings(me.PlayerId)) : Results.Unauthorized());
    }
}
