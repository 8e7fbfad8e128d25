/*
 * Server tests of chat and moderation: global, private, game and club messages, and messages
 * missed while offline. They also cover reports that hide a message and the daily limits on
 * reports and contact messages. The Facade's own player is one end of each exchange, and RawClient
 * players are the others. A raw player sends over HTTP with Posalji and listens on the hub with
 * Next or On. Each listener is set up before the action that triggers its event, so an early event
 * is not lost. Limits and thresholds come from the test server's configuration.
 */
using System.Net;
using System.Net.Http.Json;
using Businnes;
using Businnes.Facade;
using Businnes.Service;
using Common;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;

namespace Tests.Server;

/// <summary>
/// Chat (global, game, private, club), missed messages, moderation, reports and the contact form:
/// the calls panelMaster, panelGame and ReportDialog make, and what MainWindow hands to
/// panelMaster.MessageAdded, which puts each message in the tab of its MessageTyp.
/// </summary>
[Collection("Server")]
public class ChatTests
{
    readonly ServerFixture f;

    public ChatTests(ServerFixture f) => this.f = f;

    /// <summary>A confirmed account signed in on a raw client with its hub; the player's id is Id.</summary>
    Task<(RawClient Klijent, int Id)> Igrac(string nick) => f.Igrac(nick, nick + "@example.com");

    /// <summary>The payload of the next event of this kind that GlobalCache raises (MainWindow.Refresh_SomethingChanged).</summary>
    static async Task<T> Stize<T>(RefreshEventTyp typ, Func<T, bool> uslov) => (T)await ServerFixture.Dogadjaj(typ, s => s is T t && uslov(t));

    /// <summary>
    /// Posts as the raw client's signed-in player while sending playerId 0 in the body. It fails
    /// the test on any non-success status and returns the new message's msgId.
    /// </summary>
    static async Task<int> Posalji(RawClient k, MessageTyp typ, int komeId, string tekst)
    {
        // contextKomeId is the target: a player for private chat, a game for game chat, a club for
        // club chat, and 0 for global.
        var odgovor = await k.Http.PostAsJsonAsync("api/messages", new { playerId = 0, messageTyp = (int)typ, contextKomeId = komeId, msg = tekst });
        odgovor.EnsureSuccessStatusCode();
        return (await odgovor.Content.ReadFromJsonAsync<Dictionary<string, int>>())["msgId"];
    }

    [Fact]
    public async Task GlobalniChat_StizeSvima()
    {
        var (drugi, _) = await Igrac("glob2");
        // The discard-named using disposes the raw client when the test ends.
        await using var _ = drugi;
        await f.NewAccount("glob1", "sifra1", "glob1@example.com");
        await f.SignIn("glob1", "sifra1");

        var kodDrugog = drugi.Next<Message>("MessageAdded");
        // Both listeners are set before the send; the sender gets its own global message back as
        // well.
        var kodMene = Stize<Message>(RefreshEventTyp.MessageAdded, m => m.Msg == "zdravo svima");
        int id = await Facade.Instance.AddMessage(new Message(GlobalCache.Instance.LoggedUser.PlayerId, "zdravo svima") { messageTyp = MessageTyp.Global });

        Assert.True(id > 0);
        // Awaiting the same task again returns the same message, so all three reads see one event.
        Assert.Equal((id, MessageTyp.Global, "glob1"), ((await kodDrugog).MessageId, (await kodDrugog).messageTyp, (await kodDrugog).Nick));
        Assert.Equal(id, (await kodMene).MessageId);
        await f.SignOut();
    }

    [Fact]
    public async Task PrivatnaPoruka_StizeSamoAdresatu()
    {
        var (posiljalac, posiljalacId) = await Igrac("priv2");
        var (treci, _) = await Igrac("priv3");
        await using var a = posiljalac;
        await using var b = treci;
        var kodTreceg = new List<Message>();
        // The third player records every message it gets, so the test can later check that no
        // private one reached it.
        treci.Hub.On<Message>("MessageAdded", m => { lock (kodTreceg) kodTreceg.Add(m); });
        await f.NewAccount("priv1", "sifra1", "priv1@example.com");
        await f.SignIn("priv1", "sifra1");
        int ja = GlobalCache.Instance.LoggedUser.PlayerId;

        var kodMene = Stize<Message>(RefreshEventTyp.MessageAdded, m => m.messageTyp == MessageTyp.OnePlayer);
        int id = await Posalji(posiljalac, MessageTyp.OnePlayer, ja, "samo tebi");
        var stigla = await kodMene;
        Assert.Equal((id, posiljalacId, "priv2"), (stigla.MessageId, stigla.PlayerId, stigla.Nick));

        // The answer from the private tab goes to the sender alone too; a global message after both
        // reaches the third, who by then would have had the private ones.
        var odgovor = posiljalac.Next<Message>("MessageAdded");
        await Facade.Instance.AddMessage(new Message(ja, "i tebi") { messageTyp = MessageTyp.OnePlayer, ContextKomeId = posiljalacId });
        Assert.Equal("i tebi", (await odgovor).Msg);
        var globalna = treci.Next<Message>("MessageAdded");
        await Posalji(posiljalac, MessageTyp.Global, 0, "svima");
        await globalna;
        lock (kodTreceg) Assert.DoesNotContain(kodTreceg, m => m.messageTyp == MessageTyp.OnePlayer);
        await f.SignOut();
    }

    [Fact]
    public async Task PropustenePorukeIIstorijaNaPrijavi_ZatvorenChat()
    {
        var (posiljalac, posiljalacId) = await Igrac("prop2");
        await using var _ = posiljalac;
        await f.NewAccount("prop1", "sifra1", "prop1@example.com");
        int ja = f.Store.FindAccount("prop1").Player.PlayerId;
        // Sent while prop1 exists but is not signed in, so it can only arrive as a missed message.
        int id = await Posalji(posiljalac, MessageTyp.OnePlayer, ja, "dok te nije bilo");

        await f.SignIn("prop1", "sifra1");
        Assert.Contains(f.Propustene, m => m.MessageId == id && m.messageTyp == MessageTyp.OnePlayer && m.PlayerId == posiljalacId);
        Assert.Contains(await Facade.Instance.GetPrivateHistory(), m => m.MessageId == id);
        // Right after sign-in the pending list is empty, though the missed message stays in the
        // private history.
        Assert.Empty(await Facade.Instance.GetPendingMessages());

        await Facade.Instance.ClosePrivateChat(posiljalacId);
        // Closing the chat drops the messages with that player, in either direction, from the
        // history.
        Assert.DoesNotContain(await Facade.Instance.GetPrivateHistory(), m => m.PlayerId == posiljalacId || m.ContextKomeId == posiljalacId);
        await f.SignOut();
    }

    [Fact]
    public async Task ChatPartije_StizeIgracimaPartije()
    {
        var (vlasnik, vlasnikId) = await Igrac("part2");
        await using var _ = vlasnik;
        // The owner creates a two-player game over HTTP and the signed-in player joins it, so both
        // receive MyGame messages sent to that game's id.
        var nova = await vlasnik.Http.PostAsJsonAsync("api/games", new { vrstaPoteza = (int)GameTypes.SvakoZaSebe, playerCount = 2, ownerId = vlasnikId, rangiranost = (int)VrstaRangiranosti.Slobodna, kombinacija = (int)KombinacijaName.Kombinacija_1, brojKockica = 6, vrijemePoPotezu = 60, rokZavrsetkaSati = 24, izabraneKolone = new[] { (int)ColumnTyps.OdozgoNaDole } });
        int gameId = (await nova.Content.ReadFromJsonAsync<Dictionary<string, int>>())["gameId"];
        await f.NewAccount("part1", "sifra1", "part1@example.com");
        await f.SignIn("part1", "sifra1");
        await Facade.Instance.AddPlayerInGame(gameId);

        var kodVlasnika = vlasnik.Next<Message>("MessageAdded");
        await Facade.Instance.AddMessage(new Message(GlobalCache.Instance.LoggedUser.PlayerId, "sretno") { messageTyp = MessageTyp.MyGame, ContextKomeId = gameId });
        // The owner gets the player's game message with its type and the game id; the reply below
        // comes back the same way.
        Assert.Equal((MessageTyp.MyGame, gameId), ((await kodVlasnika).messageTyp, (await kodVlasnika).ContextKomeId));

        var kodMene = Stize<Message>(RefreshEventTyp.MessageAdded, m => m.messageTyp == MessageTyp.MyGame);
        await Posalji(vlasnik, MessageTyp.MyGame, gameId, "hvala");
        Assert.Equal(gameId, (await kodMene).ContextKomeId);
        await f.SignOut();
    }

    [Fact]
    public async Task KlupskiChatIObavjestenje_StizuClanovima_ObicanClanNeObjavljuje()
    {
        var (clan, _) = await Igrac("klch2");
        await using var _ = clan;
        await f.NewAccount("klch1", "sifra1", "klch1@example.com");
        await f.SignIn("klch1", "sifra1");
        // The club is open, so the raw player's join request is enough to make it a member for the
        // chat below.
        int klub = (await Facade.Instance.KreirajKlub("Chat klub", "CHK", null, null, "", ClubJoinPolicy.Otvoren)).ClubId;
        (await clan.Http.PostAsJsonAsync($"api/clubs/{klub}/join", new { message = "" })).EnsureSuccessStatusCode();

        var kodMene = Stize<Message>(RefreshEventTyp.MessageAdded, m => m.messageTyp == MessageTyp.Club);
        // A member's club message reaches the creator with the club id as its context.
        await Posalji(clan, MessageTyp.Club, klub, "ima li koga");
        Assert.Equal(klub, (await kodMene).ContextKomeId);

        var kodClana = clan.Next<Message>("MessageAdded");
        await Facade.Instance.AddMessage(new Message(GlobalCache.Instance.LoggedUser.PlayerId, "turnir u petak") { messageTyp = MessageTyp.ClubAnnounce, ContextKomeId = klub });
        Assert.Equal((MessageTyp.ClubAnnounce, klub), ((await kodClana).messageTyp, (await kodClana).ContextKomeId));
        // The creator's announcement goes through, while the same post from a plain member gets
        // 403 Forbidden.
        var odbijena = await clan.Http.PostAsJsonAsync("api/messages", new { playerId = 0, messageTyp = (int)MessageTyp.ClubAnnounce, contextKomeId = klub, msg = "i ja" });
        Assert.Equal(HttpStatusCode.Forbidden, odbijena.StatusCode);
        await f.SignOut();
    }

    [Fact]
    public async Task PrijavljenaPorukaSeSkriva_AutorDobijaObavjestenje()
    {
        var prijavili = new List<RawClient>();
        await f.NewAccount("skriv0", "sifra1", "skriv0@example.com");
        await f.SignIn("skriv0", "sifra1");
        int id = await Facade.Instance.AddMessage(new Message(GlobalCache.Instance.LoggedUser.PlayerId, "ruzna rijec") { messageTyp = MessageTyp.Global });

        var skrivena = Stize<int>(RefreshEventTyp.MessageHidden, m => m == id);
        var obavjestenje = Stize<string>(RefreshEventTyp.SystemNotice, t => t.Contains("ruzna rijec"));
        // Each report comes from a new player. With a threshold of 3, the first two answer
        // sakriveno false and the third answers true. That third report also raises MessageHidden
        // and a notice to the author quoting the text.
        int prag = f.App.Configuration.GetValue<int>("Config:PrijaveZaSkrivanje");
        for (int i = 1; i <= prag; i++)
        {
            var (k, _) = await Igrac("skriv" + i);
            prijavili.Add(k);
            var odgovor = await k.Http.PostAsJsonAsync("api/reports", new { reporterId = 0, targetType = (int)ReportService.Meta.Poruka, targetId = id, reasonTyp = 1, comment = "" });
            Assert.Equal(i == prag, (await odgovor.Content.ReadFromJsonAsync<Dictionary<string, bool>>())["sakriveno"]);
        }
        Assert.Equal(id, await skrivena);
        await obavjestenje;
        // The reporting clients are disposed only after both events have arrived.
        foreach (var k in prijavili) await k.DisposeAsync();
        await f.SignOut();
    }

    [Fact]
    public async Task PrijavaIgracaIPoruke_PonovljenaIDnevniLimit()
    {
        var (drugi, drugiId) = await Igrac("prij2");
        await using var _ = drugi;
        await f.NewAccount("prij1", "sifra1", "prij1@example.com");
        await f.SignIn("prij1", "sifra1");

        // A second report of the same player is refused as already reported, even with another
        // reason; an unknown message id returns Greska.
        Assert.Equal(ReportService.Rezultat.Poslano, await Facade.Instance.Prijavi(ReportService.Meta.Igrac, drugiId, 2, "vrijedja"));
        Assert.Equal(ReportService.Rezultat.VecPrijavljeno, await Facade.Instance.Prijavi(ReportService.Meta.Igrac, drugiId, 3, "opet"));
        Assert.Equal(ReportService.Rezultat.Greska, await Facade.Instance.Prijavi(ReportService.Meta.Poruka, 999999, 1, ""));

        int limit = f.App.Configuration.GetValue<int>("Config:PrijaveDnevniLimit");
        // Starting from 1, the loop adds limit − 1 message reports to the player report above.
        // With a limit of 5 that makes 5 sent, and the next is over the limit, so the duplicate
        // and failed reports are expected not to count.
        for (int i = 1; i < limit; i++)
            Assert.Equal(ReportService.Rezultat.Poslano, await Facade.Instance.Prijavi(ReportService.Meta.Poruka, await Posalji(drugi, MessageTyp.Global, 0, "poruka " + i), 1, ""));
        Assert.Equal(ReportService.Rezultat.PrekoracenDnevniLimit,
            await Facade.Instance.Prijavi(ReportService.Meta.Poruka, await Posalji(drugi, MessageTyp.Global, 0, "jos jedna"), 1, ""));
        await f.SignOut();
    }

    [Fact]
    public async Task KontaktPoruka_IDnevniLimit()
    {
        await f.NewAccount("kont1", "sifra1", "kont1@example.com");
        await f.SignIn("kont1", "sifra1");
        int limit = f.App.Configuration.GetValue<int>("Config:KontaktDnevniLimit");
        // SendContactMessage returns 0 for each message up to the daily limit and 1 for the one
        // after.
        for (int i = 0; i < limit; i++)
            Assert.Equal(0, await Facade.Instance.SendContactMessage("pitanje " + i));
        Assert.Equal(1, await Facade.Instance.SendContactMessage("jos jedno"));
        await f.SignOut();
    }
}
