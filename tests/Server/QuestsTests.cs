/*
 * Tests the weekly quests, the rank lists and the referral flow through the Facade against the
 * in-process server of the shared fixture. Each test signs in through `Prijavi` or the fixture and
 * finishes games in one of two ways. `Odigrana` plays a real game over HTTP with a second
 * `RawClient`. `Zavrsena` writes a finished game straight into the store. The other clients are
 * collected in `drugi` so that `DisposeAsync` can close them and sign the Facade out for the next
 * test in the collection.
 */
using System.Net.Http.Json;
using AppRes;
using Businnes;
using Businnes.Facade;
using Common;

namespace Tests.Server;

/// <summary>
/// Weekly quests, rank lists and referral: the calls panelMaster (tabZadaci, tabRezultati, the
/// referral page) and panelPlayer's referral code make, after games the store has seen finish.
/// </summary>
[Collection("Server")]
public class QuestsTests : IAsyncLifetime
{
    readonly ServerFixture f;
    /// <summary>
    /// Second-player clients opened by `Odigrana`; they are added before any assert so that a
    /// failing test still disposes them.
    /// </summary>
    readonly List<RawClient> drugi = new();

    public QuestsTests(ServerFixture f) => this.f = f;

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        foreach (var k in drugi) await k.DisposeAsync();
        // Signs out only if a sign-in happened, so a test that never signed in doesn't wait on
        // `SignOut`'s two `LogOffIsEnded` events.
        if (Ja != null) await f.SignOut();
    }

    static Player Ja => GlobalCache.Instance.LoggedUser;

    /// <summary>
    /// Up to 100 looks of 50 ms each, so five seconds instead of the fixture's default ten.
    /// </summary>
    static Task Cekaj(Func<bool> uslov) => ServerFixture.Cekaj(uslov, 100);

    async Task<int> Prijavi(string nick)
    {
        await f.NewAccount(nick, "sifra1");
        await f.SignIn(nick, "sifra1");
        // `Ja` is read after `SignIn` has waited for the login to finish, so it is the new player.
        return Ja.PlayerId;
    }

    /// <summary>A ranked one-on-one game (Kombinacija_1) another player opens and I join, played to its end: he resigns, I don't play on.</summary>
    async Task<int> Odigrana(string protivnik)
    {
        var (a, _) = await f.Igrac(protivnik);
        drugi.Add(a);
        int gameId = await a.Kreiraj(2, rangiranost: 0);
        // The Facade has to refresh its game list to know the game the other client just opened
        // before it can join it.
        await Facade.Instance.RefreshGames();
        await Facade.Instance.AddPlayerInGame(gameId);
        (await a.Http.PostAsJsonAsync($"api/games/{gameId}/start", new { })).EnsureSuccessStatusCode();
        (await a.Http.PostAsJsonAsync($"api/games/{gameId}/resign", new { })).EnsureSuccessStatusCode();
        // Answers the opponent's resignation with `false`, so the game is closed rather than
        // played on alone.
        await Facade.Instance.PredajaNastavak(gameId, false);
        Assert.Equal(GameStatuses.Zavrseno, f.Store.FindGame(gameId).Status);
        return gameId;
    }

    /// <summary>A ranked one-on-one game as the store keeps it once play has ended it: each seat's final score, the best Pobijedio.</summary>
    async Task<int> Zavrsena(KombinacijaName kombinacija, (int Id, int Bodovi) prvi, (int Id, int Bodovi) drugi)
    {
        // The first seat's player is the game's owner and the second joins, so the metadata list
        // is zipped with the seats in that order.
        var (_, gameId) = await f.Store.NovaPartija(prvi.Id, GameTypes.StandardniPotez, 2, VrstaRangiranosti.Rangirana, kombinacija, 5, 60, 0, new() { ColumnTyps.OdozgoNaDole });
        await f.Store.Pridruzi(gameId, drugi.Id);
        var g = f.Store.FindGame(gameId);
        // A tie gives both seats `Pobijedio`, because each score equals the maximum. With (100,
        // 80) the first seat wins and the second loses.
        foreach (var (m, s) in g.MetaDateListaProtivnika.Zip(new[] { prvi, drugi }))
            (m.Score, m.LocalStatus) = (s.Bodovi, s.Bodovi == Math.Max(prvi.Bodovi, drugi.Bodovi) ? GameLocalStatuses.Pobijedio : GameLocalStatuses.Izgubio);
        (g.Status, g.EndTime) = (GameStatuses.Zavrseno, DateTime.UtcNow);
        return gameId;
    }

    /// <summary>
    /// Only registers the account; the Facade stays signed in as before.
    /// </summary>
    async Task<int> Igrac(string nick) => f.Store.FindAccount(await f.NewAccount(nick, "sifra1")).Player.PlayerId;

    [Fact]
    public async Task Zadaci_NapredakPoslijePartije_PreuzimanjeJednom()
    {
        string cilj = f.App.Configuration["Zadaci:Sedmicni:0:Cilj"];
        // A goal of 1 lets the single game of `Odigrana` finish the quest at index 0. The old
        // value is restored in `finally` so the other tests keep the configured goal.
        f.App.Configuration["Zadaci:Sedmicni:0:Cilj"] = "1";
        try
        {
            await Prijavi("zad-ja");
            await Odigrana("zad-a");

            // pM.OsvjeziZadatke: every row's text is a client text; one game counts for all but the club quest.
            var z = await Facade.Instance.GetQuests();
            Assert.Same(z, GlobalCache.Instance.Zadaci);
            Assert.All(z.Zadaci.Append(z.Bonus), q => Assert.NotNull(Resource.GetString(q.OpisKljuc)));
            var po = z.Zadaci.ToDictionary(q => (QuestGroup)q.Grupa);
            // Four quests get the one game and the club quest stays at 0, since this player has no
            // club.
            Assert.Equal(new[] { 1, 1, 1, 1, 0 }, z.Zadaci.Select(q => q.Napredak));
            Assert.True(po[QuestGroup.Klub].TraziKlub);
            Assert.Equal((true, 1), (po[QuestGroup.Angazman].Zavrsen, z.BrojNepreuzetih));
            // The week's end lies in the future and at most seven days ahead.
            Assert.True(z.KrajUtc > DateTime.UtcNow && z.KrajUtc <= DateTime.UtcNow.AddDays(7));

            // btnZadatakClaim_Click: the reward is credited once; an unfinished quest credits nothing.
            int prije = Ja.TokenCount;
            Assert.Equal(po[QuestGroup.Angazman].Nagrada, await Facade.Instance.ClaimQuest(po[QuestGroup.Angazman].QuestId));
            // The client's token count changes when the server's push arrives, so this waits for
            // it instead of reading it at once.
            await Cekaj(() => Ja.TokenCount == prije + po[QuestGroup.Angazman].Nagrada);
            // A second claim of the same quest and a claim of an unfinished quest both credit 0.
            Assert.Equal(0, await Facade.Instance.ClaimQuest(po[QuestGroup.Angazman].QuestId));
            Assert.Equal(0, await Facade.Instance.ClaimQuest(po[QuestGroup.Vjestina].QuestId));
            z = await Facade.Instance.GetQuests();
            // `Zadaci[0]` here is the quest just claimed, now marked `Preuzet`, and no finished
            // quest is left unclaimed.
            Assert.Equal((true, 0), (z.Zadaci[0].Preuzet, z.BrojNepreuzetih));
            // Checks the server's own balance, not only the client's.
            Assert.Equal(prije + po[QuestGroup.Angazman].Nagrada, f.Store.Tokens(Ja.PlayerId));
        }
        finally { f.App.Configuration["Zadaci:Sedmicni:0:Cilj"] = cilj; }
    }

    [Fact]
    public async Task RangLista_MojePlasmanPoslijePartije()
    {
        int ja = await Prijavi("rang-ja");
        int gameId = await Odigrana("rang-a");
        Assert.NotEmpty(GlobalCache.Instance.RangNagrade);

        // pM.RangOsvjezi: Kombinacija_1 this week, both tables, with the rewards of the settings.
        var lista = await Facade.Instance.GetRangListe("2", (int)KombinacijaName.Kombinacija_1, "sedmica", "svi");
        // Exactly one row is mine, and it names the game just played.
        var moj = Assert.Single(lista.Najbolji, r => r.PlayerId1 == ja);
        Assert.Equal((gameId, moj.Rang), (moj.GameId, lista.MojNajbolji.Rang));
        Assert.Equal(ja, lista.MojTopN.PlayerId1);
        Assert.Equal(new[] { 100, 50, 25 }, lista.NagradaNajbolji);
        Assert.Empty(lista.NagradaTopN);
        // The main table is one table; the one who left is on none.
        lista = await Facade.Instance.GetRangListe("2", YambServer.Store.KombinacijaKompozit, "global", "svi");
        Assert.Equal(ja, lista.MojNajbolji.PlayerId1);
        // The main table has no top-N table.
        Assert.Empty(lista.TopN);
        // The player who resigned is on no row.
        Assert.DoesNotContain(lista.Najbolji, r => r.Igrac == "rang-a");
    }

    [Fact]
    public async Task RangLista_Redoslijed_FavoritiIKlubovi()
    {
        int p1 = await Igrac("red-1"), p2 = await Igrac("red-2"), p3 = await Igrac("red-3");
        await Zavrsena(KombinacijaName.Kombinacija_2, (p1, 100), (p2, 80));
        await Zavrsena(KombinacijaName.Kombinacija_2, (p2, 120), (p3, 90));
        await Zavrsena(KombinacijaName.Kombinacija_2, (p1, 110), (p3, 70));
        await f.SignIn("red-1", "sifra1");
        var nasi = new[] { p1, p2, p3 };

        // Best result: 120, 110, 90; sum of the best: 210, 200, 160. Ranks follow the order.
        var lista = await Facade.Instance.GetRangListe("2", (int)KombinacijaName.Kombinacija_2, "global", "svi");
        // Other tests share the server, so only these three players' rows are compared.
        var najbolji = lista.Najbolji.Where(r => nasi.Contains(r.PlayerId1)).ToList();
        Assert.Equal(new[] { (p2, 120), (p1, 110), (p3, 90) }, najbolji.Select(r => (r.PlayerId1, r.Rezultat)));
        // Sums of each player's results: p1 100+110=210, p2 80+120=200, p3 90+70=160.
        Assert.Equal(new[] { (p1, 210), (p2, 200), (p3, 160) }, lista.TopN.Where(r => nasi.Contains(r.PlayerId1)).Select(r => (r.PlayerId1, r.Rezultat)));
        Assert.True(najbolji[0].Rang < najbolji[1].Rang && najbolji[1].Rang < najbolji[2].Rang);
        // Signed in as red-1, so `MojTopN` is p1's row.
        Assert.Equal(lista.TopN.Single(r => r.PlayerId1 == p1).Rang, lista.MojTopN.Rang);

        // Favourites: me and red-3 only.
        await Facade.Instance.AddFavorite(p3);
        lista = await Facade.Instance.GetRangListe("2", (int)KombinacijaName.Kombinacija_2, "global", "favorites");
        Assert.Equal(new[] { p1, p3 }, lista.Najbolji.Select(r => r.PlayerId1));
        // On the favourites list p1 (110) is ahead of p3 (90), so my rank is 1.
        Assert.Equal(1, lista.MojNajbolji.Rang);

        // Clubs: my club by its members' main-table score.
        int klub = (await Facade.Instance.KreirajKlub("Rangirani", "RNG", "#FF1E90FF", "#FFFFFFFF", "", ClubJoinPolicy.Otvoren)).ClubId;
        lista = await Facade.Instance.GetRangListe("2", YambServer.Store.KombinacijaKompozit, "global", "club");
        // The new club has me as its only member, so its main-table result is my 110.
        Assert.Equal((klub, true, 110), (lista.MojNajbolji.PlayerId1, lista.MojNajbolji.JeKlub, lista.MojNajbolji.Rezultat));
    }

    [Fact]
    public async Task Referral_KodRegistracijaShema()
    {
        int ja = await Prijavi("ref-ja");
        var moj = await Facade.Instance.GetReferral();
        Assert.Empty(moj.Redovi);

        // panelPlayer: the code is checked, then the account is registered with it.
        var r = await Facade.Instance.ResolveReferralKod(moj.MojKod.ToLowerInvariant());
        Assert.Equal((true, "ref-ja"), (r.Ok, r.InviterNick));
        Assert.False((await Facade.Instance.ResolveReferralKod("NEMA-TAKVOG")).Ok);
        // "ok-bezmejla" is the answer when the new account gives no e-mail.
        Assert.Equal("ok-bezmejla", await Facade.Instance.SavePlayer(new Player(0, "ref-pozvani", null), "sifra1", moj.MojKod, "sr"));
        var red = Assert.Single((await Facade.Instance.GetReferral()).Redovi);
        Assert.Equal(("ref-pozvani", (int)ReferralStatus.Pending), (red.InvitedNick, red.Status));

        // His first ranked game: I choose a scheme, and this week already pays.
        await Zavrsena(KombinacijaName.Kombinacija_1, (f.Store.FindAccount("ref-pozvani").Player.PlayerId, 60), (await Igrac("ref-drugi"), 50));
        moj = await Facade.Instance.GetReferral();
        Assert.Equal(((int)ReferralStatus.Awaiting, 1), (moj.Redovi[0].Status, moj.BrojNovih));
        Assert.NotNull(moj.Redovi[0].ChoiceDeadlineUtc);
        int prije = Ja.TokenCount;
        Assert.True(await Facade.Instance.IzaberiReferralShemu(red.ReferralId, moj.Seme[0].Sifra));
        // A scheme can be chosen only once; the second choice is refused.
        Assert.False(await Facade.Instance.IzaberiReferralShemu(red.ReferralId, moj.Seme[0].Sifra));
        red = (await Facade.Instance.GetReferral()).Redovi[0];
        Assert.Equal(((int)ReferralStatus.Active, 1, moj.Seme[0].Iznos, true), (red.Status, red.WeeksCounted, red.TotalEarned, red.OdigraoOveSedmice));
        // The first week is paid at once: one week is counted, the earnings equal the scheme's
        // amount, and the tokens reach the client.
        await Cekaj(() => Ja.TokenCount == prije + moj.Seme[0].Iznos);
    }
}
