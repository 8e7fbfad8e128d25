/*
 * Turns the server's reply to a report into a Rezultat value.
 */
using Common;
using System.Net;

namespace Businnes.Service
{
    //Prijava se šalje serveru na api/reports — on čuva prijave.
    public static class ReportService
    {
        /// <summary>
        /// The integer values are sent as targetType, so changing them changes what the server
        /// receives.
        /// </summary>
        public enum Meta { Klub = 1, Igrac = 2, Poruka = 3 }

        public enum Rezultat { Poslano, VecPrijavljeno, PrekoracenDnevniLimit, Greska }

        class ReportResponseDto
        {
            public bool Ok { get; set; }
            public bool Duplikat { get; set; }
            public bool Sakriveno { get; set; }
        }

        public static async Task<Rezultat> Prijavi(Meta meta, int targetId, int razlog, string komentar)
        {
            try
            {
                var reporterId = GlobalCache.Instance.LoggedUser?.PlayerId ?? 0;
                var response = await Api.PostJson(
                    "api/reports",
                    new
                    {
                        reporterId = reporterId,
                        targetType = (int)meta,
                        targetId = targetId,
                        reasonTyp = razlog,
                        comment = komentar
                    });

                // HTTP 429 means the daily limit is used up, and it is checked before the general
                // success test.
                if (response.StatusCode == HttpStatusCode.TooManyRequests)
                    return Rezultat.PrekoracenDnevniLimit;
                if (!response.IsSuccessStatusCode)
                    return Rezultat.Greska;

                var dto = await Api.ReadJson<ReportResponseDto>(response);
                // A body with no Duplikat flag, or no body at all, counts as Poslano.
                return dto != null && dto.Duplikat ? Rezultat.VecPrijavljeno : Rezultat.Poslano;
            }
            catch (Exception e)
            {
                // Any exception, including a network failure, is logged and returned as Greska.
                Dnevnik.Greska(e);
                return Rezultat.Greska;
            }
        }
    }
}
