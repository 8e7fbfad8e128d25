/*
 * Club tests that drive one running server along two paths. The signed-in client goes through the
 * Facade, and GlobalCache holds its logged-in player and club tags. Extra players are RawClients
 * that call the HTTP API directly and listen on the hub. Each test signs in its own nicks, founds
 * a club over the API (Osnuj) or through the Facade (Moj), and then checks both call results and
 * the live events that follow. Each awaited event is requested before the call that triggers it
 * and awaited only afterwards, so an event sent during that call can still be caught.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Businnes;
using Businnes.Facade;
using Businnes.Service;
using Common;
using static Tests.Server.ServerFixture;

namespace Tests.Server;

/// <summary>Clubs: the calls panelClubs, ClubEditDialog and MainWindow's club prompts make, and the live club events.</summary>
[Collection("Server")]
public class ClubsTests : IAsyncLifetime
{
    /// <summary>
    /// One fixture is shared by every test in the "Server" collection, so all the tests here talk
    /// to the same server instance.
    /// </summary>
    readonly ServerFixture f;
    /// <summary>
    /// These are the extra players made by Igrac, collected so that DisposeAsync can close them.
    /// The signed-in Facade client is not kept here.
    /// </summary>
    readonly List<RawClient> drugi = new();

    public ClubsTests(ServerFixture f) => this.f = f;

    /// <summary>
    /// There is no per-test setup, because each test makes its own accounts and clubs.
    /// </summary>
    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>
    /// Cleanup runs after each test, even a failed one, so the next test in the collection starts
    /// with no extra hub clients open.
    /// </summary>
    public async Task DisposeAsync()
    {
        foreach (var k in drugi) await k.DisposeAsync();
        // The null check stops SignOut from being called for a test that failed before anyone
        // signed in.
        if (GlobalCache.Instance.LoggedUser != null) await f.SignOut();
    }

    /// <summary>
    /// Creates and signs in the Facade-side player with a fixed password, and returns its id as
    /// GlobalCache now holds it. Later Facade calls in the test act as this player.
    /// </summary>
    async Task<int> Ja(string nick)
    {
        await f.NewAccount(nick, "sifra1");
        await f.SignIn(nick, "sifra1");
        return GlobalCache.Instance.LoggedUser.PlayerId;
    }

    /// <summary>Another player, signed in and on the hub.</summary>
    async Task<(RawClient K, int Id)> Igrac(string nick)
    {
        // The fixture's player is also recorded in drugi so that its client gets disposed.
        var igrac = await f.Igrac(nick);
        drugi.Add(igrac.Klijent);
        return igrac;
    }

    /// <summary>
    /// When no body is given, an empty JSON object is posted. The response body is parsed as a
    /// JsonElement, from which callers read fields such as clubId or poslatZahtjev.
    /// </summary>
    static async Task<JsonElement> Post(RawClient k, string put, object tijelo = null) =>
        await (await k.Http.PostAsJsonAsync(put, tijelo ?? new { })).Content.ReadFromJsonAsync<JsonElement>();

    /// <summary>A club the other player founds (POST api/clubs): its id.</summary>
    static async Task<int> Osnuj(RawClient k, string ime, string tag, ClubJoinPolicy ulazak = ClubJoinPolicy.Otvoren) =>
        (await Post(k, "api/clubs", new { name = ime, tag, description = "", join = (int)ulazak })).GetProperty("clubId").GetInt32();

    /// <summary>A club the signed-in player founds through the Facade: its id.</summary>
    static async Task<int> Moj(string ime, string tag, ClubJoinPolicy ulazak = ClubJoinPolicy.Otvoren) =>
        (await Facade.Instance.KreirajKlub(ime, tag, "#FF1E90FF", "#FFFFFFFF", "", ulazak)).ClubId;

    /// <summary>
    /// The founder becomes the only member with the Admin role, at capacity 30, and the club's
    /// single event is Osnovan. Searching for lowercase "koc" finds the club, and an unknown term
    /// finds nothing. Founding a second club is refused with AdminSamoJedan.
    /// </summary>
    [Fact]
    public async Task Osnivanje_MojiKluboviDetaljiDogadjajiSpisak()
    {
        await Ja("klub-osnivac");
        var r = await Facade.Instance.KreirajKlub("Kockari", "KOC", "#FF112233", "#FFFFFFFF", "Igramo svaki dan", ClubJoinPolicy.Otvoren);
        Assert.True(r.Ok);
        // The tag cache is filled by a separate update, not by the call's result, so the test
        // waits until the new colour shows up there.
        await Cekaj(() => GlobalCache.Instance.ClubTagovi.TryGetValue(r.ClubId, out var t) && t.Color == "#FF112233");

        Assert.Equal(ClubRole.Admin, Assert.Single(await Facade.Instance.MojiKlubovi()).MojaUloga);
        var d = await Facade.Instance.KlubDetalji(r.ClubId);
        Assert.Equal(("Kockari", "Igramo svaki dan", 1, 30), (d.Name, d.Description, d.BrojClanova, d.Kapacitet));
        Assert.Equal(ClubEventTyp.Osnovan, Assert.Single(await Facade.Instance.KlubDogadjaji(r.ClubId)).Typ);
        Assert.Contains(await Facade.Instance.KluboviSpisak("koc"), c => c.ClubId == r.ClubId);
        Assert.Empty(await Facade.Instance.KluboviSpisak("nema takvog"));
        Assert.Equal("AdminSamoJedan", (await Facade.Instance.KreirajKlub("Drugi klub", "DRK", null, null, "", ClubJoinPolicy.Otvoren)).Greska);
    }

    /// <summary>
    /// A request to a NaZahtjev club only stays pending: it notifies the admin, and the requester
    /// has no role yet. After it is withdrawn, the flag clears. A fresh request that the admin then
    /// approves over HTTP makes the player a Clan.
    /// </summary>
    [Fact]
    public async Task ZahtjevZatvorenomKlubu_PovlacenjeIPrijem()
    {
        var (admin, _) = await Igrac("klub-vratar");
        int klub = await Osnuj(admin, "Zatvoreni", "ZAT", ClubJoinPolicy.NaZahtjev);
        int ja = await Ja("klub-molilac");

        // The admin's hub receives ClubPendingChanged carrying the club id.
        var ceka = admin.Next<int>("ClubPendingChanged");
        var r = await Facade.Instance.UdjiUKlub(klub, "Primite me");
        Assert.True(r.Ok && r.PoslatZahtjev);
        Assert.Equal(klub, await ceka);
        var d = await Facade.Instance.KlubDetalji(klub);
        Assert.True(d.ImamZahtjevNaCekanju);
        Assert.Null(d.MojaUloga);

        await Facade.Instance.PovuciZahtjevZaKlub(klub);
        Assert.False((await Facade.Instance.KlubDetalji(klub)).ImamZahtjevNaCekanju);

        await Facade.Instance.UdjiUKlub(klub);
        // The approval reaches the requester as ClubRequestResolved with the club id and true.
        var rijeseno = Dogadjaj(RefreshEventTyp.ClubRequestResolved);
        await Post(admin, $"api/clubs/{klub}/requests/{ja}/approve");
        Assert.Equal(new object[] { klub, true }, (object[])await rijeseno);
        Assert.Equal(ClubRole.Clan, Assert.Single(await Facade.Instance.MojiKlubovi()).MojaUloga);
    }

    /// <summary>
    /// The signed-in player is admin of a NaZahtjev club and handles two requests, accepting one
    /// and rejecting the other. The admin then invites the rejected player, promotes the member,
    /// and edits the club. Deleting the club fails while it still has a member and succeeds once
    /// that member has been kicked.
    /// </summary>
    [Fact]
    public async Task PrijemOdbijanjePozivUlogaUredjivanjeIzbacivanjeBrisanje()
    {
        await Ja("klub-upravnik");
        int klub = await Moj("Upravni", "UPR", ClubJoinPolicy.NaZahtjev);
        var (clan, clanId) = await Igrac("klub-kandidat");
        var (odbijeni, odbijeniId) = await Igrac("klub-odbijeni");
        var ceka = Dogadjaj(RefreshEventTyp.ClubPendingChanged);
        Assert.True((await Post(clan, $"api/clubs/{klub}/join", new { message = "Zdravo" })).GetProperty("poslatZahtjev").GetBoolean());
        Assert.Equal(klub, await ceka);
        await Post(odbijeni, $"api/clubs/{klub}/join");
        // Pending requests are listed in the order they were sent: the candidate's first, then the
        // rejected player's.
        Assert.Equal(new[] { clanId, odbijeniId }, (await Facade.Instance.KlubZahtjevi(klub)).Select(z => z.PlayerId));

        var primljen = clan.Next("ClubRequestResolved", typeof(int), typeof(bool));
        var odbijen = odbijeni.Next("ClubRequestResolved", typeof(int), typeof(bool));
        Assert.True((await Facade.Instance.PrihvatiZahtjev(klub, clanId)).Ok);
        Assert.True((await Facade.Instance.OdbijZahtjev(klub, odbijeniId)).Ok);
        Assert.Equal(new object[] { klub, true }, await primljen);
        Assert.Equal(new object[] { klub, false }, await odbijen);
        Assert.Empty(await Facade.Instance.KlubZahtjevi(klub));

        var poziv = odbijeni.Next("ClubInvite", typeof(int), typeof(string), typeof(string));
        Assert.True((await Facade.Instance.PozoviUKlub(klub, odbijeniId)).Ok);
        Assert.Equal(new object[] { klub, "Upravni", "UPR" }, await poziv);

        var uloga = clan.Next("ClubRoleChanged", typeof(int), typeof(int));
        Assert.True((await Facade.Instance.PromijeniUloguUKlubu(klub, clanId, ClubRole.Zamjenik)).Ok);
        Assert.Equal(new object[] { klub, (int)ClubRole.Zamjenik }, await uloga);

        // ClubTagChanged carries six arguments. Only the first four (club id, tag and the two
        // colours) are compared below.
        var tag = clan.Next("ClubTagChanged", typeof(int), typeof(string), typeof(string), typeof(string), typeof(int), typeof(string));
        Assert.True((await Facade.Instance.UrediKlub(klub, "UP", "#FF000000", "#FFFF0000", "Novi opis", ClubJoinPolicy.Otvoren)).Ok);
        Assert.Equal(new object[] { klub, "UP", "#FF000000", "#FFFF0000" }, (await tag)[..4]);
        var d = await Facade.Instance.KlubDetalji(klub);
        // The count of 2 is the admin plus the accepted member. The rejected player was only
        // invited, not added.
        Assert.Equal(("Novi opis", ClubJoinPolicy.Otvoren, 2), (d.Description, d.JoinPolicy, d.BrojClanova));

        // ObrisiKlub refuses with ImaClanova while another member remains. That is why the member
        // is kicked before the second attempt.
        Assert.Equal("ImaClanova", (await Facade.Instance.ObrisiKlub(klub)).Greska);
        var izbacen = clan.Next<int>("ClubMemberRemoved");
        Assert.True((await Facade.Instance.IzbaciIzKluba(klub, clanId)).Ok);
        Assert.Equal(klub, await izbacen);
        var obrisan = Dogadjaj(RefreshEventTyp.ClubDeleted);
        Assert.True((await Facade.Instance.ObrisiKlub(klub)).Ok);
        Assert.Equal(klub, await obrisan);
        Assert.Empty(await Facade.Instance.MojiKlubovi());
        // panelClubs.btnObrisiKlub_Click → Osvjezi(0) reloads the club still shown: gone, it is null
        Assert.Null(await Facade.Instance.KlubDetalji(klub));
    }

    /// <summary>
    /// Declining an invitation removes it from MojePozivnice. A second invitation, once accepted,
    /// makes the player a Clan, and the admin sees ClubMembershipChanged.
    /// </summary>
    [Fact]
    public async Task PozivnicaOdbijenaPaPrihvacena()
    {
        var (admin, _) = await Igrac("klub-pozivar");
        int klub = await Osnuj(admin, "Pozivni", "POZ");
        int ja = await Ja("klub-pozvani");

        var poziv = Dogadjaj(RefreshEventTyp.ClubInvite);
        await Post(admin, $"api/clubs/{klub}/invite", new { targetId = ja });
        Assert.Equal(new object[] { klub, "Pozivni", "POZ" }, (object[])await poziv);
        Assert.Equal(klub, Assert.Single(await Facade.Instance.MojePozivnice()).ClubId);
        await Facade.Instance.OdbijPozivUKlub(klub);
        Assert.Empty(await Facade.Instance.MojePozivnice());

        await Post(admin, $"api/clubs/{klub}/invite", new { targetId = ja });
        var clanstvo = admin.Next("ClubMembershipChanged");
        Assert.True((await Facade.Instance.PrihvatiPozivUKlub(klub)).Ok);
        await clanstvo;
        Assert.Equal(ClubRole.Clan, (await Facade.Instance.KlubDetalji(klub)).MojaUloga);
    }

    /// <summary>
    /// Joining an Otvoren club takes effect at once, with no request. Presence is switched on
    /// before the admin's PUT, and after that the ClubChanged event for the club is expected.
    /// </summary>
    [Fact]
    public async Task UlazakUOtvorenKlub_PromjenaUzivo_Napustanje()
    {
        var (admin, adminId) = await Igrac("klub-domacin");
        int klub = await Osnuj(admin, "Otvoreni", "OTV");
        int ja = await Ja("klub-gost");

        var r = await Facade.Instance.UdjiUKlub(klub);
        Assert.True(r.Ok && !r.PoslatZahtjev);
        Assert.Equal(klub, Assert.Single(await Facade.Instance.MojiKlubovi()).ClubId);

        await Facade.Instance.KlubPrisustvo(klub, true);
        var promjena = Dogadjaj(RefreshEventTyp.ClubChanged);
        await admin.Http.PutAsJsonAsync($"api/clubs/{klub}", new { tag = "OTW", description = "", join = 0 });
        Assert.Equal(klub, await promjena);

        var otisao = admin.Next("ClubMembershipChanged");
        Assert.True((await Facade.Instance.NapustiKlub(klub)).Ok);
        await otisao;
        Assert.Empty(await Facade.Instance.MojiKlubovi());
        var dogadjaji = await admin.Http.GetFromJsonAsync<List<ClubEvent>>($"api/clubs/{klub}/events");
        // The club's events come back newest first. The last three are: this player left, the
        // admin changed the settings, and this player entered.
        Assert.Equal(new[] { (ClubEventTyp.Otisao, ja), (ClubEventTyp.Podesavanja, adminId), (ClubEventTyp.Usao, ja) }, dogadjaji.Take(3).Select(e => (e.Typ, e.PlayerId)));
    }

    /// <summary>
    /// A plain Clan gets NemaPrava for kicking, inviting, changing roles and editing. The member
    /// count stays 3 (admin, the other member and this player), which shows the kick did not
    /// happen.
    /// </summary>
    [Fact]
    public async Task ClanNeSmijeIzbacitiPozvatiNiMijenjatiUloge()
    {
        var (admin, _) = await Igrac("klub-sef");
        var (drugi, drugiId) = await Igrac("klub-drugi");
        var (treci, treciId) = await Igrac("klub-treci");
        int klub = await Osnuj(admin, "Strogi", "STR");
        await Post(drugi, $"api/clubs/{klub}/join");
        await Ja("klub-obican");
        await Facade.Instance.UdjiUKlub(klub);

        Assert.Equal("NemaPrava", (await Facade.Instance.IzbaciIzKluba(klub, drugiId)).Greska);
        Assert.Equal("NemaPrava", (await Facade.Instance.PozoviUKlub(klub, treciId)).Greska);
        Assert.Equal("NemaPrava", (await Facade.Instance.PromijeniUloguUKlubu(klub, drugiId, ClubRole.Zamjenik)).Greska);
        Assert.Equal("NemaPrava", (await Facade.Instance.UrediKlub(klub, "STR", null, null, "", ClubJoinPolicy.Otvoren)).Greska);
        Assert.Equal(3, (await Facade.Instance.KlubDetalji(klub)).BrojClanova);
    }

    /// <summary>
    /// Trace of the treasury: a donation of 100 with no tokens is refused. With 2600 tokens, a
    /// donation of 5 is below the minimum, while 2500 is accepted and leaves 100 tokens. The
    /// level-up takes 2000 (leaving 500), so a second level-up is refused. The rename takes 500,
    /// leaving a balance of 0.
    /// </summary>
    [Fact]
    public async Task DonacijaNivoImeKasa_NedovoljnoZaNivo()
    {
        int ja = await Ja("klub-blagajnik");
        int klub = await Moj("Bogati", "BOG");
        Assert.Equal("NedovoljnoTokena", (await Facade.Instance.DonirajKlubu(klub, 100)).Greska);
        await f.Store.Dodaj(ja, 2600);
        Assert.Equal("MinDonacija", (await Facade.Instance.DonirajKlubu(klub, 5)).Greska);
        Assert.True((await Facade.Instance.DonirajKlubu(klub, 2500)).Ok);
        Assert.Equal(100, f.Store.Tokens(ja));

        Assert.True((await Facade.Instance.PodigniNivoKluba(klub)).Ok);
        Assert.Equal("NedovoljnoTokena", (await Facade.Instance.PodigniNivoKluba(klub)).Greska);
        Assert.True((await Facade.Instance.PromijeniImeKluba(klub, "Bogatiji")).Ok);

        var kasa = await Facade.Instance.KlubKasa(klub);
        Assert.Equal((0, 5000, 500), (kasa.Stanje, kasa.CijenaSljedecegNivoa, kasa.CijenaPromjeneImena));
        Assert.Equal((ja, 2500), (Assert.Single(kasa.Donatori).PlayerId, kasa.Donatori[0].Amount));
        // The ledger is newest first: rename -500, level -2000, donation +2500, so 2500 - 2000 -
        // 500 = 0.
        Assert.Equal(new[] { (YambServer.Store.KasaIme, -500), (YambServer.Store.KasaNivo, -2000), (YambServer.Store.KasaDonacija, 2500) }, kasa.Promjene.Select(p => (p.Typ, p.Amount)));
        var d = await Facade.Instance.KlubDetalji(klub);
        // After one level-up, the club is at Level 1 with capacity 40, up from the 30 a new club
        // starts with.
        Assert.Equal(("Bogatiji", 1, 40), (d.Name, d.Level, d.Kapacitet));
    }

    /// <summary>
    /// The server serves the crest symbols as PNG files. A symbol avatar is stored as "krug/" plus
    /// the symbol name, and an unknown symbol is refused with Avatar. An uploaded image fails while
    /// the treasury is empty. After 1000 is donated, the upload succeeds and the treasury drops
    /// back to 0, and the same bytes are served back.
    /// </summary>
    [Fact]
    public async Task GrbSimboliIOtpremljenaSlika()
    {
        int ja = await Ja("klub-heraldicar");
        int klub = await Moj("Grbovi", "GRB");
        var simboli = await Facade.Instance.SimboliGrba();
        Assert.Contains(Grb.PodrazumijevaniSimbol, simboli);
        using var http = new HttpClient();
        Assert.Equal("image/png", (await http.GetAsync($"{f.Url}/avatars/club-symbols/{simboli[1]}.png")).EnsureSuccessStatusCode().Content.Headers.ContentType.MediaType);

        Assert.True((await Facade.Instance.PostaviAvatarKluba(klub, Grb.Kind, "krug/" + simboli[1])).Ok);
        // The avatar reference reaches the tag cache through an update, not the call result, so
        // the test waits for it.
        await Cekaj(() => GlobalCache.Instance.ClubTagovi[klub].AvatarRef == "krug/" + simboli[1]);
        Assert.Equal("Avatar", (await Facade.Instance.PostaviAvatarKluba(klub, Grb.Kind, "krug/nepostojeci")).Greska);

        var slika = new byte[] { 1, 2, 3 };
        Assert.Equal(ClubService.UploadResult.NedovoljnoTokena, (await Facade.Instance.UploadAvatarKluba(klub, slika, "grb.png")).r);
        await f.Store.Dodaj(ja, 1000);
        await Facade.Instance.DonirajKlubu(klub, 1000);
        var (ishod, avatarRef) = await Facade.Instance.UploadAvatarKluba(klub, slika, "grb.png");
        Assert.Equal(ClubService.UploadResult.Ok, ishod);
        var d = await Facade.Instance.KlubDetalji(klub);
        Assert.Equal((AvatarPutanje.KindUpload, avatarRef, 0), (d.AvatarKind, d.AvatarRef, d.Treasury));
        Assert.Equal(slika, await http.GetByteArrayAsync(AvatarPutanje.Slika(f.Url, d.AvatarKind, d.AvatarRef)));
    }

    /// <summary>
    /// The player gets premium for a day before joining two clubs. MojiKlubovi first lists the
    /// clubs in join order. After the reorder, the list follows the new order, and the account's
    /// Player.ClubId becomes k2, the first club in that list.
    /// </summary>
    [Fact]
    public async Task RedoslijedMojihKlubova()
    {
        var (a, _) = await Igrac("klub-admin-a");
        var (b, _) = await Igrac("klub-admin-b");
        int k1 = await Osnuj(a, "Prvi klub", "PRV"), k2 = await Osnuj(b, "Drugi klub", "DRG");
        int ja = await Ja("klub-premium");
        await f.Store.SetPremium(ja, DateTime.UtcNow.AddDays(1));
        await Facade.Instance.UdjiUKlub(k1);
        await Facade.Instance.UdjiUKlub(k2);
        Assert.Equal(new[] { k1, k2 }, (await Facade.Instance.MojiKlubovi()).Select(c => c.ClubId));

        await Facade.Instance.PromijeniRedoslijedKlubova(new List<int> { k2, k1 });
        Assert.Equal(new[] { k2, k1 }, (await Facade.Instance.MojiKlubovi()).Select(c => c.ClubId));
        Assert.Equal(k2, f.Store.FindAccount("klub-premium").Player.ClubId);
    }

    /// <summary>
    /// One member with one weekly quest done: 1 of 5 quests solved, not qualified. The thresholds
    /// are 50% needing 3 (reward 3) and 80% needing 4 (reward 10), and neither has been granted
    /// yet.
    /// </summary>
    [Fact]
    public async Task NapredakKlupskihZadataka()
    {
        int ja = await Ja("klub-zadaci");
        int klub = await Moj("Vrijedni", "VRI");
        // Two kinds of game the member finished this week, as the store keeps them once play ends:
        // the weekly quest "play two kinds of game" is done.
        foreach (var typ in new[] { GameTypes.StandardniPotez, GameTypes.IstovremenoPotez })
        {
            var (_, gameId) = await f.Store.NovaPartija(ja, typ, 2, VrstaRangiranosti.Slobodna, KombinacijaName.Kombinacija_1, 5, 60, 0, new() { ColumnTyps.OdozgoNaDole });
            // The stored game is marked finished directly with an end time of now, so it counts as
            // a game played this week without being played out.
            var partija = f.Store.FindGame(gameId);
            (partija.Status, partija.EndTime) = (GameStatuses.Zavrseno, DateTime.UtcNow);
        }

        var p = await Facade.Instance.GetClubQuestProgress(klub);
        Assert.Equal((1, 5, 1, false), (p.BrojClanova, p.Ukupno, p.Rijeseno, p.Kvalifikovan));
        Assert.Equal(1, Assert.Single((await Facade.Instance.KlubDetalji(klub)).Clanovi).QuestZavrseno);
        Assert.Equal(new[] { (50, 3, 3, false), (80, 4, 10, false) }, p.Pragovi.Select(t => (t.Procenat, t.Prag, t.Nagrada, t.Dodijeljen)));
    }
}
