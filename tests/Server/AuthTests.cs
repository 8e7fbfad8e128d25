/*
 * Server tests of sign-up, sign-in, sign-out, password reset and e-mail verification. They drive
 * the client's Facade singleton against the test server in ServerFixture. Some steps use a
 * RawClient as a second device or player, talking to HTTP and the hub directly. Others read the
 * server's Store, whose nick lookup ignores case and surrounding spaces. Tests that sign the
 * Facade in end with SignOut, so the next test starts signed out.
 */
using System.Net;
using AppRes;
using Businnes;
using Businnes.Facade;
using Common;
using Common.Exceptions;
using Microsoft.AspNetCore.SignalR.Client;

namespace Tests.Server;

/// <summary>Start, registration, sign-in and sign-out, password reset, verification: the calls panelLogin, panelPlayer, PasswordReset and MainWindow make.</summary>
[Collection("Server")]
public class AuthTests
{
    /// <summary>
    /// Shared by every class in the "Server" collection, which xUnit runs one test at a time, so
    /// two tests never use the Facade and GlobalCache singletons at once.
    /// </summary>
    readonly ServerFixture f;

    public AuthTests(ServerFixture f) => this.f = f;

    [Fact]
    public async Task StartSpajaHub()
    {
        await Facade.Instance.SetHubProxy();
        Assert.True(await Facade.Instance.ProvjeriVezu());
    }

    [Fact]
    public async Task RegistracijaBezKodaISaKodom_NickZauzet()
    {
        await f.NewAccount("regruter", "sifra1");
        // The nick check ignores case, so "Regruter" is refused with the reply "nick".
        Assert.True(await Facade.Instance.NickImeVecPostoji("REGRUTER"));
        Assert.Equal("nick", await Facade.Instance.SavePlayer(new Player(0, "Regruter", null), "druga1"));

        // panelPlayer.btnSave_Click and panelSettings.btnEmailSave_Click stop here, before the server; an empty field registers with no e-mail
        Assert.False(Facade.Instance.EmailIsCorerct("not-an-email"));
        Assert.False(Facade.Instance.EmailIsCorerct("ana@"));
        // An empty address counts as correct, which keeps the e-mail optional.
        Assert.True(Facade.Instance.EmailIsCorerct(""));
        Assert.True(Facade.Instance.EmailIsCorerct("pozvani@example.com"));

        string kod = f.Store.FindAccount("regruter").RefCode;
        Assert.False((await Facade.Instance.ResolveReferralKod("NEMA-TAKVOG")).Ok);
        // The referral code matches regardless of case; registering with it records the inviter's
        // id in the new account's InvitedBy.
        Assert.Equal("regruter", (await Facade.Instance.ResolveReferralKod(kod.ToLower())).InviterNick);
        Assert.Equal("ok", await Facade.Instance.SavePlayer(new Player(0, "pozvani", "pozvani@example.com"), "sifra1", kod, "sr"));
        Assert.Equal(f.Store.FindAccount("regruter").Player.PlayerId, f.Store.FindAccount("pozvani").InvitedBy);
    }

    [Fact]
    public async Task PrijavaIOdjava()
    {
        await f.NewAccount("prijava1", "sifra1", "prijava1@example.com");
        await f.NewAccount("drugi1", "sifra1");

        await f.SignIn("prijava1", "sifra1");
        var ja = GlobalCache.Instance.LoggedUser;
        Assert.Equal("prijava1", ja.NickName);
        Assert.Equal("prijava1@example.com", ja.EMail);
        Assert.Equal("sr", Facade.Instance.GetSetting(SettingsEnum.Language));
        Assert.Contains(GlobalCache.Instance.SnimakIgraca(), p => p.PlayerId == ja.PlayerId);

        // panelMaster, shown, watches the player list; another player comes online and sees this one leave.
        await Facade.Instance.SpisakIgracaPrisustvo(true);
        await using var drugi = new RawClient(f.Url);
        await drugi.Login("drugi1", "sifra1");
        int drugiId = await drugi.Connect();
        // Waits up to 100 × 50 ms = 5 s for the hub to add the second player to the snapshot.
        for (int i = 0; i < 100 && !GlobalCache.Instance.SnimakIgraca().Any(p => p.PlayerId == drugiId); i++) await Task.Delay(50);
        Assert.Contains(GlobalCache.Instance.SnimakIgraca(), p => p.PlayerId == drugiId && p.IsOnline);
        // The second client joins the player-list group. Its listener is set before SignOut, so it
        // does not miss the UpdateIsOffLine the store sends once this player has no connection
        // left.
        await drugi.Hub.InvokeAsync("UdjiUSpisakIgraca");
        var otisaoOffline = drugi.Next<int>("UpdateIsOffLine");

        await f.SignOut();
        Assert.Null(GlobalCache.Instance.LoggedUser);
        Assert.Null(Facade.Instance.TokenSesije);
        Assert.Equal(ja.PlayerId, await otisaoOffline);
    }

    [Fact]
    public async Task PrijavaOdbijena_PogresnaSifraIVecPrijavljen()
    {
        await f.NewAccount("greske1", "sifra1");
        var ex = await Assert.ThrowsAsync<ExceptionJamb>(() => Facade.Instance.Login("greske1", "pogresna"));
        // The expected text is the resource string, or a fixed text when the resource lookup
        // returns null.
        Assert.Equal(Resource.GetString("MsgPogresniPodaci") ?? "Korisničko ime ili šifra su pogrešni. Pokušaj ponovo.", ex.Message);

        await using var drugiUredjaj = new RawClient(f.Url);
        Assert.Equal(HttpStatusCode.OK, await drugiUredjaj.Login("greske1", "sifra1"));
        // With the account connected to the hub from another device, a correct password is still
        // refused.
        await drugiUredjaj.Connect();
        ex = await Assert.ThrowsAsync<ExceptionJamb>(() => Facade.Instance.Login("greske1", "sifra1"));
        Assert.Equal(Resource.GetString("MsgVecPrijavljen") ?? "Ovaj nalog je već prijavljen na drugom uređaju.", ex.Message);
        Assert.Null(GlobalCache.Instance.LoggedUser);
    }

    [Fact]
    public async Task NepotvrdjenMejl_PonovoPoslanaVerifikacija()
    {
        Assert.Equal("ok", await Facade.Instance.SavePlayer(new Player(0, "nepotvrdjen", "nep@example.com"), "sifra1"));
        var ex = await Assert.ThrowsAsync<EmailNijeVerifikovanException>(() => Facade.Instance.Login("nepotvrdjen", "sifra1"));

        await Facade.Instance.ResendVerification(ex.Nick);
        // The address has two mails: the one sent at registration and the one resent.
        Assert.Equal(2, f.Store.Posta("nep@example.com").Count);
        await f.OpenLink("nep@example.com");
        await using var klijent = new RawClient(f.Url);
        Assert.Equal(HttpStatusCode.OK, await klijent.Login("nepotvrdjen", "sifra1"));
    }

    [Fact]
    public async Task ResetLozinke()
    {
        await f.NewAccount("zaboravan", "sifra1", "zaboravan@example.com");
        await f.NewAccount("bezmejla", "sifra1");
        Assert.False(await Facade.Instance.IsResetDataCorrect("nepoznat"));
        Assert.False(await Facade.Instance.IsHaveEmail("bezmejla"));
        Assert.True(await Facade.Instance.IsResetDataCorrect("zaboravan"));
        Assert.True(await Facade.Instance.IsHaveEmail("zaboravan"));
        Assert.True(await Facade.Instance.PasswordReset("zaboravan"));

        // The page opened from the mail ends with the new password as its last word; from then on
        // the old password gets 401.
        string stranica = await f.OpenLink("zaboravan@example.com");
        await using var klijent = new RawClient(f.Url);
        Assert.Equal(HttpStatusCode.Unauthorized, await klijent.Login("zaboravan", "sifra1"));
        Assert.Equal(HttpStatusCode.OK, await klijent.Login("zaboravan", stranica[(stranica.LastIndexOf(' ') + 1)..]));
    }
}
