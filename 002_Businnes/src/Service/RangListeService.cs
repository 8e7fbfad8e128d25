/*
 * Requests ranking lists from the server. It passes the filters and the logged-in player's id, or
 * 0 without one, in the query string. The response types below are filled by JSON deserialization.
 */
using Common;
using Businnes.HubService;

namespace Businnes.Service
{
    public static class RangListeService
    {
        public static async Task<RangListaResponse?> GetRangListe(string brojIgraca, int kombinacija, string period, string scope = "svi")
        {
            int playerId = GlobalCache.Instance.LoggedUser?.PlayerId ?? 0;
            return await Api.GetJson<RangListaResponse>(
                $"api/rangliste?brojIgraca={brojIgraca}&kombinacija={kombinacija}&period={period}&playerId={playerId}&scope={scope}");
        }
    }

    /// <summary>
    /// Two ranking lists, each with an optional entry for the current player and a matching list of
    /// reward values.
    /// </summary>
    public class RangListaResponse
    {
        public string Period { get; set; } = null!;
        public List<RangRedDto> Najbolji { get; set; } = new();
        public List<RangRedDto> TopN { get; set; } = new();
        public RangRedDto? MojNajbolji { get; set; }
        public RangRedDto? MojTopN { get; set; }
        public List<int> NagradaNajbolji { get; set; } = new();
        public List<int> NagradaTopN { get; set; } = new();
    }

    public class RangRedDto
    {
        public int Rang { get; set; }
        public string Igrac { get; set; } = null!;
        /// <summary>
        /// Defaults apply when the server omits these fields.
        /// </summary>
        public string AvatarRef { get; set; } = "1";
        public string Country { get; set; } = "yamb";
        public int PlayerId1 { get; set; }
        public int PlayerId2 { get; set; }
        public int Rezultat { get; set; }
        public DateTime? Datum { get; set; }
        public int GameId { get; set; }
        public bool JeKlub { get; set; }
        public int AvatarKind { get; set; }
        public int AvatarFrame { get; set; }
    }

    /// <summary>
    /// Reward values for one combination of period, player count, combination number and metric.
    /// </summary>
    public class RangNagradaInfo
    {
        public string Period { get; set; } = null!;
        public string BrojIgraca { get; set; } = null!;
        public int Kombinacija { get; set; }
        public string Metrika { get; set; } = null!;
        public List<int> Nagrada { get; set; } = new();
    }
}
