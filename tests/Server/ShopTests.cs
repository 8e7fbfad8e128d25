/*
 * Tests the token shop, the return bonus, promo packs, Premium, gifts, skins, frames and avatars,
 * calling the Facade against the in-process server. Tokens are bought by marking a payment in the
 * store and then calling the client's direct purchase. Uplati waits until the balance in
 * GlobalCache has grown by the amount. Each test signs a fresh account in, and DisposeAsync signs
 * out whenever someone is still logged in, so the tests need no finally blocks. A second player,
 * when one is used, is a RawClient whose hub events show what other clients are told.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Businnes;
using Businnes.Facade;
using Businnes.Service;
using Common;
using Common.Skinovi;

namespace Tests.Server;

/// <summary>
/// The token shop, Premium, gifts, skins, frames and avatars: the calls panelMaster, GiftDialog,
/// panelSettings and AvatarUploadDialog make, and the live balance (UpdateTokens) they show.
/// </summary>
[Collection("Server")]
public class ShopTests : IAsyncLifetime
{
    readonly ServerFixture f;

    public ShopTests(ServerFixture f) => this.f = f;

    /// <summary>
    /// There is nothing to set up; IAsyncLifetime is used for DisposeAsync.
    /// </summary>
    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        // Signs out after every test that got as far as signing in, whether it passed or failed,
        // so the next test in the collection finds nobody logged in.
        if (Ja != null) await f.SignOut();
    }

    /// <summary>
    /// The logged-in player in GlobalCache; his TokenCount is the balance the tests watch.
    /// </summary>
    static Player Ja => GlobalCache.Instance.LoggedUser;

    /// <summary>
    /// Polls at most 100 times, every 50 ms, which is about five seconds.
    /// </summary>
    static Task Cekaj(Func<bool> uslov) => ServerFixture.Cekaj(uslov, 100);

    /// <summary>
    /// Each test uses its own nick because the one server lives for the whole collection.
    /// </summary>
    async Task Prijavi(string nick)
    {
        await f.NewAccount(nick, "sifra1");
        await f.SignIn(nick, "sifra1");
    }

    /// <summary>The payment provider confirms a payment (the test's own call), then the desktop's direct purchase; the balance shows it.</summary>
    async Task Uplati(int tokena)
    {
        // Marks the payment for this player, then makes the purchase the client makes. For
        // example, from 0 with tokena 100, the wait ends when the balance reads 100.
        int prije = Ja.TokenCount;
        f.Store.OznaciUplatu(Ja.PlayerId, tokena);
        Facade.Instance.BayTokens(tokena);
        await Cekaj(() => Ja.TokenCount == prije + tokena);
    }

    [Fact]
    public async Task KupovinaTokena_BezUplateNistaNeDodaje()
    {
        await Prijavi("kupac1");
        // panelMaster.btnKupiTokene_Click: a promo offer and a package of the price list (from api/config).
        var akcija = Assert.Single(await Facade.Instance.GetPromoAkcije());
        // Checkout for the single promo offer answers null, as it also does for a package from the
        // price list below.
        Assert.Null(await Facade.Instance.KupiTokeneCheckout(akcija.Tokena, akcija.Id));
        var paket = TokenManager.cjenovnikTokena[0];
        Assert.Null(await Facade.Instance.KupiTokeneCheckout(paket.BrojTokena));
        // The purchase is made with no payment marked; the checks below show that it added
        // nothing.
        Facade.Instance.BayTokens(paket.BrojTokena);

        await Uplati(100);
        // The pause gives any late credit from the unpaid purchase time to show. The balance stays
        // at 100 on both the client and the server.
        await Task.Delay(300);
        Assert.Equal(100, Ja.TokenCount);
        Assert.Equal(100, f.Store.Tokens(Ja.PlayerId));
    }

    [Fact]
    public async Task BonusZaPovratakIPromoPaketi()
    {
        await f.NewAccount("povratnik1", "sifra1");
        // Setting OtisaoUtc 30 days back before sign-in makes the account a returning one.
        f.Store.FindAccount("povratnik1").OtisaoUtc = DateTime.UtcNow.AddDays(-30);
        await f.SignIn("povratnik1", "sifra1");
        // The bonus shows as 200 pending and is claimed once; after that, both the claim and the
        // pending amount are 0.
        Assert.Equal(200, await Facade.Instance.GetPendingBonus());
        Assert.Equal(200, await Facade.Instance.ClaimPendingBonus());
        Assert.Equal(0, await Facade.Instance.ClaimPendingBonus());
        Assert.Equal(0, await Facade.Instance.GetPendingBonus());

        // Online one day so far: the one-day pack, once.
        var promo = Assert.Single(await Facade.Instance.GetPromoPaketi());
        // A pack that is not offered is refused. The offered pack can be claimed once and then
        // disappears from the list.
        Assert.False(await Facade.Instance.ClaimPromo("zaredom-7"));
        Assert.True(await Facade.Instance.ClaimPromo(promo.Id));
        Assert.False(await Facade.Instance.ClaimPromo(promo.Id));
        Assert.Empty(await Facade.Instance.GetPromoPaketi());
        // The balance is the 200 bonus plus the pack's tokens.
        await Cekaj(() => Ja.TokenCount == 200 + promo.Tokena);
    }

    [Fact]
    public async Task Premium()
    {
        await Prijavi("premium1");
        // panelMaster.btnProduziPremium_Click with a package of lbPeremium (from api/config).
        var paket = TokenManager.pramionPaket.First(p => p.brojDana == 1);
        // Premium cannot be bought with no tokens.
        Assert.False(await Facade.Instance.AddPremiumEntry(paket));
        await Uplati(100);
        // A package built here, rather than taken from the loaded list, is refused even when
        // tokens are available.
        Assert.False(await Facade.Instance.AddPremiumEntry(new PramionPaket(30, 1)));
        Assert.True(await Facade.Instance.AddPremiumEntry(paket));
        // Premium is set and the package's cost is taken from the 100.
        await Cekaj(() => Ja.IsPramion && Ja.TokenCount == 100 - paket.kostaTokena);
        // The end date lies about a day ahead, in local time.
        Assert.InRange(Ja.PremionTo.Value, DateTime.Now.AddHours(23), DateTime.Now.AddHours(25));
    }

    [Fact]
    public async Task PokloniTokeneIPremium()
    {
        var (drugi, drugiId) = await f.Igrac("primalac1");
        await using var _ = drugi;
        await Prijavi("darodavac1");
        // Before any tokens are held, both gifts report NemaDovoljno.
        Assert.True((await Facade.Instance.PokloniTokene(drugiId, 30)).NemaDovoljno);
        Assert.True((await Facade.Instance.PokloniPremium(drugiId)).NemaDovoljno);
        await Uplati(200);

        // GiftDialog's amount, then panelMaster.PokloniTokene; 100 a day may be given.
        var stigli = drugi.Next<int>("UpdateTokens");
        // A 30-token gift leaves 70 of the daily 100, and the receiver's hub gets UpdateTokens
        // carrying 30.
        var poklon = await Facade.Instance.PokloniTokene(drugiId, 30);
        Assert.True(poklon.Ok);
        Assert.Equal(70, poklon.Preostalo);
        Assert.Equal(30, await stigli);
        // 71 is more than the 70 left, so the gift fails and the allowance stays at 70.
        poklon = await Facade.Instance.PokloniTokene(drugiId, 71);
        Assert.False(poklon.Ok);
        Assert.Equal(70, poklon.Preostalo);
        // A gift to oneself, or to an id with no account, gives null.
        Assert.Null(await Facade.Instance.PokloniTokene(Ja.PlayerId, 10));
        Assert.Null(await Facade.Instance.PokloniTokene(drugiId + 1000, 10));

        // The listener is set before the gift so that the receiver's new Premium end date is
        // caught.
        var premium = drugi.Next<DateTime?>("UpdatePramionTo");
        Assert.True((await Facade.Instance.PokloniPremium(drugiId)).Ok);
        Assert.True(await premium > DateTime.UtcNow);
        // 200 paid, minus 30 given and 60 for the Premium gift.
        await Cekaj(() => Ja.TokenCount == 200 - 30 - 60);
    }

    [Fact]
    public async Task Skinovi_ListaFajloviKupovinaIOpremanje()
    {
        var (drugi, _) = await f.Igrac("gledalac1");
        await using var _ = drugi;
        await Prijavi("skiner1");
        // panelSettings.UcitajSkinStranicu: each skin's file reads as its class, as SkinCache reads it.
        foreach (string tip in new[] { "kockice", "tabela", "efekti" })
            foreach (var s in await Facade.Instance.GetSkins(tip))
            {
                // Each listed skin's JSON must read as the class for its kind and carry the same
                // Id.
                string json = await Facade.Instance.GetSkinJson(tip, s.Id);
                string id = tip == "kockice" ? JsonSerializer.Deserialize<DiceSkin>(json).Id
                    : tip == "tabela" ? JsonSerializer.Deserialize<TableSkin>(json).Id : JsonSerializer.Deserialize<EffectSkin>(json).Id;
                Assert.Equal(s.Id, id);
            }
        var skin = (await Facade.Instance.GetSkins("kockice")).Single(s => s.Id == "Kockice-1");
        Assert.False(skin.Owned);

        // SkinTileKlik buys, SnimiSkin equips.
        Assert.False(await Facade.Instance.EquipSkin("kockice", skin.Id));
        // Equipping a skin that is not owned fails, and buying it with no tokens reports
        // NedovoljnoTokena.
        Assert.Equal(PlayerService.BuyFrameResult.NedovoljnoTokena, await Facade.Instance.BuySkin("kockice", skin.Id));
        // Exactly the price is paid, so the balance ends at 0.
        await Uplati(skin.Cijena);
        Assert.Equal(PlayerService.BuyFrameResult.Ok, await Facade.Instance.BuySkin("kockice", skin.Id));
        Assert.True((await Facade.Instance.GetSkins("kockice")).Single(s => s.Id == skin.Id).Owned);
        // UpdateSkin carries the player's id and all three equipped skins; the table and effects
        // stay at tabela-0 and efekat-0.
        var vidi = drugi.Next("UpdateSkin", typeof(int), typeof(string), typeof(string), typeof(string));
        Assert.True(await Facade.Instance.EquipSkin("kockice", skin.Id));
        Assert.Equal(new object[] { Ja.PlayerId, skin.Id, "tabela-0", "efekat-0" }, await vidi);
        // Once equipped, the skin shows as Aktivan.
        Assert.True((await Facade.Instance.GetSkins("kockice")).Single(s => s.Id == skin.Id).Aktivan);
        await Cekaj(() => Ja.TokenCount == 0);
    }

    [Fact]
    public async Task RamoviIAvatari()
    {
        var (drugi, drugiId) = await f.Igrac("gledalac2");
        await using var _ = drugi;
        await Prijavi("ramovi1");
        // AfterLogin loaded the frames' thickness.
        Assert.Equal(1.45, GlobalCache.Instance.FrameDebljinaFor(1));
        var ram = (await Facade.Instance.GetFrames()).Single(r => r.Id == "1");
        Assert.False(ram.Owned);
        // With no tokens, saving an avatar with the unowned frame fails, and so do buying the
        // frame and uploading.
        Assert.False(await Facade.Instance.SaveAvatar(0, "1", 1));
        Assert.Equal(PlayerService.BuyFrameResult.NedovoljnoTokena, await Facade.Instance.BuyFrame(ram.Id));
        // A small upload; the download below must return exactly these bytes.
        byte[] slika = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
        Assert.Equal(PlayerService.UploadAvatarResult.NedovoljnoTokena, (await Facade.Instance.UploadAvatar(slika, "moj.png")).r);

        // Paying the frame's price plus 200 leaves 0 once the frame, the upload and the save are
        // done.
        await Uplati(ram.Cijena + 200);
        Assert.Equal(PlayerService.BuyFrameResult.Ok, await Facade.Instance.BuyFrame(ram.Id));
        // A bought frame gets an expiry time.
        Assert.NotNull((await Facade.Instance.GetFrames()).Single(r => r.Id == "1").IsticeUtc);
        // AvatarUploadDialog, then panelSettings' avatar page and btnSnimiAvatar_Click.
        var (r, avatarRef) = await Facade.Instance.UploadAvatar(slika, "moj.png");
        Assert.Equal(PlayerService.UploadAvatarResult.Ok, r);
        // The upload is now the player's only own avatar.
        Assert.Equal(new[] { avatarRef }, await Facade.Instance.GetMyAvatars());
        Assert.Contains("1", await Facade.Instance.GetPresetAvatars());
        // UpdateAvatar carries the id, the kind, the ref and the frame.
        var vidi = drugi.Next("UpdateAvatar", typeof(int), typeof(int), typeof(string), typeof(int));
        Assert.True(await Facade.Instance.SaveAvatar(AvatarPutanje.KindUpload, avatarRef, 1));
        Assert.Equal(new object[] { Ja.PlayerId, AvatarPutanje.KindUpload, avatarRef, 1 }, await vidi);
        using var http = new HttpClient();
        // The uploaded file is served back unchanged, and the frame image is served too.
        Assert.Equal(slika, await http.GetByteArrayAsync(AvatarPutanje.Slika(f.Url, AvatarPutanje.KindUpload, avatarRef)));
        Assert.True((await http.GetAsync(AvatarPutanje.Ram(f.Url, 1))).IsSuccessStatusCode);

        // Another player picks a preset: the online list shows it.
        await drugi.Http.PostAsJsonAsync("api/avatars/save", new { kind = 0, avatarRef = "3", frame = 0 });
        // The other player's pick of preset "3" reaches this client's online list.
        await Cekaj(() => GlobalCache.Instance.SnimakIgraca().Single(p => p.PlayerId == drugiId).AvatarRef == "3");
        await Cekaj(() => Ja.TokenCount == 0);
    }
}
