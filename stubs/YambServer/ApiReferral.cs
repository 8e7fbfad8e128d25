// Part of the YambServer stand-in (see Program.cs): referral codes.
using Common;

namespace YambServer;

static class ApiReferral
{
    public static void MapReferral(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        // F2, asked on the registration screen, before any sign-in.
        app.MapGet("api/referral/resolve", (string code) =>
            store.FindByRefCode(code) is { } a ? new ReferralResolveResponse { Ok = true, InviterNick = a.Player.NickName } : new ReferralResolveResponse());
    }
}
