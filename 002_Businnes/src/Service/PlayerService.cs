/*
 * Acts as the client-side gateway for the signed-in player. It signs in by nick and password or by
 * a stored token, loads session data, and wraps many HTTP endpoints: tokens, promos, avatars,
 * skins, frames, invites, favorites, registration and password. Most wrappers read the player id
 * from GlobalCache.Instance.LoggedUser, so Login or PrijavaTokenom has to set it before AfterLogin
 * and the other calls run. Most wrappers catch exceptions, log them through Dnevnik.Greska and
 * return a neutral value such as false, null, 0, an empty list or "greska". Player lookup is
 * shared through three concurrent dictionaries: fetched players are cached, in-flight background
 * fetches are flagged, and placeholder Player objects handed out on a miss are filled in place
 * once the real data arrives.
 */
using Businnes.HubService;
using Common;
using Common.Exceptions;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http.Json;

namespace Businnes.Service
{
    public static class PlayerService
    {
        /// <summary>
        /// Cache of players by id, filled by GetPlayerAsync, DovuciIgracaUPozadini and IzMete. Only
        /// non-null players are stored, and GetPlayer, GetPlayerAsync and KesiraniIgrac read from
        /// it.
        /// </summary>
        private static readonly ConcurrentDictionary<int, Player> igraciKes = new ConcurrentDictionary<int, Player>();

        /// <summary>
        /// Holds one entry for each player id whose background fetch is running. TryAdd in
        /// DovuciIgracaUPozadini uses it to start at most one fetch per id at a time, and the
        /// finally block removes the entry.
        /// </summary>
        private static readonly ConcurrentDictionary<int, bool> uToku = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// For each player id, lists the placeholder Player objects handed out before real data
        /// existed. Each list is locked on itself while it is changed or walked, because
        /// NapraviPrazan and PopuniPrazne can run on different threads.
        /// </summary>
        private static readonly ConcurrentDictionary<int, List<Player>> prazniIzdati = new ConcurrentDictionary<int, List<Player>>();

        /// <summary>
        /// Connects the hub and raises LoginIsStarted before any HTTP call, then posts the
        /// credentials. Every failure ends in an exception, and the method only ever returns true.
        /// The localized message is used when Lokalizacija finds the key, otherwise the inline
        /// fallback text.
        /// </summary>
        public static async Task<bool> Login(string nick, string pass)
        { 
            await HubCache.Connect();
            GlobalCache.Instance.InternalgRefresh(InternalEventTyp.LoginIsStarted);
            HttpResponseMessage odgovor;
            try
            {
                // A transport failure is logged and replaced by a "no connection" ExceptionJamb.
                // The original exception is not passed on as an inner exception.
                odgovor = await Api.PostJson("api/auth/login", new { Nick = nick, Pass = pass });
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                throw new ExceptionJamb(Lokalizacija.GetString("MsgNemaVeze") ?? "Nema veze sa serverom. Pokušaj ponovo.");
            }
            // 403 is checked first and gets its own exception type carrying the nick, which
            // ResendVerification takes. The generic non-success branch below would otherwise
            // swallow it.
            if (odgovor.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                throw new EmailNijeVerifikovanException(nick);
            }
            if (odgovor.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                throw new ExceptionJamb(Lokalizacija.GetString("MsgVecPrijavljen") ?? "Ovaj nalog je već prijavljen na drugom uređaju.");
            }
            if (odgovor.StatusCode == System.Net.HttpStatusCode.Locked)
            {
                throw new ExceptionJamb(Lokalizacija.GetString("MsgNalogBanovan") ?? "Nalog je trajno blokiran.");
            }
            // The integer compare catches every 5xx, for example 502 or 503. It comes before the
            // 401 check and the generic check, so those never see a server error.
            if ((int)odgovor.StatusCode >= 500)
            {
                throw new ExceptionJamb(Lokalizacija.GetString("MsgServerNeRadi") ?? "Server trenutno ne radi. Pokušaj kasnije.");
            }
            if (odgovor.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                throw new ExceptionJamb(Lokalizacija.GetString("MsgPogresniPodaci") ?? "Korisničko ime ili šifra su pogrešni. Pokušaj ponovo.");
            }
            if (!odgovor.IsSuccessStatusCode)
            {
                throw new ExceptionJamb(Lokalizacija.GetString("MsgLoginNeuspjesan") ?? "Prijava nije uspjela. Pokušaj ponovo.");
            }
            // The token is taken from the response before HubLogin, which receives Api.Token.
            // LoggedUser is set from the same response body.
            Api.PokupiTokenIzOdgovora(odgovor);
            GlobalCache.Instance.LoggedUser = await Api.ReadJson<Player>(odgovor);
            await HubCache.HubLogin(Api.Token);
            // These three events are raised in the same order after a token login, so listeners
            // see one sequence whichever way the session started.
            GlobalCache.Instance.InternalgRefresh(InternalEventTyp.OnConected);
            GlobalCache.Instance.InternalgRefresh(InternalEventTyp.LoginPlayerIsSeted);
            GlobalCache.Instance.InternalgRefresh(InternalEventTyp.ServerSignalRHub);
            return true;
        }

        /// <summary>
        /// Resumes a session with a stored token. A null or blank token returns false without
        /// connecting. The token is installed on Api before the session request, and every failure
        /// path resets it to null, so later requests do not carry a rejected token. Conflict and
        /// Locked throw, and any other non-success, such as 401 or 500, just returns false. Unlike
        /// Login, there are no special branches for 403 or 5xx.
        /// </summary>
        public static async Task<bool> PrijavaTokenom(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return false;
            }
            await HubCache.Connect();
            GlobalCache.Instance.InternalgRefresh(InternalEventTyp.LoginIsStarted);
            Api.PostaviToken(token);
            HttpResponseMessage odgovor;
            try
            {
                odgovor = await Api.GetResponse("api/auth/session");
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                Api.PostaviToken(null);
                throw new ExceptionJamb(Lokalizacija.GetString("MsgNemaVeze") ?? "Nema veze sa serverom. Pokušaj ponovo.");
            }
            if (odgovor.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                Api.PostaviToken(null);
                throw new ExceptionJamb(Lokalizacija.GetString("MsgVecPrijavljen") ?? "Ovaj nalog je već prijavljen na drugom uređaju.");
            }
            if (odgovor.StatusCode == System.Net.HttpStatusCode.Locked)
            {
                Api.PostaviToken(null);
                throw new ExceptionJamb(Lokalizacija.GetString("MsgNalogBanovan") ?? "Nalog je trajno blokiran.");
            }
            if (!odgovor.IsSuccessStatusCode)
            {
                Api.PostaviToken(null);
                return false;
            }
            GlobalCache.Instance.LoggedUser = await Api.ReadJson<Player>(odgovor);
            await HubCache.HubLogin(Api.Token);
            GlobalCache.Instance.InternalgRefresh(InternalEventTyp.OnConected);
            GlobalCache.Instance.InternalgRefresh(InternalEventTyp.LoginPlayerIsSeted);
            GlobalCache.Instance.InternalgRefresh(InternalEventTyp.ServerSignalRHub);
            return true;
        }

        /// <summary>
        /// Needs both a hub connection and a LoggedUser, otherwise it returns false before loading
        /// anything. The steps run one after another in this order. LoadServerConfig, LoadFavorites
        /// and LoadFrameDebljine catch their own errors. UpdateAllOnlinePlayers and GetMyData have
        /// no catch, so an exception there stops the sequence and LoginIsEnded is not raised.
        /// </summary>
        public static async Task<bool> AfterLogin()
        {
            if (HubCache.connection == null || GlobalCache.Instance.LoggedUser == null)
            {
                return false;
            }
            await LoadServerConfig();
            await GameHub.ObnoviPretplate();
            await UpdateAllOnlinePlayers();
            await GetMyData();
            await GameService.GetGames();
            await LoadFavorites();
            await ClubService.UcitajTagove();
            await ClubService.UcitajMojeKlubove();
            await LoadFrameDebljine();
            await SettingService.UcitajSva();
            SettingService.SetPlayerSettings();
            GlobalCache.Instance.InternalgRefresh(InternalEventTyp.LoginIsEnded);
            return true;
        }

        /// <summary>
        /// Applies the server config to GlobalCache group by group. A group is copied only when its
        /// values pass their check; otherwise GlobalCache keeps whatever it held. Any exception,
        /// including a failed request, is logged, and the values already applied stay in place.
        /// </summary>
        private static async Task LoadServerConfig()
        {
            try
            {
                ServerConfigDto konfig = await Api.GetJson<ServerConfigDto>("api/config");
                if (konfig != null && konfig.MoveUndoSeconds > 0)
                {
                    GlobalCache.Instance.MoveUndoSeconds = konfig.MoveUndoSeconds;
                }
                // Min/max pairs are taken together or not at all. For example, KotrljanjeMs 300
                // with KotrljanjeMaxMs 200 is rejected and both cache values stay unchanged; 300
                // with 300 is accepted. The same rule holds for the move-time and deadline pairs
                // below.
                if (konfig != null && konfig.KotrljanjeMs > 0 && konfig.KotrljanjeMaxMs >= konfig.KotrljanjeMs)
                {
                    GlobalCache.Instance.KotrljanjeMs = konfig.KotrljanjeMs;
                    GlobalCache.Instance.KotrljanjeMaxMs = konfig.KotrljanjeMaxMs;
                }
                if (konfig != null && konfig.MoveTimeMinSeconds > 0 && konfig.MoveTimeMaxSeconds >= konfig.MoveTimeMinSeconds)
                {
                    GlobalCache.Instance.MoveTimeMinSeconds = konfig.MoveTimeMinSeconds;
                    GlobalCache.Instance.MoveTimeMaxSeconds = konfig.MoveTimeMaxSeconds;
                }
                if (konfig != null && konfig.RokZavrsetkaMinSati > 0 && konfig.RokZavrsetkaMaxSati >= konfig.RokZavrsetkaMinSati)
                {
                    GlobalCache.Instance.RokZavrsetkaMinSati = konfig.RokZavrsetkaMinSati;
                    GlobalCache.Instance.RokZavrsetkaMaxSati = konfig.RokZavrsetkaMaxSati;
                }
                // The whole ranking group depends on RangTopNPartija being positive.
                // RangTopXIgraca falls back to 50 when it is 0 or negative. The two flags are ints
                // where only 1 means true, so 2 gives false. Missing RangNagrade becomes an empty
                // list.
                if (konfig != null && konfig.RangTopNPartija > 0)
                {
                    GlobalCache.Instance.RangTopNPartija = konfig.RangTopNPartija;
                    GlobalCache.Instance.RangTopXIgraca = (konfig.RangTopXIgraca > 0) ? konfig.RangTopXIgraca : 50;
                    GlobalCache.Instance.RangPrikaziMjesec = konfig.RangPrikaziMjesec == 1;
                    GlobalCache.Instance.RangPrikaziSedmicu = konfig.RangPrikaziSedmicu == 1;
                    GlobalCache.Instance.RangNagrade = konfig.RangNagrade ?? new List<RangNagradaInfo>();
                }
                if (konfig != null)
                {
                    // This is set whenever a config object arrived; a null key becomes an empty
                    // string instead of keeping the previous value.
                    GlobalCache.Instance.TurnstileSiteKey = konfig.TurnstileSiteKey ?? "";
                }
                if (!string.IsNullOrWhiteSpace(konfig?.NaslovnaUrl))
                {
                    // TrimEnd removes every trailing slash, so a value ending in "//" loses both.
                    // A null, empty or whitespace value leaves the old NaslovnaUrl untouched.
                    GlobalCache.Instance.NaslovnaUrl = konfig.NaslovnaUrl.TrimEnd('/');
                }
                if (konfig?.Klubovi != null)
                {
                    GlobalCache.Instance.Klubovi = konfig.Klubovi;
                }
                if (konfig?.TokenPaketi != null)
                {
                    // Prices arrive as integer cents and are turned into doubles by dividing by
                    // 100.0, so Centi 499 becomes 4.99. Dividing by the integer 100 would give 4.
                    TokenManager.PostaviCjenovnik(konfig.TokenPaketi.Select((TokenPaketInfo p) => new CijenaTokena(p.Tokena, (double)p.Centi / 100.0, p.Ikona)).ToList());
                }
                if (konfig?.PremiumPaketi != null)
                {
                    TokenManager.PostaviPremiumPakete(konfig.PremiumPaketi.Select((PremiumPaketInfo p) => new PramionPaket(p.Dana, p.Tokena)).ToList());
                    // Package availability depends on the current player, so it is only computed
                    // when someone is logged in.
                    if (GlobalCache.Instance.LoggedUser != null)
                    {
                        TokenManager.PodesiDostupnostPaketa(GlobalCache.Instance.LoggedUser);
                    }
                }
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
            }
        }

        /// <summary>Provjera bot-sigurnosti u partiji; true = prošao, false = odbijeno ili greška.</summary>
        public static async Task<bool> VerifyBotCheck(int gameId, string token)
        {
            try
            {
                // LoggedUser is dereferenced inside the try. Without a logged-in player, the
                // resulting exception is logged and the method returns false like any other
                // failure.
                HttpResponseMessage odgovor = await Api.PostJson("api/antibot/verify", new
                {
                    playerId = GlobalCache.Instance.LoggedUser.PlayerId,
                    gameId = gameId,
                    token = token,
                });
                if (!odgovor.IsSuccessStatusCode)
                {
                    return false;
                }
                BotVerifyDto? dto = await Api.ReadJson<BotVerifyDto>(odgovor);
                // A 2xx answer with no readable body counts as not passed.
                return dto != null && dto.Prosao;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return false;
            }
        }

        /// <summary>Šalje poruku prema administratoru.
        /// 0=ok, 1=prekoračen limit poruka, 2=greška.</summary>
        public static async Task<int> SendContactMessage(string text)
        {
            try
            {
                // Maps results to codes: 2xx gives 0, 429 gives 1, and any other status or an
                // exception gives 2. For example, a 500 answer returns 2, the same as a dropped
                // connection.
                HttpResponseMessage odgovor = await Api.PostJson("api/contact", new
                {
                    playerId = GlobalCache.Instance.LoggedUser.PlayerId,
                    text = text,
                });
                if (odgovor.IsSuccessStatusCode)
                {
                    return 0;
                }
                return odgovor.StatusCode == System.Net.HttpStatusCode.TooManyRequests ? 1 : 2;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return 2;
            }
        }

        /// <summary>Pokreće checkout za kupovinu tokena; vraća URL ili null.
        /// akcijaId: ako je ne-null, kupuje se na specijalnu ponudu.</summary>
        public static async Task<string?> KupiTokeneCheckout(int tokens, string? akcijaId = null)
        {
            try
            {
                // akcijaId is part of the payload even when null. The result is the Url from the
                // body, or null on non-success, on an exception, or when the body has no Url.
                HttpResponseMessage odgovor = await Api.PostJson("api/tokens/checkout", new
                {
                    playerId = GlobalCache.Instance.LoggedUser.PlayerId,
                    tokens = tokens,
                    akcijaId = akcijaId,
                });
                if (!odgovor.IsSuccessStatusCode)
                {
                    return null;
                }
                CheckoutDto? dto = await Api.ReadJson<CheckoutDto>(odgovor);
                return dto?.Url;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return null;
            }
        }

        /// <summary>Bonus tokeni koji čekaju na preuzimanje.</summary>
        public static async Task<int> GetPendingBonus()
        {
            // The explicit check returns 0 before any request. Because failures also return 0,
            // callers cannot tell "no bonus" from "request failed".
            if (GlobalCache.Instance.LoggedUser == null)
            {
                return 0;
            }
            try
            {
                return await Api.GetJson<int>("api/tokens/pending-bonus?playerId=" + GlobalCache.Instance.LoggedUser.PlayerId);
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return 0;
            }
        }

        /// <summary>
        /// Claims the waiting bonus and returns the amount from BonusDto.Iznos. A non-success
        /// status, an empty body, a missing login or an exception all give 0.
        /// </summary>
        public static async Task<int> ClaimPendingBonus()
        {
            try
            {
                HttpResponseMessage odgovor = await Api.PostJson("api/tokens/pending-bonus/claim", new
                {
                    playerId = GlobalCache.Instance.LoggedUser.PlayerId,
                });
                if (!odgovor.IsSuccessStatusCode)
                {
                    return 0;
                }
                BonusDto? dto = await Api.ReadJson<BonusDto>(odgovor);
                return dto?.Iznos ?? 0;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return 0;
            }
        }

        /// <summary>Grupe promo mailova kao CSV; "" ako nema ili kod greške.</summary>
        public static async Task<string> GetEmailGroups()
        {
            try
            {
                // A missing body or a null Groups value both become an empty string.
                EmailGroupsDto? dto = await Api.GetJson<EmailGroupsDto>($"api/players/{GlobalCache.Instance.LoggedUser.PlayerId}/email-groups");
                return dto?.Groups ?? "";
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return "";
            }
        }

        /// <summary>
        /// A null csv is sent as an empty string. The response is not inspected, so the caller gets
        /// no sign of success. Only exceptions are logged.
        /// </summary>
        public static async Task SetEmailGroups(string csv)
        {
            try
            {
                await Api.PostJson($"api/players/{GlobalCache.Instance.LoggedUser.PlayerId}/email-groups", new
                {
                    groups = csv ?? "",
                });
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
            }
        }

        /// <summary>Specijalne ponude za trenutnog igrača. [] ako nema ili greška.</summary>
        public static async Task<List<PromoAkcija>> GetPromoAkcije()
        {
            if (GlobalCache.Instance.LoggedUser == null)
            {
                return new List<PromoAkcija>();
            }
            try
            {
                // A null result from GetJson is turned into an empty list, so callers can iterate
                // without a null check.
                return await Api.GetJson<List<PromoAkcija>>("api/tokens/promo-akcije?playerId=" + GlobalCache.Instance.LoggedUser.PlayerId) ?? new List<PromoAkcija>();
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return new List<PromoAkcija>();
            }
        }

        /// <summary>Besplatni promo paketi koje trenutni igrač može da preuzme. [] ako nema ili greška.</summary>
        public static async Task<List<PromoPaket>> GetPromoPaketi()
        {
            if (GlobalCache.Instance.LoggedUser == null)
            {
                return new List<PromoPaket>();
            }
            try
            {
                // Uses the same empty-list convention as GetPromoAkcije: no login, a null body or
                // an exception all give a new empty list.
                return await Api.GetJson<List<PromoPaket>>("api/tokens/promo?playerId=" + GlobalCache.Instance.LoggedUser.PlayerId) ?? new List<PromoPaket>();
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return new List<PromoPaket>();
            }
        }

        /// <summary>Preuzima promo paket. true ako je server potvrdio.</summary>
        public static async Task<bool> ClaimPromo(string promoId)
        {
            try
            {
                // Only the Ok flag of ClaimPromoDto decides the result; a 2xx answer with Ok false
                // still returns false.
                HttpResponseMessage odgovor = await Api.PostJson("api/tokens/promo/claim", new
                {
                    playerId = GlobalCache.Instance.LoggedUser.PlayerId,
                    promoId = promoId,
                });
                if (!odgovor.IsSuccessStatusCode)
                {
                    return false;
                }
                ClaimPromoDto? dto = await Api.ReadJson<ClaimPromoDto>(odgovor);
                return dto != null && dto.Ok;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return false;
            }
        }

        /// <summary>Cijena i cooldown za promjenu nicka + trenutni saldo tokena. null ako greška ili nema prijavljenog igrača.</summary>
        public static async Task<NickInfoResult?> NickInfo()
        {
            if (GlobalCache.Instance.LoggedUser == null)
            {
                return null;
            }
            try
            {
                // Returns whatever GetJson yields; exceptions are logged and become null, the same
                // as the no-login case.
                return await Api.GetJson<NickInfoResult>($"api/players/{GlobalCache.Instance.LoggedUser.PlayerId}/nick-info");
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return null;
            }
        }

        /// <summary>Promjena nicka uz naplatu; vraća odgovor servera ili null kod greške.</summary>
        public static async Task<ChangeNickResult?> ChangeNick(string newNick)
        {
            try
            {
                // The body is read whatever the status code, so the server's Ok and Greska fields
                // decide the outcome for the caller. null comes only from an exception, including
                // a missing login.
                HttpResponseMessage odgovor = await Api.PostJson("api/players/change-nick", new
                {
                    playerId = GlobalCache.Instance.LoggedUser.PlayerId,
                    newNick = newNick,
                });
                return await Api.ReadJson<ChangeNickResult>(odgovor);
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return null;
            }
        }

        /// <summary>Trajno briše nalog.</summary>
        public static async Task<bool> DeleteAccount()
        {
            try
            {
                // Only reports the HTTP outcome. Nothing here clears the session or GlobalCache
                // after a deletion.
                HttpResponseMessage odgovor = await Api.PostJson("api/players/delete", new { playerId = GlobalCache.Instance.LoggedUser.PlayerId });
                return odgovor.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return false;
            }
        }

        /// <summary>Snima državu igrača na serveru.</summary>
        public static async Task<bool> SetCountry(string country)
        {
            try
            {
                // Returns true only for a 2xx answer; LoggedUser.Country is not updated here.
                HttpResponseMessage odgovor = await Api.PostJson("api/players/country", new
                {
                    playerId = GlobalCache.Instance.LoggedUser.PlayerId,
                    country = country,
                });
                return odgovor.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return false;
            }
        }

        /// <summary>Učitava podešavanja profila zasebnim pozivom; null kod greške.</summary>
        public static async Task<ProfilPodesavanjaResponse?> ProfilPodesavanja()
        {
            try
            {
                // Exceptions, including a missing LoggedUser, are logged and become null.
                return await Api.GetJson<ProfilPodesavanjaResponse>($"api/players/{GlobalCache.Instance.LoggedUser.PlayerId}/profil-podesavanja");
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return null;
            }
        }

        /// <summary>Snima opis; "" ako uspjelo, inače kod greške.</summary>
        public static async Task<string> PostaviOpis(string opis)
        {
            try
            {
                // Uses PutJsonRaw so the raw response can be handed to KodGreske, which turns it
                // into "" or an error code.
                HttpResponseMessage odgovor = await Api.PutJsonRaw($"api/players/{GlobalCache.Instance.LoggedUser.PlayerId}/opis", new { opis = opis });
                return await KodGreske(odgovor);
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return "greska";
            }
        }

        /// <summary>Snima istaknutu partiju; "" ako uspjelo, inače kod greške.</summary>
        public static async Task<string> PostaviIstaknutu(int gameId, string komentar)
        {
            try
            {
                // Sends the game id and comment in a single PUT and follows the same "" or
                // error-code convention as PostaviOpis.
                HttpResponseMessage odgovor = await Api.PutJsonRaw($"api/players/{GlobalCache.Instance.LoggedUser.PlayerId}/istaknuta", new { gameId = gameId, komentar = komentar });
                return await KodGreske(odgovor);
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return "greska";
            }
        }

        /// <summary>Uključuje ili isključuje javni profil igrača.</summary>
        public static async Task<bool> PostaviJavniProfil(bool javni)
        {
            try
            {
                // Returns only the HTTP success flag; no local profile field is changed.
                HttpResponseMessage odgovor = await Api.PutJsonRaw($"api/players/{GlobalCache.Instance.LoggedUser.PlayerId}/javni-profil", new { javni = javni });
                return odgovor.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return false;
            }
        }

        /// <summary>Kod greške iz tijela (Greska); "" ako je uspjeh.</summary>
        private static async Task<string> KodGreske(HttpResponseMessage odgovor)
        {
            if (odgovor.IsSuccessStatusCode)
            {
                return string.Empty;
            }
            try
            {
                using System.Text.Json.JsonDocument doc = System.Text.Json.JsonDocument.Parse(await odgovor.Content.ReadAsStringAsync());
                System.Text.Json.JsonElement greska;
                if (doc.RootElement.TryGetProperty("Greska", out greska))
                {
                    // GetString returns null when the JSON value is a literal null, so this path
                    // can hand null back to the caller.
                    return greska.GetString();
                }
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
            }
            return "greska";
        }

        /// <summary>Rezultat pretrage igrača po nicku.</summary>
        public class SearchPlayersResult
        {
            public List<Player> Players
            {
                get;
                set;
            } = new List<Player>();

            public bool TooMany
            {
                get;
                set;
            }
        }

        public static async Task<SearchPlayersResult?> SearchPlayers(string q)
        {
            try
            {
                // A null query is sent as empty. EscapeDataString encodes reserved characters, so
                // "a b&c" becomes "a%20b%26c" and cannot split the query string.
                return await Api.GetJson<SearchPlayersResult>("api/players/search?q=" + Uri.EscapeDataString(q ?? ""));
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return null;
            }
        }

        /// <summary>Rezultat poklona tokena: preostalo stanje pošiljaoca i da li mu fali tokena.</summary>
        public class GiftResult
        {
            /// <summary>
            /// These fields are set from the server's answer to a token gift.
            /// </summary>
            public bool Ok
            {
                get;
                set;
            }

            public int Preostalo
            {
                get;
                set;
            }

            public bool NemaDovoljno
            {
                get;
                set;
            }
        }

        public static async Task<GiftResult?> PokloniTokene(int toPlayerId, int amount)
        {
            try
            {
                // Any non-success status returns null, so NemaDovoljno is only seen when the
                // server answers 2xx and sets that flag in the body.
                HttpResponseMessage odgovor = await Api.PostJson("api/tokens/gift", new
                {
                    fromPlayerId = GlobalCache.Instance.LoggedUser.PlayerId,
                    toPlayerId = toPlayerId,
                    amount = amount,
                });
                if (!odgovor.IsSuccessStatusCode)
                {
                    return null;
                }
                return await Api.ReadJson<GiftResult>(odgovor);
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return null;
            }
        }

        /// <summary>Rezultat poklona Premium-a.</summary>
        public class GiftPremiumResult
        {
            public bool Ok
            {
                get;
                set;
            }

            public bool NemaDovoljno
            {
                get;
                set;
            }
        }

        public static async Task<GiftPremiumResult?> PokloniPremium(int toPlayerId)
        {
            try
            {
                // Like PokloniTokene: non-success or an exception gives null, and a 2xx body
                // carries Ok and NemaDovoljno.
                HttpResponseMessage odgovor = await Api.PostJson("api/tokens/gift-premium", new
                {
                    fromPlayerId = GlobalCache.Instance.LoggedUser.PlayerId,
                    toPlayerId = toPlayerId,
                });
                if (!odgovor.IsSuccessStatusCode)
                {
                    return null;
                }
                return await Api.ReadJson<GiftPremiumResult>(odgovor);
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return null;
            }
        }

        public static async Task<List<Player>> GetFavorites()
        {
            try
            {
                // Returns full Player objects; a null body or an exception gives an empty list.
                return await Api.GetJson<List<Player>>("api/favorites?playerId=" + GlobalCache.Instance.LoggedUser.PlayerId) ?? new List<Player>();
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return new List<Player>();
            }
        }

        /// <summary>Id-jevi svih mojih favorita.</summary>
        public static async Task<List<int>> GetFavoriteIds()
        {
            try
            {
                // Only the ids; LoadFavorites uses them to set IsFavorite on the players already
                // in the snapshot.
                return await Api.GetJson<List<int>>("api/favorites/ids?playerId=" + GlobalCache.Instance.LoggedUser.PlayerId) ?? new List<int>();
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return new List<int>();
            }
        }

        /// <summary>
        /// Neither AddFavorite nor RemoveFavorite catches exceptions, and neither touches
        /// GlobalCache.FavoriteIds or Favorites. The local lists change only when LoadFavorites
        /// runs again.
        /// </summary>
        public static async Task AddFavorite(int favoriteId)
        {
            await Api.PostJson("api/favorites/add", new { playerId = GlobalCache.Instance.LoggedUser.PlayerId, favoriteId = favoriteId });
        }

        public static async Task RemoveFavorite(int favoriteId)
        {
            await Api.PostJson("api/favorites/remove", new { playerId = GlobalCache.Instance.LoggedUser.PlayerId, favoriteId = favoriteId });
        }

        /// <summary>Učitava listu favorita sa server-a u GlobalCache.Favorites (signalizira promjenu preko InternalgRefresh).</summary>
        public static async Task LoadFavorites()
        {
            // A failed id fetch returns an empty list. That clears FavoriteIds and turns
            // IsFavorite off for every snapshot player.
            List<int> ids = await GetFavoriteIds();
            GlobalCache.Instance.FavoriteIds.Clear();
            foreach (var id in ids)
                GlobalCache.Instance.FavoriteIds.Add(id);
            // Flags are both set and cleared, so a player removed from favorites elsewhere loses
            // the mark here.
            foreach (Player p in GlobalCache.Instance.SnimakIgraca())
                p.IsFavorite = GlobalCache.Instance.FavoriteIds.Contains(p.PlayerId);
            List<Player> favoriti = await GetFavorites();
            foreach (Player p in favoriti)
                p.IsFavorite = true;
            // The Favorites collection is replaced and the event raised inside UiSync.NaUiNiti.
            // FavoriteIds and the IsFavorite flags above are changed on the calling thread.
            UiSync.NaUiNiti(delegate
            {
                GlobalCache.Instance.Favorites.Clear();
                foreach (Player item in favoriti)
                    GlobalCache.Instance.Favorites.Add(item);
                GlobalCache.Instance.InternalgRefresh(InternalEventTyp.OnFavoritesLoaded, favoriti);
            });
        }

        /// <summary>Ponuđeni preset-avatari.</summary>
        public static async Task<List<string>> GetPresetAvatars()
        {
            try
            {
                // Any failure gives an empty list, so an empty result does not show whether the
                // request worked.
                return await Api.GetJson<List<string>>("api/avatars/presets") ?? new List<string>();
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return new List<string>();
            }
        }

        public static async Task<List<string>> GetMyAvatars()
        {
            try
            {
                // Same convention as GetPresetAvatars, scoped to the logged-in player; a missing
                // login is caught and gives an empty list.
                return await Api.GetJson<List<string>>("api/avatars/mine?playerId=" + GlobalCache.Instance.LoggedUser.PlayerId) ?? new List<string>();
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return new List<string>();
            }
        }

        public enum UploadAvatarResult
        {
            Ok,
            NedovoljnoTokena,
            Greska,
        }

        /// <summary>Upload vlastitog avatara (slika). Vraća rezultat + AvatarRef na serveru (ili null kod greške).</summary>
        public static async Task<(UploadAvatarResult rezultat, string? avatarRef)> UploadAvatar(byte[] data, string fileName)
        {
            try
            {
                using (MultipartFormDataContent content = new MultipartFormDataContent())
                {
                    ByteArrayContent datoteka = new ByteArrayContent(data);
                    content.Add(datoteka, "file", fileName);
                    content.Add(new StringContent(GlobalCache.Instance.LoggedUser.PlayerId.ToString()), "playerId");
                    HttpResponseMessage odgovor = await GlobalCache.Instance.httpClient.PostAsync("api/avatars/upload", content);
                    // 402 is checked before the generic status test so the caller can tell "not
                    // enough tokens" from other failures.
                    if (odgovor.StatusCode == System.Net.HttpStatusCode.PaymentRequired)
                    {
                        return (UploadAvatarResult.NedovoljnoTokena, null);
                    }
                    if (!odgovor.IsSuccessStatusCode)
                    {
                        return (UploadAvatarResult.Greska, null);
                    }
                    UploadAvatarDto? dto = await Api.ReadJson<UploadAvatarDto>(odgovor);
                    // On success the AvatarRef can still be null if the body lacks it; the result
                    // code is Ok regardless.
                    return (UploadAvatarResult.Ok, dto?.AvatarRef);
                }
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return (UploadAvatarResult.Greska, null);
            }
        }

        /// <summary>Podaci o jednom skinu iz kataloga.</summary>
        public class SkinInfo
        {
            /// <summary>
            /// Tip holds the same category string that EquipSkin compares against.
            /// </summary>
            public string Id
            {
                get;
                set;
            }

            public string Naziv
            {
                get;
                set;
            }

            public string Tip
            {
                get;
                set;
            }

            public int Cijena
            {
                get;
                set;
            }

            public int Trajanje
            {
                get;
                set;
            }

            public bool Owned
            {
                get;
                set;
            }

            public DateTime? IsticeUtc
            {
                get;
                set;
            }

            public bool Aktivan
            {
                get;
                set;
            }
        }

        /// <summary>Lista skinova iz kataloga za dati tip (kockice / tabela / efekti).</summary>
        public static async Task<List<SkinInfo>> GetSkins(string tip)
        {
            try
            {
                // Sends tip and the player id as query values; any failure gives an empty list.
                return await Api.GetJson<List<SkinInfo>>($"api/skins?tip={tip}&playerId={GlobalCache.Instance.LoggedUser.PlayerId}") ?? new List<SkinInfo>();
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return new List<SkinInfo>();
            }
        }

        public static async Task<string?> GetSkinJson(string tip, string id)
        {
            try
            {
                // Fetches the skin's JSON file from a path relative to the client's base address.
                // GetStringAsync throws on a non-success status, so a missing file is logged and
                // returns null like a network error.
                return await GlobalCache.Instance.httpClient.GetStringAsync($"skins/{tip}/{id}.json");
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return null;
            }
        }

        /// <summary>
        /// Reuses BuyFrameResult: 402 maps to NedovoljnoTokena, other non-success statuses and
        /// exceptions map to Greska.
        /// </summary>
        public static async Task<BuyFrameResult> BuySkin(string tip, string id)
        {
            try
            {
                HttpResponseMessage odgovor = await Api.PostJson("api/skins/buy", new
                {
                    playerId = GlobalCache.Instance.LoggedUser.PlayerId,
                    tip = tip,
                    id = id,
                });
                if (odgovor.StatusCode == System.Net.HttpStatusCode.PaymentRequired)
                {
                    return BuyFrameResult.NedovoljnoTokena;
                }
                return odgovor.IsSuccessStatusCode ? BuyFrameResult.Ok : BuyFrameResult.Greska;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return BuyFrameResult.Greska;
            }
        }

        public static async Task<bool> EquipSkin(string tip, string id)
        {
            try
            {
                HttpResponseMessage odgovor = await Api.PostJson("api/skins/equip", new
                {
                    playerId = GlobalCache.Instance.LoggedUser.PlayerId,
                    tip = tip,
                    id = id,
                });
                if (!odgovor.IsSuccessStatusCode)
                {
                    return false;
                }
                // After the server accepts the choice, the id is mirrored onto the matching
                // LoggedUser field. An unrecognized tip still returns true but changes nothing
                // locally.
                Player p = GlobalCache.Instance.LoggedUser;
                if (tip == "kockice")
                {
                    p.SkinKockice = id;
                }
                else if (tip == "tabela")
                {
                    p.SkinTabela = id;
                }
                else if (tip == "efekti")
                {
                    p.SkinEfekti = id;
                }
                return true;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return false;
            }
        }

        public class FrameInfo
        {
            public string Id
            {
                get;
                set;
            }

            public string Tip
            {
                get;
                set;
            }

            public int Cijena
            {
                get;
                set;
            }

            public int Trajanje
            {
                get;
                set;
            }

            /// <summary>Debljina framea u stotinkama (145 = 1.45).</summary>
            public int Debljina
            {
                get;
                set;
            }

            /// <summary>true ako igrač posjeduje frame.</summary>
            public bool Owned
            {
                get;
                set;
            }

            /// <summary>
            /// Probably null for items with no expiry; the code here does not read it.
            /// </summary>
            public DateTime? IsticeUtc
            {
                get;
                set;
            }
        }

        public static async Task<List<FrameInfo>> GetFrames()
        {
            try
            {
                // A null body or an exception gives an empty list, which LoadFrameDebljine then
                // turns into an empty map.
                return await Api.GetJson<List<FrameInfo>>("api/avatars/frames?playerId=" + GlobalCache.Instance.LoggedUser.PlayerId) ?? new List<FrameInfo>();
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return new List<FrameInfo>();
            }
        }

        /// <summary>Učitava debljinu svakog frame-a u GlobalCache.FrameDebljina.</summary>
        public static async Task LoadFrameDebljine()
        {
            try
            {
                GlobalCache.Instance.FrameDebljina.Clear();
                List<FrameInfo> frames = await GetFrames();
                foreach (FrameInfo f in frames)
                {
                    if (int.TryParse(f.Id, out int id))
                    {
                        GlobalCache.Instance.FrameDebljina[id] = (double)f.Debljina / 100.0;
                    }
                }
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
            }
        }

        /// <summary>
        /// Shared by BuyFrame and BuySkin.
        /// </summary>
        public enum BuyFrameResult
        {
            Ok,
            NedovoljnoTokena,
            Greska,
        }

        public static async Task<BuyFrameResult> BuyFrame(string frameId)
        {
            try
            {
                HttpResponseMessage odgovor = await Api.PostJson("api/avatars/frames/buy", new
                {
                    playerId = GlobalCache.Instance.LoggedUser.PlayerId,
                    frameId = frameId
                });
                // Same status mapping as BuySkin: 402 gives NedovoljnoTokena, other 2xx gives Ok,
                // everything else gives Greska.
                if (odgovor.StatusCode == System.Net.HttpStatusCode.PaymentRequired)
                {
                    return BuyFrameResult.NedovoljnoTokena;
                }
                return odgovor.IsSuccessStatusCode ? BuyFrameResult.Ok : BuyFrameResult.Greska;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return BuyFrameResult.Greska;
            }
        }

        /// <summary>Postavlja u LoggedUser; vraća false ako server nije primio.</summary>
        public static async Task<bool> SaveAvatar(int kind, string avatarRef, int frame)
        {
            try
            {
                HttpResponseMessage odgovor = await Api.PostJson("api/avatars/save", new
                {
                    playerId = GlobalCache.Instance.LoggedUser.PlayerId,
                    kind = kind,
                    avatarRef = avatarRef,
                    frame = frame
                });
                // LoggedUser's avatar fields change only after a 2xx answer, so the local profile
                // does not run ahead of the server.
                if (!odgovor.IsSuccessStatusCode)
                {
                    return false;
                }
                GlobalCache.Instance.LoggedUser.AvatarKind = kind;
                GlobalCache.Instance.LoggedUser.AvatarRef = avatarRef;
                GlobalCache.Instance.LoggedUser.AvatarFrame = frame;
                return true;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return false;
            }
        }

        /// <summary>Rezultat poziva na igru: 0=Ok, 1=NemaWaitingPartije, 2=PartijaPuna,
        /// 3=VecImaPending, 4=VecOdbio, 5=VecUIgri, 6=PozvaniOffline.</summary>
        public enum InviteCode
        {
            Ok,
            NemaWaitingPartije,
            PartijaPuna,
            VecImaPending,
            VecOdbio,
            VecUIgri,
            PozvaniOffline
        }

        /// <summary>
        /// Holds the raw result code and the game id from the invite endpoint.
        /// </summary>
        private sealed class InviteResultDto
        {
            public int Code
            {
                get;
                set;
            }

            public int GameId
            {
                get;
                set;
            }
        }

        /// <summary>Poziv igraču na partiju; vraća kod rezultata i id partije.</summary>
        public static async Task<(InviteCode kod, int gameId)> InviteToGame(int inviteeId)
        {
            try
            {
                // Uses the typed PostJson overload, so the body arrives already deserialized.
                InviteResultDto? dto = await Api.PostJson<InviteResultDto>("api/invite", new
                {
                    inviterId = GlobalCache.Instance.LoggedUser.PlayerId,
                    inviteeId = inviteeId,
                });
                // A missing body and an exception both return NemaWaitingPartije with game id 0,
                // so that code also stands for "request failed".
                if (dto == null)
                {
                    return (InviteCode.NemaWaitingPartije, 0);
                }
                return ((InviteCode)dto.Code, dto.GameId);
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return (InviteCode.NemaWaitingPartije, 0);
            }
        }

        /// <summary>Prihvatanje/odbijanje primljenog poziva na igru.</summary>
        public static async Task RespondInvite(int inviterId, int gameId, bool accepted)
        {
            try
            {
                // The logged-in player is sent as the invitee. Nothing is returned and exceptions
                // are only logged.
                await Api.PostJson("api/invite/respond", new
                {
                    inviterId = inviterId,
                    inviteeId = GlobalCache.Instance.LoggedUser.PlayerId,
                    gameId = gameId,
                    accepted = accepted,
                });
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
            }
        }

        /// <summary>Sinhrona odjava: čisti cache pa odmah šalje InternalEvent (UI se vraća na Login).</summary>
        public static void LogoutNow()
        {
            Console.WriteLine("LogoutNow...");
            GlobalCache.Instance.OcistiPoslijeOdjave();
            GlobalCache.Instance.InternalgRefresh(InternalEventTyp.LogOffIsEnded);
        }

        /// <summary>
        /// async void, so callers cannot await it or catch its errors. LogoutNow runs before the
        /// first await, so the UI is back at login before the server hears of the logout. Without a
        /// LoggedUser, only local cleanup happens and the hub is left running.
        /// </summary>
        public static async void Logout()
        {
            if (GlobalCache.Instance.LoggedUser == null)
            {
                LogoutNow();
                return;
            }
            LogoutNow();
            try
            {
                // The token is reset only after this request, so the logout call still goes out
                // with the current token. A failure is logged and cleanup continues.
                await Api.PostJson("api/auth/logout", new { });
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
            }
            // The token is cleared before the hub is stopped; HubCache.Stop sits outside the try.
            Api.PostaviToken(null);
            await HubCache.Stop();
        }

        public static async Task UpdateAllOnlinePlayers()
        {
            // No catch here: an exception propagates to AfterLogin. The list is handed on to
            // AllPlayers listeners as returned, even if null.
            List<Player> lista = await Api.GetJson<List<Player>>("api/players/online?playerId=" + GlobalCache.Instance.LoggedUser.PlayerId);
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.AllPlayers, lista);
        }

        public static async Task GetMyData()
        {
            int id = GlobalCache.Instance.LoggedUser.PlayerId;
            // Email and personal results are written straight onto LoggedUser. Tokens and premium
            // expiry go out as refresh events, with PremiumTo converted to local time and left
            // null when absent.
            MyDataDto mydata = await Api.GetJson<MyDataDto>($"api/players/{id}/mydata");
            GlobalCache.Instance.LoggedUser.EMail = mydata.Email;
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.TokenNumberChanged, mydata.Tokens);
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.PramionToChanged, mydata.PremiumTo?.ToLocalTime());
            GlobalCache.Instance.LoggedUser.LicniRezultati = mydata.LicniRezultat;
        }

        /// <summary>Profil-statistika igrača iz ugla trenutnog igrača.</summary>
        public static async Task<PlayerStatsResponse?> GetStats(int playerId)
        {
            // Without a logged-in player the stats are requested with viewerId 0.
            int viewerId = GlobalCache.Instance.LoggedUser?.PlayerId ?? 0;
            return await Api.GetJson<PlayerStatsResponse>($"api/players/{playerId}/stats?viewerId={viewerId}");
        }

        /// <summary>Igrač iz snimka ili keša; inače privremeni igrač uz dovlačenje u pozadini.</summary>
        public static Player GetPlayer(int playerId)
        {
            Player uSnimku = GlobalCache.Instance.SnimakIgraca().FirstOrDefault((Player p) => p.PlayerId == playerId);
            if (uSnimku != null)
            {
                return uSnimku;
            }
            Player kesirani;
            if (igraciKes.TryGetValue(playerId, out kesirani))
            {
                return kesirani;
            }
            DovuciIgracaUPozadini(playerId);
            return NapraviPrazan(playerId);
        }

        /// <summary>
        /// Creates the placeholder with an empty nick and AvatarRef and registers it under its id,
        /// so PopuniPrazne can update this same object later.
        /// </summary>
        private static Player NapraviPrazan(int playerId)
        {
            Player prazan = new Player(playerId, "") { AvatarRef = "" };
            List<Player> cekajuci = prazniIzdati.GetOrAdd(playerId, (int _) => new List<Player>());
            lock (cekajuci)
            {
                cekajuci.Add(prazan);
            }
            return prazan;
        }

        /// <summary>
        /// TryRemove takes the whole list out before filling, so each batch of placeholders is
        /// filled once. Placeholders made afterwards go into a fresh list. Nine display fields are
        /// copied onto the existing objects, so anything already holding a placeholder sees the
        /// data. PlayerId and fields not listed here stay as they were.
        /// </summary>
        private static void PopuniPrazne(Player? sveze)
        {
            List<Player> cekajuci;
            if (sveze == null || !prazniIzdati.TryRemove(sveze.PlayerId, out cekajuci))
            {
                return;
            }
            lock (cekajuci)
            {
                foreach (Player prazan in cekajuci)
                {
                    prazan.NickName = sveze.NickName;
                    prazan.AvatarKind = sveze.AvatarKind;
                    prazan.AvatarRef = sveze.AvatarRef;
                    prazan.AvatarFrame = sveze.AvatarFrame;
                    prazan.Country = sveze.Country;
                    prazan.ClubId = sveze.ClubId;
                    prazan.SkinKockice = sveze.SkinKockice;
                    prazan.SkinTabela = sveze.SkinTabela;
                    prazan.SkinEfekti = sveze.SkinEfekti;
                }
            }
        }

        /// <summary>Igrač iz serverske mete; null ako je meta null.</summary>
        public static Player? IzMete(GameHasPlayer? meta)
        {
            if (meta == null)
            {
                return null;
            }
            Player? p = meta.NapraviIgraca();
            if (p == null)
            {
                return GetPlayerSafe(meta.PlayerId);
            }
            igraciKes[meta.PlayerId] = p;
            PopuniPrazne(p);
            Player uSnimku = GlobalCache.Instance.SnimakIgraca().FirstOrDefault((Player x) => x.PlayerId == meta.PlayerId);
            return uSnimku ?? p;
        }

        /// <summary>
        /// Reads only igraciKes: no snapshot lookup, no fetch and no placeholder.
        /// </summary>
        internal static Player? KesiraniIgrac(int playerId)
        {
            Player igrac;
            return igraciKes.TryGetValue(playerId, out igrac) ? igrac : null;
        }

        /// <summary>
        /// Same lookup order as GetPlayer, but a miss awaits the server instead of returning a
        /// placeholder. It bypasses uToku, so it can run alongside a background fetch for the same
        /// id. It raises no OnPlayerResolved event, and exceptions from GetJson propagate.
        /// </summary>
        public static async Task<Player?> GetPlayerAsync(int playerId)
        {
            Player vecUSnimku = GlobalCache.Instance.SnimakIgraca().FirstOrDefault((Player p) => p.PlayerId == playerId);
            if (vecUSnimku != null)
            {
                return vecUSnimku;
            }
            Player kesirani;
            if (igraciKes.TryGetValue(playerId, out kesirani))
            {
                return kesirani;
            }

            Player povucen = await Api.GetJson<Player>("api/players/" + playerId);
            if (povucen != null)
            {
                igraciKes[playerId] = povucen;
                PopuniPrazne(povucen);
            }
            return povucen;
        }

        /// <summary>
        /// Fire-and-forget fetch on the thread pool. A second call for an id already flagged in
        /// uToku returns without doing anything. OnPlayerResolved is raised from the worker thread,
        /// not through UiSync.
        /// </summary>
        private static void DovuciIgracaUPozadini(int playerId)
        {
            if (!uToku.TryAdd(playerId, true))
            {
                return;
            }
            Task.Run(async delegate
            {
                try
                {
                    Player povucen = await Api.GetJson<Player>("api/players/" + playerId);
                    if (povucen != null)
                    {
                        igraciKes[playerId] = povucen;
                        PopuniPrazne(povucen);
                        GlobalCache.Instance.InternalgRefresh(InternalEventTyp.OnPlayerResolved, povucen);
                    }
                }
                catch (Exception ex)
                {
                    Dnevnik.Greska(ex);
                }
                finally
                {
                    bool _;
                    uToku.TryRemove(playerId, out _);
                }
            });
        }

        /// <summary>Sinhroni lookup; promašaj → privremeni igrač koji se popunjava u pozadini.</summary>
        public static Player GetPlayerSafe(int playerId)
        {
            try
            {
                Player igrac = GetPlayer(playerId);
                if (igrac != null)
                {
                    return igrac;
                }
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
            }
            return NapraviPrazan(playerId);
        }

        /// <summary>Async verzija; kod greške ili promašaja vraća privremenog igrača.</summary>
        public static async Task<Player> GetPlayerSafeAsync(int playerId)
        {
            try
            {
                Player povucen = await GetPlayerAsync(playerId);
                if (povucen != null)
                {
                    return povucen;
                }
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
            }
            return NapraviPrazan(playerId);
        }

        /// <summary>Registracija igrača; vraća "ok", "ok-bezmejla" ili kod greške.</summary>
        public static async Task<string> SavePlayer(Player player, string pass, string? kod = null, string? lang = null)
        {
            try
            {
                HttpResponseMessage response = await Api.PostJson("api/auth/register", new { NickName = player.NickName, EMail = player.EMail, Pasword = pass, Kod = kod, Jezik = lang });
                RegisterResultDto? rezultat = await Api.ReadJson<RegisterResultDto>(response);
                if (response.IsSuccessStatusCode && rezultat != null && rezultat.Ok)
                {
                    return rezultat.MejlPoslan ? "ok" : "ok-bezmejla";
                }
                return rezultat?.Greska ?? "greska";
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return "greska";
            }
        }

        public static async Task ResendVerification(string nick)
        {
            try
            {
                // Failures are only logged; the caller gets no result.
                await Api.PostJson("api/auth/resend-verification", new { nick = nick });
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
            }
        }

        /// <summary>
        /// Neither this nor SavePass catches exceptions; the bool comes straight from the typed
        /// response.
        /// </summary>
        public static async Task<bool> IsThatMyPass(string pass)
        {
            return await Api.PostJson<bool>("api/auth/check-pass", new
            {
                playerId = GlobalCache.Instance.LoggedUser.PlayerId,
                pass = pass
            });
        }

        public static async Task<bool> SavePass(string pass)
        {
            return await Api.PutJson<bool>($"api/players/{GlobalCache.Instance.LoggedUser.PlayerId}/password", new { pass = pass });
        }

        public static async Task<bool> SaveEmail(string newEmail)
        {
            // A null response returns false with no message set. On failure, 409 stores the "email
            // taken" text in ErrorMessagegge and any other status the "email not valid" text; the
            // caller reads that field after getting false.
            HttpResponseMessage odgovor = await Api.PutJsonRaw($"api/players/{GlobalCache.Instance.LoggedUser.PlayerId}/email", new { email = newEmail });
            if (odgovor == null)
                return false;
            if (odgovor.IsSuccessStatusCode)
                return true;
            GlobalCache.Instance.ErrorMessagegge = odgovor.StatusCode == System.Net.HttpStatusCode.Conflict
                ? Lokalizacija.GetString("MsgEmailZauzet") : Lokalizacija.GetString("EmailNijeKorektan");
            return false;
        }

        /// <summary>Provjera na serveru da li podaci za reset šifre postoje.</summary>
        public static async Task<bool> IsResetDataCorrect(string loginOrEmail)
        {
            // The login-or-email value is escaped into the query. This method and the three below
            // have no catch, so request errors reach the caller.
            return await Api.GetJson<bool>("api/auth/reset-data-correct?loginOrEmail=" + Uri.EscapeDataString(loginOrEmail));
        }

        public static async Task<bool> IsHaveEmail(string nickName)
        {
            // Returns the server's yes/no for the given nick; the nick is escaped into the query.
            return await Api.GetJson<bool>("api/auth/has-email?nick=" + Uri.EscapeDataString(nickName));
        }

        public static async Task<bool> PasswordReset(string loginOrEmail)
        {
            // Posts the login or email and returns the server's boolean; exceptions are not
            // caught.
            return await Api.PostJson<bool>("api/auth/password-reset", new { loginOrEmail = loginOrEmail });
        }

        public static async Task<bool> NickImeVecPostoji(string nick)
        {
            // Escapes the nick into the query and returns the server's answer unchanged.
            return await Api.GetJson<bool>("api/auth/nick-exists?nick=" + Uri.EscapeDataString(nick));
        }

        /// <summary>Da li igrač smije da startuje novi meč protiv bota. Greška → false.</summary>
        public static async Task<bool> BotDozvoljen(int playerId)
        {
            try
            {
                return await Api.GetJson<bool>($"api/players/{playerId}/bot-dozvoljen");
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return false;
            }
        }

        /// <summary>
        /// Uses the logged-in player's id and hands off to the two-argument overload without
        /// waiting for it.
        /// </summary>
        public static void BayTokens(int tokens)
        {
            BayTokens(GlobalCache.Instance.LoggedUser.PlayerId, tokens);
        }

        /// <summary>
        /// async void: the purchase request runs detached, its response is ignored and callers
        /// cannot observe failures.
        /// </summary>
        public static async void BayTokens(int playerId, int tokens)
        {
            await Api.PostJson("api/tokens/buy", new
            {
                playerId = playerId,
                tokens = tokens
            });
        }

        /// <summary>Dodaje/produžuje Premium za odabrani paket.</summary>
        public static async Task<bool> AddPremiumEntry(PramionPaket premiumPaket)
        {
            // Sends the package's day count and token price. A null response or any non-success
            // status returns false, and exceptions propagate.
            HttpResponseMessage response = await Api.PostJson("api/tokens/premium", new
            {
                playerId = GlobalCache.Instance.LoggedUser.PlayerId,
                days = premiumPaket.brojDana,
                tokens = premiumPaket.kostaTokena,
            });
            return response != null && response.IsSuccessStatusCode;
        }

        /// <summary>An empty field passes: a player may register with no e-mail (the server answers ok-bezmejla).</summary>
        public static bool EmailIsCorerct(string email)
        {
            if (string.IsNullOrEmpty(email)) return true;
            return System.Net.Mail.MailAddress.TryCreate(email, out var adresa) && adresa.Address == email;
        }

        /// <summary>
        /// Property names match the keys of the api/config JSON. LoadServerConfig checks most
        /// values before copying them into GlobalCache.
        /// </summary>
        private class ServerConfigDto
        {
            public int MoveUndoSeconds
            {
                get;
                set;
            }

            public int KotrljanjeMs
            {
                get;
                set;
            }

            public int KotrljanjeMaxMs
            {
                get;
                set;
            }

            public int OpponentReturnTimeoutSeconds
            {
                get;
                set;
            }

            public int MoveTimeMinSeconds
            {
                get;
                set;
            }

            public int MoveTimeMaxSeconds
            {
                get;
                set;
            }

            public int RokZavrsetkaMinSati
            {
                get;
                set;
            }

            public int RokZavrsetkaMaxSati
            {
                get;
                set;
            }

            public int RangTopNPartija
            {
                get;
                set;
            }

            public int RangTopXIgraca
            {
                get;
                set;
            }

            /// <summary>
            /// An int flag rather than a bool; LoadServerConfig treats only 1 as true, and the same
            /// holds for RangPrikaziSedmicu.
            /// </summary>
            public int RangPrikaziMjesec
            {
                get;
                set;
            }

            public int RangPrikaziSedmicu
            {
                get;
                set;
            }

            public List<RangNagradaInfo> RangNagrade
            {
                get;
                set;
            }

            public string TurnstileSiteKey
            {
                get;
                set;
            }

            public KluboviInfo Klubovi
            {
                get;
                set;
            }

            public List<TokenPaketInfo> TokenPaketi
            {
                get;
                set;
            }

            public List<PremiumPaketInfo> PremiumPaketi
            {
                get;
                set;
            }

            public string NaslovnaUrl
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Only Prosao is read, and a missing body counts as not passed.
        /// </summary>
        private class BotVerifyDto
        {
            public bool Prosao
            {
                get;
                set;
            }
        }

        private class BonusDto
        {
            public int Iznos
            {
                get;
                set;
            }
        }

        private class EmailGroupsDto
        {
            public string Groups
            {
                get;
                set;
            }
        }

        private class CheckoutDto
        {
            public string Url
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Only Ok is read by ClaimPromo.
        /// </summary>
        private class ClaimPromoDto
        {
            public bool Ok
            {
                get;
                set;
            }

            public int Tokens
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Returned to callers of NickInfo as the server sent it.
        /// </summary>
        public class NickInfoResult
        {
            public int CijenaSljedece
            {
                get;
                set;
            }

            public int CooldownSekundi
            {
                get;
                set;
            }

            public int Tokens
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Returned whole from ChangeNick, whatever the HTTP status; Ok and Greska carry the
        /// outcome.
        /// </summary>
        public class ChangeNickResult
        {
            public bool Ok
            {
                get;
                set;
            }

            public string Greska
            {
                get;
                set;
            }

            public int Tokens
            {
                get;
                set;
            }

            public int CijenaSljedece
            {
                get;
                set;
            }

            public int CooldownSekundi
            {
                get;
                set;
            }
        }

        private class UploadAvatarDto
        {
            public string AvatarRef
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Read by SavePlayer: Ok and MejlPoslan pick the success string, and Greska supplies the
        /// error code.
        /// </summary>
        private class RegisterResultDto
        {
            public bool Ok
            {
                get;
                set;
            }

            public bool MejlPoslan
            {
                get;
                set;
            }

            public string Greska
            {
                get;
                set;
            }
        }
    }
}
