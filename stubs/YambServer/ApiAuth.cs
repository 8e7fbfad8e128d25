// Part of the YambServer stand-in (see Program.cs): sign-in, registration, passwords, the
// links of the mails Store.Auth.cs writes (/verify, /reset) and the server configuration.
using System.Text.Json.Nodes;

namespace YambServer;

static class ApiAuth
{
    record LoginBody(string Nick, string Pass);
    record RegisterBody(string NickName, string EMail, string Pasword, string Kod, string Jezik);
    record RegisterResult(bool Ok, bool MejlPoslan, string Greska);
    record NickBody(string Nick);
    record PassBody(string Pass);
    record ResetBody(string LoginOrEmail);

    /// <summary>This server's own address as the request reached it, for the links its mails carry.</summary>
    internal static string BaseUrl(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

    static IResult Refused(Store.Prijava r) => Results.StatusCode(r switch
    {
        Store.Prijava.NijeVerifikovan => 403,
        Store.Prijava.VecPrijavljen => 409,
        Store.Prijava.Blokiran => 423,
        _ => 401,
    });

    public static void MapAuth(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        app.MapPost("api/auth/login", (LoginBody b, HttpContext ctx) =>
        {
            var (r, token, player) = store.Login(b.Nick, b.Pass);
            if (r != Store.Prijava.Ok) return Refused(r);
            ctx.Response.Headers["X-Yamb-Token"] = token;
            return Results.Ok(player);
        });
        app.MapGet("api/auth/session", (HttpContext ctx) =>
            store.Session(Store.Bearer(ctx), out var player) is var r && r == Store.Prijava.Ok ? Results.Ok(player) : Refused(r));
        app.MapPost("api/auth/logout", async (HttpContext ctx) =>
        {
            await store.Logout(Store.Bearer(ctx));
            return Results.Ok();
        });

        app.MapPost("api/auth/register", (RegisterBody b, HttpContext ctx) =>
        {
            string greska = store.Register(b.NickName, b.EMail, b.Pasword, b.Kod, b.Jezik, BaseUrl(ctx));
            if (greska == "") return Results.Ok(new RegisterResult(true, !string.IsNullOrWhiteSpace(b.EMail), null));
            return Results.Json(new RegisterResult(false, false, greska), statusCode: greska is "nick" or "email-zauzet" ? 409 : 400);
        });
        app.MapGet("api/auth/nick-exists", (string nick) => store.FindAccount(nick) != null);
        app.MapPost("api/auth/resend-verification", (NickBody b, HttpContext ctx) =>
        {
            store.PosaljiVerifikaciju(store.FindAccount(b.Nick), BaseUrl(ctx));
            return Results.Ok();
        });
        app.MapGet("verify", (string nick, string code) =>
            store.Verify(nick, code) ? Results.Text($"The e-mail of {nick} is confirmed; sign in now.") : Results.NotFound("This link is wrong or used."));

        app.MapPost("api/auth/check-pass", (PassBody b, HttpContext ctx) =>
            store.MyAccount(ctx) is { } a ? Results.Ok(Store.PasswordOk(a, b.Pass)) : Results.Unauthorized());
        app.MapPut("api/players/{id:int}/password", (int id, PassBody b, HttpContext ctx) =>
        {
            if (store.MyAccount(ctx) is not { } a || a.Player.PlayerId != id || string.IsNullOrEmpty(b.Pass)) return Results.Unauthorized();
            store.ChangePassword(a, b.Pass);
            return Results.Ok(true);
        });
        app.MapGet("api/auth/reset-data-correct", (string loginOrEmail) => store.FindByNickOrEmail(loginOrEmail) != null);
        app.MapGet("api/auth/has-email", (string nick) => store.FindAccount(nick)?.Email != null);
        app.MapPost("api/auth/password-reset", (ResetBody b, HttpContext ctx) => store.PosaljiReset(b.LoginOrEmail, BaseUrl(ctx)));
        app.MapGet("reset", (string nick, string code) =>
            store.Reset(nick, code) is { } nova ? Results.Text($"The new password of {nick} is: {nova}") : Results.NotFound("This link is wrong or used."));

        app.MapGet("api/config", (IConfiguration config) => Results.Json(Json(config.GetSection("Config"))));
    }

    /// <summary>
    /// A configuration section as JSON: numbered children make an array, whole numbers stay numbers,
    /// but for the texts the client reads as strings (RangNagrade's BrojIgraca "2").
    /// </summary>
    static JsonNode Json(IConfigurationSection s)
    {
        var kids = s.GetChildren().ToList();
        if (kids.Count == 0) return s.Value == null ? null : s.Key != "BrojIgraca" && long.TryParse(s.Value, out long n) ? JsonValue.Create(n) : JsonValue.Create(s.Value);
        if (kids.All(k => int.TryParse(k.Key, out _))) return new JsonArray(kids.OrderBy(k => int.Parse(k.Key)).Select(Json).ToArray());
        var o = new JsonObject();
        foreach (var k in kids) o[k.Key] = Json(k);
        return o;
    }
}
