// Part of the YambServer stand-in (see Program.cs): the games, by id, and the life of a game up to
// its start: create, join, leave, seats, ready, start, delete, invitations, spectators. The table
// itself (dice, moves, whose turn, the end) is kept by Store.Play.cs, which this file tells of a
// start through ZapocetaPartija.
using Common;

namespace YambServer;

public partial class Store
{
    /// <summary>What the server keeps beside the Game that clients see: the chosen columns, spectators, invitations.</summary>
    public class Partija
    {
        public Game Game;
        public List<ColumnTyps> Kolone;
        public readonly HashSet<int> Posmatraci = new();
        /// <summary>Invitees with a pending invitation, and those who declined one.</summary>
        public readonly HashSet<int> Pozvani = new(), Odbili = new();
    }

    readonly Dictionary<int, Partija> games = new();

    /// <summary>Play's part: a game has just started (status UToku, every seated player Igra).</summary>
    partial void ZapocetaPartija(Game game);

    /// <summary>Play's part: fills the table state (Stanje, tickets' PotezNo) of a view built for a spectator.</summary>
    partial void DopuniPogled(Game pogled);

    /// <summary>Copies of every game, as the lobby lists them.</summary>
    public List<Game> Games()
    {
        lock (gate) return games.Values.Select(p => Kopija(p.Game)).ToList();
    }

    /// <summary>The live record (change it under the lock, or through the methods here); null if there is none.</summary>
    public Game FindGame(int gameId)
    {
        lock (gate) return games.TryGetValue(gameId, out var p) ? p.Game : null;
    }

    /// <summary>The seated players' ids in seat order.</summary>
    public List<int> Igraci(Game game)
    {
        lock (gate) return game.MetaDateListaProtivnika.OrderBy(m => m.PoReduIgrac).Select(m => m.PlayerId).ToList();
    }

    /// <summary>A copy safe to serialize outside the lock: its own list of seats.</summary>
    static Game Kopija(Game g) => new()
    {
        GameId = g.GameId, Owner = g.Owner, OwnerId = g.OwnerId, Status = g.Status, ProtivBota = g.ProtivBota,
        CreateTime = g.CreateTime, StartTime = g.StartTime, EndTime = g.EndTime, RokZavrsetkaSati = g.RokZavrsetkaSati,
        SelektovanaKombinacija = g.SelektovanaKombinacija, Typ = g.Typ, Rangiranost = g.Rangiranost,
        PlayerCount = g.PlayerCount, BrojKockica = g.BrojKockica, VrijemePoPotezu = g.VrijemePoPotezu,
        OdigranoPoteza = g.OdigranoPoteza, UkupnoPoteza = g.UkupnoPoteza, Verzija = g.Verzija,
        MetaDateListaProtivnika = g.MetaDateListaProtivnika.Select(Sjediste).ToList()
    };

    static GameHasPlayer Sjediste(GameHasPlayer m) => new()
    {
        PlayerId = m.PlayerId, Score = m.Score, LocalStatus = m.LocalStatus, PoReduIgrac = m.PoReduIgrac, NickName = m.NickName,
        AvatarKind = m.AvatarKind, AvatarRef = m.AvatarRef, AvatarFrame = m.AvatarFrame, Country = m.Country, ClubId = m.ClubId,
        SkinKockice = m.SkinKockice, SkinTabela = m.SkinTabela, SkinEfekti = m.SkinEfekti
    };

    static GameHasPlayer Sjediste(Player p, int poRedu) => new()
    {
        PlayerId = p.PlayerId, LocalStatus = GameLocalStatuses.Waiting, PoReduIgrac = poRedu, NickName = p.NickName,
        AvatarKind = p.AvatarKind, AvatarRef = p.AvatarRef, AvatarFrame = p.AvatarFrame, Country = p.Country, ClubId = p.ClubId,
        SkinKockice = p.SkinKockice, SkinTabela = p.SkinTabela, SkinEfekti = p.SkinEfekti
    };

    /// <summary>
    /// Whether the player's waiting or running games leave no room for one more of this type: one
    /// online game, and beside it correspondence games (URazlicitimVremenima) up to 1, with premium 3
    /// (the limits the client's ViewMaster.ImamOtvorenuIgru keeps).
    /// </summary>
    bool Zauzet(int playerId, GameTypes typ)
    {
        var moje = games.Values.Select(p => p.Game).Where(g => (g.Status == GameStatuses.Waiting || g.Status == GameStatuses.UToku)
            && g.MetaDateListaProtivnika.Any(m => m.PlayerId == playerId && m.LocalStatus != GameLocalStatuses.Napustio)).ToList();
        return typ == GameTypes.URazlicitimVremenima
            ? moje.Count(g => g.JeKorespondentna) >= (JePremium(playerId) ? 3 : 1)
            : moje.Any(g => !g.JeKorespondentna);
    }

    bool JePremium(int playerId) => accounts[playerId].PremiumTo > DateTime.UtcNow;

    /// <summary>Sends to the game's players and spectators, and to everyone in the lobby, each once.</summary>
    public Task NotifyGame(int gameId, string method, params object[] args) => NotifyGame(gameId, 0, method, args);

    /// <summary>The same, and to one more player (one who has just left the game).</summary>
    Task NotifyGame(int gameId, int jos, string method, params object[] args)
    {
        List<string> ids;
        lock (gate)
        {
            var ljudi = games.TryGetValue(gameId, out var p)
                ? p.Game.MetaDateListaProtivnika.Select(m => m.PlayerId).Concat(p.Posmatraci).Append(jos).ToHashSet() : new HashSet<int> { jos };
            ids = connections.Where(c => ljudi.Contains(c.Value.PlayerId)).Select(c => c.Key).ToList();
        }
        return Task.WhenAll(hub.Clients.Clients(ids).SendCoreAsync(method, args),
            hub.Clients.GroupExcept(GrupaLobi, ids).SendCoreAsync(method, args));
    }

    /// <summary>403 a premium combination without premium, 409 no room for another such game, 400 invalid settings.</summary>
    public async Task<(int Status, int GameId)> NovaPartija(int ownerId, GameTypes typ, int playerCount, VrstaRangiranosti rangiranost,
        KombinacijaName kombinacija, int brojKockica, int vrijemePoPotezu, int rokZavrsetkaSati, List<ColumnTyps> kolone)
    {
        Game kopija;
        lock (gate)
        {
            if (playerCount < 1 || playerCount > 4 || brojKockica is < 5 or > 6 || vrijemePoPotezu < 0 || rokZavrsetkaSati < 0
                || kolone == null || kolone.Count == 0 || !Enum.IsDefined(typ) || !Enum.IsDefined(kombinacija))
                return (400, 0);
            // Common.Game.SetIsEnabledOfKombinacije: the combinations up to Kombinacija_2 and the columns up to Maksimumi are everyone's.
            if ((kombinacija > KombinacijaName.Kombinacija_2 || kolone.Any(k => k > ColumnTyps.Maksimumi)) && !JePremium(ownerId)) return (403, 0);
            if (Zauzet(ownerId, typ)) return (409, 0);
            var owner = accounts[ownerId].Player;
            var game = new Game
            {
                GameId = NewId(), Owner = owner, OwnerId = ownerId, Status = GameStatuses.Waiting, CreateTime = DateTime.UtcNow,
                Typ = typ, PlayerCount = typ == GameTypes.SoloIgranje ? 1 : playerCount, Rangiranost = rangiranost,
                SelektovanaKombinacija = kombinacija, BrojKockica = brojKockica, VrijemePoPotezu = vrijemePoPotezu,
                RokZavrsetkaSati = rokZavrsetkaSati, MetaDateListaProtivnika = new() { Sjediste(owner, 1) }
            };
            games[game.GameId] = new Partija { Game = game, Kolone = kolone.Distinct().ToList() };
            kopija = Kopija(game);
        }
        await NotifyGame(kopija.GameId, "NewGameAdded", kopija);
        return (200, kopija.GameId);
    }

    /// <summary>404 no such game, 409 not waiting, full, or no room for another such game.</summary>
    public async Task<int> Pridruzi(int gameId, int playerId)
    {
        GameHasPlayer ucesnik;
        lock (gate)
        {
            if (!games.TryGetValue(gameId, out var p)) return 404;
            var g = p.Game;
            if (g.Status != GameStatuses.Waiting || g.MetaDateListaProtivnika.Count >= g.PlayerCount || Zauzet(playerId, g.Typ)) return 409;
            ucesnik = Sjediste(accounts[playerId].Player, g.MetaDateListaProtivnika.Count + 1);
            g.MetaDateListaProtivnika.Add(ucesnik);
            p.Posmatraci.Remove(playerId);
            p.Pozvani.Remove(playerId);
            ucesnik = Sjediste(ucesnik);
        }
        await NotifyGame(gameId, "ProtivnikInOneGameAdded", gameId, playerId, ucesnik.PoReduIgrac, ucesnik);
        // His status is told too: an open waiting-room dialog redraws on it (Leave for him, Start for the owner).
        await PostaviLokalniStatus(gameId, playerId, GameLocalStatuses.Waiting);
        return 200;
    }

    /// <summary>
    /// A player leaves a waiting game, or its owner removes one. 403 someone else's seat or the
    /// owner's own (he deletes the game instead), 409 a game that is not waiting (a started one is resigned).
    /// </summary>
    public async Task<int> Napusti(int gameId, int callerId, int playerId)
    {
        List<GameHasPlayer> sjedista;
        int verzija;
        lock (gate)
        {
            if (!games.TryGetValue(gameId, out var p)) return 404;
            var g = p.Game;
            var m = g.MetaDateListaProtivnika.FirstOrDefault(x => x.PlayerId == playerId);
            if (m == null) return 404;
            if ((callerId != playerId && callerId != g.OwnerId) || playerId == g.OwnerId) return 403;
            if (g.Status != GameStatuses.Waiting) return 409;
            g.MetaDateListaProtivnika.Remove(m);
            foreach (var ostali in g.MetaDateListaProtivnika.Where(x => x.PoReduIgrac > m.PoReduIgrac)) ostali.PoReduIgrac--;
            sjedista = g.MetaDateListaProtivnika.Select(Sjediste).ToList();
            verzija = ++g.Verzija;
        }
        // The one who left is told by name, being no longer in the game; his status is then none
        // (Null), which takes him back to the lobby and redraws the others' dialog.
        await NotifyGame(gameId, playerId, "RemovePlayerFromGame", gameId, playerId);
        await NotifyGame(gameId, playerId, "LocalStatusChenged", gameId, playerId, (int)GameLocalStatuses.Null, verzija);
        await NotifyGame(gameId, "PlayersPoReduChanged", gameId, sjedista);
        return 200;
    }

    /// <summary>The owner swaps a player with the one seated above him.</summary>
    public async Task<int> PomjeriGore(int gameId, int callerId, int playerId)
    {
        List<GameHasPlayer> sjedista;
        lock (gate)
        {
            if (!games.TryGetValue(gameId, out var p)) return 404;
            var g = p.Game;
            if (callerId != g.OwnerId) return 403;
            var m = g.MetaDateListaProtivnika.FirstOrDefault(x => x.PlayerId == playerId);
            var iznad = m == null ? null : g.MetaDateListaProtivnika.FirstOrDefault(x => x.PoReduIgrac == m.PoReduIgrac - 1);
            if (g.Status != GameStatuses.Waiting || iznad == null) return 409;
            (m.PoReduIgrac, iznad.PoReduIgrac) = (iznad.PoReduIgrac, m.PoReduIgrac);
            sjedista = g.MetaDateListaProtivnika.OrderBy(x => x.PoReduIgrac).Select(Sjediste).ToList();
        }
        await NotifyGame(gameId, "PlayersPoReduChanged", gameId, sjedista);
        return 200;
    }

    /// <summary>api/games/{id}/players/{playerId}/local-status (and the start): a seated player's status in the game, told with the game's next version.</summary>
    public async Task<bool> PostaviLokalniStatus(int gameId, int playerId, GameLocalStatuses status)
    {
        int verzija;
        lock (gate)
        {
            var m = games.GetValueOrDefault(gameId)?.Game.MetaDateListaProtivnika.FirstOrDefault(x => x.PlayerId == playerId);
            if (m == null) return false;
            m.LocalStatus = status;
            verzija = ++games[gameId].Game.Verzija;
        }
        await NotifyGame(gameId, "LocalStatusChenged", gameId, playerId, (int)status, verzija);
        // Play's part: a pause or a return in a running game (Store.Play.cs).
        await StatusUPartiji(gameId, playerId, status);
        return true;
    }

    /// <summary>
    /// Sets the game's status and tells everyone concerned (GameStatusChanged); a running game that
    /// stops lets its players out (UpdatePlaying false).
    /// </summary>
    public async Task PostaviStatus(Game game, GameStatuses status)
    {
        List<int> pusteni = new();
        lock (gate)
        {
            if (game.Status == GameStatuses.UToku && status != GameStatuses.UToku) pusteni = Igraci(game);
            game.Status = status;
            if (status == GameStatuses.UToku) game.StartTime = DateTime.UtcNow;
            else if (status != GameStatuses.Waiting) game.EndTime ??= DateTime.UtcNow;
        }
        await NotifyGame(game.GameId, "GameStatusChanged", game.GameId, (int)status);
        foreach (int id in pusteni) await SetPlaying(id, false);
    }

    /// <summary>The lobby's progress pips for a game (LobiNapredak).</summary>
    public Task LobiNapredak(Game game)
    {
        GameNapredak n;
        lock (gate) n = new GameNapredak(game.GameId, game.OdigranoPoteza, game.UkupnoPoteza);
        return NotifyGame(game.GameId, "LobiNapredak", new List<GameNapredak> { n });
    }

    /// <summary>Only the owner starts, a waiting game, with every seat taken. Everyone seated is then Igra.</summary>
    public async Task<int> Zapocni(int gameId, int callerId)
    {
        Game g;
        lock (gate)
        {
            if (!games.TryGetValue(gameId, out var p)) return 404;
            g = p.Game;
            if (callerId != g.OwnerId) return 403;
            if (g.Status != GameStatuses.Waiting || g.MetaDateListaProtivnika.Count != g.PlayerCount) return 409;
            int listica = g.JeParovi ? 2 : g.PlayerCount;
            g.OdigranoPoteza = 0;
            g.UkupnoPoteza = p.Kolone.Count(k => k != ColumnTyps.Sume) * 13 * listica;
            p.Pozvani.Clear();
            foreach (var m in g.MetaDateListaProtivnika) m.LocalStatus = GameLocalStatuses.Igra;
        }
        // The status first, so each client's game is UToku when its players turn Igra.
        await PostaviStatus(g, GameStatuses.UToku);
        foreach (int id in Igraci(g))
        {
            await PostaviLokalniStatus(gameId, id, GameLocalStatuses.Igra);
            await SetPlaying(id, true);
        }
        ZapocetaPartija(g);
        await LobiNapredak(g);
        return 200;
    }

    /// <summary>The owner deletes his game before it starts; everyone concerned hears it as Obisana.</summary>
    public async Task<int> Obrisi(int gameId, int callerId)
    {
        Game g;
        lock (gate)
        {
            if (!games.TryGetValue(gameId, out var p)) return 404;
            g = p.Game;
            if (callerId != g.OwnerId) return 403;
            if (g.Status != GameStatuses.Waiting) return 409;
        }
        await PostaviStatus(g, GameStatuses.Obisana);
        lock (gate) games.Remove(gameId);
        return 200;
    }

    /// <summary>Invites into the inviter's waiting game; the PlayerService.InviteCode and the game.</summary>
    public async Task<(int Code, int GameId)> Pozovi(int inviterId, int inviteeId)
    {
        Partija p;
        string nick;
        lock (gate)
        {
            p = games.Values.FirstOrDefault(x => x.Game.Status == GameStatuses.Waiting && x.Game.MetaDateListaProtivnika.Any(m => m.PlayerId == inviterId));
            if (p == null || !accounts.TryGetValue(inviteeId, out var pozvani)) return (1, 0);
            var g = p.Game;
            if (g.MetaDateListaProtivnika.Count >= g.PlayerCount) return (2, g.GameId);
            if (g.MetaDateListaProtivnika.Any(m => m.PlayerId == inviteeId) || Zauzet(inviteeId, g.Typ)) return (5, g.GameId);
            if (p.Odbili.Contains(inviteeId)) return (4, g.GameId);
            if (p.Pozvani.Contains(inviteeId)) return (3, g.GameId);
            if (!pozvani.Player.IsOnline) return (6, g.GameId);
            p.Pozvani.Add(inviteeId);
            nick = accounts[inviterId].Player.NickName;
        }
        await Notify(inviteeId, "GameInvite", inviterId, nick, p.Game.GameId);
        return (0, p.Game.GameId);
    }

    /// <summary>The invitee answers; a refusal is remembered, an acceptance is followed by the join (api/games/{id}/join).</summary>
    public void OdgovoriNaPoziv(int gameId, int inviteeId, bool prihvacen)
    {
        lock (gate)
        {
            if (!games.TryGetValue(gameId, out var p) || !p.Pozvani.Remove(inviteeId)) return;
            if (!prihvacen) p.Odbili.Add(inviteeId);
        }
    }

    /// <summary>
    /// A running game seen by someone not seated in it: the first seat as MyTiket, the others
    /// as TiketiOdProtivnika, each with the game's columns. Null when he may not watch.
    /// </summary>
    public Game Gledaj(int gameId, int playerId)
    {
        Game pogled;
        lock (gate)
        {
            if (!games.TryGetValue(gameId, out var p) || p.Game.Status != GameStatuses.UToku
                || p.Game.MetaDateListaProtivnika.Any(m => m.PlayerId == playerId)) return null;
            p.Posmatraci.Add(playerId);
            pogled = Kopija(p.Game);
            var tiketi = pogled.MetaDateListaProtivnika.OrderBy(m => m.PoReduIgrac)
                .Select(m => new Tiket(accounts[m.PlayerId].Player, p.Kolone, m.PoReduIgrac, false)).ToList();
            pogled.MyTiket = tiketi[0];
            pogled.TiketiOdProtivnika = tiketi.Skip(1).ToList();
        }
        DopuniPogled(pogled);
        return pogled;
    }

    public void NeGledaj(int gameId, int playerId)
    {
        lock (gate) games.GetValueOrDefault(gameId)?.Posmatraci.Remove(playerId);
    }

    /// <summary>The players watching a game.</summary>
    public List<int> Posmatraci(int gameId)
    {
        lock (gate) return games.TryGetValue(gameId, out var p) ? p.Posmatraci.ToList() : new();
    }

    /// <summary>
    /// The finished games the two played against each other, from the first one's side:
    /// Ishod 1 a win, -1 a loss, 0 a draw: one who left (Napustio) lost, and the final scores decide
    /// between two who finished.
    /// </summary>
    public H2HResult H2H(int playerId, int opponentId)
    {
        var r = new H2HResult();
        lock (gate)
        {
            r.ProtivnikNick = accounts.GetValueOrDefault(opponentId)?.Player.NickName;
            foreach (var g in games.Values.Select(p => p.Game).Where(g => g.Status == GameStatuses.Zavrseno).OrderByDescending(g => g.EndTime))
            {
                var ja = g.MetaDateListaProtivnika.FirstOrDefault(m => m.PlayerId == playerId);
                var on = g.MetaDateListaProtivnika.FirstOrDefault(m => m.PlayerId == opponentId);
                if (ja == null || on == null) continue;
                bool jaOtisao = ja.LocalStatus == GameLocalStatuses.Napustio, onOtisao = on.LocalStatus == GameLocalStatuses.Napustio;
                int ishod = jaOtisao || onOtisao ? (onOtisao ? 1 : 0) - (jaOtisao ? 1 : 0) : Math.Sign(ja.Score - on.Score);
                r.Mecevi.Add(new H2HMec { GameId = g.GameId, Datum = g.EndTime ?? g.CreateTime, Typ = (int)g.Typ, Kombinacija = (int)g.SelektovanaKombinacija,
                    MojRezultat = ja.Score, NjegovRezultat = on.Score, Ishod = ishod });
            }
        }
        r.Odigrano = r.Mecevi.Count;
        r.MojePobjede = r.Mecevi.Count(m => m.Ishod > 0);
        r.NjegovePobjede = r.Mecevi.Count(m => m.Ishod < 0);
        r.Nerjeseno = r.Mecevi.Count(m => m.Ishod == 0);
        r.ZadnjiDuel = r.Mecevi.FirstOrDefault()?.Datum;
        return r;
    }
}
