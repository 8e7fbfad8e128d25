// YambServer: a plain stand-in for the Yamb game server, which is not part of this project (a
// game's server is not rebuilt). ASP.NET Core minimal APIs + SignalR, every state in memory (Store),
// no database and no mail: what the real server would e-mail (the verification and password-reset
// links) is written to this console and kept in Store.Posta. It answers the client's REST calls
// under api/ and its hub at /hubs/yamb (../../shared/notes/server-protocol.md) from what clients
// sent, each area in its own Api<Area>.cs and Store.<Area>.cs.
//   dotnet run --project stubs/YambServer -- --urls http://127.0.0.1:5080
// and start the client with YAMB_SERVER_URL=http://127.0.0.1:5080.
// Settings (appsettings.json, command line, environment): "Config" is what api/config answers,
// "Banned" the nicks that sign-in refuses with 423.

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
        builder.Services.AddSignalR().AddJsonProtocol(o => o.PayloadSerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        app.MapHub<YambHub>("/hubs/yamb");
        app.MapAuth();
        app.MapReferral();
        app.MapPlayers();
        app.MapGames();
        app.MapClubs();
        app.MapMessages();
        app.MapSettings();
        return app;
    }

    /// <summary>Runs the server in this process (the tests do); port 0 takes a free port, read it from Urls.</summary>
    public static async Task<WebApplication> Start(string url)
    {
        var app = Build(new[] { "--urls", url });
        await app.StartAsync();
        return app;
    }
}
