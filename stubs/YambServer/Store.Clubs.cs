// Part of the YambServer stand-in (see Program.cs): the clubs, by id, with their members, join
// requests, invitations, activity log and kasa (treasury); who may do what (Admin ⊃ Zamjenik ⊃
// Clan), the prices of Config:Klubovi, the club quest bonus (KlubskiZadaci) and the hub events each
// change sends to the players it concerns. Donations are the players' tokens (Potrosi); a level,
// a new name and an uploaded image are paid from the kasa.
using System.Text.Json;
using Common;

namespace YambServer;

public partial class Store
{
    /// <summary>What the server keeps beside the Club that clients see.</summary>
    public class Klub
    {
        public Club Club;
        public readonly List<ClubRequest> Zahtjevi = new(), Pozivnice = new();
        public readonly List<ClubEvent> Dogadjaji = new();
        public readonly List<ClubKasaRed> Kasa = new();
        /// <summary>The quest bonus tiers paid, as "week/percent".</summary>
        public readonly HashSet<string> Isplaceno = new();
    }

    /// <summary>The answer of a club action (the client's ClubActionResult); Greska is the code the client shows as "KlubGreska"+code.</summary>
    public record ClubResult(bool Ok, int ClubId = 0, bool PoslatZahtjev = false, string Greska = null)
    {
        public static ClubResult Ne(string greska) => new(false, Greska: greska);
    }

    /// <summary>Kasa entry types (ClubKasaRed.Typ; the client's texts KlubStavka1..5).</summary>
    public const int KasaDonacija = 1, KasaNivo = 2, KasaIme = 3, KasaSlika = 4, KasaZadaci = 5;

    /// <summary>The clubs by id, each the Club that clients see (other areas read them, Clubs()) and what the server keeps beside it.</summary>
    readonly Dictionary<int, Klub> klubZapisi = new();

    int Klubovi(string ime) => config.GetValue<int>("Config:Klubovi:" + ime);

    List<IConfigurationSection> Nivoi() => config.GetSection("Config:Klubovi:Nivoi").GetChildren().ToList();

    /// <summary>Level 0 has the base capacity, level n the n-th entry of Nivoi (the last one past the table).</summary>
    int Kapacitet(int nivo)
    {
        var n = Nivoi();
        return nivo <= 0 || n.Count == 0 ? Klubovi("BazniKapacitet") : n[Math.Min(nivo, n.Count) - 1].GetValue<int>("Kapacitet");
    }

    /// <summary>Nivoi[nivo] is the price of level nivo+1; 0 at the top.</summary>
    int CijenaNivoa(int nivo)
    {
        var n = Nivoi();
        return nivo < n.Count ? n[nivo].GetValue<int>("Cijena") : 0;
    }

    public List<Club> Clubs()
    {
        lock (gate) return klubZapisi.Values.Select(k => k.Club).ToList();
    }

    /// <summary>The ids of a club's members (none for an unknown club): who hears the club's chat and notices.</summary>
    public List<int> ClubMemberIds(int clubId)
    {
        lock (gate) return klubZapisi.TryGetValue(clubId, out var k) ? k.Club.Clanovi.Select(c => c.PlayerId).ToList() : new();
    }

    static ClubMember Clan(Klub k, int playerId) => k.Club.Clanovi.FirstOrDefault(c => c.PlayerId == playerId);

    static bool Uprava(ClubMember m) => m != null && m.Role != ClubRole.Clan;

    IEnumerable<Klub> KluboviIgraca(int playerId) => klubZapisi.Values.Where(k => Clan(k, playerId) != null).OrderBy(k => Clan(k, playerId).OrderNo);

    /// <summary>Why the player can't become a member, or null.</summary>
    string NeMozeUci(Klub k, int playerId)
    {
        if (Clan(k, playerId) != null) return "VecClan";
        if (k.Club.Clanovi.Count >= Kapacitet(k.Club.Level)) return "Pun";
        return PunoKlubova(playerId) ? "MaxKlubova" : null;
    }

    /// <summary>The player is in as many clubs as the account allows (MaxKlubovaPremium with Premium, else MaxKlubovaObican).</summary>
    bool PunoKlubova(int playerId) =>
        KluboviIgraca(playerId).Count() >= Klubovi(JePremium(playerId) ? "MaxKlubovaPremium" : "MaxKlubovaObican");

    /// <summary>The player's club tag, the one of the first club in the player's order.</summary>
    void PostaviClubId(int playerId) => accounts[playerId].Player.ClubId = KluboviIgraca(playerId).FirstOrDefault()?.Club.ClubId ?? 0;

    void Zabiljezi(Klub k, ClubEventTyp typ, int ko, int nad = 0, string detalj = null) => k.Dogadjaji.Add(new ClubEvent
    {
        Typ = typ, PlayerId = ko, NickName = accounts[ko].Player.NickName, TargetId = nad,
        TargetNickName = nad > 0 ? accounts[nad].Player.NickName : null, Detalj = detalj, TimeStamp = DateTime.UtcNow,
    });

    void UKasu(Klub k, int typ, int playerId, int iznos)
    {
        k.Club.Treasury += iznos;
        k.Kasa.Add(new ClubKasaRed { Typ = typ, PlayerId = playerId, NickName = playerId > 0 ? accounts[playerId].Player.NickName : null, Amount = iznos, TimeStamp = DateTime.UtcNow });
    }

    void Primi(Klub k, int playerId, ClubRole uloga = ClubRole.Clan, ClubEventTyp typ = ClubEventTyp.Usao)
    {
        k.Club.Clanovi.Add(new ClubMember
        {
            ClubId = k.Club.ClubId, PlayerId = playerId, NickName = accounts[playerId].Player.NickName, Role = uloga,
            JoinedUtc = DateTime.UtcNow, OrderNo = KluboviIgraca(playerId).Count(),
        });
        k.Zahtjevi.RemoveAll(z => z.PlayerId == playerId);
        k.Pozivnice.RemoveAll(z => z.PlayerId == playerId);
        Zabiljezi(k, typ, playerId);
        PostaviClubId(playerId);
    }

    ClubRequest Zahtjev(Klub k, int playerId, string poruka = null) => new()
    {
        ClubId = k.Club.ClubId, ClubName = k.Club.Name, ClubTag = k.Club.Tag, PlayerId = playerId,
        NickName = accounts[playerId].Player.NickName, Poruka = poruka, CreatedUtc = DateTime.UtcNow,
    };

    /// <summary>The club's hub events, sent once the lock is let go.</summary>
    Func<Task> Javi(IEnumerable<int> kome, string metod, params object[] args)
    {
        var ids = kome.Distinct().ToList();
        return async () => { foreach (int id in ids) await Notify(id, metod, args); };
    }

    Func<Task> JaviUpravi(Klub k, int bez) => Javi(k.Club.Clanovi.Where(c => Uprava(c) && c.PlayerId != bez).Select(c => c.PlayerId), "ClubPendingChanged", k.Club.ClubId);

    /// <summary>ClubChanged to the members but the one who acted, and to whoever watches the club page.</summary>
    Func<Task> JaviPromjenu(Klub k, int bez)
    {
        var clanovi = Javi(k.Club.Clanovi.Where(c => c.PlayerId != bez).Select(c => c.PlayerId), "ClubChanged", k.Club.ClubId);
        int id = k.Club.ClubId;
        return async () => { await clanovi(); await NotifyGroup(GrupaKlub(id), "ClubChanged", id); };
    }

    Func<Task> JaviClanstvo(Klub k, int bez) => Javi(k.Club.Clanovi.Where(c => c.PlayerId != bez).Select(c => c.PlayerId), "ClubMembershipChanged");

    Func<Task> JaviTag(Club c)
    {
        object[] args = { c.ClubId, c.Tag, c.TagColor, c.TagTextColor, c.AvatarKind, c.AvatarRef };
        return () => NotifyAll("ClubTagChanged", args);
    }

    /// <summary>
    /// Runs an action on a club under the lock, then sends the events it asked for. The action gets
    /// the club, the caller's membership (null for none) and the list of events to send.
    /// </summary>
    async Task<ClubResult> Akcija(int clubId, int playerId, Func<Klub, ClubMember, List<Func<Task>>, ClubResult> akcija)
    {
        var javi = new List<Func<Task>>();
        ClubResult r;
        lock (gate) r = klubZapisi.TryGetValue(clubId, out var k) ? akcija(k, Clan(k, playerId), javi) : ClubResult.Ne("NemaKluba");
        foreach (var j in javi) await j();
        return r;
    }

    /// <summary>A club as the player sees it: members with their current nick, avatar and presence, the player's role and requests.</summary>
    Club Pogled(Klub k, int playerId)
    {
        var c = JsonSerializer.Deserialize<Club>(JsonSerializer.Serialize(k.Club));
        var zavrsene = Games().Where(g => g.Status == GameStatuses.Zavrseno && g.EndTime != null).ToList();
        var sad = DateTime.UtcNow;
        var mjesec = new DateTime(sad.Year, sad.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        foreach (var m in c.Clanovi)
        {
            var p = accounts[m.PlayerId].Player;
            (m.NickName, m.Country, m.AvatarKind, m.AvatarRef, m.AvatarFrame, m.IsOnline) = (p.NickName, p.Country, p.AvatarKind, p.AvatarRef, p.AvatarFrame, p.IsOnline);
            m.QuestZavrseno = ZavrsenihZadataka(m.PlayerId);
            m.Score = zavrsene.Where(g => g.EndTime >= mjesec).SelectMany(g => g.MetaDateListaProtivnika).Where(s => s.PlayerId == m.PlayerId).Sum(s => s.Score);
        }
        c.BrojClanova = c.Clanovi.Count;
        c.Kapacitet = Kapacitet(c.Level);
        c.CijenaSljedecegNivoa = CijenaNivoa(c.Level);
        c.MojaUloga = Clan(k, playerId)?.Role;
        c.ZahtjevaNaCekanju = k.Zahtjevi.Count;
        c.ImamZahtjevNaCekanju = k.Zahtjevi.Any(z => z.PlayerId == playerId);
        return c;
    }

    /// <summary>Clubs whose name or tag holds the text, the biggest first.</summary>
    public List<Club> ClubList(int playerId, string q, int skip, int take)
    {
        lock (gate)
            return klubZapisi.Values.Where(k => string.IsNullOrWhiteSpace(q) || k.Club.Name.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase) || k.Club.Tag.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(k => k.Club.Clanovi.Count).ThenBy(k => k.Club.Name).Skip(skip).Take(take).Select(k => Pogled(k, playerId)).ToList();
    }

    /// <summary>Null for an unknown club.</summary>
    public Club ClubDetails(int clubId, int playerId)
    {
        lock (gate) return klubZapisi.TryGetValue(clubId, out var k) ? Pogled(k, playerId) : null;
    }

    /// <summary>The player's clubs in the player's order, each carrying the player's own role.</summary>
    public List<Club> MyClubs(int playerId)
    {
        lock (gate) return KluboviIgraca(playerId).Select(k => Pogled(k, playerId)).ToList();
    }

    /// <summary>The invitations the player has.</summary>
    public List<ClubRequest> ClubInvites(int playerId)
    {
        lock (gate) return klubZapisi.Values.SelectMany(k => k.Pozivnice).Where(z => z.PlayerId == playerId).ToList();
    }

    /// <summary>For members only (null for anyone else): the pending requests, the activity log newest first.</summary>
    public List<ClubRequest> ClubRequests(int clubId, int playerId)
    {
        lock (gate) return klubZapisi.TryGetValue(clubId, out var k) && Clan(k, playerId) != null ? k.Zahtjevi.ToList() : null;
    }

    public List<ClubEvent> ClubEvents(int clubId, int playerId)
    {
        lock (gate) return klubZapisi.TryGetValue(clubId, out var k) && Clan(k, playerId) != null ? k.Dogadjaji.AsEnumerable().Reverse().ToList() : null;
    }

    /// <summary>A player runs one club at most, and belongs to as many as the account allows.</summary>
    public async Task<ClubResult> CreateClub(int playerId, string name, string tag, string tagColor, string tagTextColor, string description, int join)
    {
        Club c;
        lock (gate)
        {
            name = name?.Trim() ?? "";
            if (name.Length < 3 || klubZapisi.Values.Any(k => k.Club.Name.Equals(name, StringComparison.OrdinalIgnoreCase))) return ClubResult.Ne("Ime");
            string greska = Izgled(null, tag, description);
            if (greska != null) return ClubResult.Ne(greska);
            if (klubZapisi.Values.Any(k => Clan(k, playerId)?.Role == ClubRole.Admin)) return ClubResult.Ne("AdminSamoJedan");
            if (PunoKlubova(playerId)) return ClubResult.Ne("MaxKlubova");
            c = new Club
            {
                ClubId = NewId(), Name = name, Slug = name.ToLowerInvariant().Replace(' ', '-'), Tag = tag.Trim(), Description = description?.Trim(),
                JoinPolicy = join == (int)ClubJoinPolicy.NaZahtjev ? ClubJoinPolicy.NaZahtjev : ClubJoinPolicy.Otvoren, CreatedUtc = DateTime.UtcNow,
                AvatarKind = Grb.Kind, AvatarRef = Grb.Sastavi(Grb.PodrazumijevaniStit, Grb.PodrazumijevaniSimbol),
            };
            if (!string.IsNullOrWhiteSpace(tagColor)) c.TagColor = tagColor;
            if (!string.IsNullOrWhiteSpace(tagTextColor)) c.TagTextColor = tagTextColor;
            var k = new Klub { Club = c };
            klubZapisi[c.ClubId] = k;
            Primi(k, playerId, ClubRole.Admin, ClubEventTyp.Osnovan);
        }
        await JaviTag(c)();
        return new ClubResult(true, c.ClubId);
    }

    /// <summary>Why a tag or description can't be taken (a tag is 2–4 characters, unique), or null.</summary>
    string Izgled(Klub ovaj, string tag, string description)
    {
        tag = tag?.Trim() ?? "";
        if (tag.Length < 2 || tag.Length > 4) return "Tag";
        if (klubZapisi.Values.Any(k => k != ovaj && k.Club.Tag.Equals(tag, StringComparison.OrdinalIgnoreCase))) return "TagZauzet";
        return (description?.Trim().Length ?? 0) > Klubovi("MaxDuzinaOpisa") ? "Opis" : null;
    }

    /// <summary>An open club takes the player in; one that admits on request files the request for its Admin and deputies.</summary>
    public Task<ClubResult> JoinClub(int clubId, int playerId, string poruka) => Akcija(clubId, playerId, (k, ja, javi) =>
    {
        string greska = k.Zahtjevi.Any(z => z.PlayerId == playerId) ? "VecZatrazeno" : NeMozeUci(k, playerId);
        if (greska != null) return ClubResult.Ne(greska);
        if (k.Club.JoinPolicy == ClubJoinPolicy.NaZahtjev)
        {
            k.Zahtjevi.Add(Zahtjev(k, playerId, poruka));
            javi.Add(JaviUpravi(k, playerId));
            return new ClubResult(true, k.Club.ClubId, PoslatZahtjev: true);
        }
        Primi(k, playerId);
        javi.Add(JaviClanstvo(k, playerId));
        return new ClubResult(true, k.Club.ClubId);
    });

    /// <summary>False when there was no such request.</summary>
    public async Task<bool> WithdrawRequest(int clubId, int playerId) => (await Akcija(clubId, playerId, (k, ja, javi) =>
    {
        if (k.Zahtjevi.RemoveAll(z => z.PlayerId == playerId) == 0) return ClubResult.Ne("NemaZahtjeva");
        javi.Add(JaviUpravi(k, playerId));
        return new ClubResult(true, k.Club.ClubId);
    })).Ok;

    /// <summary>The Admin or a deputy decides; the player hears the answer.</summary>
    public Task<ClubResult> ResolveRequest(int clubId, int playerId, int targetId, bool prihvati) => Akcija(clubId, playerId, (k, ja, javi) =>
    {
        if (!Uprava(ja)) return ClubResult.Ne("NemaPrava");
        if (!k.Zahtjevi.Any(z => z.PlayerId == targetId)) return ClubResult.Ne("NemaZahtjeva");
        if (prihvati)
        {
            string greska = NeMozeUci(k, targetId);
            if (greska != null) return ClubResult.Ne(greska);
            Primi(k, targetId);
            javi.Add(JaviClanstvo(k, targetId));
        }
        else k.Zahtjevi.RemoveAll(z => z.PlayerId == targetId);
        javi.Add(Javi(new[] { targetId }, "ClubRequestResolved", k.Club.ClubId, prihvati));
        javi.Add(JaviUpravi(k, playerId));
        return new ClubResult(true, k.Club.ClubId);
    });

    /// <summary>The Admin or a deputy invites a player who is not a member yet.</summary>
    public Task<ClubResult> InviteToClub(int clubId, int playerId, int targetId) => Akcija(clubId, playerId, (k, ja, javi) =>
    {
        if (!Uprava(ja)) return ClubResult.Ne("NemaPrava");
        if (!accounts.ContainsKey(targetId)) return ClubResult.Ne("NemaIgraca");
        if (Clan(k, targetId) != null) return ClubResult.Ne("VecClan");
        if (k.Pozivnice.Any(z => z.PlayerId == targetId)) return ClubResult.Ne("VecPozvan");
        k.Pozivnice.Add(Zahtjev(k, targetId));
        javi.Add(Javi(new[] { targetId }, "ClubInvite", k.Club.ClubId, k.Club.Name, k.Club.Tag));
        return new ClubResult(true, k.Club.ClubId);
    });

    /// <summary>The invited player accepts (and becomes a member) or declines.</summary>
    public Task<ClubResult> AnswerInvite(int clubId, int playerId, bool prihvati) => Akcija(clubId, playerId, (k, ja, javi) =>
    {
        if (!k.Pozivnice.Any(z => z.PlayerId == playerId)) return ClubResult.Ne("NemaPoziva");
        if (!prihvati)
        {
            k.Pozivnice.RemoveAll(z => z.PlayerId == playerId);
            return new ClubResult(true, k.Club.ClubId);
        }
        string greska = NeMozeUci(k, playerId);
        if (greska != null) return ClubResult.Ne(greska);
        Primi(k, playerId);
        javi.Add(JaviClanstvo(k, playerId));
        return new ClubResult(true, k.Club.ClubId);
    });

    /// <summary>A member leaves; the Admin hands the club over or deletes it instead.</summary>
    public Task<ClubResult> LeaveClub(int clubId, int playerId) => Akcija(clubId, playerId, (k, ja, javi) =>
    {
        if (ja == null) return ClubResult.Ne("NijeClan");
        if (ja.Role == ClubRole.Admin) return ClubResult.Ne("Admin");
        k.Club.Clanovi.Remove(ja);
        PostaviClubId(playerId);
        Zabiljezi(k, ClubEventTyp.Otisao, playerId);
        javi.Add(JaviClanstvo(k, playerId));
        return new ClubResult(true, k.Club.ClubId);
    });

    /// <summary>The Admin removes anyone else, a deputy only plain members.</summary>
    public Task<ClubResult> KickMember(int clubId, int playerId, int targetId) => Akcija(clubId, playerId, (k, ja, javi) =>
    {
        var on = Clan(k, targetId);
        if (on == null) return ClubResult.Ne("NijeClan");
        if (!Uprava(ja) || on == ja || on.Role == ClubRole.Admin || (ja.Role != ClubRole.Admin && on.Role != ClubRole.Clan)) return ClubResult.Ne("NemaPrava");
        k.Club.Clanovi.Remove(on);
        PostaviClubId(targetId);
        Zabiljezi(k, ClubEventTyp.Izbacen, playerId, targetId);
        javi.Add(Javi(new[] { targetId }, "ClubMemberRemoved", k.Club.ClubId));
        javi.Add(JaviClanstvo(k, playerId));
        return new ClubResult(true, k.Club.ClubId);
    });

    /// <summary>Only the Admin; making another member Admin hands the club over, and the old Admin becomes a deputy.</summary>
    public Task<ClubResult> ChangeRole(int clubId, int playerId, int targetId, int role) => Akcija(clubId, playerId, (k, ja, javi) =>
    {
        var on = Clan(k, targetId);
        if (ja?.Role != ClubRole.Admin || on == null || on == ja || !Enum.IsDefined(typeof(ClubRole), role)) return ClubResult.Ne("NemaPrava");
        if (role == (int)ClubRole.Admin)
        {
            if (klubZapisi.Values.Any(o => Clan(o, targetId)?.Role == ClubRole.Admin)) return ClubResult.Ne("AdminSamoJedan");
            ja.Role = ClubRole.Zamjenik;
            javi.Add(Javi(new[] { playerId }, "ClubRoleChanged", k.Club.ClubId, (int)ClubRole.Zamjenik));
        }
        on.Role = (ClubRole)role;
        Zabiljezi(k, ClubEventTyp.Uloga, playerId, targetId, role.ToString());
        javi.Add(Javi(new[] { targetId }, "ClubRoleChanged", k.Club.ClubId, role));
        javi.Add(JaviPromjenu(k, playerId));
        return new ClubResult(true, k.Club.ClubId);
    });

    /// <summary>Only the Admin edits the tag, its colours, the description and the join policy.</summary>
    public Task<ClubResult> EditClub(int clubId, int playerId, string tag, string tagColor, string tagTextColor, string description, int join) => Akcija(clubId, playerId, (k, ja, javi) =>
    {
        if (ja?.Role != ClubRole.Admin) return ClubResult.Ne("NemaPrava");
        string greska = Izgled(k, tag, description);
        if (greska != null) return ClubResult.Ne(greska);
        var c = k.Club;
        (c.Tag, c.Description) = (tag.Trim(), description?.Trim());
        c.TagColor = string.IsNullOrWhiteSpace(tagColor) ? c.TagColor : tagColor;
        c.TagTextColor = string.IsNullOrWhiteSpace(tagTextColor) ? c.TagTextColor : tagTextColor;
        c.JoinPolicy = join == (int)ClubJoinPolicy.NaZahtjev ? ClubJoinPolicy.NaZahtjev : ClubJoinPolicy.Otvoren;
        Zabiljezi(k, ClubEventTyp.Podesavanja, playerId);
        javi.Add(JaviTag(c));
        javi.Add(JaviPromjenu(k, playerId));
        return new ClubResult(true, c.ClubId);
    });

    /// <summary>A member gives tokens of their own (at least MinDonacija) to the kasa.</summary>
    public async Task<ClubResult> Donate(int clubId, int playerId, int amount)
    {
        lock (gate)
        {
            if (!klubZapisi.TryGetValue(clubId, out var k)) return ClubResult.Ne("NemaKluba");
            if (Clan(k, playerId) == null) return ClubResult.Ne("NijeClan");
            if (amount < Klubovi("MinDonacija")) return ClubResult.Ne("MinDonacija");
        }
        if (!await Potrosi(playerId, amount)) return ClubResult.Ne("NedovoljnoTokena");
        var r = await Akcija(clubId, playerId, (k, ja, javi) =>
        {
            UKasu(k, KasaDonacija, playerId, amount);
            javi.Add(JaviPromjenu(k, playerId));
            return new ClubResult(true, clubId);
        });
        if (!r.Ok) await Dodaj(playerId, amount);
        return r;
    }

    /// <summary>The Admin or a deputy raises the level, paid from the kasa.</summary>
    public Task<ClubResult> LevelUp(int clubId, int playerId) => Akcija(clubId, playerId, (k, ja, javi) =>
    {
        if (!Uprava(ja)) return ClubResult.Ne("NemaPrava");
        int cijena = CijenaNivoa(k.Club.Level);
        if (cijena <= 0) return ClubResult.Ne("MaxNivo");
        if (k.Club.Treasury < cijena) return ClubResult.Ne("NedovoljnoTokena");
        UKasu(k, KasaNivo, playerId, -cijena);
        k.Club.Level++;
        Zabiljezi(k, ClubEventTyp.Nivo, playerId, detalj: k.Club.Level.ToString());
        javi.Add(JaviPromjenu(k, playerId));
        return new ClubResult(true, k.Club.ClubId);
    });

    /// <summary>Only the Admin renames the club, for CijenaPromjeneImena from the kasa.</summary>
    public Task<ClubResult> RenameClub(int clubId, int playerId, string name) => Akcija(clubId, playerId, (k, ja, javi) =>
    {
        if (ja?.Role != ClubRole.Admin) return ClubResult.Ne("NemaPrava");
        name = name?.Trim() ?? "";
        if (name.Length < 3 || klubZapisi.Values.Any(o => o != k && o.Club.Name.Equals(name, StringComparison.OrdinalIgnoreCase))) return ClubResult.Ne("Ime");
        int cijena = Klubovi("CijenaPromjeneImena");
        if (k.Club.Treasury < cijena) return ClubResult.Ne("NedovoljnoTokena");
        UKasu(k, KasaIme, playerId, -cijena);
        k.Club.Name = name;
        k.Club.NameChangeCount++;
        Zabiljezi(k, ClubEventTyp.Ime, playerId, detalj: name);
        javi.Add(JaviPromjenu(k, playerId));
        return new ClubResult(true, k.Club.ClubId);
    });

    /// <summary>The kasa as its members see it: balance, prices, donors by total, every entry newest first. Null for non-members.</summary>
    public object ClubKasa(int clubId, int playerId)
    {
        lock (gate)
        {
            if (!klubZapisi.TryGetValue(clubId, out var k) || Clan(k, playerId) == null) return null;
            var donatori = k.Kasa.Where(r => r.Typ == KasaDonacija).GroupBy(r => r.PlayerId)
                .Select(g => new ClubKasaRed { Typ = KasaDonacija, PlayerId = g.Key, NickName = accounts[g.Key].Player.NickName, Amount = g.Sum(r => r.Amount), TimeStamp = g.Max(r => r.TimeStamp) })
                .OrderByDescending(r => r.Amount).ToList();
            return new
            {
                Stanje = k.Club.Treasury, CijenaSljedecegNivoa = CijenaNivoa(k.Club.Level), CijenaPromjeneImena = Klubovi("CijenaPromjeneImena"),
                Donatori = donatori, Promjene = k.Kasa.AsEnumerable().Reverse().ToList(),
            };
        }
    }

    /// <summary>Only the Admin; a coat of arms of a known shield and one of the served symbols.</summary>
    public Task<ClubResult> SetClubAvatar(int clubId, int playerId, int kind, string avatarRef, IReadOnlyCollection<string> simboli) => Akcija(clubId, playerId, (k, ja, javi) =>
    {
        if (ja?.Role != ClubRole.Admin) return ClubResult.Ne("NemaPrava");
        Grb.Rastavi(avatarRef, out string stit, out string simbol);
        if (kind != Grb.Kind || !Grb.OblikPostoji(avatarRef?.Split('/')[0]) || !simboli.Contains(simbol)) return ClubResult.Ne("Avatar");
        (k.Club.AvatarKind, k.Club.AvatarRef) = (kind, Grb.Sastavi(stit, simbol));
        Zabiljezi(k, ClubEventTyp.Avatar, playerId);
        javi.Add(JaviTag(k.Club));
        javi.Add(JaviPromjenu(k, playerId));
        return new ClubResult(true, k.Club.ClubId);
    });

    /// <summary>
    /// Only the Admin, for CijenaUploadAvatara from the kasa; the image is kept with the
    /// players' uploads (avatars/uploads/{ref}.png serves it). Greska is NemaPrava or NedovoljnoTokena.
    /// </summary>
    public async Task<(ClubResult R, string AvatarRef)> UploadClubAvatar(int clubId, int playerId, byte[] slika)
    {
        string novi = "klub" + clubId + "-" + NewId();
        var r = await Akcija(clubId, playerId, (k, ja, javi) =>
        {
            if (ja?.Role != ClubRole.Admin) return ClubResult.Ne("NemaPrava");
            int cijena = Klubovi("CijenaUploadAvatara");
            if (k.Club.Treasury < cijena) return ClubResult.Ne("NedovoljnoTokena");
            UKasu(k, KasaSlika, playerId, -cijena);
            (k.Club.AvatarKind, k.Club.AvatarRef) = (AvatarPutanje.KindUpload, novi);
            uploadi[novi] = slika;
            Zabiljezi(k, ClubEventTyp.Avatar, playerId);
            javi.Add(JaviTag(k.Club));
            javi.Add(JaviPromjenu(k, playerId));
            return new ClubResult(true, k.Club.ClubId);
        });
        return (r, novi);
    }

    /// <summary>Only the Admin, of a club left with no other member; its members hear ClubDeleted.</summary>
    public Task<ClubResult> DeleteClub(int clubId, int playerId) => Akcija(clubId, playerId, (k, ja, javi) =>
    {
        if (ja?.Role != ClubRole.Admin) return ClubResult.Ne("NemaPrava");
        if (k.Club.Clanovi.Count > 1) return ClubResult.Ne("ImaClanova");
        klubZapisi.Remove(clubId);
        PostaviClubId(playerId);
        javi.Add(Javi(k.Club.Clanovi.Select(c => c.PlayerId), "ClubDeleted", clubId));
        javi.Add(() => NotifyGroup(GrupaKlub(clubId), "ClubDeleted", clubId));
        return new ClubResult(true, clubId);
    });

    /// <summary>The player's clubs in the order given; the first one's tag goes with the player.</summary>
    public void OrderClubs(int playerId, List<int> clubIds)
    {
        lock (gate)
        {
            for (int i = 0; i < (clubIds?.Count ?? 0); i++)
                if (klubZapisi.TryGetValue(clubIds[i], out var k) && Clan(k, playerId) is { } ja) ja.OrderNo = i;
            PostaviClubId(playerId);
        }
    }

    /// <summary>
    /// The club quest bonus of this week, from the weekly quests its members finished (ZavrsenihZadataka):
    /// each member has five; a club of at least KlubskiZadaci:MinClanova members earns each tier
    /// (Pragovi: Procenat, PoClanu, Rast per ten members more) into its kasa once a week, and its
    /// members hear ClubQuestReward. Null for an unknown club.
    /// </summary>
    public async Task<ClubQuestProgress> ClubQuestProgress(int clubId)
    {
        var javi = new List<Func<Task>>();
        ClubQuestProgress p;
        lock (gate)
        {
            if (!klubZapisi.TryGetValue(clubId, out var k)) return null;
            int n = k.Club.Clanovi.Count;
            p = new ClubQuestProgress
            {
                BrojClanova = n, Ukupno = 5 * n, Kvalifikovan = n >= config.GetValue<int>("KlubskiZadaci:MinClanova"),
                Rijeseno = k.Club.Clanovi.Sum(c => ZavrsenihZadataka(c.PlayerId)),
            };
            string sedmica = QuestPeriod.IsoWeekKey(DateTime.UtcNow);
            foreach (var t in config.GetSection("KlubskiZadaci:Pragovi").GetChildren())
            {
                int procenat = t.GetValue<int>("Procenat");
                var prag = new ClubQuestTier
                {
                    Procenat = procenat, Prag = (p.Ukupno * procenat + 99) / 100,
                    Nagrada = n * (t.GetValue<int>("PoClanu") + t.GetValue<int>("Rast") * Math.Max(0, n / 10 - 1)),
                    Dodijeljen = k.Isplaceno.Contains(sedmica + "/" + procenat),
                };
                if (!prag.Dodijeljen && p.Kvalifikovan && p.Rijeseno >= prag.Prag)
                {
                    k.Isplaceno.Add(sedmica + "/" + procenat);
                    UKasu(k, KasaZadaci, 0, prag.Nagrada);
                    javi.Add(Javi(k.Club.Clanovi.Select(c => c.PlayerId), "ClubQuestReward", clubId, prag.Nagrada));
                    prag.Dodijeljen = true;
                }
                p.Pragovi.Add(prag);
            }
        }
        foreach (var j in javi) await j();
        return p;
    }
}
