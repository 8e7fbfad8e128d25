/*
 * Drives the lobby and the stages of a game up to its start against the fixture's server. The
 * signed-in client is the player from Ja and acts through Facade.Instance. Other players are
 * RawClients from f.Igrac, which call HTTP through Posalji and receive hub events through Next.
 * Each event wait is created before the call that triggers it, so the event cannot arrive
 * unobserved. Client state lands in GlobalCache asynchronously, so it is polled with Cekaj. Each
 * test signs out at the end, because the fixture and the client singletons are shared across the
 * Server collection.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using AppRes;
using Businnes;
using Businnes.Facade;
using Businnes.Service;
using Common;
using Microsoft.AspNetCore.SignalR.Client;
using static Tests.Server.ServerFixture;

namespace Tests.Server;

/// <summary>The lobby and a game's life up to its start: the calls panelMaster, panelCreateGame and MainWindow make.</summary>
[Collection("Server")]
public class GamesTests
{
    /// <summary>
    /// Argument type lists for Next on events that carry two or four ints.
    /// </summary>
    static readonly Type[] E2 = { typeof(int), typeof(int) }, E4 = { typeof(int), typeof(int), typeof(int), typeof(int) };
    readonly ServerFixture f;

    public GamesTests(ServerFixture f) => this.f = f;

    /// <summary>
    /// Returns null when the client's snapshot has no such game; the waits rely on that.
    /// </summary>
    static Game Partija(int gameId) => GlobalCache.Instance.SnimakPartija().FirstOrDefault(g => g.GameId == gameId);

    /// <summary>
    /// Creates the account and signs the client in with it; the id returned is the one the client
    /// itself holds after sign-in.
    /// </summary>
    async Task<int> Ja(string nick)
    {
        await f.NewAccount(nick, "sifra1");
        await f.SignIn(nick, "sifra1");
        return GlobalCache.Instance.LoggedUser.PlayerId;
    }

    /// <summary>
    /// Returns the response unchecked, so callers can either require success or compare the status
    /// code, such as Conflict. playerId defaults to 0.
    /// </summary>
    static Task<HttpResponseMessage> Posalji(RawClient k, int gameId, string sta, int playerId = 0) =>
        k.Http.PostAsJsonAsync($"api/games/{gameId}/{sta}", new { playerId });

    [Fact]
    public async Task Lobi_UlazakSpremanStart()
    {
        var (vlasnik, vlasnikId) = await f.Igrac("lobi-vlasnik");
        await using var _ = vlasnik;
        int ja = await Ja("lobi-gost");
        // Puts the client in the lobby, which the wait below depends on: the owner's new game must
        // appear in the client's snapshot.
        await Facade.Instance.LobiPrisustvo(true);
        int gameId = await vlasnik.Kreiraj(2);
        await Cekaj(() => Partija(gameId)?.Owner?.PlayerId == vlasnikId);

        // Only the first three arguments are compared: game, joining player and seat 2, the seat
        // the client's own ticket is then seen to hold.
        var dodat = vlasnik.Next("ProtivnikInOneGameAdded", typeof(int), typeof(int), typeof(int), typeof(GameHasPlayer));
        var ceka = vlasnik.Next("LocalStatusChenged", E4);
        await Facade.Instance.AddPlayerInGame(gameId);
        Assert.Equal(new object[] { gameId, ja, 2 }, (await dodat)[..3]);
        Assert.Equal(new object[] { gameId, ja, (int)GameLocalStatuses.Waiting }, (await ceka)[..3]);
        await Cekaj(() => Partija(gameId).MyTiket?.PoReduIgrac == 2);

        // The owner receives the client's own status change with the same three leading values.
        var spreman = vlasnik.Next("LocalStatusChenged", E4);
        await Facade.Instance.SetGameLocalStatus(GameLocalStatuses.Pauzira, gameId);
        Assert.Equal(new object[] { gameId, ja, (int)GameLocalStatuses.Pauzira }, (await spreman)[..3]);

        (await Posalji(vlasnik, gameId, "start")).EnsureSuccessStatusCode();
        // After the start, only the owner is on move in the client's copy of the game.
        await Cekaj(() => GlobalCache.Instance.MyGame?.GameId == gameId && GlobalCache.Instance.MyGame.SviNaPotezu().SequenceEqual(new[] { vlasnikId }));
        // 3 * 13 * 2 = 78 moves is the total the client's copy must show for this two-seat game.
        await Cekaj(() => Partija(gameId).UkupnoPoteza == 3 * 13 * 2);
        await f.SignOut();
    }

    [Fact]
    public async Task Kreiranje_SjedistaIzbacivanjeBrisanje()
    {
        var (a, aId) = await f.Igrac("sjed-a");
        var (b, bId) = await f.Igrac("sjed-b");
        await using var _ = a;
        await using var __ = b;
        int ja = await Ja("sjed-vlasnik");
        // Joins the lobby group before the save, and awaits the save's NewGameAdded.
        await a.Hub.InvokeAsync("UdjiULobi");
        var vidi = a.Next<Game>("NewGameAdded");

        // panelCreateGame.btnSave_Click
        var game = new Game { Owner = GlobalCache.Instance.LoggedUser, PlayerCount = 3, Rangiranost = VrstaRangiranosti.Slobodna };
        // The same steps panelCreateGame takes; SaveGame fills game.GameId, which the rest of the
        // test uses.
        game.SetSelektovanaKombinacija(KombinacijaName.Kombinacija_1);
        var mojaVidi = Dogadjaj(RefreshEventTyp.NewGameAdded);
        await Facade.Instance.SaveGame(game);
        // SaveGame reports refusal through ErrorMessagegge rather than an exception, so null means
        // the save went through.
        Assert.Null(GlobalCache.Instance.ErrorMessagegge);
        await mojaVidi;
        Assert.Single(GlobalCache.Instance.SnimakPartija(), g => g.GameId == game.GameId);
        // The listing the other player receives holds one seat, the creator's.
        Assert.Equal(ja, (await vidi).MetaDateListaProtivnika.Single().PlayerId);
        // The same owner saving a second game while the first is active is refused with
        // MsgCreateAktivna.
        await Facade.Instance.SaveGame(new Game { Owner = GlobalCache.Instance.LoggedUser });
        Assert.Equal(Resource.GetString("MsgCreateAktivna"), GlobalCache.Instance.ErrorMessagegge);

        (await Posalji(a, game.GameId, "join")).EnsureSuccessStatusCode();
        (await Posalji(b, game.GameId, "join")).EnsureSuccessStatusCode();
        await Cekaj(() => Partija(game.GameId).TiketiOdProtivnika.Count == 2);
        var redoslijed = a.Next("PlayersPoReduChanged", typeof(int), typeof(List<GameHasPlayer>));
        // The seats were ja, a, b in joining order; moving b up one gives ja, b, a.
        await Facade.Instance.PomjeriZaJedanGore(game.GameId, bId);
        var sjedista = (List<GameHasPlayer>)(await redoslijed)[1];
        Assert.Equal(new[] { ja, bId, aId }, sjedista.OrderBy(m => m.PoReduIgrac).Select(m => m.PlayerId));

        var izbacen = a.Next("RemovePlayerFromGame", E2);
        // The owner removes a, and a receives the game and its own id.
        await Facade.Instance.RemovePlayerFromGame(game.GameId, aId);
        Assert.Equal(new object[] { game.GameId, aId }, await izbacen);

        var obrisana = b.Next("GameStatusChanged", E2);
        await Facade.Instance.GameDelete(game.GameId);
        Assert.Equal(new object[] { game.GameId, (int)GameStatuses.Obisana }, await obrisana);
        // The client's snapshot first marks the game Obisana; it disappears only after
        // RefreshGames.
        await Cekaj(() => GlobalCache.Instance.SnimakPartija().Where(g => g.GameId == game.GameId).All(g => g.Status == GameStatuses.Obisana));
        await Facade.Instance.RefreshGames();
        await Cekaj(() => Partija(game.GameId) == null);
        await f.SignOut();
    }

    [Fact]
    public async Task Pravila_StartIBrisanjeSamoVlasnik_PunaPartija_NapustanjePocete()
    {
        var (a, aId) = await f.Igrac("prav-vlasnik");
        var (b, _) = await f.Igrac("prav-b");
        await using var _a = a;
        await using var _b = b;
        int ja = await Ja("prav-ja");
        // a owns a two-seat game; the client refreshes so it can see the game, then takes the
        // second seat.
        int gameId = await a.Kreiraj(2);
        await Facade.Instance.RefreshGames();
        await Facade.Instance.AddPlayerInGame(gameId);

        // StartGame by a seated non-owner returns without an error, yet the game stays Waiting,
        // while GameDelete by the same player throws.
        await Facade.Instance.StartGame(gameId);
        await Assert.ThrowsAsync<HttpRequestException>(() => Facade.Instance.GameDelete(gameId));
        Assert.Equal(GameStatuses.Waiting, f.Store.FindGame(gameId).Status);

        var izasao = a.Next("RemovePlayerFromGame", E2);
        // Called without a player id, the client leaves its own seat, and the owner receives the
        // client's id.
        await Facade.Instance.RemovePlayerFromGame(gameId);
        Assert.Equal(new object[] { gameId, ja }, await izasao);
        await Cekaj(() => Partija(gameId).MyTiket == null);

        (await Posalji(b, gameId, "join")).EnsureSuccessStatusCode();
        // b took the freed seat, so the game is full and the client's join is refused with
        // MsgJoinOdbijen.
        await Facade.Instance.AddPlayerInGame(gameId);
        Assert.Equal(Resource.GetString("MsgJoinOdbijen"), GlobalCache.Instance.ErrorMessagegge);

        (await Posalji(a, gameId, "start")).EnsureSuccessStatusCode();
        // Once the game has started, leaving returns 409 Conflict and both seats stay as they
        // were.
        Assert.Equal(HttpStatusCode.Conflict, (await Posalji(b, gameId, "leave", f.Store.FindAccount("prav-b").Player.PlayerId)).StatusCode);
        Assert.Equal(f.Store.Igraci(f.Store.FindGame(gameId)), new[] { aId, f.Store.FindAccount("prav-b").Player.PlayerId });
        await f.SignOut();
    }

    [Fact]
    public async Task Pozivnica_PrimljenaPrihvacena_PoslataOdbijena_Offline()
    {
        var (a, aId) = await f.Igrac("poz-a");
        var (b, _) = await f.Igrac("poz-b");
        await using var _a = a;
        await using var _b = b;
        // This account never signs in, so it is the offline invitee below.
        await f.NewAccount("poz-offline", "sifra1");
        int ja = await Ja("poz-ja");
        // Three seats, so both the client and b can join.
        int gameId = await a.Kreiraj(3);

        // MainWindow.GameInviteReceived, answered Yes.
        var primljen = Dogadjaj(RefreshEventTyp.GameInvite);
        // A code of 0 in the JSON reply means the invite was sent.
        Assert.Equal(0, (await a.Http.PostAsJsonAsync("api/invite", new { inviterId = aId, inviteeId = ja }))
            .Content.ReadFromJsonAsync<JsonElement>().Result.GetProperty("code").GetInt32());
        // The client's event carries the inviter's id, the inviter's nick and the game id;
        // answering Yes is followed by the join.
        var p = (object[])await primljen;
        Assert.Equal(new object[] { aId, "poz-a", gameId }, p);
        await Facade.Instance.RespondInvite((int)p[0], (int)p[2], true);
        await Facade.Instance.AddPlayerInGame((int)p[2]);
        Assert.Contains(ja, f.Store.Igraci(f.Store.FindGame(gameId)));

        // panelMaster.PozoviUPartiju, into the waiting game this player sits in.
        int bId = f.Store.FindAccount("poz-b").Player.PlayerId;
        var stigao = b.Next("GameInvite", typeof(int), typeof(string), typeof(int));
        // The client invites b into the waiting game it sits in; Ok comes back with that game's
        // id.
        Assert.Equal((PlayerService.InviteCode.Ok, gameId), await Facade.Instance.InviteToGame(bId));
        Assert.Equal(new object[] { ja, "poz-ja", gameId }, await stigao);
        // A second invite while b's first is pending is refused; after b declines, it is refused
        // as already declined.
        Assert.Equal(PlayerService.InviteCode.VecImaPending, (await Facade.Instance.InviteToGame(bId)).code);
        await b.Http.PostAsJsonAsync("api/invite/respond", new { inviterId = ja, inviteeId = bId, gameId, accepted = false });
        Assert.Equal(PlayerService.InviteCode.VecOdbio, (await Facade.Instance.InviteToGame(bId)).code);
        // A player with no live connection gets PozvaniOffline.
        Assert.Equal(PlayerService.InviteCode.PozvaniOffline, (await Facade.Instance.InviteToGame(f.Store.FindAccount("poz-offline").Player.PlayerId)).code);
        await f.SignOut();
    }

    [Fact]
    public async Task Posmatranje_IPrestanak()
    {
        var (a, aId) = await f.Igrac("gled-a");
        var (b, bId) = await f.Igrac("gled-b");
        await using var _a = a;
        await using var _b = b;
        int ja = await Ja("gled-ja");
        int gameId = await a.Kreiraj(2);
        (await Posalji(b, gameId, "join")).EnsureSuccessStatusCode();
        (await Posalji(a, gameId, "start")).EnsureSuccessStatusCode();
        // b, a seated player, asking to watch a started game gets 409 Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await Posalji(b, gameId, "watch")).StatusCode);

        var s = await Facade.Instance.SpectateGame(gameId);
        // In the spectator's copy, MyTiket holds the first seat (a) and TiketiOdProtivnika the
        // rest, so prepending it gives the seat order.
        Assert.Equal(new[] { aId, bId }, s.TiketiOdProtivnika.Prepend(s.MyTiket).Select(t => t.Igrac.PlayerId));
        Assert.All(s.TiketiOdProtivnika.Prepend(s.MyTiket), t => Assert.Equal(GameLocalStatuses.Igra, t.Igrac.LocalStatus));
        // The server lists the client as the game's only spectator until StopSpectateGame.
        Assert.Equal(new[] { ja }, f.Store.Posmatraci(gameId));
        await Facade.Instance.StopSpectateGame(gameId);
        Assert.Empty(f.Store.Posmatraci(gameId));
        await f.SignOut();
    }

    [Fact]
    public async Task H2H_ZavrsenePartijeDvojice_StatusIzPartijeUToku()
    {
        var (a, aId) = await f.Igrac("h2h-on");
        await using var _ = a;
        int ja = await Ja("h2h-ja");
        // The end of a game is play's part: here the record is given its scores and seats' results directly.
        async Task Odigrana(GameLocalStatuses moj, GameLocalStatuses njegov)
        {
            // Builds a finished game directly through the Store: the client gets 300 points and a
            // the 250, each seat gets the given status, then the game is marked Zavrseno.
            int gameId = await a.Kreiraj(2);
            await f.Store.Pridruzi(gameId, ja);
            await f.Store.Zapocni(gameId, aId);
            var game = f.Store.FindGame(gameId);
            game.MetaDateListaProtivnika.ForEach(m => (m.Score, m.LocalStatus) = m.PlayerId == ja ? (300, moj) : (250, njegov));
            await f.Store.PostaviStatus(game, GameStatuses.Zavrseno);
        }
        await Odigrana(GameLocalStatuses.Pobijedio, GameLocalStatuses.Izgubio);
        // I left the second with more points: he won it
        await Odigrana(GameLocalStatuses.Napustio, GameLocalStatuses.Pobijedio);

        // In both games the client scored 300 against 250, yet the results are one win each, with
        // Ishod 1 and -1. The outcome follows the seat status, not the score.
        var h = await Facade.Instance.GetH2H(aId);
        Assert.Equal((2, 1, 1, "h2h-on"), (h.Odigrano, h.MojePobjede, h.NjegovePobjede, h.ProtivnikNick));
        Assert.Equal(new[] { (300, 250, 1), (300, 250, -1) }, h.Mecevi.OrderBy(m => m.GameId).Select(m => (m.MojRezultat, m.NjegovRezultat, m.Ishod)));

        // The list pass: my status comes from the game in progress, though the pass goes on on another thread after
        // that game's moves are fetched, and a finished game of mine follows it in the server's list.
        var uToku = f.Store.FindGame(f.Store.Games().First(g => g.MetaDateListaProtivnika.Any(m => m.PlayerId == ja)).GameId);
        // Turns one of the client's finished games back into one in progress, with the client's
        // seat playing.
        uToku.Status = GameStatuses.UToku;
        uToku.MetaDateListaProtivnika.First(m => m.PlayerId == ja).LocalStatus = GameLocalStatuses.Igra;
        // With no MyGame, the logged user's status can come only from the list pass.
        GlobalCache.Instance.MyGame = null;
        // The pass runs under NovaNitPoNastavku, so each continuation after an await resumes on a
        // new thread.
        await NovaNitPoNastavku.Pokreni(Facade.Instance.RefreshGames);
        Assert.Equal(GameLocalStatuses.Igra, GlobalCache.Instance.LoggedUser.LocalStatus);
        // Puts the record back to finished, since the fixture's store outlives this test.
        uToku.Status = GameStatuses.Zavrseno;
        await f.SignOut();
    }

    /// <summary>Runs each continuation on a thread of its own, as the thread pool may.</summary>
    sealed class NovaNitPoNastavku : SynchronizationContext
    {
        /// <summary>
        /// The context is set on each new thread, so awaits inside the callback capture it again
        /// and their continuations also get fresh threads.
        /// </summary>
        public override void Post(SendOrPostCallback d, object stanje) => new Thread(() => { SetSynchronizationContext(this); d(stanje); }).Start();

        public static Task Pokreni(Func<Task> posao)
        {
            var gotovo = new TaskCompletionSource();
            // The async callback returns void, so its outcome, or its exception, reaches the
            // caller only through gotovo.
            new NovaNitPoNastavku().Post(async _ =>
            {
                try { await posao(); gotovo.SetResult(); }
                catch (Exception ex) { gotovo.SetException(ex); }
            }, null);
            return gotovo.Task;
        }
    }
}
