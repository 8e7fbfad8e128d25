using System.Net.Http.Json;
using Businnes;
using Businnes.Facade;
using Businnes.Sto;
using Common;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using static Tests.Server.ServerFixture;

namespace Tests.Server;

/// <summary>Playing a game: the calls panelGame and MainWindow make, and the hub events they show.</summary>
[Collection("Server")]
public class PlayTests
{
    readonly ServerFixture f;

    public PlayTests(ServerFixture f) => this.f = f;

    static Task<object> Kraj(int gameId) =>
        Dogadjaj(RefreshEventTyp.GameStatusChenged, o => ((List<int>)o)[0] == gameId && ((List<int>)o)[1] == (int)GameStatuses.Zavrseno);

    async Task<int> Ja(string nick)
    {
        await f.NewAccount(nick, "sifra1");
        await f.SignIn(nick, "sifra1");
        return GlobalCache.Instance.LoggedUser.PlayerId;
    }

    /// <summary>A second player, signed in and on the hub, owner of a waiting two-player game in turns (Kombinacija_1) that the signed-in client joins.</summary>
    async Task<(RawClient A, int AId, int GameId)> Protivnik(string nick, int sekundi)
    {
        var (a, aId) = await f.Igrac(nick);
        int gameId = await a.Kreiraj(2, sekundi: sekundi);
        await Facade.Instance.RefreshGames();
        await Facade.Instance.AddPlayerInGame(gameId);
        (await a.Http.PostAsJsonAsync($"api/games/{gameId}/start", new { })).EnsureSuccessStatusCode();
        await Cekaj(() => GlobalCache.Instance.MyGame?.GameId == gameId && StoStanje.JeNaPotezu(gameId, aId));
        return (a, aId, gameId);
    }

    /// <summary>panelCreateGame.btnSave_Click with a combination (or the chosen columns), then the start: the signed-in player's solo game.</summary>
    static async Task<Game> Solo(KombinacijaName kombinacija, params ColumnTyps[] kolone)
    {
        var nova = new Game { Owner = GlobalCache.Instance.LoggedUser, Typ = GameTypes.SoloIgranje, PlayerCount = 1, Rangiranost = VrstaRangiranosti.Slobodna };
        nova.SetSelektovanaKombinacija(kombinacija);
        foreach (var c in KombinacijeKolona.CustomKombinacija.ListKolona) c.IsChecked = kolone.Contains(c.columnTyps);
        await Facade.Instance.SaveGame(nova);
        await Facade.Instance.StartGame(nova.GameId);
        await Cekaj(() => StoStanje.JeNaPotezu(nova.GameId, GlobalCache.Instance.LoggedUser.PlayerId));
        return GlobalCache.Instance.MyGame;
    }

    /// <summary>panelGame.PosaljiBacanje with the held dice (1–6), then the dice the server rolled, as panelGame.DiceRolled takes them.</summary>
    static async Task<Kockice> Baci(int gameId, params int[] drzi)
    {
        int ja = GlobalCache.Instance.LoggedUser.PlayerId;
        var bacene = Dogadjaj(RefreshEventTyp.DiceRolled, o => (int)((object[])o)[1] == ja);
        await Facade.Instance.Baci(gameId, Enumerable.Range(1, 6).Select(drzi.Contains).ToArray());
        var d = (object[])await bacene;
        var k = KockiceTests.Bacene((int)d[4], ((int[])d[2])[..5]);
        k.IsRucnoBacanje = !((bool[])d[3]).Any(l => l);
        return k;
    }

    /// <summary>panelGame.BtnClick writes the field, StartPendingMove chooses it, CommitPendingMove ends the move and sends it.</summary>
    static async Task<IshodPoteza> Upisi(Game igra, ColumnTyps kolona, RowTyps red, Kockice k)
    {
        var col = igra.MyTiket.columns.First(c => c.Typ == kolona);
        Assert.True(col.PokusajUpisVrijednosti(red, k.GetValues(red), k.IsRucnoBacanje, false));
        await Facade.Instance.SendOdabranPotez(igra.GameId, true);
        igra.PotezZavrsen(igra.MyTiket, col, red);
        return await Facade.Instance.AddMove(new Move { GameId = igra.GameId, PlayerId = igra.MyTiket.Igrac.PlayerId,
            MoveNo = igra.MyTiket.PotezNo, ColumnTyp = kolona, RowTyp = red });
    }

    [Fact]
    public async Task SoloPartijaDoKraja_RezultatReplayIsticanje()
    {
        int ja = await Ja("solo1");
        var igra = await Solo(KombinacijaName.Kombinacija_2);
        int gameId = igra.GameId;

        // Hold two dice; three throws at most, and no announcement after the first.
        var k = await Baci(gameId);
        var k2 = await Baci(gameId, 1, 2);
        Assert.Equal((k.Kocka1, k.Kocka2), (k2.Kocka1, k2.Kocka2));
        Assert.False(k2.IsRucnoBacanje);
        k = await Baci(gameId);
        await Cekaj(() => StoStanje.JeSamoIzbor(gameId));
        await Assert.ThrowsAsync<HubException>(() => Facade.Instance.Baci(gameId, new bool[6]));
        await Assert.ThrowsAsync<HubException>(() => Facade.Instance.Najavi(gameId, RowTyps.jamb));

        // A field chosen and undone (panelGame.UndoPendingMove) is not written.
        var slobodna = igra.MyTiket.columns[1];
        Assert.True(slobodna.PokusajUpisVrijednosti(RowTyps.jamb, k.GetValues(RowTyps.jamb), false, false));
        await Facade.Instance.SendOdabranPotez(gameId, true);
        slobodna.PonistiUpis(RowTyps.jamb);
        await Facade.Instance.SendOdabranPotez(gameId, false);

        var kraj = Kraj(gameId);
        var nagrada = Dogadjaj(RefreshEventTyp.RewardNotice);
        bool prvi = true;
        foreach (var red in Enum.GetValues<RowTyps>())
        {
            // Down, free and up in their orders; then the same row announced in the Najava column.
            foreach (var (kolona, r) in new[] { (ColumnTyps.OdozgoNaDole, red), (ColumnTyps.Slobodna, red), (ColumnTyps.OdozdoNaGore, (RowTyps)(14 - (int)red)) })
            {
                if (!prvi) k = await Baci(gameId);
                prvi = false;
                Assert.Equal(IshodPoteza.Ok, await Upisi(igra, kolona, r, k));
            }
            k = await Baci(gameId);
            await Facade.Instance.Najavi(gameId, red);
            Assert.True(igra.MyTiket.columns[3].PokusajIzvrsitiNajavu(red));
            Assert.Equal(IshodPoteza.Ok, await Upisi(igra, ColumnTyps.Najava, red, k));
        }

        // SetForNextMove reports the end; the server has ended it with the last move.
        Assert.True(igra.IsEnd);
        await Facade.Instance.GameRegularEnd(gameId);
        await kraj;
        Assert.Null(GlobalCache.Instance.MyGame);
        var sjediste = f.Store.FindGame(gameId).MetaDateListaProtivnika.Single();
        Assert.Equal((igra.MyTiket.KonacanRezultat(), GameLocalStatuses.Pobijedio), (sjediste.Score, sjediste.LocalStatus));
        Assert.Equal(gameId, ((KeyValuePair<int, string>)await nagrada).Key);

        // pM.PokreniReplay: every move in order, each with its throws; then pinned to the profile.
        var snimak = await Facade.Instance.ReplayGame(gameId);
        Assert.Equal(Enumerable.Range(1, 52), snimak.Potezi.Select(p => p.MoveNo));
        Assert.Equal(3, BacanjaZapis.Procitaj(snimak.Potezi[0].Bacanja).Count);
        Assert.All(snimak.Potezi.Skip(1), p => Assert.Single(BacanjaZapis.Procitaj(p.Bacanja)));
        Assert.Equal("", await Facade.Instance.PostaviIstaknutu(gameId, ""));
        Assert.Equal(gameId, (await Facade.Instance.ProfilPodesavanja()).IstaknutaPartijaId);
        await f.SignOut();
    }

    [Fact]
    public async Task DvaIgracaNaizmjenicno_PauzaPredaja()
    {
        int ja = await Ja("pred-ja");
        var (a, aId, gameId) = await Protivnik("pred-a", 60);
        await using var _ = a;
        var igra = GlobalCache.Instance.MyGame;
        await Assert.ThrowsAsync<HubException>(() => Facade.Instance.Baci(gameId, new bool[6]));

        // A throws and writes the free column's jamb; panelGame.MoveIsPlayed puts it on his sheet.
        var stigao = Dogadjaj(RefreshEventTyp.MoveIsPlayed);
        await a.Hub.InvokeAsync("Baci", gameId, new bool[6]);
        (await a.Http.PostAsJsonAsync($"api/games/{gameId}/moves", new { playerId = aId, potezSlucaja = (int)ColumnTyps.Slobodna, potezReda = (int)RowTyps.jamb })).EnsureSuccessStatusCode();
        var potez = (Move)await stigao;
        Assert.True(igra.AddOneMoveOdProtivnika(potez));
        await Cekaj(() => StoStanje.JeNaPotezu(gameId, ja));

        // My turn: a field out of its column's order is refused, the first one is taken.
        var k = await Baci(gameId);
        Assert.Equal(IshodPoteza.Sukob, await Facade.Instance.AddMove(new Move { GameId = gameId, PlayerId = ja, ColumnTyp = ColumnTyps.OdozgoNaDole, RowTyp = RowTyps.jamb }));
        Assert.Equal(IshodPoteza.Ok, await Upisi(igra, ColumnTyps.OdozgoNaDole, RowTyps.kecevi, k));
        Assert.Null(await Facade.Instance.DohvatiTekuceBacanje(gameId));
        Assert.Equal(aId, Facade.Instance.NaPotezuPlayerIdSaServera);

        // The resync (panelGame.PresinhronizujPartiju) rebuilds both sheets from the server.
        await Facade.Instance.SinhronizujPartiju(gameId);
        Assert.Equal(k.GetValues(RowTyps.kecevi).ToString(), igra.MyTiket.columns[0].Prikaz(RowTyps.kecevi));
        Assert.Equal(potez.Value.ToString(), igra.TiketiOdProtivnika[0].columns[1].Prikaz(RowTyps.jamb));

        // panelGame.btnPause_Click, then pM.btnNastaviIgrati_Click: the deadline to come back by, then none.
        var odsutan = Dogadjaj(RefreshEventTyp.AbsenceDeadline, o => (int)((object[])o)[1] == ja);
        await Facade.Instance.SetGameLocalStatus(GameLocalStatuses.Pauzira, gameId);
        Assert.NotNull(((object[])await odsutan)[2]);
        var vratio = Dogadjaj(RefreshEventTyp.AbsenceDeadline, o => (int)((object[])o)[1] == ja);
        await Facade.Instance.SetGameLocalStatus(GameLocalStatuses.Igra, gameId);
        Assert.Null(((object[])await vratio)[2]);

        // panelGame.btnPrekini_Click: I resign and am out of the game; A is asked whether to play on, and ends it.
        var ponuda = a.Next<int>("PredajaPonuda");
        await Facade.Instance.GameResign(gameId);
        Assert.Equal(gameId, await ponuda);
        Assert.Null(GlobalCache.Instance.MyGame);
        Assert.Null(GlobalCache.Instance.SnimakPartija().Single(g => g.GameId == gameId).MyTiket);
        var kraj = a.Next("GameStatusChanged", typeof(int), typeof(int));
        (await a.Http.PostAsJsonAsync($"api/games/{gameId}/predaja-nastavak", new { playerId = aId, nastavlja = false })).EnsureSuccessStatusCode();
        Assert.Equal(new object[] { gameId, (int)GameStatuses.Zavrseno }, await kraj);
        var sjedista = f.Store.FindGame(gameId).MetaDateListaProtivnika;
        Assert.Equal(GameLocalStatuses.Pobijedio, sjedista.Single(s => s.PlayerId == aId).LocalStatus);
        Assert.Equal(GameLocalStatuses.Napustio, sjedista.Single(s => s.PlayerId == ja).LocalStatus);
        await f.SignOut();
    }

    [Fact]
    public async Task IstekaoRok_OdsutanPaIzbacen_IgramDalje()
    {
        string prije = f.App.Configuration["Config:OpponentReturnTimeoutSeconds"];
        f.App.Configuration["Config:OpponentReturnTimeoutSeconds"] = "1";
        try
        {
            int ja = await Ja("rok-ja");
            var (a, aId, gameId) = await Protivnik("rok-a", 1);
            await using var _ = a;

            // panelGame.JaviIstekaoRok: A's move time has run out, he has a second to come back.
            await Cekaj(() => StoStanje.Rok(gameId, aId) < DateTime.UtcNow);
            var odsutan = Dogadjaj(RefreshEventTyp.AbsenceDeadline, o => (int)((object[])o)[1] == aId);
            await Facade.Instance.SendIstekaoRok(gameId);
            var rok = (DateTime?)((object[])await odsutan)[2];
            await Cekaj(() => DateTime.UtcNow > rok);

            var ponuda = Dogadjaj(RefreshEventTyp.PredajaPonuda);
            await Facade.Instance.SendIstekaoRok(gameId);
            Assert.Equal(gameId, await ponuda);
            await Facade.Instance.PredajaNastavak(gameId, true);
            await Cekaj(() => StoStanje.JeNaPotezu(gameId, ja));
            await Baci(gameId);
            await f.SignOut();
        }
        finally { f.App.Configuration["Config:OpponentReturnTimeoutSeconds"] = prije; }
    }

    [Fact]
    public async Task ProvjeraBota_PrazanOdgovorOdbijen()
    {
        string prije = f.App.Configuration["BotCheckEveryMoves"];
        f.App.Configuration["BotCheckEveryMoves"] = "1";
        try
        {
            await Ja("bot-ja");
            var igra = await Solo(KombinacijaName.Null, ColumnTyps.Slobodna);
            var k = await Baci(igra.GameId);
            var provjera = Dogadjaj(RefreshEventTyp.BotCheckRequired);
            Assert.Equal(IshodPoteza.Ok, await Upisi(igra, ColumnTyps.Slobodna, RowTyps.jamb, k));
            Assert.Equal(igra.GameId, await provjera);

            // MainWindow.BotCheckRequired: the window closed sends "", then an answer.
            await Assert.ThrowsAsync<HubException>(() => Facade.Instance.Baci(igra.GameId, new bool[6]));
            Assert.False(await Facade.Instance.VerifyBotCheck(igra.GameId, ""));
            Assert.True(await Facade.Instance.VerifyBotCheck(igra.GameId, "odgovor"));
            await Baci(igra.GameId);
            await f.SignOut();
        }
        finally { f.App.Configuration["BotCheckEveryMoves"] = prije; }
    }
}
