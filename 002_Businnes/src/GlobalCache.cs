/*
 * Holds the client's shared state in one lazily created singleton: the server address and HTTP
 * client, tunable timings and limits, the observable lists of games, players and favorites, and
 * the logged-in user with the game being played or watched. Server notifications enter through
 * SomethingRefresh, which raises SomethingChanged; the singleton subscribes its own
 * Refresh_SomethingChanged when it is created. That handler applies each notification to the
 * cached objects and, for several kinds, then raises InternalChanged, so those subscribers see
 * state that is already updated. Readers work on list copies from the Snimak methods, while
 * changes to the observable lists go to the UI thread through UiSync. A player update that finds
 * no cached copy of that player is queued by id and replayed when the player is added later.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Collections.ObjectModel;
using Common;
using Businnes.Service;
using Businnes.Bot;

namespace Businnes
{
    public class GlobalCache
    {
        public delegate void MyEventHandler(object source, MyEventArgs e);
        /// <summary>
        /// Volatile so the unlocked null check in Instance never sees a half-built object.
        /// </summary>
        private static volatile GlobalCache instance;
        internal HttpClient httpClient;
        private static object syncRoot = new object();
        /// <summary>
        /// Taken from YAMB_SERVER_URL when it is set, otherwise the default; trailing slashes are
        /// trimmed so that appending "/" later gives exactly one slash.
        /// </summary>
        public static string ServerUrl { get; private set; } = (Environment.GetEnvironmentVariable("YAMB_SERVER_URL") ?? "https://game-portal.example").TrimEnd('/');
        /// <summary>
        /// Blank input is ignored. If the singleton and its client already exist, the client's
        /// BaseAddress is switched as well, so later relative requests go to the new server.
        /// </summary>
        public static void PostaviServerUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return;
            ServerUrl = url.TrimEnd('/');
            if (instance != null && instance.httpClient != null)
                instance.httpClient.BaseAddress = new Uri(ServerUrl + "/");
        }
        public int MoveUndoSeconds { get; set; } = 3;
        /// <summary>
        /// Read through KotrljanjeStvarnoMs and KotrljanjeStvarnoMaxMs, which give 0 in bot mode
        /// instead of this value.
        /// </summary>
        public int KotrljanjeMs { get; set; } = 600;
        public int KotrljanjeMaxMs { get; set; } = 2500;
        public int MoveTimeMinSeconds { get; set; } = 10;
        public int MoveTimeMaxSeconds { get; set; } = 120;
        public int RokZavrsetkaMinSati { get; set; } = 1;
        public int RokZavrsetkaMaxSati { get; set; } = 120;
        public int RangTopNPartija { get; set; } = 5;
        public int RangTopXIgraca { get; set; } = 50;
        public bool RangPrikaziMjesec { get; set; } = true;
        public List<RangNagradaInfo> RangNagrade { get; set; } = new List<RangNagradaInfo>();
        public string TurnstileSiteKey { get; set; } = "";
        public string NaslovnaUrl { get; set; } = "https://game-portal.example";
        public KluboviInfo Klubovi { get; set; } = new KluboviInfo();
        public List<Club> MojiKlubovi { get; set; } = new List<Club>();
        public HashSet<int> ClanoviMojihUpravaKlubova { get; set; } = new HashSet<int>();
        /// <summary>
        /// The property has no setter, but the dictionary itself is filled and cleared (logout
        /// empties it); TagPrefiks reads from it.
        /// </summary>
        public Dictionary<int, ClubTagInfo> ClubTagovi { get; } = new Dictionary<int, ClubTagInfo>();

        /// <summary>
        /// FrameDebljinaFor falls back to 0.04 for frame ids that are not in this map.
        /// </summary>
        public Dictionary<int, double> FrameDebljina { get; set; } = new Dictionary<int, double>();

        public TimeSpan RefreshPlayersTime { get; set; } = TimeSpan.FromSeconds(2);
        public TimeSpan TestConnectionTime { get; set; } = TimeSpan.FromSeconds(7);
        public TimeSpan RefreshMessagesTime { get; set; } = TimeSpan.FromSeconds(6);
        public ObservableCollection<Game> Games { get; set; } = new ObservableCollection<Game>();
        public ObservableCollection<Player> Players { get; set; } = new ObservableCollection<Player>();
        public ObservableCollection<Player> Favorites { get; set; } = new ObservableCollection<Player>();
        /// <summary>
        /// AddOnePlayer sets a player's IsFavorite flag from this set; logout clears it.
        /// </summary>
        public HashSet<int> FavoriteIds { get; set; } = new HashSet<int>();
        public TokenManager tokenManager { get; set; } = new TokenManager();

        /// <summary>
        /// Player changes that arrived before any copy of that player was cached, keyed by player
        /// id. PrimijeniNaIgraca fills it and PrimijeniCekanje drains it. Being static, it is not
        /// emptied by OcistiPoslijeOdjave.
        /// </summary>
        private static readonly ConcurrentDictionary<int, List<Action<Player>>> dojaveNaCekanju =
            new ConcurrentDictionary<int, List<Action<Player>>>();

        /// <summary>
        /// Private, so the instance can only be obtained through Instance.
        /// </summary>
        private GlobalCache()
        {
        }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists, and the null
        /// check is repeated inside so two racing threads build only one. The client gets
        /// BaseAddress ServerUrl plus "/", and the cache subscribes its own handler to
        /// SomethingChanged.
        /// </summary>
        public static GlobalCache Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new GlobalCache();
                            instance.httpClient = new HttpClient();
                            instance.httpClient.BaseAddress = new Uri(ServerUrl + "/");
                            // Instance is already non-null at this point, so using the property
                            // here returns the new object and does not recurse.
                            Instance.SomethingChanged += new GlobalCache.MyEventHandler(Instance.Refresh_SomethingChanged);
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Stores the pushed version on the cached game and raises PartijaZaostala when a version
        /// was skipped. Example: cached 4 and pushed 6 gives an expected 5; 6 &gt; 5 and 5 &gt; 1,
        /// so the event fires. Pushed 5 does not fire. A cached 0 gives an expected 1, so the first
        /// version never fires. Unknown games and versions of 0 or less are ignored. Any positive
        /// version is stored, even a lower one.
        /// </summary>
        public void ProvjeriVerziju(int gameId, int verzija)
        {
            var igra = SnimakPartija().FirstOrDefault(g => g.GameId == gameId);
            if (igra == null || verzija <= 0) return;
            int ocekivana = igra.Verzija + 1;
            igra.Verzija = verzija;
            if (igra.Verzija > ocekivana && ocekivana > 1)
                Instance.SomethingRefresh(RefreshEventTyp.PartijaZaostala, gameId);
        }

        /// <summary>
        /// True only for a positive id that matches the played game or the watched game.
        /// </summary>
        public bool JeAktivnaPartija(int gameId)
        {
            if (gameId <= 0) return false;
            return (MyGame != null && MyGame.GameId == gameId)
                || (SpectatingGame != null && SpectatingGame.GameId == gameId);
        }


        public Player LoggedUser { get; set; }
        public Game MyGame;
        public Game SpectatingGame;

        /// <summary>
        /// Zero in bot mode, so bots skip the wait set by KotrljanjeMs.
        /// </summary>
        public int KotrljanjeStvarnoMs => BotJezgro.BotRezim ? 0 : KotrljanjeMs;
        public int KotrljanjeStvarnoMaxMs => BotJezgro.BotRezim ? 0 : KotrljanjeMaxMs;
        public bool RangPrikaziSedmicu { get; set; }
        public Common.QuestsResponse Zadaci { get; set; }

        /// <summary>
        /// Example: a club whose tag is "ABC" gives "[ABC] ". An id of 0 or less, or a club without
        /// a stored tag, gives "".
        /// </summary>
        public string TagPrefiks(int clubId)
        {
            if (clubId <= 0) return "";
            if (!ClubTagovi.TryGetValue(clubId, out var t)) return "";
            return "[" + t.Tag + "] ";
        }

        public double FrameDebljinaFor(int frameId)
        {
            if (FrameDebljina.TryGetValue(frameId, out double deb)) return deb;
            return 0.04;
        }

        public bool OffPlayersDisplay { get; set; }
        public bool EndedGamesDisplay { get; set; }
        public bool CanceledGamesDisplay { get; set; }
        public int OldMessageDisplayInDays { get; set; }

        /// <summary>
        /// These copies let callers iterate while the UI thread changes the live collections.
        /// </summary>
        public List<Game> SnimakPartija() => Snimak(Games);
        public List<Player> SnimakIgraca() => Snimak(Players);
        public List<Player> SnimakFavorita() => Snimak(Favorites);

        /// <summary>
        /// Copying a collection that another thread is changing can throw. The copy is tried up to
        /// three times, and if all three attempts throw one of these two exceptions, an empty list
        /// is returned.
        /// </summary>
        private static List<T> Snimak<T>(ObservableCollection<T> spisak)
        {
            for (int pokusaj = 0; pokusaj < 3; pokusaj++)
            {
                try { return new List<T>(spisak); }
                catch (InvalidOperationException) { continue; }
                catch (ArgumentException) { continue; }
            }
            return new List<T>();
        }
        public event MyEventHandler SomethingChanged;
        public event MyEventHandler InternalChanged;

        /// <summary>
        /// The delegate is copied into a local so that a concurrent unsubscribe cannot turn it null
        /// between the check and the call. The context object is passed as the event's sender.
        /// </summary>
        public void SomethingRefresh(RefreshEventTyp refreshTyp, object ContextObject)
        {
            var h = SomethingChanged;
            if (h != null)
            {
                var args = new MyEventArgs();
                args.EventTyp = refreshTyp;
                Objavi(h, ContextObject, args);
            }
        }

        public void InternalgRefresh(InternalEventTyp internalTyp, object ContextObject = null)
        {
            var h = InternalChanged;
            if (h != null)
            {
                var args = new MyEventArgs();
                args.InternalTyp = internalTyp;
                Objavi(h, ContextObject, args);
            }
        }

        /// <summary>
        /// Calls each subscriber on its own, so one that throws is logged and the rest still run.
        /// </summary>
        private static void Objavi(MyEventHandler handler, object context, MyEventArgs args)
        {
            foreach (Delegate pretplatnik in handler.GetInvocationList())
            {
                try { ((MyEventHandler)pretplatnik)(context, args); }
                catch (Exception ex) { Dnevnik.Greska(ex, nameof(Objavi)); }
            }
        }

        /// <summary>
        /// Collects error messages until someone reads them. Setting "A" and then "B" stores "A", a
        /// newline, then "B". Reading returns that text and clears it, so the next read gives null.
        /// </summary>
        private string errorMessagegge;
        public string ErrorMessagegge
        {
            get
            {
                var punaPoruka = errorMessagegge;
                errorMessagegge = null;
                return punaPoruka;
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(errorMessagegge))
                    errorMessagegge += System.Environment.NewLine + value;
                else
                    errorMessagegge = value;
            }
        }

        /// <summary>
        /// The sender carries a payload whose shape depends on the event type: an object array, a
        /// list of ints, a single id, a game, and so on. A payload of the wrong shape throws a cast
        /// exception, which the general catch below logs. Types not handled in the switch are
        /// ignored.
        /// </summary>
        public void Refresh_SomethingChanged(object sender, MyEventArgs e)
        {
            try
            {
                switch (e.EventTyp)
                {
                    case RefreshEventTyp.AllPlayers:
                        AllPlayers(sender);
                        break;
                    case RefreshEventTyp.GameStatusChenged:
                        // InternalChanged fires only when the game was found in the cache.
                        if (GameStatusChanged(sender))
                            Instance.InternalgRefresh(InternalEventTyp.GameStatusChanged, sender);
                        break;
                    case RefreshEventTyp.ProtivnikInOneGameAdded:
                        ProtivnikInOneGameAdded(sender);
                        Instance.InternalgRefresh(InternalEventTyp.ProtivnikInOneGameAdded, sender);
                        break;
                    case RefreshEventTyp.RemovePlayerFromGame:
                        RemovePlayerFromGame(sender);
                        Instance.InternalgRefresh(InternalEventTyp.RemovePlayerFromGame, sender);
                        break;
                    case RefreshEventTyp.GameLocalStatusChenged:
                        GameLocalStatusChanged(sender);
                        break;
                    case RefreshEventTyp.PlayersPoReduChanged:
                        if (PlayersPoReduChanged(sender))
                            Instance.InternalgRefresh(InternalEventTyp.PlayersPoReduChanged, sender);
                        break;
                    case RefreshEventTyp.NewGameAdded:
                        if (NewGameAdded(sender) != null)
                            Instance.InternalgRefresh(InternalEventTyp.NewGameAdded, sender);
                        break;
                    case RefreshEventTyp.TokenNumberChanged:
                        if (RefreshTokenNumber(sender))
                            Instance.InternalgRefresh(InternalEventTyp.TokenNumberChanged, sender);
                        break;
                    case RefreshEventTyp.PramionToChanged:
                        if (PramionToChanged(sender))
                            Instance.InternalgRefresh(InternalEventTyp.PramionToChanged, sender);
                        break;
                    // Marks a matching favorite as online. The player is added only if not already
                    // cached, and queued changes are applied before the add, so the listed object
                    // already carries them. InternalChanged fires even when the player was already
                    // there.
                    case RefreshEventTyp.AddOnePlayer:
                        {
                            Player player = (Player)sender;
                            PostaviOnlineFavoritu(player.PlayerId, true);
                            if (!Instance.SnimakIgraca().Any(p => p.PlayerId == player.PlayerId))
                            {
                                player.IsFavorite = Instance.FavoriteIds.Contains(player.PlayerId);
                                PrimijeniCekanje(player);
                                UiSync.NaUiNiti(() => Instance.Players.Add(player));
                            }
                            Instance.InternalgRefresh(InternalEventTyp.AddOnePlayer, sender);
                            break;
                        }
                    case RefreshEventTyp.RemoveOnePlayer:
                        {
                            // For this type the payload is just the player id.
                            int playerId = (int)sender;
                            PostaviOnlineFavoritu(playerId, false);
                            var zaUklanjanje = Instance.SnimakIgraca().FirstOrDefault(p => p.PlayerId == playerId);
                            if (zaUklanjanje != null)
                                UiSync.NaUiNiti(() => Instance.Players.Remove(zaUklanjanje));
                            Instance.InternalgRefresh(InternalEventTyp.RemoveOnePlayer, sender);
                            break;
                        }
                    case RefreshEventTyp.AvatarChanged:
                        AvatarChanged(sender);
                        break;
                    case RefreshEventTyp.NickChanged:
                        NickChanged(sender);
                        break;
                    case RefreshEventTyp.CountryChanged:
                        CountryChanged(sender);
                        break;
                    case RefreshEventTyp.SkinChanged:
                        SkinChanged(sender);
                        break;
                    case RefreshEventTyp.PlayingChanged:
                        PlayingChanged(sender);
                        break;
                }
            }
            catch (Common.Exceptions.ExceptionJamb ex)
            {
                // Also kept in ErrorMessagegge so the message can be shown to the user later.
                Instance.ErrorMessagegge = ex.Message;
                Dnevnik.Greska("GlobalCache.Refresh_SomethingChanged " + e.EventTyp.ToString(), ex);
                return;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska("GlobalCache.Refresh_SomethingChanged " + e.EventTyp.ToString(), ex);
            }
        }

        /// <summary>
        /// The same player can exist as separate objects in several places. This yields each
        /// distinct object, compared by reference, once, so every copy gets a change exactly once.
        /// It is lazy, so the lookups run during the caller's loop.
        /// </summary>
        private static IEnumerable<Player> KopijeIgraca(int playerId)
        {
            var vec = new List<Player>();
            foreach (var p in SviKandidati(playerId))
            {
                if (p == null || p.PlayerId != playerId) continue;
                if (vec.Exists(x => ReferenceEquals(x, p))) continue;
                vec.Add(p);
                yield return p;
            }
        }

        /// <summary>
        /// Candidates may be null or belong to another player (the logged user, for example);
        /// KopijeIgraca filters them out.
        /// </summary>
        private static IEnumerable<Player> SviKandidati(int playerId)
        {
            yield return Instance.SnimakIgraca().FirstOrDefault(p => p.PlayerId == playerId);
            yield return Instance.SnimakFavorita().FirstOrDefault(p => p.PlayerId == playerId);
            yield return Instance.LoggedUser;
            yield return PlayerService.KesiraniIgrac(playerId);

            foreach (var s in IgraciPartije(Instance.MyGame, playerId)) yield return s;
            foreach (var s in IgraciPartije(Instance.SpectatingGame, playerId)) yield return s;
        }

        /// <summary>
        /// The opponent tickets are copied with ToList before iterating, so changes to that list do
        /// not break this loop.
        /// </summary>
        private static IEnumerable<Player> IgraciPartije(Game igra, int playerId)
        {
            if (igra == null) yield break;
            if (igra.MyTiket != null && igra.MyTiket.Igrac != null && igra.MyTiket.Igrac.PlayerId == playerId)
                yield return igra.MyTiket.Igrac;
            if (igra.TiketiOdProtivnika == null) yield break;
            foreach (var t in igra.TiketiOdProtivnika.ToList())
                if (t != null && t.Igrac != null && t.Igrac.PlayerId == playerId) yield return t.Igrac;
        }

        /// <summary>
        /// Applies the change to every cached copy. When no copy exists and the id is positive, the
        /// change is queued for that id instead. Once more than 500 ids are waiting, the whole
        /// queue is dropped before adding. The per-id list is locked because the concurrent
        /// dictionary does not guard the lists it holds.
        /// </summary>
        private static void PrimijeniNaIgraca(int playerId, Action<Player> izmjena)
        {
            bool primljeno = false;
            foreach (var kopija in KopijeIgraca(playerId))
            {
                izmjena(kopija);
                primljeno = true;
            }
            if (primljeno || playerId <= 0) return;
            if (dojaveNaCekanju.Count > 500) dojaveNaCekanju.Clear();
            var red = dojaveNaCekanju.GetOrAdd(playerId, _ => new List<Action<Player>>());
            lock (red) { red.Add(izmjena); }
        }

        private static void PrimijeniCekanje(Player igrac)
        {
            if (igrac == null) return;
            // TryRemove takes the queue out of the map, so its changes are replayed once only.
            if (!dojaveNaCekanju.TryRemove(igrac.PlayerId, out var red)) return;
            lock (red) { foreach (var izmjena in red) izmjena(igrac); }
        }

        internal void PlayingChanged(object sender)
        {
            // Payload: player id, then whether the player is in a game.
            var data = (object[])sender;
            int playerId = (int)data[0];
            var uPartiji = (bool)data[1];
            PrimijeniNaIgraca(playerId, p => p.IsPlaying = uPartiji);
        }

        internal void AvatarChanged(object sender)
        {
            var data = (object[])sender;
            // Payload: player id, avatar kind, reference string, frame id. The lambda reads the
            // array when it runs, so a queued change uses these same values later.
            PrimijeniNaIgraca((int)data[0], p => { p.AvatarKind = (int)data[1]; p.AvatarRef = (string)data[2]; p.AvatarFrame = (int)data[3]; });
        }

        internal void NickChanged(object sender)
        {
            var data = (object[])sender;
            int playerId = (int)data[0];
            var nick = (string)data[1];
            PrimijeniNaIgraca(playerId, p => p.NickName = nick);
        }

        internal void SkinChanged(object sender)
        {
            var data = (object[])sender;
            // Payload: player id, then three skin strings for dice, table and effects.
            PrimijeniNaIgraca((int)data[0], p => { p.SkinKockice = (string)data[1]; p.SkinTabela = (string)data[2]; p.SkinEfekti = (string)data[3]; });
        }

        internal void CountryChanged(object sender)
        {
            var data = (object[])sender;
            int playerId = (int)data[0];
            var country = (string)data[1];
            PrimijeniNaIgraca(playerId, p => p.Country = country);
        }

        /// <summary>
        /// Changes only the favorites entry, and only when the flag differs.
        /// </summary>
        internal void PostaviOnlineFavoritu(int playerId, bool online)
        {
            var favorit = Instance.SnimakFavorita().FirstOrDefault(p => p.PlayerId == playerId);
            if (favorit == null || favorit.IsOnline == online) return;
            favorit.IsOnline = online;
        }

        /// <summary>
        /// Replaces the whole player list. A sender that is not a List&lt;Player&gt; counts as
        /// empty, which clears the list. Queued changes are applied before the players are added.
        /// InternalChanged fires on the UI thread after the refill, with the list as context.
        /// </summary>
        public void AllPlayers(object sender)
        {
            var primljeni = sender as List<Player> ?? new List<Player>();
            foreach (var p in primljeni) PrimijeniCekanje(p);
            UiSync.NaUiNiti(() =>
            {
                Instance.Players.Clear();
                foreach (var player in primljeni) Instance.Players.Add(player);
                Instance.InternalgRefresh(InternalEventTyp.SpisakIgracaOsvjezen, primljeni);
            });
        }

        public bool PramionToChanged(object sender)
        {
            if (Instance.LoggedUser == null) return false;
            // The payload is a nullable DateTime. The method returns true only when
            // RefreshPramionTo reports a change.
            var pramionTo = (DateTime?)sender;
            if (Instance.LoggedUser.RefreshPramionTo(pramionTo)) return true;
            return false;
        }

        private bool RefreshTokenNumber(object sender)
        {
            if (Instance.LoggedUser == null) return false;
            var TokenNumber = (int)sender;
            if (Instance.LoggedUser.RefreshTokens(TokenNumber))
            {
                // Package availability is recalculated only when the token count actually changed.
                TokenManager.PodesiDostupnostPaketa(Instance.LoggedUser);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when no one is logged in or the game id is already cached. Otherwise the
        /// owner is built from its meta entry, or fetched by id. The logged user gets a ticket only
        /// as owner, with the seat from their meta entry or 1. Every other meta entry becomes an
        /// opponent with its pushed local status. The game is returned only if DodajPartiju really
        /// added it.
        /// </summary>
        internal Game NewGameAdded(object sender)
        {
            if (Instance.LoggedUser == null) return null;
            var newGame = (Game)sender;
            if (!Instance.SnimakPartija().Any(g => g.GameId == newGame.GameId))
            {
                newGame.Owner = PlayerService.IzMete(newGame.MetaDateListaProtivnika
                    ?.Find(m => m.PlayerId == newGame.OwnerId))
                    ?? PlayerService.GetPlayerSafe(newGame.OwnerId);
                if (newGame.Owner.PlayerId == Instance.LoggedUser.PlayerId)
                {
                    var mojMeta = newGame.MetaDateListaProtivnika
                        ?.Find(p => p.PlayerId == Instance.LoggedUser.PlayerId);
                    int poRedu = mojMeta != null ? mojMeta.PoReduIgrac : 1;
                    newGame.AddMyTiket(Instance.LoggedUser, poRedu);
                }
                foreach (var meta in newGame.MetaDateListaProtivnika ?? Enumerable.Empty<GameHasPlayer>())
                {
                    if (meta.PlayerId != Instance.LoggedUser.PlayerId)
                    {
                        var igrac = PlayerService.IzMete(meta) ?? PlayerService.GetPlayerSafe(meta.PlayerId);
                        igrac.LocalStatus = meta.LocalStatus;
                        newGame.AddProtvnik(igrac, meta.PoReduIgrac, Instance.LoggedUser.PlayerId);
                    }
                }
                return Instance.DodajPartiju(newGame) ? newGame : null;
            }
            return null;
        }

        /// <summary>
        /// Adds the game on the UI thread, where every add runs one at a time, unless its id is
        /// already there: of GetGames and the hub's NewGameAdded, whichever comes second adds nothing.
        /// </summary>
        internal bool DodajPartiju(Game game)
        {
            bool dodata = false;
            UiSync.NaUiNiti(() =>
            {
                if (!Games.Any(g => g.GameId == game.GameId)) { Games.Add(game); dodata = true; }
            });
            return dodata;
        }

        internal void RemovePlayerFromGame(object sender)
        {
            // Payload: game id, then player id. Only the first game with that id is changed.
            var data = (List<int>)sender;
            var gameId = data[0];
            var playerId = data[1];
            foreach (var g in Instance.SnimakPartija())
            {
                if (g.GameId == gameId)
                {
                    // If the removed player is the logged user, the whole game is left; otherwise
                    // only that opponent is dropped. Their meta entries go in both cases.
                    if (playerId == Instance.LoggedUser.PlayerId)
                        g.NapustiIgru();
                    else
                        g.RemovePritvnik(playerId);
                    if (g.MetaDateListaProtivnika != null)
                        g.MetaDateListaProtivnika.RemoveAll(p => p.PlayerId == playerId);
                    break;
                }
            }
        }

        internal bool PlayersPoReduChanged(object sender)
        {
            // Payload: game id mapped to the new seat order. A null list changes nothing.
            var data = (KeyValuePair<int, List<GameHasPlayer>>)sender;
            int gameId = data.Key;
            List<GameHasPlayer> noviPoredak = data.Value;
            if (noviPoredak == null) return false;

            bool promijenjeno = false;
            foreach (var g in Instance.SnimakPartija())
            {
                if (g.GameId != gameId) continue;
                foreach (var item in noviPoredak)
                {
                    // The |= operator does not short-circuit, so every item is applied even after
                    // a change has already been found.
                    promijenjeno |= g.RefreshPoRedu(item.PlayerId, item.PoReduIgrac);
                    if (g.MetaDateListaProtivnika != null)
                    {
                        var meta = g.MetaDateListaProtivnika.Find(p => p.PlayerId == item.PlayerId);
                        if (meta != null && meta.PoReduIgrac != item.PoReduIgrac)
                        {
                            meta.PoReduIgrac = item.PoReduIgrac;
                            promijenjeno = true;
                        }
                    }
                }
                break;
            }
            return promijenjeno;
        }

        internal void GameLocalStatusChanged(object sender)
        {
            // Payload: game id, player id, new local status as an int. The status is written to
            // the player's own ticket (and to LoggedUser when that is the same player), to the
            // first matching opponent ticket, and to the meta entry. No InternalChanged event
            // follows.
            var data = (List<int>)sender;
            int gameId = data[0];
            int playerId = data[1];
            GameLocalStatuses novi = (GameLocalStatuses)data[2];
            if (Instance.LoggedUser != null && Instance.LoggedUser.PlayerId == playerId)
            {
                Dnevnik.Dij("GlobalCache.LocalStatus", $"push partija={gameId} novi={novi} | mojaTekuca={Instance.MyGame?.GameId} sadaImam={Instance.LoggedUser.LocalStatus}");
            }

            foreach (var g in Instance.SnimakPartija())
            {
                if (g.GameId == gameId)
                {
                    if (g.MyTiket != null && g.MyTiket.Igrac.PlayerId == playerId)
                    {
                        g.MyTiket.Igrac.LocalStatus = novi;
                        if (Instance.LoggedUser != null && Instance.LoggedUser.PlayerId == playerId)
                            Instance.LoggedUser.LocalStatus = novi;
                    }
                    foreach (var item in g.TiketiOdProtivnika)
                        if (item.Igrac.PlayerId == playerId) { item.Igrac.LocalStatus = novi; break; }
                    if (g.MetaDateListaProtivnika != null)
                    {
                        var meta = g.MetaDateListaProtivnika.Find(p => p.PlayerId == playerId);
                        if (meta != null) meta.LocalStatus = novi;
                    }
                    break;
                }
            }
        }

        internal void ProtivnikInOneGameAdded(object sender)
        {
            // Payload: game id, player id, seat order, and optionally the player's meta entry.
            var data = (object[])sender;
            int gameId = (int)data[0];
            int playerId = (int)data[1];
            int poRedu = (int)data[2];
            GameHasPlayer meta = data.Length > 3 ? data[3] as GameHasPlayer : null;
            foreach (var g in Instance.SnimakPartija())
            {
                if (g.GameId == gameId)
                {
                    // The logged user gets their own ticket; anyone else becomes an opponent,
                    // built from the meta entry when possible.
                    if (Instance.LoggedUser.PlayerId == playerId)
                        g.AddMyTiket(Instance.LoggedUser, poRedu);
                    else
                    {
                        var igrac = PlayerService.IzMete(meta) ?? PlayerService.GetPlayerSafe(playerId);
                        g.AddProtvnik(igrac, poRedu, Instance.LoggedUser.PlayerId);
                    }
                    // A meta entry is added only once per player. A new one starts as Waiting with
                    // the pushed seat order, which overwrites the seat order of a supplied entry.
                    if (g.MetaDateListaProtivnika != null
                        && !g.MetaDateListaProtivnika.Any(p => p.PlayerId == playerId))
                    {
                        var noviMeta = meta ?? new GameHasPlayer { PlayerId = playerId };
                        noviMeta.PoReduIgrac = poRedu;
                        noviMeta.LocalStatus = GameLocalStatuses.Waiting;
                        g.MetaDateListaProtivnika.Add(noviMeta);
                    }
                    break;
                }
            }
        }

        internal bool GameStatusChanged(object sender)
        {
            // Payload: game id, then new status. The method returns true whenever the game is
            // found, even if the status did not change.
            var data = (List<int>)sender;
            var gameId = data[0];
            var newStatus = (GameStatuses)data[1];
            foreach (var g in Instance.SnimakPartija())
            {
                if (g.GameId == gameId)
                {
                    g.Status = newStatus;
                    bool zaMene = Instance.LoggedUser != null && g.IgracJeUIgri(Instance.LoggedUser.PlayerId);
                    // A game that starts and includes the logged user becomes the played game only
                    // if none is set yet.
                    if (newStatus == GameStatuses.UToku && zaMene && Instance.MyGame == null)
                        Instance.MyGame = g;
                    // A finished, interrupted or deleted game stops being the played game.
                    if (newStatus == GameStatuses.Zavrseno || newStatus == GameStatuses.Prekinuta || newStatus == GameStatuses.Obisana)
                    {
                        if (Instance.MyGame != null && Instance.MyGame.GameId == gameId)
                            Instance.MyGame = null;
                    }
                    return true;
                }
            }
            return false;
        }

        public void SetMyGame(Game game)
        {
            if (game == null) { Instance.MyGame = null; return; }
            Instance.MyGame = game;
        }

        /// <summary>
        /// Runs on the UI thread so the clearing of the observable collections does not race with
        /// their bound views. Settings and queued player changes are kept.
        /// </summary>
        public void OcistiPoslijeOdjave()
        {
            UiSync.NaUiNiti(() =>
            {
                Instance.LoggedUser = null;
                Instance.MyGame = null;
                Instance.SpectatingGame = null;
                Instance.Players.Clear();
                Instance.Games.Clear();
                Instance.Favorites.Clear();
                Instance.FavoriteIds.Clear();
                Instance.MojiKlubovi.Clear();
                Instance.ClubTagovi.Clear();
            });
        }
    }
}
