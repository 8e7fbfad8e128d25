// Part of the YambServer stand-in (see Program.cs): the token shop, Premium and gifts,
// kept in Store.Shop.cs. The caller is the player of the bearer token; the ids the client also
// sends for itself are not trusted.
using Common;

namespace YambServer;

static class ApiShop
{
    record TokensBody(int Tokens);
    record PremiumBody(int Days, int Tokens);
    record GiftBody(int ToPlayerId, int Amount);
    record ClaimBody(string PromoId);

    public static void MapShop(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        // There is no payment provider behind this stand-in, so no checkout opens; the desktop
        // then tries api/tokens/buy, which credits nothing without a payment.
        app.MapPost("api/tokens/checkout", () =>
            Results.Text("This stand-in server takes no payments: no checkout is opened.", statusCode: 503));
        app.MapPost("api/tokens/buy", async (TokensBody b, HttpContext ctx) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized()
            : await store.KupiTokene(me.PlayerId, b.Tokens) ? Results.Ok() : Results.StatusCode(402));
        app.MapGet("api/tokens/promo-akcije", (HttpContext ctx, IConfiguration config) =>
            store.Me(ctx) is null ? Results.Unauthorized() : Results.Ok(config.GetSection("Shop:PromoAkcije").Get<List<PromoAkcija>>() ?? new()));

        app.MapPost("api/tokens/premium", async (PremiumBody b, HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.StatusCode(await store.KupiPremium(me.PlayerId, b.Days, b.Tokens)) : Results.Unauthorized());

        // api/tokens/gift and api/tokens/gift-premium: 400 for a gift to oneself or of nothing, 404 for an unknown player.
        app.MapPost("api/tokens/gift", async (GiftBody b, HttpContext ctx) =>
            Primalac(ctx, b.ToPlayerId) is { } greska ? greska
            : b.Amount <= 0 ? Results.BadRequest()
            : Results.Ok(await store.PokloniTokene(store.Me(ctx).PlayerId, b.ToPlayerId, b.Amount)));
        app.MapPost("api/tokens/gift-premium", async (GiftBody b, HttpContext ctx) =>
        {
            if (Primalac(ctx, b.ToPlayerId) is { } greska) return greska;
            bool ok = await store.PokloniPremium(store.Me(ctx).PlayerId, b.ToPlayerId);
            return Results.Ok(new { Ok = ok, NemaDovoljno = !ok });
        });

        app.MapGet("api/tokens/pending-bonus", (HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(store.Bonus(me.PlayerId)) : Results.Unauthorized());
        app.MapPost("api/tokens/pending-bonus/claim", async (HttpContext ctx) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized()
            : await store.PreuzmiBonus(me.PlayerId) is > 0 and var iznos ? Results.Ok(new { Iznos = iznos }) : Results.NotFound());

        app.MapGet("api/tokens/promo", (HttpContext ctx) =>
            store.Me(ctx) is { } me
                ? Results.Ok(store.PromoPaketi(me.PlayerId).Select(p => new PromoPaket { Id = p.Id, Tokena = p.Tokena, Tekst = p.Tekst }))
                : Results.Unauthorized());
        app.MapPost("api/tokens/promo/claim", async (ClaimBody b, HttpContext ctx) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized()
            : await store.PreuzmiPromo(me.PlayerId, b.PromoId) is > 0 and var tokena ? Results.Ok(new { Ok = true, Tokens = tokena }) : Results.NotFound());

        // The refusal of a gift from the caller to this player, or null when it may be given.
        IResult Primalac(HttpContext ctx, int toPlayerId) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized()
            : toPlayerId == me.PlayerId ? Results.BadRequest()
            : store.FindAccount(toPlayerId) is null ? Results.NotFound()
            : null;
    }
}
