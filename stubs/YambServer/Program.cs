// YambServer: a plain stand-in for the Yamb game server, which is not part of this project (a
// game's server is not rebuilt). ASP.NET Core minimal APIs + SignalR, every state in memory (Store),
// no database and no mail: what the real server would e-mail (the verification and password-reset
// links) is written to this console and kept in Store.Posta. It answers the client's REST calls
// under api/ and its hub at /hubs/yamb from what clients sent, each area in its own Api<Area>.cs
// and Store.<Area>.cs.
//   dotnet run --project stubs/YambServer -- --urls http://127.0.0.1:5080
// and start the client with YAMB_SERVER_URL=http://127.0.0.1:5080.
// Settings (appsettings.json, command line, environment): "Config" is what api/config answers,
// "Banned" the nicks that sign-in refuses with 423, "Shop" the shop's offers and catalogues,
// "Botovi" the nicks that may run in bot mode, "KlubSimboli" the club coat-of-arms symbols,
// "KlubskiZadaci" the club quest bonus tiers, "Zadaci" the weekly quests, "Referral" the referral
// schemes and how long an inviter has to choose one.
// Static files (skin files, blank placeholder images, the help pages) are served from wwwroot.
using System.Text.Json.Serialization.Metadata;

namespace YambServer;

public static class YambServerApp
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Services.AddSingleton<Store>();
        // The hub keeps the names as declared (PascalCase); REST keeps the web defaults (camelCase).
        // Enums travel as numbers in both.
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { SamoPodaci } });
        builder.Services.AddSignalR().AddJsonProtocol(o =>
        {
            o.PayloadSerializerOptions.PropertyNamingPolicy = null;
            o.PayloadSerializerOptions.TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { SamoPodaci } };
        });
        var app = builder.Build();
        app.UseStaticFiles();
        app.MapHub<YambHub>("/hubs/yamb");
        app.MapAuth();
        app.MapReferral();
        app.MapPlayers();
        app.MapGames();
        app.MapPlay();
        app.MapClubs();
        app.MapMessages();
        app.MapReports();
        app.MapSettings();
        app.MapShop();
        app.MapSkins();
        app.MapHelp();
        app.MapQuests();
        app.MapRang();
        return app;
    }

    /// <summary>
    /// The getter-only members of the shared types are display texts (Player.LicniRezultatText...):
    /// the client never reads them, and they would ask for texts in the client's language.
    /// </summary>
    static void SamoPodaci(JsonTypeInfo ti)
    {
        if (ti.Kind != JsonTypeInfoKind.Object || ti.Type.Assembly != typeof(Common.Player).Assembly) return;
        foreach (var p in ti.Properties.Where(p => p.Set == null).ToList()) ti.Properties.Remove(p);
    }

    /// <summary>Runs the server in this process (the tests do); port 0 takes a free port, read it from Urls.</summary>
    public static async Task<WebApplication> Start(string url)
    {
        var app = Build(new[] { "--urls", url });
        await app.StartAsync();
        return app;
    }
}
