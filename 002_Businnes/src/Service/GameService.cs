/*
 * Acts as the client-side game layer: it sends game actions to a REST API (and a few live ones to
 * GameHub) and keeps GlobalCache's game list in step with the server. GetGames is the central
 * pass. It drops cached games the server no longer returns, updates known games in place, builds
 * new ones with owner, opponent tickets and the logged user's ticket, replays moves for
 * in-progress games, and puts each new game into the cache. MyGame is only filled while it is
 * empty, so the first matching in-progress game wins. The logged user's LocalStatus comes from
 * game metadata, and an in-progress game takes priority within a pass through an AsyncLocal flag.
 * Snapshot, spectate and replay calls zero the move counters and rebuild them from the move
 * history, and most calls require GlobalCache.Instance.LoggedUser to be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Businnes.HubService;
using Businnes.Sto;
using Common;

namespace Businnes.Service
{
    /// <summary>
    /// All members are static and share state only through GlobalCache, StoStanje, the AsyncLocal
    /// status flag and the three properties that DohvatiTekuceBacanje fills.
    /// </summary>
    public class GameService
    {
        /// <summary>
        /// Each GetGames pass has its own copy of this flag, which follows the pass across the
        /// threads its awaits resume on. GetGames clears it at the start of a pass, and
        /// PostaviMojStatus sets it once an in-progress game has supplied the user's status. After
        /// that, games that are not in progress cannot overwrite that status in the same pass.
        /// </summary>
        private static readonly AsyncLocal<StrongBox<bool>> statusIzPartijeUToku = new();

        /// <summary>
        /// On failure, maps the HTTP status to a localized message in ErrorMessagegge and returns
        /// with the game unchanged. On success, stores the new id on the game and reloads the list
        /// only when the cache does not already hold that id.
        /// </summary>
        public static async Task SaveGame(Game game)
        {
            // Enums travel as their int values, and IzabraneKolone carries only the columns whose
            // IsChecked is true.
            var payload = new
            {
                VrstaPoteza = (int)game.SelectedVrstaPoteza.Typ, 
                PlayerCount = game.PlayerCount,
                OwnerId = game.Owner.PlayerId,
                Rangiranost = (int)game.Rangiranost,
                Kombinacija = (int)game.SelectedKombinacijaKolona.Name,
                BrojKockica = game.BrojKockica,
                VrijemePoPotezu = game.VrijemePoPotezu,
                RokZavrsetkaSati = game.RokZavrsetkaSati,
                IzabraneKolone = game.SelectedKombinacijaKolona.ListKolona
                    .Where(c => c.IsChecked).Select(c => (int)c.columnTyps).ToList()
            };

            var response = await Api.PostJson("api/games", payload);
            if (!response.IsSuccessStatusCode)
            {
                // 403 gives the premium message, 409 the active-game message, and 429 the cooldown
                // text with the remaining time; every other failure code gives the invalid-request
                // message.
                if (response.StatusCode == HttpStatusCode.Forbidden)
                    GlobalCache.Instance.ErrorMessagegge = Lokalizacija.GetString.Invoke("MsgCreatePremium");
                else if (response.StatusCode == HttpStatusCode.Conflict)
                    GlobalCache.Instance.ErrorMessagegge = Lokalizacija.GetString.Invoke("MsgCreateAktivna");
                else if (response.StatusCode == HttpStatusCode.TooManyRequests)
                    GlobalCache.Instance.ErrorMessagegge = await CooldownPoruka(response);
                else
                    GlobalCache.Instance.ErrorMessagegge = Lokalizacija.GetString.Invoke("MsgCreateNevalidno");
                return;
            }

            var created = await Api.ReadJson<CreatedGameDto>(response);
            game.GameId = created.GameId;

            // Skipping the reload when the id is already cached avoids a second full GetGames
            // pass.
            if (!GlobalCache.Instance.SnimakPartija().Any(g => g.GameId == created.GameId))
                await GetGames();
        }


        /// <summary>
        /// Never throws: a null body or any exception yields an empty H2HResult, and the exception
        /// is logged.
        /// </summary>
        public static async Task<H2HResult> GetH2H(int opponentId)
        {
            try
            {
                return await Api.GetJson<H2HResult>(
                           $"api/games/h2h?playerId={GlobalCache.Instance.LoggedUser.PlayerId}&opponentId={opponentId}")
                       ?? new H2HResult();
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex, nameof(GetH2H));
                return new H2HResult();
            }
        }

        /// <summary>
        /// If the server returns null, the cache is left exactly as it was and no status flag is
        /// installed for this pass.
        /// </summary>
        public static async Task GetGames()
        {
            var serverskePartije = await Api.GetJson<List<Game>>("api/games?playerId=0");
            if (serverskePartije == null)
            {
                Dnevnik.Poruka(nameof(GetGames), "server nije vratio spisak (null)");
                return;
            }
            Dnevnik.Poruka(nameof(GetGames),
                $"sa servera: {serverskePartije.Count}, u kešu prije: {GlobalCache.Instance.SnimakPartija().Count}");

            // A fresh box per pass resets the flag; because it is stored in an AsyncLocal, a pass
            // started from another async flow works on its own box.
            statusIzPartijeUToku.Value = new StrongBox<bool>(false);

            // Stale games are removed before the loop, so a deleted game that was MyGame is
            // cleared before the loop chooses a new MyGame.
            UkloniNestale(serverskePartije);

            foreach (var svjeza in serverskePartije)
            {
                // A game already cached is updated in place, so the cache keeps the same Game
                // instance instead of receiving the fresh copy.
                var postojeca = GlobalCache.Instance.SnimakPartija().FirstOrDefault(g => g.GameId == svjeza.GameId);
                if (postojeca != null)
                {
                    await OsvjeziPostojecu(postojeca, svjeza);
                    continue;
                }

                var game = svjeza;
                // The owner is built from the owner's own metadata entry, and GetPlayerSafe is
                // used when that gives null.
                game.Owner = PlayerService.IzMete(game.MetaDateListaProtivnika
                                 ?.Find(m => m.PlayerId == game.OwnerId))
                             ?? PlayerService.GetPlayerSafe(game.OwnerId);

                foreach (var protivnikMeta in game.MetaDateListaProtivnika)
                {
                    // The logged user is skipped here because that ticket is added separately
                    // through AddMyTiket below.
                    if (protivnikMeta.PlayerId == GlobalCache.Instance.LoggedUser.PlayerId)
                        continue;

                    var protivnik = PlayerService.IzMete(protivnikMeta);

                    // An opponent's game status is used only while the player snapshot shows that
                    // opponent online; otherwise the opponent is shown as Offline.
                    protivnik.LocalStatus = GlobalCache.Instance.SnimakIgraca()
                        .Any(p => p.PlayerId == protivnik.PlayerId && p.IsOnline)
                        ? protivnikMeta.LocalStatus
                        : GameLocalStatuses.Offline;

                    game.AddProtvnik(protivnik, protivnikMeta.PoReduIgrac, GlobalCache.Instance.LoggedUser.PlayerId);
                }

                // When the user owns the game but has no metadata entry, the seat defaults to 1
                // and PostaviMojStatus returns early on the null metadata.
                if (game.Owner.PlayerId == GlobalCache.Instance.LoggedUser.PlayerId)
                {
                    var mojaMeta = game.MetaDateListaProtivnika.Find(p => p.PlayerId == GlobalCache.Instance.LoggedUser.PlayerId);
                    var moj = mojaMeta?.PoReduIgrac ?? 1;

                    PostaviMojStatus(mojaMeta, game.Status == GameStatuses.UToku);
                    game.AddMyTiket(GlobalCache.Instance.LoggedUser, moj);

                    // Moves can be replayed only after AddMyTiket, because RestoreMovesOfGame
                    // reads MyTiket.
                    if (game.Status == GameStatuses.UToku)
                        await RestoreMovesOfGame(game);
                }
                else if (game.MetaDateListaProtivnika.Any(p => p.PlayerId == GlobalCache.Instance.LoggedUser.PlayerId))
                {
                    // mojaMeta cannot be null here, because the Any check just found it; a user
                    // who is neither owner nor in the metadata gets no ticket but the game is
                    // still cached.
                    var mojaMeta = game.MetaDateListaProtivnika.Find(p => p.PlayerId == GlobalCache.Instance.LoggedUser.PlayerId);

                    PostaviMojStatus(mojaMeta, game.Status == GameStatuses.UToku);
                    game.AddMyTiket(GlobalCache.Instance.LoggedUser, mojaMeta.PoReduIgrac);

                    if (game.Status == GameStatuses.UToku)
                        await RestoreMovesOfGame(game);
                }

                // Because MyGame is set only while empty, the first in-progress game in server
                // order that includes the user is kept, and later ones do not replace it.
                if (game.Status == GameStatuses.UToku && game.IgracJeUIgri(GlobalCache.Instance.LoggedUser.PlayerId)
                    && GlobalCache.Instance.MyGame == null)
                    GlobalCache.Instance.MyGame = game;

                // The Games collection is changed only on the UI thread, and a game the hub's
                // NewGameAdded added meanwhile is not added again.
                if (GlobalCache.Instance.DodajPartiju(game))
                    Dnevnik.Poruka(nameof(GetGames),
                        $"dodata partija {game.GameId}, u kešu sada: {GlobalCache.Instance.Games.Count}");
            }
            Dnevnik.Poruka(nameof(GetGames), "kraj prolaska");
        }

        // Uklanja iz keša partije koje server više ne vraća (obrisane).
        private static void UkloniNestale(List<Game> saServera)
        {
            // Games are matched only by GameId, and ToList fixes the set of stale games before any
            // removal is scheduled.
            foreach (var g in GlobalCache.Instance.SnimakPartija()
                         .Where(g => !saServera.Any(s => s.GameId == g.GameId))
                         .ToList())
            {
                // MyGame is cleared here so it cannot go on pointing at a game the server dropped.
                if (GlobalCache.Instance.MyGame != null && GlobalCache.Instance.MyGame.GameId == g.GameId)
                    GlobalCache.Instance.MyGame = null;
                StoStanje.Zaboravi(g.GameId);

                // Games itself is changed only through UiSync.NaUiNiti, which follows the
                // UI-thread rule noted in GetGames.
                UiSync.NaUiNiti(() => GlobalCache.Instance.Games.Remove(g));
            }
        }

        /// <summary>
        /// Copies status, progress and metadata from the fresh copy, reconciles each player's
        /// ticket and turn order, and then drops tickets of players missing from the new metadata.
        /// Unlike the new-game path, moves are replayed only when this game becomes MyGame.
        /// </summary>
        private static async Task OsvjeziPostojecu(Game postojeca, Game svjeza)
        {
            postojeca.Status = svjeza.Status;
            postojeca.PostaviNapredak(svjeza.OdigranoPoteza, svjeza.UkupnoPoteza);
            postojeca.MetaDateListaProtivnika = svjeza.MetaDateListaProtivnika;

            var mojId = GlobalCache.Instance.LoggedUser.PlayerId;
            foreach (var protivnikMeta in svjeza.MetaDateListaProtivnika)
            {
                if (protivnikMeta.PlayerId == mojId)
                {
                    // The user's own entry sets the status, creates the ticket only if it is
                    // missing, and refreshes the user's position in the turn order.
                    PostaviMojStatus(protivnikMeta, svjeza.Status == GameStatuses.UToku);

                    if (postojeca.MyTiket == null)
                        postojeca.AddMyTiket(GlobalCache.Instance.LoggedUser, protivnikMeta.PoReduIgrac);

                    postojeca.RefreshPoRedu(mojId, protivnikMeta.PoReduIgrac);
                    continue;
                }
                // IzMete is tried first, and GetPlayerSafe supplies the player when it returns
                // null.
                var p = PlayerService.IzMete(protivnikMeta) ?? PlayerService.GetPlayerSafe(protivnikMeta.PlayerId);

                p.LocalStatus = GlobalCache.Instance.SnimakIgraca()
                    .Any(x => x.PlayerId == p.PlayerId && x.IsOnline)
                    ? protivnikMeta.LocalStatus
                    : GameLocalStatuses.Offline;

                postojeca.AddProtvnik(p, protivnikMeta.PoReduIgrac, mojId);
                postojeca.RefreshPoRedu(protivnikMeta.PlayerId, protivnikMeta.PoReduIgrac);
            }

            // Iterating over a copy keeps the enumerated sequence fixed while RemovePritvnik
            // changes the tickets.
            foreach (var tiket in postojeca.TiketiOdProtivnika.ToList())
            {
                if (!svjeza.MetaDateListaProtivnika.Any(m => m.PlayerId == tiket.Igrac.PlayerId))
                    postojeca.RemovePritvnik(tiket.Igrac.PlayerId);
            }

            if (postojeca.Status == GameStatuses.UToku && postojeca.IgracJeUIgri(GlobalCache.Instance.LoggedUser.PlayerId)
                                                        && GlobalCache.Instance.MyGame == null)
            {
                GlobalCache.Instance.MyGame = postojeca;
                await RestoreMovesOfGame(postojeca);
            }
        }

        /// <summary>
        /// Must run inside a GetGames pass, which installs the box read on the flag lines. Example:
        /// a pass sees finished game A with status X, then in-progress game B with Y, then waiting
        /// game C with Z. A sets X, B sets Y and raises the flag, and C is skipped, so the user
        /// ends with Y. With no in-progress game, the last game seen wins.
        /// </summary>
        private static void PostaviMojStatus(GameHasPlayer mojaMeta, bool uToku)
        {
            // A null metadata entry or no logged user leaves the status untouched.
            if (mojaMeta == null || GlobalCache.Instance.LoggedUser == null)
                return;

            Dnevnik.Dij(nameof(GameService) + ".PostaviMojStatus",
                $"iz spiska: uToku={uToku} novi={mojaMeta.LocalStatus} sadaImam={GlobalCache.Instance.LoggedUser.LocalStatus}");

            if (uToku)
            {
                GlobalCache.Instance.LoggedUser.LocalStatus = mojaMeta.LocalStatus;
                statusIzPartijeUToku.Value.Value = true;
                return;
            }

            if (!statusIzPartijeUToku.Value.Value)
                GlobalCache.Instance.LoggedUser.LocalStatus = mojaMeta.LocalStatus;
        }

        /// <summary>
        /// 403 gives the premium message, 429 the cooldown text, and any other failure the generic
        /// rejection. Success changes nothing locally.
        /// </summary>
        public static async Task AddPlayerInGame(int gameId)
        {
            var payload = new { playerId = GlobalCache.Instance.LoggedUser.PlayerId };
            var response = await Api.PostJson($"api/games/{gameId}/join", payload);
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.Forbidden)
                    GlobalCache.Instance.ErrorMessagegge = Lokalizacija.GetString.Invoke("MsgJoinPremium");
                else if (response.StatusCode == HttpStatusCode.TooManyRequests)
                    GlobalCache.Instance.ErrorMessagegge = await CooldownPoruka(response);
                else
                    GlobalCache.Instance.ErrorMessagegge = Lokalizacija.GetString.Invoke("MsgJoinOdbijen");
            }
        }

        /// <summary>
        /// Builds the cooldown text from the response body's remaining seconds. An unreadable or
        /// null body gives 0 seconds, shown as "0 s".
        /// </summary>
        private static async Task<string> CooldownPoruka(HttpResponseMessage response)
        {
            var sek = 0;
            try
            {
                var ishod = await Api.ReadJson<CooldownDto>(response);
                sek = ishod?.SekundiPreostalo ?? 0;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex, nameof(CooldownPoruka));
            }

            // Rounds up to whole minutes from 60 seconds on: 59 → "59 s", 60 → (60+59)/60 = "1
            // min", 61 → (61+59)/60 = "2 min".
            var vrijeme = sek >= 60
                ? $"{(sek + 59) / 60} min"
                : $"{sek} s";
            // When localization returns null, a built-in format string with the same {0} slot is
            // used.
            return string.Format(Lokalizacija.GetString.Invoke("MsgCooldownNapustanje")
                                 ?? "Napustio si partiju - pokušaj ponovo za {0}.", vrijeme);
        }

        public static async Task RemovePlayerFromGame(int gameId)
        {
            await RemovePlayerFromGame(gameId, GlobalCache.Instance.LoggedUser.PlayerId);
        }

        /// <summary>
        /// Neither leave overload checks the response, so a refused leave is silent.
        /// </summary>
        public static async Task RemovePlayerFromGame(int gameId, int playerId)
        {
            var payload = new { playerId };
            await Api.PostJson($"api/games/{gameId}/leave", payload);
        }

        public static async Task GameRegularEnd(int gameId)
        {
            var payload = new { };
            await Api.PostJson($"api/games/{gameId}/end", payload);
        }

        /// <summary>
        /// MyGame is cleared before the reload, so the pass can choose another in-progress game. If
        /// the server still lists this one as in progress, the pass may choose it again.
        /// </summary>
        public static async Task GameResign(int gameId)
        {
            var payload = new { playerId = GlobalCache.Instance.LoggedUser.PlayerId };
            await Api.PostJson($"api/games/{gameId}/resign", payload);
            GlobalCache.Instance.MyGame = null;
            await GetGames();
        }


        // Pomirenje lokalnog brojanja poteza pri ulasku u partiju.
        public static async Task SinhronizujPartiju(int gameId)
        {
            // An unknown game, or one without the user's ticket, falls back to a full list reload
            // instead of reconciling.
            var game = GlobalCache.Instance.SnimakPartija().FirstOrDefault(g => g.GameId == gameId);
            if (game == null || game.MyTiket == null)
            {
                await GetGames();
                return;
            }

            var snimak = await Api.GetJson<Game>(
                $"api/games/{gameId}/snapshot?playerId={GlobalCache.Instance.LoggedUser.PlayerId}");
            // A missing snapshot or ticket leaves both the game and StoStanje unchanged.
            if (snimak == null || snimak.MyTiket == null)
                return;

            StoStanje.Primijeni(snimak.Stanje);

            // The old status is saved because PreuzmiSnimak overwrites it, and a change triggers
            // the reload at the end.
            var stariStatus = game.Status;
            PreuzmiSnimak(game, snimak);

            // These counters come from the snapshot's tickets, which PreuzmiSnimak has just
            // installed, so they are the server's values.
            var mojServerski = game.MyTiket.PotezNo;
            var protivnickiServerski = new Dictionary<int, int>();
            foreach (var t in game.TiketiOdProtivnika)
                protivnickiServerski[t.Igrac.PlayerId] = t.PotezNo;

            // Counters are zeroed so that replaying the full history rebuilds them from scratch.
            game.MyTiket.PotezNo = 0;
            foreach (var t in game.TiketiOdProtivnika)
                t.PotezNo = 0;

            await RestoreMovesOfGame(game);

            // After replay a counter is only ever raised to the server value, never lowered.
            // Example: server 7 and replay 5 gives 7; server 7 and replay 8 stays 8.
            if (game.MyTiket.PotezNo < mojServerski)
            {
                Dnevnik.Dij(nameof(GameService) + ".Sinhronizuj",
                    $"brojač poteza zaostao: odigrano={game.MyTiket.PotezNo} server={mojServerski} - poravnavam");
                game.MyTiket.PotezNo = mojServerski;
            }
            foreach (var t in game.TiketiOdProtivnika)
            {
                if (protivnickiServerski.TryGetValue(t.Igrac.PlayerId, out var n) && t.PotezNo < n)
                    t.PotezNo = n;
            }

            if (snimak.Status != stariStatus)
                await GetGames();
        }

        /// <summary>
        /// Replaces the target's tickets and metadata with the snapshot's own objects, then copies
        /// each player's LocalStatus from the metadata back onto the new tickets.
        /// </summary>
        private static void PreuzmiSnimak(Game cilj, Game snimak)
        {
            cilj.Status = snimak.Status;
            cilj.MyTiket = snimak.MyTiket;
            cilj.TiketiOdProtivnika = snimak.TiketiOdProtivnika;
            cilj.MetaDateListaProtivnika = snimak.MetaDateListaProtivnika;
            cilj.PostaviNapredak(snimak.OdigranoPoteza, snimak.UkupnoPoteza);
            VratiLokalneStatuse(cilj);
        }

        /// <summary>
        /// Does nothing for a null game or null metadata. For each metadata entry, it updates the
        /// user's ticket and the first matching opponent ticket.
        /// </summary>
        private static void VratiLokalneStatuse(Game game)
        {
            if (game?.MetaDateListaProtivnika == null)
                return;

            foreach (var meta in game.MetaDateListaProtivnika)
            {
                if (game.MyTiket?.Igrac != null && game.MyTiket.Igrac.PlayerId == meta.PlayerId)
                    game.MyTiket.Igrac.LocalStatus = meta.LocalStatus;

                if (game.TiketiOdProtivnika != null)
                {
                    foreach (var tiket in game.TiketiOdProtivnika)
                    {
                        if (tiket.Igrac != null && tiket.Igrac.PlayerId == meta.PlayerId)
                        {
                            tiket.Igrac.LocalStatus = meta.LocalStatus;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shape of the 429 response body that CooldownPoruka reads.
        /// </summary>
        private class CooldownDto
        {
            public int SekundiPreostalo { get; set; }
        }

        /// <summary>
        /// Shape of the kockice endpoint response. Najava is a nullable int that
        /// DohvatiTekuceBacanje turns into RowTyps.
        /// </summary>
        private class StanjePotezaDto
        {
            public Kockice Kockice { get; set; }
            public int? Najava { get; set; }
            public int NaPotezuPlayerId { get; set; }
            public Kockice NaPotezuKockice { get; set; }
        }

        /// <summary>
        /// A null response is reported as Zavrseno, while an exception is reported as UToku. A
        /// missing game therefore reads as finished, but a failed request reads as still running.
        /// </summary>
        public static async Task<GameStatuses> StatusPartije(int gameId)
        {
            try
            {
                return (await Api.GetJson<Game>($"api/games/{gameId}"))?.Status
                       ?? GameStatuses.Zavrseno;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(nameof(GameService) + ".StatusPartije", ex);
                return GameStatuses.UToku;
            }
        }

        public static async Task PredajaNastavak(int gameId, bool nastavlja)
        {
            // Sends whether the logged user continues; the response is not checked.
            var payload = new { playerId = GlobalCache.Instance.LoggedUser.PlayerId, nastavlja };
            await Api.PostJson($"api/games/{gameId}/predaja-nastavak", payload);
        }

        public static async Task GameDelete(int gameId)
        {
            await Api.Delete($"api/games/{gameId}?playerId={GlobalCache.Instance.LoggedUser.PlayerId}");
        }

        /// <summary>
        /// Logs to the console, then sends the status as its int value; the returned bool is
        /// ignored.
        /// </summary>
        public static async Task SetGameLocalStatus(GameLocalStatuses status, int gameId)
        {
            Console.WriteLine("SetGameLocalStatus: " + gameId + ", " + status);
            await Api.PutJson<bool>(
                $"api/games/{gameId}/players/{GlobalCache.Instance.LoggedUser.PlayerId}/local-status", new { status = (int)status });
        }

        public static async Task StartGame(int gameId)
        {
            var payload = new { };
            // A refused start returns silently without touching the cache.
            var response = await Api.PostJson($"api/games/{gameId}/start", payload);
            if (!response.IsSuccessStatusCode)
                return;

            // A game not yet cached triggers one reload before the lookup is repeated.
            var game = GlobalCache.Instance.SnimakPartija().FirstOrDefault(g => g.GameId == gameId);
            if (game == null)
            {
                await GetGames();
                game = GlobalCache.Instance.SnimakPartija().FirstOrDefault(g => g.GameId == gameId);
            }

            // The local status is forced to UToku and the game adopted as MyGame only when MyGame
            // is empty, a user is logged in and that user plays in the game.
            if (game != null && GlobalCache.Instance.MyGame == null
                             && GlobalCache.Instance.LoggedUser != null
                             && game.IgracJeUIgri(GlobalCache.Instance.LoggedUser.PlayerId))
            {
                game.Status = GameStatuses.UToku;
                GlobalCache.Instance.MyGame = game;
            }
        }

        public static async Task<IshodPoteza> AddMove(Move move)
        {
            // Only player, column and row are sent; MoveNo and Value appear only in the log lines.
            var payload = new
            {
                playerId = move.PlayerId,
                potezSlucaja = (int)move.ColumnTyp,
                potezReda = (int)move.RowTyp,
            };
            var response = await Api.PostJson($"api/games/{move.GameId}/moves", payload);
            if (!response.IsSuccessStatusCode)
            {
                // On rejection, the response body is read just for the log, and a failure to read
                // it is logged and otherwise ignored.
                var tijelo = "";
                try { tijelo = await response.Content.ReadAsStringAsync(); }
                catch (Exception ex) { Dnevnik.Greska("GameService.AddMove.DIJ", ex); }
                Dnevnik.Dij("GameService.AddMove",
                    $"ODBIJEN {(int)response.StatusCode} potez={move.MoveNo} {move.ColumnTyp}/{move.RowTyp}={move.Value} | {tijelo}");
            }
            else
            {
                Dnevnik.Dij("GameService.AddMove",
                    $"ok potez={move.MoveNo} {move.ColumnTyp}/{move.RowTyp}={move.Value}");
            }

            // Success gives Ok, 409 gives Sukob, and every other code, including other 4xx errors,
            // gives GreskaVeze.
            if (response.IsSuccessStatusCode) return IshodPoteza.Ok;
            if (response.StatusCode == HttpStatusCode.Conflict) return IshodPoteza.Sukob;
            return IshodPoteza.GreskaVeze;
        }

        /// <summary>
        /// Returns the player's moves after moveNo, so callers pass 0 to fetch the whole history.
        /// The result can be null, which ReplayGame guards against.
        /// </summary>
        public static async Task<List<Move>> GetNewMoves(int gameId, int playerId, int moveNo)
        {
            return await Api.GetJson<List<Move>>(
                $"api/games/{gameId}/moves?playerId={playerId}&afterMoveNo={moveNo}");
        }

        /// <summary>
        /// These three values are written only by DohvatiTekuceBacanje. They keep their previous
        /// values when its request throws, because the assignments come after the await.
        /// </summary>
        public static RowTyps? NajavaSaServera { get; private set; }

        public static int NaPotezuPlayerIdSaServera { get; private set; }
        public static Kockice NaPotezuKockiceSaServera { get; private set; }

        /// <summary>
        /// Returns null when no user is logged in, when the body is null, or when any exception
        /// occurs.
        /// </summary>
        public static async Task<Kockice> DohvatiTekuceBacanje(int gameId)
        {
            try
            {
                if (GlobalCache.Instance.LoggedUser == null) return null;
                var dto = await Api.GetJson<StanjePotezaDto>(
                    $"api/games/{gameId}/kockice?playerId={GlobalCache.Instance.LoggedUser.PlayerId}");
                // A null Najava gives a null NajavaSaServera, and any other value is cast to
                // RowTyps.
                NajavaSaServera = dto?.Najava is int r ? (RowTyps?)r : null;
                NaPotezuPlayerIdSaServera = dto?.NaPotezuPlayerId ?? default;
                NaPotezuKockiceSaServera = dto?.NaPotezuKockice;
                return dto?.Kockice;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex, nameof(DohvatiTekuceBacanje));
                return null;
            }
        }

        /// <summary>
        /// Requires MyTiket. It fetches each player's full history in turn, one request per player,
        /// the user first and then each opponent, and hands each list to Game.RestoreMoves.
        /// </summary>
        public static async Task RestoreMovesOfGame(Game game)
        {
            var moj = game.MyTiket.Igrac.PlayerId;
            var potezi = await GetNewMoves(game.GameId, game.MyTiket.Igrac.PlayerId, 0);
            game.RestoreMoves(moj, potezi);

            foreach (var tiket in game.TiketiOdProtivnika)
            {
                potezi = await GetNewMoves(game.GameId, tiket.Igrac.PlayerId, 0);
                game.RestoreMoves(tiket.Igrac.PlayerId, potezi);
            }
        }

        public static async Task PomjeriZaJedanGore(int gameId, int playerId)
        {
            var payload = new { playerId };
            var response = await Api.PostJson($"api/games/{gameId}/move-up", payload);
            // A null response and a refused one are both only logged, and the caller is not told.
            if (response == null || !response.IsSuccessStatusCode)
            {
                Dnevnik.Poruka(nameof(GameService) + ".PomjeriZaJedanGore", $"partija {gameId}, igrač {playerId} - odbijeno ({(response == null ? "bez odgovora" : response.StatusCode.ToString())})");
            }
        }

        /// <summary>
        /// On refusal, sets the localized error and returns null. On success, the response body is
        /// the game itself, and it is returned without being added to the cache.
        /// </summary>
        public static async Task<Game> SpectateGame(int gameId)
        {
            var payload = new { playerId = GlobalCache.Instance.LoggedUser.PlayerId };
            var response = await Api.PostJson($"api/games/{gameId}/watch", payload);
            if (!response.IsSuccessStatusCode)
            {
                GlobalCache.Instance.ErrorMessagegge = Lokalizacija.GetString.Invoke("MsgWatchOdbijen");
                return null;
            }

            var game = await Api.ReadJson<Game>(response);
            // Board state is applied before replay, and the counters are then zeroed so the full
            // history rebuilds them, as in SinhronizujPartiju.
            StoStanje.Primijeni(game.Stanje);

            game.MyTiket.PotezNo = 0;
            foreach (var tiket in game.TiketiOdProtivnika)
                tiket.PotezNo = 0;

            await RestoreMovesOfGame(game);

            VratiLokalneStatuse(game);
            return game;
        }

        public static async Task StopSpectateGame(int gameId)
        {
            var payload = new { playerId = GlobalCache.Instance.LoggedUser.PlayerId };
            await Api.PostJson($"api/games/{gameId}/unwatch", payload);
        }

        /// <summary>
        /// A null game yields null; the prazno=true query parameter is passed as given.
        /// </summary>
        public static async Task<ReplaySnapshot> ReplayGame(int gameId)
        {
            var game = await Api.GetJson<Game>(
                $"api/games/{gameId}/replay?playerId={GlobalCache.Instance.LoggedUser.PlayerId}&prazno=true");
            if (game == null)
                return null;

            var potezi = new List<Move>();
            // A null move list counts as empty, so one player's missing history does not stop the
            // replay.
            potezi.AddRange(await GetNewMoves(gameId, game.MyTiket.Igrac.PlayerId, 0) ?? new List<Move>());
            foreach (var tiket in game.TiketiOdProtivnika)
                potezi.AddRange(await GetNewMoves(gameId, tiket.Igrac.PlayerId, 0) ?? new List<Move>());

            // All players' moves are merged and sorted by moveId ascending to get a single
            // timeline.
            return new ReplaySnapshot { Game = game, Potezi = potezi.OrderBy(m => m.moveId).ToList() };
        }

        /// <summary>
        /// The hub calls below are simple forwards, and only SendOdabranPotez adds the logged
        /// user's id.
        /// </summary>
        public static async Task Baci(int gameId, bool[] zadrzane)
        {
            await GameHub.Baci(gameId, zadrzane);
        }

        public static async Task Najavi(int gameId, RowTyps red)
        {
            await GameHub.Najavi(gameId, red);
        }

        public static async Task SendOdabranPotez(int gameId, bool odabran)
        {
            await GameHub.SendOdabranPotez(gameId, GlobalCache.Instance.LoggedUser.PlayerId, odabran);
        }

        public static async Task SendIstekaoRok(int gameId)
        {
            await GameHub.SendIstekaoRok(gameId);
        }
    }
}
