// Part of the YambServer stand-in (see Program.cs): players: the online list, own data,
// profile and statistics, search, nick, country, e-mail, profile settings, deleting the account,
// favourites; the e-mail confirmation link; and the badge and flag images, one blank placeholder
// (wwwroot/blank.png) for every name. The caller is the player of the bearer token; the ids the
// client also sends are not trusted.
using System.Text.Json.Nodes;
using Common;

namespace YambServer;

static class ApiPlayers
{
    record MyData(int Tokens, DateTime? PremiumTo, List<int> LicniRezultat, string Email);
    record SearchResult(List<Player> Players, bool TooMany);
    record NickInfoResult(int CijenaSljedece, int CooldownSekundi, int Tokens);
    record ChangeNickResult(bool Ok, string Greska, int Tokens, int CijenaSljedece, int CooldownSekundi);
    record NickBody(string NewNick);
    record CountryBody(string Country);
    record ProfilResult(string Slug, string Opis, int IstaknutaPartijaId, string IstaknutiKomentar, bool Javni);
    record OpisBody(string Opis);
    record IstaknutaBody(int GameId, string Komentar);
    record JavniBody(bool Javni);
    record EmailBody(string Email);
    record GroupsBody(string Groups);
    record FavoriteBody(int FavoriteId);

    /// <summary>PUT api/players/{id}/opis and api/players/{id}/istaknuta: the client reads the error code from "Greska", with a capital G.</summary>
    static IResult Greska(string kod) => kod == "" ? Results.Ok() : Results.Json(new JsonObject { ["Greska"] = kod }, statusCode: 400);

    public static void MapPlayers(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();
        string blank = Path.Combine(app.Environment.ContentRootPath, "wwwroot", "blank.png");

        app.MapGet("api/players/online", (HttpContext ctx) =>
            store.Me(ctx) is null ? Results.Unauthorized() : Results.Ok(store.OnlinePlayers()));
        app.MapGet("api/players/{id:int}/mydata", (int id, HttpContext ctx) =>
            store.MyAccount(ctx) is { } a ? Results.Ok(new MyData(a.Tokens, a.PremiumTo, a.Player.LicniRezultati, a.Email)) : Results.Unauthorized());
        app.MapGet("api/players/{id:int}/stats", (int id, HttpContext ctx) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized()
                : store.Stats(id, me.PlayerId) is { } s ? Results.Ok(s) : Results.Content("null", "application/json"));
        app.MapGet("api/players/{id:int}", (int id) => store.FindAccount(id) is { } a ? Results.Ok(a.Player) : Results.NotFound());
        app.MapGet("api/players/search", (string q, HttpContext ctx) =>
        {
            if (store.Me(ctx) is null) return Results.Unauthorized();
            var (players, tooMany) = store.Search(q);
            return Results.Ok(new SearchResult(players, tooMany));
        });
        app.MapGet("api/players/{id:int}/bot-dozvoljen", (int id) => store.IsBot(id));

        app.MapGet("api/players/{id:int}/nick-info", (int id, HttpContext ctx) =>
            store.Me(ctx) is { } me && store.NickInfo(me.PlayerId) is var (cijena, cooldown, tokens)
                ? Results.Ok(new NickInfoResult(cijena, cooldown, tokens)) : Results.Unauthorized());
        app.MapPost("api/players/change-nick", async (NickBody b, HttpContext ctx) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            string greska = await store.ChangeNick(me.PlayerId, b.NewNick);
            var (cijena, cooldown, tokens) = store.NickInfo(me.PlayerId);
            return Results.Json(new ChangeNickResult(greska == "", greska == "" ? null : greska, tokens, cijena, cooldown),
                statusCode: greska == "" ? 200 : greska == "nick-zauzet" ? 409 : 400);
        });
        app.MapPost("api/players/country", async (CountryBody b, HttpContext ctx) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized() : await store.SetCountry(me.PlayerId, b.Country) ? Results.Ok() : Results.BadRequest());
        app.MapPut("api/players/{id:int}/email", (int id, EmailBody b, HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.StatusCode(store.ChangeEmail(me.PlayerId, b.Email, ApiAuth.BaseUrl(ctx))) : Results.Unauthorized());
        app.MapGet("confirm-email", (string nick, string code) =>
            store.ConfirmEmail(nick, code) ? Results.Text($"The new e-mail of {nick} is confirmed.") : Results.NotFound("This link is wrong or used."));
        app.MapPost("api/players/delete", (HttpContext ctx) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            store.DeleteAccount(me.PlayerId);
            return Results.Ok();
        });

        app.MapGet("api/players/{id:int}/profil-podesavanja", (int id, HttpContext ctx) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            var p = store.ProfileSettings(me.PlayerId);
            return Results.Ok(new ProfilResult(me.NickName.ToLowerInvariant(), p.Opis, p.IstaknutaPartijaId, p.IstaknutiKomentar, p.Javni));
        });
        app.MapPut("api/players/{id:int}/opis", (int id, OpisBody b, HttpContext ctx) =>
            store.Me(ctx) is { } me ? Greska(store.SetOpis(me.PlayerId, b.Opis)) : Results.Unauthorized());
        app.MapPut("api/players/{id:int}/istaknuta", (int id, IstaknutaBody b, HttpContext ctx) =>
            store.Me(ctx) is { } me ? Greska(store.SetIstaknuta(me.PlayerId, b.GameId, b.Komentar)) : Results.Unauthorized());
        app.MapPut("api/players/{id:int}/javni-profil", (int id, JavniBody b, HttpContext ctx) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            store.SetProfil(me.PlayerId, p => p.Javni = b.Javni);
            return Results.Ok();
        });
        app.MapGet("api/players/{id:int}/email-groups", (int id, HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(new GroupsBody(store.ProfileSettings(me.PlayerId).EmailGrupe)) : Results.Unauthorized());
        app.MapPost("api/players/{id:int}/email-groups", (int id, GroupsBody b, HttpContext ctx) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            store.SetProfil(me.PlayerId, p => p.EmailGrupe = b.Groups ?? "");
            return Results.Ok();
        });

        app.MapGet("api/favorites", (HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(store.Favorites(me.PlayerId)) : Results.Unauthorized());
        app.MapGet("api/favorites/ids", (HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(store.FavoriteIds(me.PlayerId)) : Results.Unauthorized());
        app.MapPost("api/favorites/add", (FavoriteBody b, HttpContext ctx) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized() : store.SetFavorite(me.PlayerId, b.FavoriteId, true) ? Results.Ok() : Results.BadRequest());
        app.MapPost("api/favorites/remove", (FavoriteBody b, HttpContext ctx) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized() : store.SetFavorite(me.PlayerId, b.FavoriteId, false) ? Results.Ok() : Results.BadRequest());

        app.MapGet("badges/{imageRef}.png", (string imageRef) => Results.File(blank, "image/png"));
        app.MapGet("flags/{country}.png", (string country) => Results.File(blank, "image/png"));
    }
}
