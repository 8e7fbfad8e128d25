/*
 * Calls the server's quest endpoints for the logged-in player, sending player id 0 when no one is
 * logged in. GetQuests stores a non-null result in GlobalCache.Instance.Zadaci, and a null result
 * leaves the earlier value unchanged. Claim returns the server's Iznos, or 0 when the response is
 * empty.
 */
using Common;
using Businnes.HubService;
using System.Net.Http;

namespace Businnes.Service
{
    public static class QuestService
    {
        public static async Task<QuestsResponse?> GetQuests()
        {
            int playerId = GlobalCache.Instance.LoggedUser?.PlayerId ?? 0;
            var result = await Api.GetJson<QuestsResponse>($"api/quests?playerId={playerId}");
            if (result != null) GlobalCache.Instance.Zadaci = result;
            return result;
        }

        public static async Task<int> Claim(string questId)
        {
            int playerId = GlobalCache.Instance.LoggedUser?.PlayerId ?? 0;
            var result = await Api.PostJson<ClaimResult>("api/quests/claim", new { playerId, questId });
            return result?.Iznos ?? 0;
        }

        public static Task<ClubQuestProgress?> GetClubProgress(int clubId)
            => Api.GetJson<ClubQuestProgress>($"api/clubs/{clubId}/quest-progress");

        // Posebna klasa (ne anonymous type) jer Desktop deserijališe odgovor.
        class ClaimResult { public int Iznos { get; set; } }
    }
}
