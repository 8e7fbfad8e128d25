/*
 * Drives the client Facade against the in-process server to check several areas: the online list,
 * favourites, search, profile stats, profile settings, changes of nick, e-mail and password, and
 * live hub updates. Each test creates its accounts through the fixture and signs in through the
 * Facade, so GlobalCache holds the logged user. Most tests sign out in a finally block, so the
 * next test in the shared collection starts with nobody signed in. When a second player is needed,
 * it is a RawClient with its own token and hub connection, and this client must see his actions
 * through GlobalCache. Changes that arrive over the hub are awaited by polling instead of being
 * asserted at once.
 */
using System.Net;
using System.Net.Http.Json;
using AppRes;
using Businnes;
using Businnes.Facade;
using Common;

namespace Tests.Server;

/// <summary>
/// The online list, favourites, search, a player's profile and stats, the profile settings and the
/// account: the calls panelMaster, IgraciLista, panelPlayerStats and panelSettings make, and the
/// hub events that change what they show.
/// </summary>
[Collection("Server")]
public class PlayersTests
{
    /// <summary>
    /// The collection's single fixture, shared by every test class in it: the server, its Store and
    /// the sign-in helpers.
    /// </summary>
    readonly ServerFixture f;

    public PlayersTests(ServerFixture f) => this.f = f;

    /// <summary>
    /// Polls at most 100 times, every 50 ms, so hub-driven changes get about five seconds instead
    /// of the fixture's default ten.
    /// </summary>
    static Task Cekaj(Func<bool> uslov) => ServerFixture.Cekaj(uslov, 100);

    /// <summary>
    /// Looks the player up in a snapshot of the online list in GlobalCache and returns null when he
    /// is not there, which is how the tests see a player go offline.
    /// </summary>
    static Player UListi(int playerId) => GlobalCache.Instance.SnimakIgraca().FirstOrDefault(p => p.PlayerId == playerId);

    [Fact]
    public async Task SpisakOnlineIFavoriti()
    {
        // The second player is created, signed in and connected before this client signs in, so he
        // is already online when the list is first filled.
        var (drugi, drugiId) = await f.Igrac("online2");
        await using var _ = drugi;
        await f.NewAccount("online1", "sifra1");
        await f.SignIn("online1", "sifra1");
        try
        {
            // panelMaster, shown, watches the list and fills it at once.
            await Facade.Instance.SpisakIgracaPrisustvo(true);
            // Presence is switched on first so that the hub updates which follow reach the list
            // this call fills.
            await Facade.Instance.RefreshPlayers();
            Assert.True(UListi(drugiId).IsOnline);

            // IgraciLista's "add to favourites" (panelMaster.DodajFavorit), then the list as the next sign-in loads it.
            await Facade.Instance.AddFavorite(drugiId);
            // Reloading from the server checks what was stored, not only what the add did locally.
            await Facade.Instance.LoadFavorites();
            Assert.Contains(drugiId, GlobalCache.Instance.FavoriteIds);
            // Single holds because he is this fresh account's only favourite; his online flag
            // matches the list he is in.
            Assert.True(GlobalCache.Instance.SnimakFavorita().Single().IsOnline);

            // He sits down in a running game (the game areas call SetPlaying), then leaves.
            await f.Store.SetPlaying(drugiId, true);
            // SetPlaying acts on the server's store directly, and the client learns of it only
            // through the hub, hence the wait.
            await Cekaj(() => UListi(drugiId).IsPlaying);
            await drugi.Hub.StopAsync();
            // Stopping his hub takes him off the list; the wait ends when UListi returns null.
            await Cekaj(() => UListi(drugiId) == null);
            // After he leaves, the favourite stays listed but now shows as offline.
            Assert.False(GlobalCache.Instance.SnimakFavorita().Single().IsOnline);

            // Removing him and then reloading leaves the favourites empty.
            await Facade.Instance.RemoveFavorite(drugiId);
            await Facade.Instance.LoadFavorites();
            Assert.Empty(GlobalCache.Instance.SnimakFavorita());
        }
        finally { await f.SignOut(); }
    }

    [Fact]
    public async Task PretragaIBrisanjeNaloga_SkrivenDoSljedecePrijave()
    {
        await f.NewAccount("nestaje7", "sifra1");
        await f.NewAccount("nestaje8", "sifra1");
        await f.SignIn("nestaje7", "sifra1");
        // The signed-in account deletes itself; the test then checks that it stays out of search
        // until it signs in again.
        Assert.True(await Facade.Instance.DeleteAccount());
        await f.SignOut();

        await f.SignIn("nestaje8", "sifra1");
        try
        {
            // Search ignores case: "NESTAJE" finds only nestaje8, so the deleted nestaje7 is
            // hidden.
            Assert.Equal(new[] { "nestaje8" }, (await Facade.Instance.SearchPlayers("NESTAJE")).Players.Select(p => p.NickName));
            await using var vracen = new RawClient(f.Url);
            // Signing nestaje7 in again through a raw client still answers OK, and after that the
            // account shows in search once more.
            Assert.Equal(HttpStatusCode.OK, await vracen.Login("nestaje7", "sifra1"));
            var nadjeni = await Facade.Instance.SearchPlayers("estaje");
            // A part of the nick matches both accounts, in this order, and two results do not set
            // TooMany.
            Assert.Equal(new[] { "nestaje7", "nestaje8" }, nadjeni.Players.Select(p => p.NickName));
            Assert.False(nadjeni.TooMany);
        }
        finally { await f.SignOut(); }
    }

    [Fact]
    public async Task ProfilIStatistika()
    {
        var (drugi, drugiId) = await f.Igrac("profil2");
        await using var _ = drugi;
        await f.NewAccount("profil1", "sifra1");
        // Registers profil3 with profil1's RefCode, which gives profil1 one recruit. With no
        // e-mail the answer is "ok-bezmejla".
        Assert.Equal("ok-bezmejla", await Facade.Instance.SavePlayer(new Player(0, "profil3", null), "sifra1", f.Store.FindAccount("profil1").RefCode));
        await f.SignIn("profil1", "sifra1");
        try
        {
            int ja = GlobalCache.Instance.LoggedUser.PlayerId;
            // panelPlayerStats.UrediOpis on the own profile.
            Assert.Equal("", await Facade.Instance.PostaviOpis("  Volim jamb "));
            // A text of 141 characters is refused with "predugacko".
            Assert.Equal("predugacko", await Facade.Instance.PostaviOpis(new string('x', 141)));

            // A game the two finished, as the store keeps it once play ends; panelGame pins it on the profile.
            var (_, gameId) = await f.Store.NovaPartija(ja, GameTypes.StandardniPotez, 2, VrstaRangiranosti.Rangirana, KombinacijaName.Kombinacija_1, 6, 60, 0, new() { ColumnTyps.OdozgoNaDole });
            // The second player joins the game the store opened with this player as owner. The
            // game is then marked finished by hand: 20 minutes long, with this player winning 300
            // to 250.
            await f.Store.Pridruzi(gameId, drugiId);
            var g = f.Store.FindGame(gameId);
            (g.Status, g.StartTime, g.EndTime) = (GameStatuses.Zavrseno, DateTime.UtcNow.AddMinutes(-20), DateTime.UtcNow);
            (g.MetaDateListaProtivnika[0].Score, g.MetaDateListaProtivnika[0].LocalStatus) = (300, GameLocalStatuses.Pobijedio);
            (g.MetaDateListaProtivnika[1].Score, g.MetaDateListaProtivnika[1].LocalStatus) = (250, GameLocalStatuses.Izgubio);
            // Pinning the finished game with the comment "moja" answers the empty string, meaning
            // success.
            Assert.Equal("", await Facade.Instance.PostaviIstaknutu(gameId, "moja"));

            var moj = await Facade.Instance.GetPlayerStats(ja);
            // In the own view the token count is 0 rather than null. One game and one win give 100
            // percent.
            Assert.Equal(("Volim jamb", "profil1", (int?)0, 1, 1, 100), (moj.Opis, moj.Slug, moj.Tokeni, moj.Partije, moj.Pobjede, moj.WinRatePercent));
            var vrsta = Assert.Single(moj.VrsteIgre);
            // There is one row for the kind of game played: combination 1, six dice, one ranked
            // game, and a best of 300 in this game.
            Assert.Equal((1, 6, 1, 300, gameId), (vrsta.Kombinacija, vrsta.BrojKockica, vrsta.Rangirano, vrsta.Najbolji, vrsta.NajboljiGameId));
            // The average of 20 minutes comes from the StartTime and EndTime set above.
            Assert.Equal((300, "moja", 20), (moj.Istaknuta.Rezultat, moj.Istaknuta.Komentar, moj.Navike.ProsjekMinuta));
            // The pioneer group is left out of the check, and the other two are sorted by group:
            // one recruit and one win, each with 4 more needed for the next level.
            var bedzevi = moj.Bedzevi.Where(b => b.Grupa != "pionir").OrderBy(b => b.Grupa).ToList();
            Assert.Equal(new[] { ("regruter-bronze", 1, 4), ("sampion-bronze", 1, 4) }, bedzevi.Select(b => (b.ImageRef, b.Broj, b.JosDoSljedeceg)));
            using var http = new HttpClient();
            // Each badge image is served as a PNG under /badges/.
            Assert.Equal("image/png", (await http.GetAsync(f.Url + "/badges/" + bedzevi[0].ImageRef + ".png")).Content.Headers.ContentType.MediaType);

            var njegov = await Facade.Instance.GetPlayerStats(drugiId);
            // In another player's view the tokens are hidden as null; one loss and no wins give 0
            // percent.
            Assert.Equal(("profil2", true, (int?)null, 1, 0), (njegov.NickName, njegov.IsOnline, njegov.Tokeni, njegov.Porazi, njegov.WinRatePercent));
            // A description that was never set comes back as null, not as an empty string.
            Assert.Null(njegov.Opis);
            // An id with no account gives null instead of stats.
            Assert.Null(await Facade.Instance.GetPlayerStats(987654));
        }
        finally { await f.SignOut(); }
    }

    [Fact]
    public async Task PodesavanjaProfila_JavnaStranicaGrupeIstaknutaZastava()
    {
        var (drugi, drugiId) = await f.Igrac("zastava2");
        await using var _ = drugi;
        await f.NewAccount("zastava1", "sifra1");
        await f.SignIn("zastava1", "sifra1");
        try
        {
            int ja = GlobalCache.Instance.LoggedUser.PlayerId;
            // With the profile private, the public stats further down carry no slug, while
            // ProfilPodesavanja still returns it.
            Assert.True(await Facade.Instance.PostaviJavniProfil(false));
            await Facade.Instance.SetEmailGroups("promo,turniri");
            // Id 0 clears the pinned game and succeeds; an id with no game answers "partija".
            Assert.Equal("", await Facade.Instance.PostaviIstaknutu(0, ""));
            Assert.Equal("partija", await Facade.Instance.PostaviIstaknutu(424242, ""));
            var pp = await Facade.Instance.ProfilPodesavanja();
            Assert.Equal(("zastava1", false, 0), (pp.Slug, pp.Javni, pp.IstaknutaPartijaId));
            Assert.Equal("promo,turniri", await Facade.Instance.GetEmailGroups());
            Assert.Null((await Facade.Instance.GetPlayerStats(ja)).Slug);

            // An unknown country code is refused. "ME" is accepted and arrives on the logged user
            // lower-cased, so it is awaited rather than asserted at once.
            Assert.False(await Facade.Instance.SetCountry("nije-zemlja"));
            Assert.True(await Facade.Instance.SetCountry("ME"));
            await Cekaj(() => GlobalCache.Instance.LoggedUser.Country == "me");

            // Another player changes his flag: the online list shows it.
            await Facade.Instance.SpisakIgracaPrisustvo(true);
            await Facade.Instance.RefreshPlayers();
            // The other player changes his flag over plain HTTP, and the change reaches this
            // client's online list.
            await drugi.Http.PostAsJsonAsync("api/players/country", new { country = "de" });
            await Cekaj(() => UListi(drugiId).Country == "de");
        }
        finally { await f.SignOut(); }
    }

    [Fact]
    public async Task PromjenaNadimka_CijenaZauzetICooldown()
    {
        var (drugi, _) = await f.Igrac("nadimak2");
        await using var _ = drugi;
        await f.NewAccount("nadimak1", "sifra1");
        await f.SignIn("nadimak1", "sifra1");
        try
        {
            int ja = GlobalCache.Instance.LoggedUser.PlayerId;
            var info = await Facade.Instance.NickInfo();
            // The first change costs 500 tokens, there is no cooldown yet, and the new account
            // holds no tokens.
            Assert.Equal((500, 0, 0), (info.CijenaSljedece, info.CooldownSekundi, info.Tokens));
            Assert.Equal("nema-tokena", (await Facade.Instance.ChangeNick("nadimak3")).Greska);

            // Puts 600 tokens on the account directly through the store.
            await f.Store.Dodaj(ja, 600);
            // Taken nicks are compared without case, so "NADIMAK2" clashes with nadimak2.
            Assert.Equal("nick-zauzet", (await Facade.Instance.ChangeNick("NADIMAK2")).Greska);
            // The listener is set before the change so that the other player's UpdateNick,
            // carrying the id and the new nick, cannot be missed.
            var cujeDrugi = drugi.Next("UpdateNick", typeof(int), typeof(string));
            var rez = await Facade.Instance.ChangeNick("nadimak3");
            Assert.True(rez.Ok);
            // 600 minus 500 leaves 100.
            Assert.Equal(100, rez.Tokens);
            Assert.Equal(new object[] { ja, "nadimak3" }, await cujeDrugi);
            await Cekaj(() => GlobalCache.Instance.LoggedUser.NickName == "nadimak3" && GlobalCache.Instance.LoggedUser.TokenCount == 100);

            // Another 500 brings the balance to 600. A second change during the cooldown fails,
            // reports 29 to 30 days left, and takes no tokens.
            await f.Store.Dodaj(ja, 500);
            rez = await Facade.Instance.ChangeNick("nadimak4");
            Assert.Equal("cooldown", rez.Greska);
            Assert.InRange(rez.CooldownSekundi, 29 * 86400, 30 * 86400);
            Assert.Equal(600, f.Store.Tokens(ja));
        }
        finally { await f.SignOut(); }
    }

    [Fact]
    public async Task PromjenaEmaila_PoLinkuIZauzet()
    {
        var (drugi, _) = await f.Igrac("mejl2", "mejl2@example.com");
        await using var _ = drugi;
        await f.NewAccount("mejl1", "sifra1", "mejl1@example.com");
        await f.SignIn("mejl1", "sifra1");
        try
        {
            // An address that another account uses is refused even in other case, and the
            // taken-address message goes into the client's error messages.
            Assert.False(await Facade.Instance.SaveEmail("MEJL2@example.com"));
            Assert.Contains(Resource.GetString("MsgEmailZauzet"), GlobalCache.Instance.ErrorMessagegge);

            // The new address is confirmed by opening the link mailed to it. AfterLogin then
            // reloads the logged user, who shows the new address.
            Assert.True(await Facade.Instance.SaveEmail("novi1@example.com"));
            await f.OpenLink("novi1@example.com");
            await Facade.Instance.AfterLogin();
            Assert.Equal("novi1@example.com", GlobalCache.Instance.LoggedUser.EMail);
        }
        finally { await f.SignOut(); }
    }

    [Fact]
    public async Task PromjenaSifre_PogresnaTrenutna()
    {
        await f.NewAccount("lozinka1", "stara1");
        await f.SignIn("lozinka1", "stara1");
        // The current password is checked before the new one is saved.
        Assert.False(await Facade.Instance.IsThatMyPass("pogresna"));
        Assert.True(await Facade.Instance.IsThatMyPass("stara1"));
        Assert.True(await Facade.Instance.SavePass("nova12"));
        await f.SignOut();

        // A fresh raw client checks on the server that the old password now gets 401 and the new
        // one gets OK.
        await using var klijent = new RawClient(f.Url);
        Assert.Equal(HttpStatusCode.Unauthorized, await klijent.Login("lozinka1", "stara1"));
        Assert.Equal(HttpStatusCode.OK, await klijent.Login("lozinka1", "nova12"));
    }

    /// <summary>Avatar, skins and premium change in other areas; the server tells it the way they will.</summary>
    [Fact]
    public async Task ZiveIzmjene_AvatarSkinPremium()
    {
        var (drugi, drugiId) = await f.Igrac("izgled2");
        await using var _ = drugi;
        await f.NewAccount("izgled1", "sifra1");
        await f.SignIn("izgled1", "sifra1");
        try
        {
            await Facade.Instance.SpisakIgracaPrisustvo(true);
            await Facade.Instance.RefreshPlayers();
            // The store raises the avatar and skin events for the other player, as the areas that
            // change them would.
            await f.Store.NotifySignedIn("UpdateAvatar", drugiId, AvatarPutanje.KindUpload, "slika7", 3);
            await f.Store.NotifySignedIn("UpdateSkin", drugiId, "Kockice-2", "tabela-1", "efekat-3");
            // All six fields must have changed on his entry in the list.
            await Cekaj(() => UListi(drugiId) is { AvatarKind: AvatarPutanje.KindUpload, AvatarRef: "slika7", AvatarFrame: 3, SkinKockice: "Kockice-2", SkinTabela: "tabela-1", SkinEfekti: "efekat-3" });

            var premium = DateTime.UtcNow.AddDays(30);
            // Premium is set on this player's account in the store, and the flag and end date
            // reach the logged user through the hub.
            await f.Store.SetPremium(GlobalCache.Instance.LoggedUser.PlayerId, premium);
            await Cekaj(() => GlobalCache.Instance.LoggedUser.IsPramion);
            // The end date is kept in local time.
            Assert.Equal(premium.ToLocalTime(), GlobalCache.Instance.LoggedUser.PremionTo);
        }
        finally { await f.SignOut(); }
    }
}
