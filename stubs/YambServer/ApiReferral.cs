// Part of the YambServer stand-in (see Program.cs): referral codes and the invitees' schemes,
// kept in Store.Referral.cs. The caller is the player of the bearer token; the playerId
// the client also sends is not trusted.
using Common;

namespace YambServer;

static class ApiReferral
{
    record ShemaBody(string Shema);

    public static void MapReferral(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        app.MapGet("api/referral", async (HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(await store.Referral(me.PlayerId)) : Results.Unauthorized());
        // Asked on the registration screen, before any sign-in.
        app.MapGet("api/referral/resolve", (string code) =>
            store.FindByRefCode(code) is { } a ? new ReferralResolveResponse { Ok = true, InviterNick = a.Player.NickName } : new ReferralResolveResponse());
        // The invitation link the referral page copies ({ServerUrl}/?ref=code): the code as the
        // registration screen reads it from the clipboard (YAMB-REF:code).
        app.MapGet("/", (string @ref = null) => store.FindByRefCode(@ref) is { } a
            ? Results.Text($"{a.Player.NickName} invites you to Yamb. Copy this line, then register in the program:\nYAMB-REF:{a.RefCode}")
            : Results.Text("Yamb: start the program and register."));
        app.MapPost("api/referral/{referralId:int}/scheme", async (int referralId, ShemaBody b, HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.StatusCode(await store.IzaberiReferralShemu(me.PlayerId, referralId, b.Shema)) : Results.Unauthorized());
    }
}
