/*
 * Gives callers a single shared entry point into the business layer: a lazily created singleton
 * whose methods mostly forward to static service classes under Service or to the hub under
 * HubService. It keeps no state of its own apart from the singleton instance. Results and
 * exceptions from the services pass through unchanged, except that the presence calls and
 * RefreshPlayers catch any exception, log it through Dnevnik.Greska and return normally. Turn
 * state, such as the player on move and the current dice, is read straight from GameService
 * properties on each access.
 */
using System.Collections.ObjectModel;
using Common;
using Common.Interface;
namespace Businnes.Facade;

/// <summary>
/// The private constructor means callers can only obtain the shared object through Instance. They
/// can work against IFacade instead of this class.
/// </summary>
public class Facade : IFacade
{
    /// <summary>
    /// volatile ensures that a thread doing the unlocked first check sees the fully constructed
    /// object written inside the lock.
    /// </summary>
    private static volatile Facade? instance;
    /// <summary>
    /// Lock object used only by Instance to serialise the first creation.
    /// </summary>
    private static object syncRoot = new object();

    // === Klubovi ===
    public async Task<Service.ClubActionResult> KreirajKlub(string ime, string tag, string boja, string bojaTeksta, string opis, ClubJoinPolicy ulazak) =>
        await Service.ClubService.Kreiraj(ime, tag, boja, bojaTeksta, opis, ulazak);
    /// <summary>
    /// Always passes the fixed arguments 0 and 50 to ClubService.Spisak, so callers can't change
    /// them through this method.
    /// </summary>
    public async Task<List<Club>> KluboviSpisak(string upit) => await Service.ClubService.Spisak(upit, 0, 50);
    public async Task<Club?> KlubDetalji(int clubId) => await Service.ClubService.Detalji(clubId);
    public async Task<List<Club>> MojiKlubovi() => await Service.ClubService.MojiKlubovi();
    public async Task<List<Common.ClubRequest>> MojePozivnice() => await Service.ClubService.MojePozivnice();
    public async Task<List<Common.ClubRequest>> KlubZahtjevi(int clubId) => await Service.ClubService.Zahtjevi(clubId);
    /// <summary>
    /// poruka is optional and is forwarded as null when omitted.
    /// </summary>
    public async Task<Service.ClubActionResult> UdjiUKlub(int clubId, string poruka = null) => await Service.ClubService.Udji(clubId, poruka);
    public async Task<List<ClubEvent>> KlubDogadjaji(int clubId) => await Service.ClubService.Dogadjaji(clubId);
    public async Task PovuciZahtjevZaKlub(int clubId) => await Service.ClubService.PovuciZahtjev(clubId);
    public async Task<Service.ClubActionResult> PrihvatiZahtjev(int clubId, int targetId) => await Service.ClubService.PrihvatiZahtjev(clubId, targetId);
    public async Task<Service.ClubActionResult> OdbijZahtjev(int clubId, int targetId) => await Service.ClubService.OdbijZahtjev(clubId, targetId);
    public async Task<Service.ClubActionResult> PozoviUKlub(int clubId, int targetId) => await Service.ClubService.Pozovi(clubId, targetId);
    public async Task<Service.ClubActionResult> PrihvatiPozivUKlub(int clubId) => await Service.ClubService.PrihvatiPoziv(clubId);
    public async Task OdbijPozivUKlub(int clubId) => await Service.ClubService.OdbijPoziv(clubId);
    public async Task<Service.ClubActionResult> NapustiKlub(int clubId) => await Service.ClubService.Napusti(clubId);
    public async Task<Service.ClubActionResult> IzbaciIzKluba(int clubId, int targetId) => await Service.ClubService.Izbaci(clubId, targetId);
    public async Task<Service.ClubActionResult> PromijeniUloguUKlubu(int clubId, int targetId, ClubRole uloga) => await Service.ClubService.PromijeniUlogu(clubId, targetId, uloga);
    public async Task<Service.ClubActionResult> UrediKlub(int clubId, string tag, string boja, string bojaTeksta, string opis, ClubJoinPolicy ulazak) => await Service.ClubService.Uredi(clubId, tag, boja, bojaTeksta, opis, ulazak);
    public async Task<Service.ClubActionResult> DonirajKlubu(int clubId, int iznos) => await Service.ClubService.Doniraj(clubId, iznos);
    public async Task<Service.ClubActionResult> PodigniNivoKluba(int clubId) => await Service.ClubService.PodigniNivo(clubId);
    public async Task<Service.ClubActionResult> PromijeniImeKluba(int clubId, string novoIme) =>
        await Service.ClubService.PromijeniIme(clubId, novoIme);
    public async Task<Service.ClubKasaDto> KlubKasa(int clubId) => await Service.ClubService.Kasa(clubId);
    public async Task<List<string>> SimboliGrba() => await Service.ClubService.SimboliGrba();
    public async Task<Service.ClubActionResult> PostaviAvatarKluba(int clubId, int kind, string avatarRef) => await Service.ClubService.PostaviAvatar(clubId, kind, avatarRef);
    /// <summary>
    /// Returns the service's result and detail text as a tuple, unchanged.
    /// </summary>
    public async Task<(Service.ClubService.UploadResult r, string detalj)> UploadAvatarKluba(int clubId, byte[] data, string fileName) => await Service.ClubService.UploadAvatar(clubId, data, fileName);
    public async Task<Service.ClubActionResult> ObrisiKlub(int clubId) => await Service.ClubService.Obrisi(clubId);
    public async Task PromijeniRedoslijedKlubova(List<int> clubIds) => await Service.ClubService.PromijeniRedoslijed(clubIds);
    /// <summary>
    /// Delegates to DBService rather than to ClubService, even though it sits among the club
    /// methods.
    /// </summary>
    public async Task SetHubProxy() { await Service.DBService.SetHubProxy(); }

    #region Konstructor
    private Facade() { }
    #endregion
    #region Singleton Glavni
    public static Facade Instance
    {
        get
        {
            // Lock-free fast path: once the instance exists, reads never take the lock.
            if (instance == null)
            {
                lock (syncRoot)
                {
                    // Checked again inside the lock because another thread may have created the
                    // instance between the first check and acquiring the lock; without this second
                    // check two instances could be built.
                    if (instance == null)
                        instance = new Facade();
                }
            }
            return instance;
        }
    }
    #endregion Singleton Glavni
    #region GameService
    public async Task SaveGame(Game game)
    {
        await Service.GameService.SaveGame(game);
    }
    /// <summary>
    /// Only waits for GameService.GetGames to finish and hands no data back to the caller.
    /// </summary>
    public async Task RefreshGames()
    {
        await Service.GameService.GetGames();
    }

    /// <summary>
    /// Failures of the hub call are logged and swallowed, so a broken connection does not throw
    /// into the caller.
    /// </summary>
    public async Task LobiPrisustvo(bool uLobiju)
    {
        try { await HubService.GameHub.LobiPrisustvo(uLobiju); }
        catch (Exception ex) { Dnevnik.Greska(ex); }
    }

    public async Task SpisakIgracaPrisustvo(bool gledam)
    {
        try { await HubService.GameHub.SpisakIgracaPrisustvo(gledam); }
        catch (Exception ex) { Dnevnik.Greska(ex); }
    }

    /// <summary>
    /// Like the presence calls, errors while updating online players are logged and not rethrown.
    /// </summary>
    public async Task RefreshPlayers()
    {
        try { await Service.PlayerService.UpdateAllOnlinePlayers(); }
        catch (Exception ex) { Dnevnik.Greska(ex); }
    }

    public async Task KlubPrisustvo(int clubId, bool gledam)
    {
        try { await HubService.GameHub.KlubPrisustvo(clubId, gledam); }
        catch (Exception ex) { Dnevnik.Greska(ex); }
    }
    /// <summary>
    /// Unlike the presence calls, the game operations below do not catch exceptions, so any failure
    /// from GameService reaches the caller.
    /// </summary>
    public async Task AddPlayerInGame(int gameId)
    {
        await Service.GameService.AddPlayerInGame(gameId);
    }

    /// <summary>
    /// Overload with only the game id; the overload below also names which player is removed.
    /// </summary>
    public async Task RemovePlayerFromGame(int gameId)
    {
        await Service.GameService.RemovePlayerFromGame(gameId);
    }
    public async Task RemovePlayerFromGame(int gameId, int playerId)
    {
        await Service.GameService.RemovePlayerFromGame(gameId, playerId);
    }

    public async Task GameRegularEnd(int gameId)
    {
        await Service.GameService.GameRegularEnd(gameId);
    }

    public async Task GameResign(int gameId)
    {
        await Service.GameService.GameResign(gameId);
    }

    public async Task SinhronizujPartiju(int gameId)
    {
        await Service.GameService.SinhronizujPartiju(gameId);
    }

    public async Task PredajaNastavak(int gameId, bool nastavlja)
    {
        await Service.GameService.PredajaNastavak(gameId, nastavlja);
    }

    public async Task GameDelete(int gameId)
    {
        await Service.GameService.GameDelete(gameId);
    }

    public async Task SetGameLocalStatus(GameLocalStatuses status, int gameId)
    {
        await Service.GameService.SetGameLocalStatus(status, gameId);
    }
    public async Task StartGame(int gameId)
    {
        await Service.GameService.StartGame(gameId);
    }

    /// <summary>
    /// Passes the move to GameService and returns its IshodPoteza result as is.
    /// </summary>
    public async Task<IshodPoteza> AddMove(Move move)
    {
        return await Service.GameService.AddMove(move);
    }
    public async Task<Kockice> DohvatiTekuceBacanje(int gameId)
    {
        return await Service.GameService.DohvatiTekuceBacanje(gameId);
    }
    
    /// <summary>
    /// Read from GameService on every access, so it reflects whatever GameService last stored;
    /// nothing is cached here.
    /// </summary>
    public int NaPotezuPlayerIdSaServera => Service.GameService.NaPotezuPlayerIdSaServera;
    public Kockice NaPotezuKockiceSaServera => Service.GameService.NaPotezuKockiceSaServera;
    
    /// <summary>
    /// Returns the service task directly without async/await. An exception thrown before
    /// PomjeriZaJedanGore returns its task therefore surfaces at the call itself, not at the await.
    /// </summary>
    public Task PomjeriZaJedanGore(int gameId, int playerId)
    {
        return Service.GameService.PomjeriZaJedanGore(gameId, playerId);
    }
    
    /// <summary>
    /// Returns null whenever GameService.SpectateGame does.
    /// </summary>
    public async Task<Game?> SpectateGame(int gameId)
    {
        return await Service.GameService.SpectateGame(gameId);
    }

    public async Task StopSpectateGame(int gameId)
    {
        await Service.GameService.StopSpectateGame(gameId);
    }
    
    /// <summary>
    /// The zadrzane array is passed on as the same reference, without copying or validation.
    /// </summary>
    public async Task Baci(int gameId, bool[] zadrzane)
    {
        await Service.GameService.Baci(gameId, zadrzane);
    }

    public async Task Najavi(int gameId, RowTyps red)
    {
        await Service.GameService.Najavi(gameId, red);
    }

    public async Task SendOdabranPotez(int gameId, bool odabran)
    {
        await Service.GameService.SendOdabranPotez(gameId, odabran);
    }

    public async Task SendIstekaoRok(int gameId)
    {
        await Service.GameService.SendIstekaoRok(gameId);
    }

    public async Task<Service.ReplaySnapshot?> ReplayGame(int gameId)
    {
        return await Service.GameService.ReplayGame(gameId);
    }

    public async Task<H2HResult?> GetH2H(int opponentId)
    {
        return await Service.GameService.GetH2H(opponentId);
    }

    /// <summary>
    /// scope defaults to "svi" when the caller omits it. All four arguments are forwarded unchanged
    /// to RangListeService.
    /// </summary>
    public async Task<Service.RangListaResponse> GetRangListe(
        string brojIgraca,
        int kombinacija,
        string period,
        string scope = "svi"
    )
    {
        return await Service.RangListeService.GetRangListe(brojIgraca, kombinacija, period, scope);
    }

    public async Task<Common.QuestsResponse> GetQuests()
    {
        return await Service.QuestService.GetQuests();
    }

    /// <summary>
    /// Returns the integer produced by QuestService.Claim unchanged.
    /// </summary>
    public async Task<int> ClaimQuest(string questId)
    {
        return await Service.QuestService.Claim(questId);
    }

    public async Task<Common.ClubQuestProgress?> GetClubQuestProgress(int clubId)
    {
        return await Service.QuestService.GetClubProgress(clubId);
    }

    public async Task<Common.ReferralResponse?> GetReferral()
    {
        return await Service.ReferralService.GetReferral();
    }

    public async Task<Common.ReferralResolveResponse?> ResolveReferralKod(string kod)
    {
        return await Service.ReferralService.ResolveKod(kod);
    }

    public async Task<bool> IzaberiReferralShemu(int referralId, string shema)
    {
        return await Service.ReferralService.IzaberiShemu(referralId, shema);
    }

    /// <summary>
    /// Returns the integer produced by MessageService.AddMessage unchanged.
    /// </summary>
    public async Task<int> AddMessage(Message msg)
    {
        return await Service.MessageService.AddMessage(msg);
    }
    public async Task<List<Message>> GetPendingMessages()
    {
        return await Service.MessageService.GetPending();
    }
    public async Task<List<Message>> GetPrivateHistory()
    {
        return await Service.MessageService.GetPrivateHistory();
    }
    public async Task ClosePrivateChat(int otherId)
    {
        await Service.MessageService.ClosePrivate(otherId);
    }
    public ObservableCollection<Message> GetMessages(DateTime afterTime, ObservableCollection<Message> messages)
    {
        // Ne radimo ništa u Businessu.
        return null;
    }
    /// <summary>
    /// Login, AfterLogin and PrijavaTokenom each return the service's boolean without adding any
    /// logic of their own.
    /// </summary>
    public async Task<bool> Login(string nick, string pass)
    {
        return await Service.PlayerService.Login(nick, pass);
    }
    public async Task<bool> AfterLogin()
    {
        return await Service.PlayerService.AfterLogin();
    }

    public async Task<bool> PrijavaTokenom(string token)
    {
        return await Service.PlayerService.PrijavaTokenom(token);
    }

    /// <summary>
    /// Read from Service.Api.Token on each access and may be null.
    /// </summary>
    public string? TokenSesije => Service.Api.Token;

    /// <summary>
    /// Synchronous: returns as soon as PlayerService.Logout returns.
    /// </summary>
    public void Logout()
    {
        Service.PlayerService.Logout();
    }
    /// <summary>
    /// Synchronous lookup with no awaiting.
    /// </summary>
    public Player GetPlayer(int playerId)
    {
        return Service.PlayerService.GetPlayer(playerId);
    }
    /// <summary>
    /// kod and lang are optional and are forwarded as null when not supplied.
    /// </summary>
    public async Task<string?> SavePlayer(Player player, string pass, string? kod = null, string? lang = null)
    {
        return await Service.PlayerService.SavePlayer(player, pass, kod, lang);
    }

    public async Task ResendVerification(string nick)
    {
        await Service.PlayerService.ResendVerification(nick);
    }
    /// <summary>
    /// Goes to HubService.HubCache rather than PlayerService, so it reports the hub's view of the
    /// connection.
    /// </summary>
    public async Task<bool> ProvjeriVezu()
    {
        return await HubService.HubCache.ProvjeriVezu();
    }
    public async Task<bool> VerifyBotCheck(int gameId, string token)
    {
        return await Service.PlayerService.VerifyBotCheck(gameId, token);
    }

    public async Task<bool> IsThatMyPass(string pass)
    {
        return await Service.PlayerService.IsThatMyPass(pass);
    }

    public async Task<bool> SavePass(string pass)
    {
        return await Service.PlayerService.SavePass(pass);
    }

    public async Task<Service.PlayerService.NickInfoResult> NickInfo()
    {
        return await Service.PlayerService.NickInfo();
    }

    public async Task<Service.PlayerService.ChangeNickResult> ChangeNick(string newNick) =>
        await Service.PlayerService.ChangeNick(newNick);

    public async Task<bool> SetCountry(string country) =>
        await Service.PlayerService.SetCountry(country);

    public async Task<Common.ProfilPodesavanjaResponse?> ProfilPodesavanja() =>
        await Service.PlayerService.ProfilPodesavanja();

    public async Task<string?> PostaviOpis(string opis) =>
        await Service.PlayerService.PostaviOpis(opis);

    public async Task<string?> PostaviIstaknutu(int gameId, string komentar) =>
        await Service.PlayerService.PostaviIstaknutu(gameId, komentar);

    public async Task<bool> PostaviJavniProfil(bool javni) =>
        await Service.PlayerService.PostaviJavniProfil(javni);

    public async Task<bool> DeleteAccount() => await Service.PlayerService.DeleteAccount();

    public async Task<bool> SaveEmail(string newEmail) =>
        await Service.PlayerService.SaveEmail(newEmail);

    public async Task<bool> IsResetDataCorrect(string loginOrEmail)
    {
        return await Service.PlayerService.IsResetDataCorrect(loginOrEmail);
    }

    public async Task<bool> IsHaveEmail(string nickName)
    {
        return await Service.PlayerService.IsHaveEmail(nickName);
    }

    public async Task<bool> PasswordReset(string loginOrEmail)
    {
        return await Service.PlayerService.PasswordReset(loginOrEmail);
    }
    public async Task<bool> BotDozvoljen(int playerId)
    {
        return await Service.PlayerService.BotDozvoljen(playerId);
    }
    public async Task<bool> NickImeVecPostoji(string nick)
    {
        return await Service.PlayerService.NickImeVecPostoji(nick);
    }
    /// <summary>
    /// Synchronous; the check is done entirely by PlayerService.
    /// </summary>
    public bool EmailIsCorerct(string email)
    {
        return Service.PlayerService.EmailIsCorerct(email);
    }
    /// <summary>
    /// Synchronous and returns nothing, so callers get no result from this method.
    /// </summary>
    public void BayTokens(int tokens)
    {
        Service.PlayerService.BayTokens(tokens);
    }

    public async Task<bool> AddPremiumEntry(Common.PramionPaket premiumPaket)
    {
        return await Service.PlayerService.AddPremiumEntry(premiumPaket);
    }
    public async Task<Common.PlayerStatsResponse?> GetPlayerStats(int playerId)
    {
        return await Service.PlayerService.GetStats(playerId);
    }
    public async Task<int> SendContactMessage(string text)
    {
        return await Service.PlayerService.SendContactMessage(text);
    }
    /// <summary>
    /// akcijaId is optional and is forwarded as null when absent.
    /// </summary>
    public async Task<string?> KupiTokeneCheckout(int tokens, string? akcijaId = null)
    {
        return await Service.PlayerService.KupiTokeneCheckout(tokens, akcijaId);
    }
    public async Task<List<Common.PromoAkcija>> GetPromoAkcije()
    {
        return await Service.PlayerService.GetPromoAkcije();
    }
    public async Task<int> GetPendingBonus()
    {
        return await Service.PlayerService.GetPendingBonus();
    }
    public async Task<int> ClaimPendingBonus()
    {
        return await Service.PlayerService.ClaimPendingBonus();
    }
    public async Task<string?> GetEmailGroups()
    {
        return await Service.PlayerService.GetEmailGroups();
    }
    public async Task SetEmailGroups(string csv)
    {
        await Service.PlayerService.SetEmailGroups(csv);
    }
    public async Task<List<Common.PromoPaket>> GetPromoPaketi()
    {
        return await Service.PlayerService.GetPromoPaketi();
    }
    public async Task<bool> ClaimPromo(string promoId)
    {
        return await Service.PlayerService.ClaimPromo(promoId);
    }

    public async Task<Service.PlayerService.SearchPlayersResult> SearchPlayers(string q)
    {
        return await Service.PlayerService.SearchPlayers(q);
    }

    /// <summary>
    /// Gift and search results are PlayerService's own result types, returned unchanged.
    /// </summary>
    public async Task<Service.PlayerService.GiftResult> PokloniTokene(int toPlayerId, int amount)
    {
        return await Service.PlayerService.PokloniTokene(toPlayerId, amount);
    }

    public async Task<Service.PlayerService.GiftPremiumResult> PokloniPremium(int toPlayerId)
    {
        return await Service.PlayerService.PokloniPremium(toPlayerId);
    }

    public async Task<List<string>> GetPresetAvatars()
    {
        return await Service.PlayerService.GetPresetAvatars();
    }
    public async Task<List<string>> GetMyAvatars()
    {
        return await Service.PlayerService.GetMyAvatars();
    }
    /// <summary>
    /// Returns the upload outcome and its detail text as a tuple, as PlayerService produced them.
    /// </summary>
    public async Task<(Service.PlayerService.UploadAvatarResult r, string detalj)> UploadAvatar(byte[] data, string fileName)
    {
        return await Service.PlayerService.UploadAvatar(data, fileName);
    }

    public async Task<List<Service.PlayerService.SkinInfo>> GetSkins(string tip)
    {
        return await Service.PlayerService.GetSkins(tip);
    }
    public async Task<string?> GetSkinJson(string tip, string id)
    {
        return await Service.PlayerService.GetSkinJson(tip, id);
    }
    public async Task<Service.PlayerService.BuyFrameResult> BuySkin(string tip, string id)
    {
        return await Service.PlayerService.BuySkin(tip, id);
    }
    public async Task<bool> EquipSkin(string tip, string id)
    {
        return await Service.PlayerService.EquipSkin(tip, id);
    }

    public async Task<List<Service.PlayerService.FrameInfo>> GetFrames()
    {
        return await Service.PlayerService.GetFrames();
    }
    public async Task<Service.PlayerService.BuyFrameResult> BuyFrame(string frameId)
    {
        return await Service.PlayerService.BuyFrame(frameId);
    }

    /// <summary>
    /// kind, avatarRef and frame are forwarded together in one call.
    /// </summary>
    public async Task<bool> SaveAvatar(int kind, string avatarRef, int frame)
    {
        return await Service.PlayerService.SaveAvatar(kind, avatarRef, frame);
    }
    // === Ljubimci ===
    public async Task LoadFavorites() { await Service.PlayerService.LoadFavorites(); }
    /// <summary>
    /// AddFavorite and RemoveFavorite return no result, only completion of the service call.
    /// </summary>
    public async Task AddFavorite(int favoriteId) { await Service.PlayerService.AddFavorite(favoriteId); }
    public async Task RemoveFavorite(int favoriteId) { await Service.PlayerService.RemoveFavorite(favoriteId); }
    /// <summary>
    /// Returns PlayerService's invite code together with an id, as a tuple.
    /// </summary>
    public async Task<(Service.PlayerService.InviteCode code, int specId)> InviteToGame(int inviteeId)
    {
        return await Service.PlayerService.InviteToGame(inviteeId);
    }
    public async Task RespondInvite(int inviterId, int gameId, bool accepted)
    {
        await Service.PlayerService.RespondInvite(inviterId, gameId, accepted);
    }

    // === Prijava igrača ===
    public async Task<Service.ReportService.Rezultat> Prijavi(
        Service.ReportService.Meta meta, int targetId, int razlog, string komentar)
    {
        // meta, targetId, razlog and komentar are passed on unchanged, and ReportService's result
        // is returned.
        return await Service.ReportService.Prijavi(meta, targetId, razlog, komentar);
    }
    #endregion GameService
    #region SettingsService
    /// <summary>
    /// This overload supplies an empty string as the default passed to SettingService.GetSetting.
    /// </summary>
    public string GetSetting(SettingsEnum settingKey) => Service.SettingService.GetSetting(settingKey, "");
    public string GetSetting(SettingsEnum settingKey, string defaultValue) => Service.SettingService.GetSetting(settingKey, defaultValue);

    /// <summary>
    /// Saving is awaited; reading through GetSetting above is synchronous.
    /// </summary>
    public async Task SaveSetting(SettingsEnum settingKey, string value) => await Service.SettingService.SaveSetting(settingKey, value);
    /// <summary>
    /// Delegates to SettingService.SaveAllPlayerSettings with no arguments.
    /// </summary>
    public async Task SaveAllPlayerSettings() => await Service.SettingService.SaveAllPlayerSettings();

    #endregion SettingsService
}
