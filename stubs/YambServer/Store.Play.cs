// Part of the YambServer stand-in (see Program.cs): the table of a started game, from its start
// (ZapocetaPartija, which Store.Games.cs calls) to its end. Per game: each player's dice and holds
// with the throws of his turn (rolled here, at most three), the Najava announcement, the moves with
// the values the client's own rules give (Common.Kockice, Column, Tiket; whose turn it is by
// Common.Game), the move and absence deadlines, the anti-bot check, and the end: status Zavrseno,
// each seat's final Score and Pobijedio/Izgubio (Napustio for those who left) in the game's seats,
// where the finished games' results are read from.
// Settings: "BotCheckEveryMoves" (0 or missing = off) asks a player for the anti-bot check after
// every N-th of his moves; "Config:OpponentReturnTimeoutSeconds" is how long an absent player has
// to come back.
using Common;
using Microsoft.AspNetCore.SignalR;

namespace YambServer;

public partial class Store
{
    /// <summary>A started game's table. Pravila holds every seat's ticket, so Common.Game's own rules tell whose turn it is.</summary>
    public class Sto
    {
        public Game Pravila;
        public readonly Dictionary<int, Kockice> Kockice = new();
        /// <summary>Each player's throws of this turn (BacanjaZapis), kept with his move.</summary>
        public readonly Dictionary<int, string> Bacanja = new();
        public readonly List<Move> Potezi = new();
        public List<int> NaPotezu = new();
        public readonly Dictionary<int, DateTime?> Rokovi = new();
        /// <summary>Absent players: their deadline in Rokovi is the one to come back by.</summary>
        public readonly HashSet<int> Odsutni = new();
        /// <summary>Players with a chosen move in its undo window (OdabranPotez): their time does not run out meanwhile.</summary>
        public readonly HashSet<int> Odabrali = new();
        public readonly HashSet<int> ProvjeraBota = new();
        /// <summary>The seats of those who left, out of the game's seats until its end.</summary>
        public readonly List<GameHasPlayer> Otisli = new();
        public bool Zavrsen;
    }

    public record StanjePotezaDto(Kockice Kockice, int? Najava, int NaPotezuPlayerId, Kockice NaPotezuKockice);

    readonly Dictionary<int, Sto> stolovi = new();

    /// <summary>The player a hub connection is signed in as; 0 for none.</summary>
    public int IgracVeze(string connectionId)
    {
        lock (gate) return connections.TryGetValue(connectionId, out var c) ? c.PlayerId : 0;
    }

    /// <summary>A running game and its table, or nulls. Call under the lock.</summary>
    (Game Game, Sto Sto) UToku(int gameId) =>
        games.TryGetValue(gameId, out var p) && p.Game.Status == GameStatuses.UToku && stolovi.TryGetValue(gameId, out var s) ? (p.Game, s) : (null, null);

    static IEnumerable<Tiket> Tiketi(Sto sto) => sto.Pravila.TiketiOdProtivnika.Prepend(sto.Pravila.MyTiket);

    /// <summary>Every sheet still in play is full (in pairs, the anchors' sheets, which carry the team's moves).</summary>
    static bool Gotova(Sto sto) => sto.Pravila.MetaDateListaProtivnika
        .Where(m => !sto.Pravila.JeParovi || sto.Pravila.SidroPlayerIdZa(m.PlayerId) == m.PlayerId)
        .All(m => sto.Pravila.TiketIgraca(m.PlayerId).IsEnd());

    static StanjeStola Stanje(int gameId, Sto sto) => new(gameId)
    {
        NaPotezu = sto.NaPotezu.ToList(),
        Rokovi = sto.Rokovi.Select(r => new RokPromjena(r.Key, r.Value)).ToList()
    };

    static Kockice Kopija(Kockice k)
    {
        if (k == null) return null;
        var kopija = new Kockice { BrojKockica = k.BrojKockica };
        kopija.PreuzmiStanje(k);
        return kopija;
    }

    DateTime RokPovratka() => DateTime.UtcNow.AddSeconds(config.GetValue("Config:OpponentReturnTimeoutSeconds", 120));

    /// <summary>
    /// Whose turn it is now (Common.Game.SviNaPotezu). One newly on turn, and the one who has just
    /// moved and plays on, gets a new move deadline; one not on turn has none; an absent one keeps
    /// the deadline he has to come back by. Call under the lock.
    /// </summary>
    static void NoviRed(Game game, Sto sto, int odigrao)
    {
        var prije = sto.NaPotezu;
        sto.NaPotezu = sto.Zavrsen ? new() : sto.Pravila.SviNaPotezu();
        foreach (var t in Tiketi(sto))
        {
            int id = t.Igrac.PlayerId;
            if (sto.Odsutni.Contains(id)) continue;
            if (!sto.NaPotezu.Contains(id)) sto.Rokovi[id] = null;
            else if (id == odigrao || !prije.Contains(id))
                sto.Rokovi[id] = game.VrijemePoPotezu > 0 ? DateTime.UtcNow.AddSeconds(game.VrijemePoPotezu) : null;
        }
    }

    /// <summary>The start: a ticket for every seat with the game's columns, and the first turn to everyone concerned.</summary>
    partial void ZapocetaPartija(Game game)
    {
        StanjeStola stanje;
        int verzija;
        lock (gate)
        {
            var kolone = games[game.GameId].Kolone;
            var tiketi = game.MetaDateListaProtivnika.OrderBy(m => m.PoReduIgrac)
                .Select(m => new Tiket(new Player(m.PlayerId, m.NickName) { LocalStatus = m.LocalStatus }, kolone.ToList(), m.PoReduIgrac, false)).ToList();
            var sto = new Sto
            {
                Pravila = new Game
                {
                    GameId = game.GameId, Typ = game.Typ, PlayerCount = game.PlayerCount, Rangiranost = game.Rangiranost,
                    BrojKockica = game.BrojKockica, Status = GameStatuses.UToku, MetaDateListaProtivnika = game.MetaDateListaProtivnika,
                    MyTiket = tiketi[0], TiketiOdProtivnika = tiketi.Skip(1).ToList()
                }
            };
            stolovi[game.GameId] = sto;
            NoviRed(game, sto, 0);
            stanje = Stanje(game.GameId, sto);
            verzija = ++game.Verzija;
        }
        _ = NotifyGame(game.GameId, "StanjeStolaChanged", stanje, verzija);
    }

    /// <summary>A spectator's view (api/games/{id}/watch) gets the table state: whose turn, the deadlines, each sheet's move count.</summary>
    partial void DopuniPogled(Game pogled)
    {
        lock (gate)
        {
            if (!stolovi.TryGetValue(pogled.GameId, out var sto)) return;
            pogled.Stanje = Stanje(pogled.GameId, sto);
            foreach (var t in pogled.TiketiOdProtivnika.Append(pogled.MyTiket))
                t.PotezNo = sto.Pravila.TiketIgraca(t.Igrac.PlayerId)?.PotezNo ?? 0;
        }
    }

    /// <summary>Rolls the player's unheld dice, at most three times a turn: DiceRolled to everyone concerned, KockiceZakljucane to him after the third.</summary>
    public async Task Baci(int playerId, int gameId, bool[] zadrzane)
    {
        int[] vrijednosti = null;
        bool[] drzi = null;
        int broj = 0;
        bool provjera, vratio = false;
        StanjeStola stanje = null;
        int verzija = 0;
        lock (gate)
        {
            var (game, sto) = UToku(gameId);
            if (sto == null || !sto.NaPotezu.Contains(playerId)) throw new HubException("It is not your turn.");
            provjera = sto.ProvjeraBota.Contains(playerId);
            if (!provjera)
            {
                if (!sto.Kockice.TryGetValue(playerId, out var k)) sto.Kockice[playerId] = k = new Kockice { BrojKockica = game.BrojKockica };
                if (k.BrojBacanja >= 3) throw new HubException("No throws are left.");
                bool Drzi(int i) => zadrzane != null && i < zadrzane.Length && zadrzane[i];
                // A hold is kept only on a die already thrown (Kockice ignores the rest).
                k.KockaLock1 = Drzi(0); k.KockaLock2 = Drzi(1); k.KockaLock3 = Drzi(2);
                k.KockaLock4 = Drzi(3); k.KockaLock5 = Drzi(4); k.KockaLock6 = Drzi(5);
                k.BaciKockice();
                vrijednosti = new[] { k.Kocka1 ?? 0, k.Kocka2 ?? 0, k.Kocka3 ?? 0, k.Kocka4 ?? 0, k.Kocka5 ?? 0, k.Kocka6 ?? 0 };
                drzi = new[] { k.KockaLock1, k.KockaLock2, k.KockaLock3, k.KockaLock4, k.KockaLock5, k.KockaLock6 };
                broj = k.BrojBacanja;
                sto.Bacanja[playerId] = BacanjaZapis.Dodaj(sto.Bacanja.GetValueOrDefault(playerId), vrijednosti, drzi);
                // An absent player who plays again is back.
                if (vratio = sto.Odsutni.Remove(playerId))
                {
                    NoviRed(game, sto, playerId);
                    stanje = Stanje(gameId, sto);
                    verzija = ++game.Verzija;
                }
            }
        }
        if (provjera)
        {
            await Notify(playerId, "BotCheckRequired", gameId);
            throw new HubException("Pass the anti-bot check first.");
        }
        await NotifyGame(gameId, "DiceRolled", gameId, playerId, vrijednosti, drzi, broj);
        if (broj >= 3) await Notify(playerId, "KockiceZakljucane", gameId);
        if (vratio)
        {
            await NotifyGame(gameId, "AbsenceDeadline", gameId, playerId, (DateTime?)null);
            await NotifyGame(gameId, "StanjeStolaChanged", stanje, verzija);
        }
    }

    /// <summary>
    /// An announcement in the player's Najava column, only right after his first throw and on an
    /// empty row (Column.PokusajIzvrsitiNajavu). The announced row again withdraws it; another row moves it.
    /// </summary>
    public void Najavi(int playerId, int gameId, RowTyps red)
    {
        lock (gate)
        {
            var (_, sto) = UToku(gameId);
            if (sto == null || !sto.NaPotezu.Contains(playerId)) throw new HubException("It is not your turn.");
            if (sto.Kockice.GetValueOrDefault(playerId)?.BrojBacanja != 1) throw new HubException("A row is announced right after the first throw.");
            var najava = sto.Pravila.TiketIgraca(playerId).columns.FirstOrDefault(c => c.Typ == ColumnTyps.Najava);
            if (najava is { IsNajavaAktivna: true })
            {
                bool povuci = najava.RowNajava == red;
                najava.PodesiNajavu_Dirigovanu(false, najava.RowNajava);
                if (povuci) return;
            }
            if (najava == null || !najava.PokusajIzvrsitiNajavu(red)) throw new HubException("This row can't be announced.");
        }
    }

    /// <summary>The player has chosen a move (true) or undone it (false).</summary>
    public void OdabranPotez(int playerId, int gameId, bool odabran)
    {
        lock (gate)
        {
            var (_, sto) = UToku(gameId);
            if (sto == null) return;
            if (odabran) sto.Odabrali.Add(playerId);
            else sto.Odabrali.Remove(playerId);
        }
    }

    /// <summary>
    /// The player writes his dice into a field. The value is Kockice.GetValues of the dice
    /// rolled here, stored as Column.VrijednostZaUpis. 409 when it is not his turn, he has not thrown,
    /// or the field may not be written (Column.Logic's order, the announced row, the directed row).
    /// </summary>
    public async Task<int> Upisi(int gameId, int playerId, ColumnTyps kolona, RowTyps red)
    {
        Game game;
        Move potez;
        StanjeStola stanje;
        int verzija;
        bool provjera, kraj;
        lock (gate)
        {
            Sto sto;
            (game, sto) = UToku(gameId);
            if (sto == null || !sto.NaPotezu.Contains(playerId) || !sto.Kockice.TryGetValue(playerId, out var k)) return 409;
            var t = sto.Pravila.TiketIgraca(playerId);
            var col = t.columns.FirstOrDefault(c => c.Typ == kolona && c.Typ != ColumnTyps.Sume);
            if (col == null || !Enum.IsDefined(red)) return 409;
            // As panelGame.BtnClick: a Najava field only on the announced row, and while a row is
            // announced or directed, only that row.
            if ((t.IsNajavaAktivna || col.Typ == ColumnTyps.Najava) && !(col.IsNajavaAktivna && col.RowNajava == red)) return 409;
            if (t.IsDirigovanaAktivna && !(col.IsDirigovanaAktivna && col.RowNajava == red)) return 409;
            int vrijednost = k.GetValues(red);
            if (!col.PokusajUpisVrijednosti(red, vrijednost, k.IsRucnoBacanje, false)) return 409;
            sto.Pravila.PotezZavrsen(t, col, red);
            potez = new Move
            {
                moveId = NewId(), GameId = gameId, PlayerId = playerId, MoveNo = t.PotezNo, ColumnTyp = col.Typ, RowTyp = red,
                Value = Column.VrijednostZaUpis(col.Typ, red, vrijednost), Bacanja = sto.Bacanja.GetValueOrDefault(playerId)
            };
            sto.Potezi.Add(potez);
            sto.Kockice.Remove(playerId);
            sto.Bacanja.Remove(playerId);
            sto.Odabrali.Remove(playerId);
            game.MetaDateListaProtivnika.First(m => m.PlayerId == playerId).Score = t.KonacanRezultat();
            game.OdigranoPoteza++;
            int svakih = config.GetValue("BotCheckEveryMoves", 0);
            if (provjera = svakih > 0 && t.PotezNo % svakih == 0) sto.ProvjeraBota.Add(playerId);
            kraj = Gotova(sto);
            NoviRed(game, sto, playerId);
            stanje = Stanje(gameId, sto);
            verzija = ++game.Verzija;
        }
        await NotifyGame(gameId, "MoveIsPlayed", potez, stanje, verzija);
        await LobiNapredak(game);
        if (kraj) await Zavrsi(game, GameStatuses.Zavrseno);
        else if (provjera) await Notify(playerId, "BotCheckRequired", gameId);
        return 200;
    }

    /// <summary>
    /// A client saw a deadline pass. One whose move deadline has passed (with no move chosen)
    /// is absent, and everyone concerned hears by when he has to come back (AbsenceDeadline); one
    /// whose deadline to come back has passed leaves the game.
    /// </summary>
    public async Task IstekaoRok(int gameId)
    {
        var odsutni = new List<(int Id, DateTime Rok)>();
        var otisli = new List<int>();
        StanjeStola stanje = null;
        int verzija = 0;
        lock (gate)
        {
            var (game, sto) = UToku(gameId);
            if (sto == null) return;
            foreach (var (id, rok) in sto.Rokovi.ToList())
            {
                if (rok == null || rok > DateTime.UtcNow || sto.Odabrali.Contains(id)) continue;
                if (sto.Odsutni.Contains(id)) otisli.Add(id);
                else
                {
                    sto.Odsutni.Add(id);
                    odsutni.Add((id, (sto.Rokovi[id] = RokPovratka()).Value));
                }
            }
            if (odsutni.Count > 0)
            {
                stanje = Stanje(gameId, sto);
                verzija = ++game.Verzija;
            }
        }
        foreach (var (id, rok) in odsutni) await NotifyGame(gameId, "AbsenceDeadline", gameId, id, (DateTime?)rok);
        if (stanje != null) await NotifyGame(gameId, "StanjeStolaChanged", stanje, verzija);
        foreach (int id in otisli) await Izbaci(gameId, id);
    }

    /// <summary>
    /// A seated player's status changed (PostaviLokalniStatus): one who pauses is absent, with the deadline to come
    /// back by told to everyone concerned; one who plays again is back (AbsenceDeadline null) with a
    /// new move deadline if he is on turn.
    /// </summary>
    async Task StatusUPartiji(int gameId, int playerId, GameLocalStatuses status)
    {
        DateTime? rok = null;
        StanjeStola stanje;
        int verzija;
        lock (gate)
        {
            var (game, sto) = UToku(gameId);
            var t = sto?.Pravila.TiketIgraca(playerId);
            bool pauza = status == GameLocalStatuses.Pauzira;
            if (t == null || !(pauza || status == GameLocalStatuses.Igra)
                || pauza == sto.Odsutni.Contains(playerId) && t.Igrac.LocalStatus == status) return;
            t.Igrac.LocalStatus = status;
            if (pauza)
            {
                sto.Odsutni.Add(playerId);
                rok = sto.Rokovi[playerId] = RokPovratka();
            }
            else sto.Odsutni.Remove(playerId);
            NoviRed(game, sto, playerId);
            stanje = Stanje(gameId, sto);
            verzija = ++game.Verzija;
        }
        await NotifyGame(gameId, "AbsenceDeadline", gameId, playerId, rok);
        await NotifyGame(gameId, "StanjeStolaChanged", stanje, verzija);
    }

    /// <summary>
    /// api/games/{id}/resign (and an absence past its deadline): the player leaves a running game. His seat, marked
    /// Napustio with his score so far, is out of the game's seats until its end; everyone concerned
    /// and he himself hear RemovePlayerFromGame, and he is no longer playing. The one left alone in
    /// a game of several is offered to play on (PredajaPonuda); the game ends when nobody is left or
    /// all left have finished.
    /// </summary>
    public async Task<int> Izbaci(int gameId, int playerId)
    {
        Game game;
        StanjeStola stanje;
        int verzija, ponuda = 0;
        bool kraj, bioOdsutan;
        GameStatuses status;
        lock (gate)
        {
            Sto sto;
            (game, sto) = UToku(gameId);
            var m = game?.MetaDateListaProtivnika.FirstOrDefault(x => x.PlayerId == playerId);
            if (m == null) return 404;
            var t = sto.Pravila.TiketIgraca(playerId);
            game.MetaDateListaProtivnika.Remove(m);
            m.LocalStatus = t.Igrac.LocalStatus = GameLocalStatuses.Napustio;
            m.Score = t.KonacanRezultat();
            sto.Otisli.Add(m);
            game.UkupnoPoteza -= t.MaxBrojPoteza - t.PotezNo;
            sto.Kockice.Remove(playerId);
            sto.Bacanja.Remove(playerId);
            sto.Odabrali.Remove(playerId);
            sto.ProvjeraBota.Remove(playerId);
            bioOdsutan = sto.Odsutni.Remove(playerId);
            NoviRed(game, sto, 0);
            stanje = Stanje(gameId, sto);
            verzija = ++game.Verzija;
            int ostalo = game.MetaDateListaProtivnika.Count;
            kraj = ostalo == 0 || Gotova(sto);
            status = ostalo == 0 ? GameStatuses.Prekinuta : GameStatuses.Zavrseno;
            if (ostalo == 1 && game.PlayerCount > 1) ponuda = game.MetaDateListaProtivnika[0].PlayerId;
        }
        await Task.WhenAll(NotifyGame(gameId, "RemovePlayerFromGame", gameId, playerId), Notify(playerId, "RemovePlayerFromGame", gameId, playerId));
        await SetPlaying(playerId, false);
        if (bioOdsutan) await NotifyGame(gameId, "AbsenceDeadline", gameId, playerId, (DateTime?)null);
        await NotifyGame(gameId, "StanjeStolaChanged", stanje, verzija);
        await LobiNapredak(game);
        if (kraj) await Zavrsi(game, status);
        else if (ponuda != 0) await Notify(ponuda, "PredajaPonuda", gameId);
        return 200;
    }

    /// <summary>The one left after the others left plays on to finish his sheet, or ends the game now.</summary>
    public async Task<int> Nastavak(int gameId, int playerId, bool nastavlja)
    {
        Game game;
        lock (gate)
        {
            (game, _) = UToku(gameId);
            if (game == null || game.MetaDateListaProtivnika.Count != 1 || game.MetaDateListaProtivnika[0].PlayerId != playerId) return 409;
        }
        if (!nastavlja) await Zavrsi(game, GameStatuses.Zavrseno);
        return 200;
    }

    /// <summary>Ends a game whose sheets still in play are all full; one already ended is fine, one still being played is 409.</summary>
    public async Task<int> Kraj(int gameId)
    {
        Game game;
        lock (gate)
        {
            if (games.GetValueOrDefault(gameId)?.Game.Status == GameStatuses.Zavrseno) return 200;
            Sto sto;
            (game, sto) = UToku(gameId);
            if (sto == null || !Gotova(sto)) return 409;
        }
        await Zavrsi(game, GameStatuses.Zavrseno);
        return 200;
    }

    /// <summary>
    /// The end: every seat still in play gets its final Score (Tiket.KonacanRezultat) and Pobijedio
    /// for the best score or Izgubio; the seats of those who left come back with their Napustio.
    /// Their LocalStatusChenged, then GameStatusChanged, then each finisher's token reward
    /// (TokenManager.GetNagraduZaPartiju) and its RewardNotice.
    /// </summary>
    async Task Zavrsi(Game game, GameStatuses status)
    {
        List<GameHasPlayer> zavrsili;
        int nagrada;
        lock (gate)
        {
            var sto = stolovi[game.GameId];
            if (sto.Zavrsen) return;
            sto.Zavrsen = true;
            zavrsili = game.MetaDateListaProtivnika.ToList();
            foreach (var m in zavrsili) m.Score = sto.Pravila.TiketIgraca(m.PlayerId).KonacanRezultat();
            foreach (var m in zavrsili)
                m.LocalStatus = m.Score == zavrsili.Max(x => x.Score) ? GameLocalStatuses.Pobijedio : GameLocalStatuses.Izgubio;
            game.MetaDateListaProtivnika.AddRange(sto.Otisli);
            sto.Odsutni.Clear();
            NoviRed(game, sto, 0);
            nagrada = status == GameStatuses.Zavrseno
                ? TokenManager.GetNagraduZaPartiju(game.Rangiranost, games[game.GameId].Kolone.Count, zavrsili.Count) : 0;
        }
        foreach (var m in zavrsili) await PostaviLokalniStatus(game.GameId, m.PlayerId, m.LocalStatus);
        await PostaviStatus(game, status);
        if (nagrada <= 0) return;
        foreach (var m in zavrsili)
        {
            await Dodaj(m.PlayerId, nagrada);
            await Notify(m.PlayerId, "RewardNotice", game.GameId, $"+{nagrada} tokens for the game.");
        }
    }

    /// <summary>The caller's dice of this turn and his announced row, and who is on turn with his dice.</summary>
    public StanjePotezaDto StanjePoteza(int gameId, int playerId)
    {
        lock (gate)
        {
            if (!stolovi.TryGetValue(gameId, out var sto)) return null;
            var najava = sto.Pravila.TiketIgraca(playerId)?.columns.FirstOrDefault(c => c.IsNajavaAktivna);
            int naPotezu = sto.NaPotezu.FirstOrDefault();
            return new StanjePotezaDto(Kopija(sto.Kockice.GetValueOrDefault(playerId)), (int?)najava?.RowNajava, naPotezu,
                Kopija(sto.Kockice.GetValueOrDefault(naPotezu)));
        }
    }

    /// <summary>A player's moves after the given move number, in order; empty for an unknown game.</summary>
    public List<Move> Potezi(int gameId, int playerId, int posle)
    {
        lock (gate)
            return stolovi.TryGetValue(gameId, out var sto)
                ? sto.Potezi.Where(m => m.PlayerId == playerId && m.MoveNo > posle).OrderBy(m => m.MoveNo).ToList() : new();
    }

    /// <summary>
    /// A seated player's running game, or a finished game for anyone: the game with
    /// the viewer's sheet as MyTiket (the first seat's for one not seated) and the others as
    /// TiketiOdProtivnika, each with the game's columns and its move count, and the table state.
    /// </summary>
    public Game Pogled(int gameId, int playerId, bool zavrsena)
    {
        lock (gate)
        {
            if (!games.TryGetValue(gameId, out var p) || !stolovi.TryGetValue(gameId, out var sto)) return null;
            bool vidi = zavrsena ? p.Game.Status is GameStatuses.Zavrseno or GameStatuses.Prekinuta
                : p.Game.Status == GameStatuses.UToku && p.Game.MetaDateListaProtivnika.Any(m => m.PlayerId == playerId);
            if (!vidi) return null;
            var g = Kopija(p.Game);
            var tiketi = g.MetaDateListaProtivnika.OrderBy(m => m.PoReduIgrac)
                .Select(m => new Tiket(accounts[m.PlayerId].Player, p.Kolone.ToList(), m.PoReduIgrac, playerId == g.OwnerId)
                    { PotezNo = sto.Pravila.TiketIgraca(m.PlayerId).PotezNo }).ToList();
            g.MyTiket = tiketi.FirstOrDefault(t => t.Igrac.PlayerId == playerId) ?? tiketi[0];
            g.TiketiOdProtivnika = tiketi.Where(t => t != g.MyTiket).ToList();
            g.Stanje = Stanje(gameId, sto);
            return g;
        }
    }

    /// <summary>Any answer passes and lets the player roll again; an empty one (the window was closed) is refused.</summary>
    public bool ProvjeriBota(int gameId, int playerId, string token)
    {
        if (string.IsNullOrWhiteSpace(token)) return false;
        lock (gate)
            if (stolovi.TryGetValue(gameId, out var sto)) sto.ProvjeraBota.Remove(playerId);
        return true;
    }
}
