/*
 * Reads the player's referral data, resolves a code and selects a scheme through the server API,
 * sending player id 0 when no one is logged in.
 */
using Common;
using Businnes.HubService;
using System.Net.Http.Json;

namespace Businnes.Service
{
    public static class ReferralService
    {
        public static async Task<ReferralResponse?> GetReferral()
        {
            int playerId = GlobalCache.Instance.LoggedUser?.PlayerId ?? 0;
            return await Api.GetJson<ReferralResponse>($"api/referral?playerId={playerId}");
        }

        public static async Task<ReferralResolveResponse?> ResolveKod(string kod)
            => await Api.GetJson<ReferralResolveResponse>($"api/referral/resolve?code={Uri.EscapeDataString(kod ?? "")}");

        public static async Task<bool> IzaberiShemu(int referralId, string shema)
        {
            int playerId = GlobalCache.Instance.LoggedUser?.PlayerId ?? 0;
            var r = await Api.PostJson($"api/referral/{referralId}/scheme", new { playerId, shema });
            // Only the HTTP status is checked; the response body is not read.
            return r.IsSuccessStatusCode;
        }
    }
}
