// Part of the YambServer stand-in (see Program.cs): what players keep about themselves and each
// other: favourites, the profile (description, pinned game, public page, e-mail groups), nick,
// country and e-mail changes, deleting the account, and a player's statistics, computed from the
// finished games the store holds. What others see of a player (nick, flag, avatar, skins, being in
// a game) is told to every signed-in player, since each may hold a copy of him in a list or a game.
// - A nick change costs Config:PromjenaNadimka:Cijena tokens and waits CooldownDana days after the
//   last one.
// - An e-mail change takes effect when the link mailed to the new address is opened.
// - A deleted account is hidden (search, profile) until its next sign-in, which cancels the
//   deletion; this in-memory stand-in never lives the 30 days after which it would be gone.
using Common;

namespace YambServer;

public partial class Store
{
    /// <summary>The profile settings of one player and the times of his last nick change and deletion.</summary>
    public class Profil
    {
        public string Opis;
        public int IstaknutaPartijaId;
        public string IstaknutiKomentar;
        public bool Javni = true;
        public string EmailGrupe = "";
        public DateTime? NickPromijenjen, BrisanjeOd;
    }

    /// <summary>A badge series: its levels, in the order of BedzPrikaz's tiers, and the count each needs.</summary>
    static readonly (string Nivo, int Prag)[] NivoiBedza =
        { ("bronze", 1), ("silver", 5), ("gold", 10), ("emerald", 25), ("sapphire", 50), ("platinum", 100), ("amethyst", 250), ("ruby", 500), ("rosegold", 1000), ("obsidian", 2500) };

    readonly Dictionary<int, HashSet<int>> favoriti = new();
    readonly Dictionary<int, Profil> profili = new();
    // nick -> (new e-mail, code of the confirmation link)
    readonly Dictionary<string, (string Email, string Code)> noviMejlovi = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The player's profile; made on first use. Call under the lock.</summary>
    Profil ProfilOd(int playerId) => profili.TryGetValue(playerId, out var p) ? p : profili[playerId] = new Profil();

    public Profil ProfileSettings(int playerId)
    {
        lock (gate) return ProfilOd(playerId);
    }

    public Account FindAccount(int playerId)
    {
        lock (gate) return accounts.GetValueOrDefault(playerId);
    }

    /// <summary>Sends to every signed-in player.</summary>
    public Task NotifySignedIn(string method, params object[] args)
    {
        List<string> ids;
        lock (gate) ids = connections.Keys.ToList();
        return hub.Clients.Clients(ids).SendCoreAsync(method, args);
    }

    /// <summary>
    /// For the areas that seat a player in a running game or let him out of it: sets his
    /// IsPlaying and tells everyone (UpdatePlaying) when it changed.
    /// </summary>
    public async Task SetPlaying(int playerId, bool uPartiji)
    {
        lock (gate)
        {
            if (!accounts.TryGetValue(playerId, out var a) || a.Player.IsPlaying == uPartiji) return;
            a.Player.IsPlaying = uPartiji;
        }
        await NotifySignedIn("UpdatePlaying", playerId, uPartiji);
    }

    /// <summary>For the areas that give or extend premium: the new expiry (UTC), told to the player.</summary>
    public async Task SetPremium(int playerId, DateTime? premiumTo)
    {
        lock (gate)
        {
            if (!accounts.TryGetValue(playerId, out var a)) return;
            a.PremiumTo = premiumTo;
        }
        await Notify(playerId, "UpdatePramionTo", premiumTo);
    }

    public List<int> FavoriteIds(int playerId)
    {
        lock (gate) return favoriti.TryGetValue(playerId, out var f) ? f.ToList() : new();
    }

    public List<Player> Favorites(int playerId)
    {
        lock (gate) return FavoriteIds(playerId).Where(accounts.ContainsKey).Select(id => accounts[id].Player).ToList();
    }

    /// <summary>False for oneself or an unknown player.</summary>
    public bool SetFavorite(int playerId, int favoriteId, bool dodaj)
    {
        lock (gate)
        {
            if (playerId == favoriteId || !accounts.ContainsKey(favoriteId)) return false;
            if (!favoriti.TryGetValue(playerId, out var f)) favoriti[playerId] = f = new();
            if (dodaj) f.Add(favoriteId); else f.Remove(favoriteId);
            return true;
        }
    }

    /// <summary>The players whose nick holds the text; TooMany past Config:PretragaMaxIgraca (30).</summary>
    public (List<Player> Players, bool TooMany) Search(string q)
    {
        int max = config.GetValue("Config:PretragaMaxIgraca", 30);
        if (string.IsNullOrWhiteSpace(q)) return (new(), false);
        lock (gate)
        {
            var nadjeni = accounts.Values.Where(a => a.Player.NickName.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase) && ProfilOd(a.Player.PlayerId).BrisanjeOd == null)
                .Select(a => a.Player).OrderBy(p => p.NickName, StringComparer.OrdinalIgnoreCase).ToList();
            return nadjeni.Count > max ? (new(), true) : (nadjeni, false);
        }
    }

    int CijenaNicka => config.GetValue("Config:PromjenaNadimka:Cijena", 500);

    int CooldownNicka(int playerId)
    {
        var zadnja = ProfilOd(playerId).NickPromijenjen;
        if (zadnja == null) return 0;
        var kraj = zadnja.Value.AddDays(config.GetValue("Config:PromjenaNadimka:CooldownDana", 30));
        return Math.Max(0, (int)Math.Ceiling((kraj - DateTime.UtcNow).TotalSeconds));
    }

    /// <summary>The price of the next change, the seconds left until it is allowed, the balance.</summary>
    public (int Cijena, int Cooldown, int Tokens) NickInfo(int playerId)
    {
        lock (gate) return (CijenaNicka, CooldownNicka(playerId), accounts[playerId].Tokens);
    }

    /// <summary>
    /// "" when changed (tokens spent, everyone told: UpdateNick), else the client's error code:
    /// nick-duzina, nick-isti, nick-zauzet, cooldown, nema-tokena.
    /// </summary>
    public async Task<string> ChangeNick(int playerId, string novi)
    {
        novi = novi?.Trim() ?? "";
        lock (gate)
        {
            var ja = accounts[playerId];
            if (novi.Length < 3 || novi.Length > config.GetValue("Config:Klubovi:MaxDuzinaNadimka", 16)) return "nick-duzina";
            if (novi == ja.Player.NickName) return "nick-isti";
            if (FindAccount(novi) is { } drugi && drugi != ja) return "nick-zauzet";
            if (CooldownNicka(playerId) > 0) return "cooldown";
        }
        if (!await Potrosi(playerId, CijenaNicka)) return "nema-tokena";
        lock (gate)
        {
            accounts[playerId].Player.NickName = novi;
            ProfilOd(playerId).NickPromijenjen = DateTime.UtcNow;
        }
        await NotifySignedIn("UpdateNick", playerId, novi);
        return "";
    }

    /// <summary>A two-letter country code or "yamb" (no country); everyone is told (UpdateCountry).</summary>
    public async Task<bool> SetCountry(int playerId, string country)
    {
        country = country?.Trim().ToLowerInvariant();
        if (country != "yamb" && (country?.Length != 2 || !country.All(char.IsAsciiLetter))) return false;
        lock (gate) accounts[playerId].Player.Country = country;
        await NotifySignedIn("UpdateCountry", playerId, country);
        return true;
    }

    /// <summary>"" when set, "predugacko" past 140 characters.</summary>
    public string SetOpis(int playerId, string opis)
    {
        opis = opis?.Trim() ?? "";
        if (opis.Length > 140) return "predugacko";
        lock (gate) ProfilOd(playerId).Opis = opis;
        return "";
    }

    /// <summary>0 unpins; otherwise "partija" unless it is a finished game the player played.</summary>
    public string SetIstaknuta(int playerId, int gameId, string komentar)
    {
        if (gameId != 0 && !ZavrsenePartije(playerId).Any(x => x.Game.GameId == gameId)) return "partija";
        lock (gate)
        {
            var p = ProfilOd(playerId);
            p.IstaknutaPartijaId = gameId;
            p.IstaknutiKomentar = gameId == 0 ? null : komentar?.Trim();
        }
        return "";
    }

    public void SetProfil(int playerId, Action<Profil> izmjena)
    {
        lock (gate) izmjena(ProfilOd(playerId));
    }

    /// <summary>400 an invalid address, 409 one another account uses; else a confirmation link is mailed to it.</summary>
    public int ChangeEmail(int playerId, string email, string baseUrl)
    {
        email = email?.Trim();
        if (string.IsNullOrEmpty(email) || !System.Net.Mail.MailAddress.TryCreate(email, out _)) return 400;
        string code = Code(12), nick;
        lock (gate)
        {
            if (accounts.Values.Any(a => a.Player.PlayerId != playerId && string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase))) return 409;
            nick = accounts[playerId].Player.NickName;
            noviMejlovi[nick] = (email, code);
        }
        Posalji(email, $"Confirm your new e-mail for {nick}: {baseUrl}/confirm-email?nick={Uri.EscapeDataString(nick)}&code={code}");
        return 200;
    }

    /// <summary>The link of the confirmation mail: the account takes the new e-mail.</summary>
    public bool ConfirmEmail(string nick, string code)
    {
        lock (gate)
        {
            var a = FindAccount(nick);
            if (a == null || code == null || !noviMejlovi.TryGetValue(a.Player.NickName, out var n) || n.Code != code) return false;
            noviMejlovi.Remove(a.Player.NickName);
            a.Email = n.Email;
            return true;
        }
    }

    /// <summary>The account is hidden from now on; its next sign-in (Login) brings it back.</summary>
    public void DeleteAccount(int playerId)
    {
        lock (gate) ProfilOd(playerId).BrisanjeOd = DateTime.UtcNow;
    }

    /// <summary>Only the accounts this server's setting "Botovi" names may run in bot mode.</summary>
    public bool IsBot(int playerId) => IsBotNick(FindAccount(playerId)?.Player.NickName);

    /// <summary>Whether the setting "Botovi" names the nick: a system account (its e-mail needs no verification, Store.Auth.cs).</summary>
    public bool IsBotNick(string nick) => nick != null && config.GetSection("Botovi").Get<string[]>()?.Contains(nick, StringComparer.OrdinalIgnoreCase) == true;

    /// <summary>The finished games the player sat in, each with his seat: its final Score and Pobijedio, Izgubio or Napustio (Store.Play.cs).</summary>
    List<(Game Game, GameHasPlayer Ja)> ZavrsenePartije(int playerId) =>
        Games().Where(g => g.Status == GameStatuses.Zavrseno)
            .Select(g => (g, g.MetaDateListaProtivnika.FirstOrDefault(m => m.PlayerId == playerId))).Where(x => x.Item2 != null).ToList();


    static int Procenat(int dio, int od) => od == 0 ? 0 : (int)Math.Round(dio * 100.0 / od);

    /// <summary>The player's profile and statistics as the viewer sees them; null for an unknown or deleted player.</summary>
    public PlayerStatsResponse Stats(int playerId, int viewerId)
    {
        Account a;
        Profil profil;
        List<ClubBrief> klubovi;
        int redniBroj, dovedeni;
        lock (gate)
        {
            if (!accounts.TryGetValue(playerId, out a) || ProfilOd(playerId).BrisanjeOd != null) return null;
            profil = ProfilOd(playerId);
            klubovi = Clubs().Where(k => k.Clanovi.Any(c => c.PlayerId == playerId))
                .Select(k => new ClubBrief { ClubId = k.ClubId, Name = k.Name, Tag = k.Tag, Slug = k.Slug, TagColor = k.TagColor, TagTextColor = k.TagTextColor }).ToList();
            redniBroj = a.Player.IsEmailVerified ? accounts.Values.Count(x => x.Player.IsEmailVerified && x.Player.PlayerId <= playerId) : 0;
            dovedeni = accounts.Values.Count(x => x.InvitedBy == playerId);
        }
        var p = a.Player;
        var partije = ZavrsenePartije(playerId);
        int pobjede = partije.Count(x => x.Ja.LocalStatus == GameLocalStatuses.Pobijedio), napustio = partije.Count(x => x.Ja.LocalStatus == GameLocalStatuses.Napustio);
        var s = new PlayerStatsResponse
        {
            PlayerId = playerId, NickName = p.NickName, AvatarRef = p.AvatarRef, AvatarKind = p.AvatarKind, AvatarFrame = p.AvatarFrame,
            Country = p.Country, IsPremium = a.PremiumTo > DateTime.UtcNow, IsOnline = p.IsOnline,
            Partije = partije.Count, Pobjede = pobjede, Porazi = partije.Count - pobjede, WinRatePercent = Procenat(pobjede, partije.Count),
            Tokeni = viewerId == playerId ? a.Tokens : null, NapustioBroj = napustio, NapustioPercent = Procenat(napustio, partije.Count),
            Slug = profil.Javni ? p.NickName.ToLowerInvariant() : null, Opis = profil.Opis, ClanOdUtc = a.CreatedUtc,
            PosljednjaPartijaUtc = partije.Max(x => x.Game.EndTime), DanaIgranja = partije.Where(x => x.Game.EndTime != null).Select(x => x.Game.EndTime.Value.Date).Distinct().Count(),
            Klubovi = klubovi,
        };
        s.VrsteIgre = partije.GroupBy(x => ((int)x.Game.SelektovanaKombinacija, x.Game.BrojKockica, x.Game.JeParovi, x.Game.Typ == GameTypes.SoloIgranje))
            .Select(v =>
            {
                var najbolja = v.MaxBy(x => x.Ja.Score);
                return new VrstaIgreStats
                {
                    Kombinacija = v.Key.Item1, BrojKockica = v.Key.BrojKockica, JeParovi = v.Key.JeParovi, JeSolo = v.Key.Item4, Partije = v.Count(),
                    Rangirano = v.Count(x => x.Game.Rangiranost is VrstaRangiranosti.Rangirana or VrstaRangiranosti.ParoviRangirana),
                    Pobjede = v.Count(x => x.Ja.LocalStatus == GameLocalStatuses.Pobijedio), Najbolji = najbolja.Ja.Score, Prosjek = (int)Math.Round(v.Average(x => x.Ja.Score)),
                    NajboljiGameId = najbolja.Game.GameId, NajboljiUtc = najbolja.Game.EndTime,
                };
            }).ToList();
        if (partije.Count > 0) s.Navike = Navike(partije.Select(x => x.Game).ToList());
        if (partije.FirstOrDefault(x => x.Game.GameId == profil.IstaknutaPartijaId) is { Game: not null } ist)
            s.Istaknuta = new IstaknutaPartija { GameId = ist.Game.GameId, Kombinacija = (int)ist.Game.SelektovanaKombinacija, BrojKockica = ist.Game.BrojKockica,
                JeParovi = ist.Game.JeParovi, Rezultat = ist.Ja.Score, Utc = ist.Game.EndTime, Komentar = profil.IstaknutiKomentar };
        if (redniBroj is > 0 and <= 100) s.Bedzevi.Add(new PlayerBadgeDto { Grupa = "pionir", ImageRef = "pionir", Broj = redniBroj });
        foreach (var (grupa, broj) in new[] { ("sampion", pobjede), ("regruter", dovedeni) })
        {
            int nivo = Array.FindLastIndex(NivoiBedza, n => broj >= n.Prag);
            if (nivo < 0) continue;
            s.Bedzevi.Add(new PlayerBadgeDto { Grupa = grupa, ImageRef = grupa + "-" + NivoiBedza[nivo].Nivo, Broj = broj,
                JosDoSljedeceg = nivo + 1 < NivoiBedza.Length ? NivoiBedza[nivo + 1].Prag - broj : 0 });
        }
        return s;
    }

    /// <summary>How the player plays, from his finished games.</summary>
    static NavikeStats Navike(List<Game> igre)
    {
        var poKombinaciji = igre.GroupBy(g => (int)g.SelektovanaKombinacija).OrderByDescending(k => k.Count()).ToList();
        var trajanja = igre.Where(g => g.StartTime != null && g.EndTime != null && g.Typ != GameTypes.URazlicitimVremenima)
            .Select(g => (g.EndTime.Value - g.StartTime.Value).TotalMinutes).ToList();
        return new NavikeStats
        {
            NajcescaKombinacija = poKombinaciji[0].Key,
            DrugaKombinacija = poKombinaciji.Count > 1 && poKombinaciji[1].Count() == poKombinaciji[0].Count() ? poKombinaciji[1].Key : -1,
            UdioRangiranoPct = Procenat(igre.Count(g => g.Rangiranost is VrstaRangiranosti.Rangirana or VrstaRangiranosti.ParoviRangirana), igre.Count),
            NajcesciBrojIgraca = igre.GroupBy(g => g.PlayerCount).OrderByDescending(k => k.Count()).First().Key,
            IgraParove = igre.Any(g => g.JeParovi),
            UdioSestKockicaPct = Procenat(igre.Count(g => g.BrojKockica == 6), igre.Count),
            SporoIgranjePartije = igre.Count(g => g.Typ == GameTypes.URazlicitimVremenima),
            ProsjekMinuta = trajanja.Count == 0 ? 0 : (int)Math.Round(trajanja.Average()),
        };
    }
}
