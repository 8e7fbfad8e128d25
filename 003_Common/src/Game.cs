/*
 * Holds one game's settings, its players' Tiket objects and its status, and decides whose move it
 * is and whether a move may be played. Moves enter through AddOneMoveOdProtivnika,
 * PrimiPotezUMojTiket or RestoreMoves and are written into the matching Tiket column. Each final
 * move then passes through KonacanPotezUpisan, which drops that player's stored proposal,
 * remembers the move and rebuilds the Dirigovana announcement in IzvediDirigovanu. Temporal moves
 * are kept only in PrijedloziPoListicu and never change a Tiket. Turn logic compares PotezNo and
 * PoReduIgrac across tickets; in pair games seats up to 2 form team 0 and higher seats team 1, and
 * each team is read through the Tiket of seat 1 or 3. Status, seat and score changes raise
 * PropertyChanged so a bound view can refresh.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Common;

public class Game : INotifyPropertyChanged
{
    #region VrstaPoteza
    //
    static List<VrstaPoteza> vrstaPotezaList = null;
    /// <summary>
    /// Guards both the first build and the later renaming in SetVrstaPotezaList.
    /// </summary>
    private static readonly object vrstaPotezaLock = new();
    //
    [JsonIgnore]
    public static List<VrstaPoteza> VrstaPotezaList
    {
        get
        {
            // This null check runs outside the lock, but SetVrstaPotezaList checks again under the
            // lock, so two first readers still build the list only once.
            if (vrstaPotezaList == null)
                SetVrstaPotezaList();
            return vrstaPotezaList;
        }
    }
    public static void ResetVrstaPotezaList()
    {
        // Once the list exists, this only reloads each Name from Lokalizacija, so VrstaPoteza
        // objects already handed out keep their identity.
        SetVrstaPotezaList();
    }
    [JsonIgnore]
    public VrstaPoteza SelectedVrstaPoteza
    {
        // The list holds one entry per defined GameTypes value, so First finds a match for any
        // defined Typ.
        get { return VrstaPotezaList.First(p => p.Typ == Typ); }
        // Setting copies only the type; the selected entry is looked up again from Typ on every
        // read.
        set { Typ = value.Typ; }
    }

    public void SetTyp(GameTypes typ)
    {
        Typ = typ;
    }
    //
    #endregion VrstaPoteza

    #region OwnerOsobine
    //
    public int GameId { get; set; }
    public Player Owner { get; set; } = null;
    public int OwnerId { get; set; }

    /// <summary>
    /// IgraJeOtvorena reads this field directly, while assignments through Status raise
    /// PropertyChanged with "Status".
    /// </summary>
    GameStatuses status;
    public GameStatuses Status
    {
        get { return status; }
        set { status = value; NotifyPropertyChanged("Status"); }
    }
    public bool ProtivBota { get; set; } = false;
    //
    #endregion OwnerOsobine

    #region VremenaIgre
    //
    public DateTime CreateTime { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    //
    public int RokZavrsetkaSati { get; set; } = 0;
    #endregion VremenaIgre

    #region Kombinacije
    //
    public static int TimZaPoRedu(int poRedu) => poRedu > 2 ? 1 : 0;
    /// <summary>
    /// TiketZaPoRedu puts seats 1 and 2 in team 0 and higher seats in team 1; this returns the
    /// Sidro seat for a team. For example, seat 4 gives team 1 and Sidro seat 3, and seat 2 gives
    /// team 0 and Sidro seat 1.
    /// </summary>
    public static int SidroPoReduZaTim(int timIndeks) => timIndeks == 0 ? 1 : 3;

    [JsonIgnore]
    public bool JeKorespondentna => Typ == GameTypes.URazlicitimVremenima;

    [JsonIgnore]
    public Kombinacija SelectedKombinacijaKolona
    {
        // Looks up the combination named by SelektovanaKombinacija, and First throws if none
        // matches. The column checks read here become the columns of every Tiket created by
        // AddMyTiket and AddProtvnik.
        get { return KombinacijeKolona.MVVMKombinacije.First(k => k.Name == SelektovanaKombinacija); }
    }
    public KombinacijaName SelektovanaKombinacija { get; set; } = KombinacijaName.Kombinacija_1;

    public void SetSelektovanaKombinacija(KombinacijaName kombinacija)
    {
        SelektovanaKombinacija = kombinacija;
    }

    /// <summary>
    /// The first two combinations and the columns up to Maksimumi are always enabled. The rest need
    /// at least one of the three flags. Only the first combination's columns are touched.
    /// </summary>
    public void SetIsEnabledOfKombinacije(bool isPramion, bool isAdmin, bool isFriend)
    {
        // The flags are ORed, so any one of them enables everything. With none set, only names up
        // to Kombinacija_2 stay enabled, which relies on the enum's declaration order.
        foreach (var item in KombinacijeKolona.MVVMKombinacije)
            item.IsEnabled = item.Name <= KombinacijaName.Kombinacija_2 || isPramion || isFriend || isAdmin;

        // Columns compare by ColumnTyps declaration order, so every type declared after Maksimumi
        // is gated by the flags.
        foreach (var item in KombinacijeKolona.MVVMKombinacije[0].ListKolona)
            item.IsEnabled = item.columnTyps <= ColumnTyps.Maksimumi || isPramion || isFriend || isAdmin;
    }
    //
    #endregion Kombinacije

    #region ZajednickeOsobine
    //
    public GameTypes Typ { get; set; } = GameTypes.StandardniPotez;
    public VrstaRangiranosti Rangiranost { get; set; }

    /// <summary>
    /// Bounds opponent slots in AddProtvnik and defines IsReday; a value of 1 also makes JeSoloIgra
    /// true.
    /// </summary>
    public int PlayerCount { get; set; } = 2;
    public int BrojKockica { get; set; } = 5;
    public int VrijemePoPotezu { get; set; } = 60;

    /// <summary>
    /// Per-player seat and LocalStatus used by the Is... checks and all team lookups. The team
    /// methods call Find on it directly, so it must be set before pair logic runs.
    /// </summary>
    public List<GameHasPlayer> MetaDateListaProtivnika { get; set; }
    //
    #endregion ZajednickeOsobine

    #region LokalnaOsobine
    //
    public Tiket MyTiket { get; set; } = null;
    /// <summary>
    /// The status-only constructor leaves this null, while the other constructors start it empty.
    /// SmijeIgrati temporarily replaces this list and then restores it.
    /// </summary>
    public List<Tiket> TiketiOdProtivnika { get; set; }

    [JsonIgnore]
    public int MaxBrojPoteza => MyTiket.MaxBrojPoteza;

    [JsonIgnore]
    public string DisplayBrojPoteza
    {
        get
        {
            // Upper bound used before the server sends totals. For example, three checked columns
            // give 39, shown as "-/39".
            var maxPoteza = SelectedKombinacijaKolona.ListKolona.FindAll(k => k.IsChecked).Count * 13;

            // Server progress from PostaviNapredak takes priority while running; UkupnoPoteza 0
            // means no total has arrived yet. For example, 12 of 39 shows "12/39".
            if (Status == GameStatuses.UToku && UkupnoPoteza > 0)
                return $"{OdigranoPoteza}/{UkupnoPoteza}";

            if ((Status == GameStatuses.Waiting || Status == GameStatuses.UKreiranju))
                return maxPoteza > 0 ? "-/" + maxPoteza.ToString() : "-/-";

            // Otherwise the last opponent ticket formats the value, with the computed bound as the
            // fallback when there are no opponents.
            return TiketiOdProtivnika == null || TiketiOdProtivnika.Count == 0 ? (maxPoteza > 0 ? "-/" + maxPoteza.ToString() : "-/-") : TiketiOdProtivnika[^1].DisplayBrojPoteza;
        }
    }

    public bool IsPobijedio(int playerId)
    {
        // Any runs first, so Find never yields null before LocalStatus is read; an unknown
        // playerId gives false. The next three methods use the same pattern for the other
        // LocalStatus values.
        return MetaDateListaProtivnika.Any(m => m.PlayerId ==  playerId) && MetaDateListaProtivnika.Find(m => m.PlayerId ==  playerId).LocalStatus == GameLocalStatuses.Pobijedio;
    }

    public bool IsIzgubio(int playerId)
    {
        return MetaDateListaProtivnika.Any(m => m.PlayerId ==  playerId) && MetaDateListaProtivnika.Find(m => m.PlayerId ==  playerId).LocalStatus == GameLocalStatuses.Izgubio;
    }

    public bool IsNijeZavrsio(int playerId)
    {
        return MetaDateListaProtivnika.Any(m => m.PlayerId == playerId) && MetaDateListaProtivnika.Find(m => m.PlayerId == playerId).LocalStatus == GameLocalStatuses.NijeZavrsio;
    }

    public bool IsNapustio(int playerId)
    {
        return MetaDateListaProtivnika.Any(m => m.PlayerId == playerId) && MetaDateListaProtivnika.Find(m => m.PlayerId == playerId).LocalStatus == GameLocalStatuses.Napustio;
    }

    /// <summary>
    /// Collects the local player's id and every opponent's id, sorted ascending regardless of seat;
    /// TiketiOdProtivnika must not be null.
    /// </summary>
    public List<int> PlayersIdInGame()
    {
        List<int> id = [];
        if(MyTiket != null)
            id.Add(MyTiket.Igrac.PlayerId);
        foreach (var item in TiketiOdProtivnika)
            id.Add(item.Igrac.PlayerId);

        id = id.OrderBy(r => r).ToList();

        return id;
    }

    [JsonIgnore]
    public ObservableCollection<Tiket> IgraciUIgri
    {
        get
        {
            // A new collection is built on every read, and each read also rewrites the button
            // flags on the existing Tiket objects.
            ObservableCollection<Tiket> igraci = [];
            bool visibility = false;
            // Remove buttons are shown only when the local player owns the game and it is still
            // Waiting; the owner's own row never gets one.
            if (MyTiket != null && Owner.PlayerId == MyTiket.Igrac.PlayerId && Status == GameStatuses.Waiting) visibility = true;

            if (MyTiket != null) 
                igraci.Add(MyTiket);
            foreach (var item in TiketiOdProtivnika)
                igraci.Add(item);

            // Sorts by seat into a helper list and then refills the collection, because
            // ObservableCollection has no in-place sort.
            var helper = igraci.OrderBy(r => r.PoReduIgrac).ToList();

            igraci.Clear();
            foreach (var item in helper)
                igraci.Add(item);

            foreach (var item in igraci)
            {
                item.IsRemoveButtonVisible = item.Igrac.PlayerId == Owner.PlayerId ? false : visibility;
                // The seat button appears only on tickets created with IsLoggedOwner, never on
                // seat 1, and only while Waiting.
                item.IsPoReduButtonVisible = item.PoReduIgrac == 1 || !item.IsLoggedOwner || Status != GameStatuses.Waiting ? false : true;
            }
            return igraci;
        }
    }

    public bool IgraciSuSortirani()
    {
        // Seats must run exactly 1, 2, 3 and so on after sorting. Seats 1, 2, 4 fail at the third
        // ticket, a duplicate seat 2 also fails, and an empty game returns true.
        var IgracPoPoReduList = IgraciUIgri.ToList().OrderBy(t => t.PoReduIgrac).ToList();
        int poReduCounter = 1;
        bool poRedu = true;

        foreach (var item in IgracPoPoReduList)
        {
            if (item.PoReduIgrac != poReduCounter) 
            {  
                poRedu = false;
                break;
            }

            poReduCounter++;
        }

        return poRedu;
    }
    /// <summary>
    /// Counts MyTiket plus opponents, treating a null opponent list as zero.
    /// </summary>
    public int BrojIgracaUPartiji() => (MyTiket is null ? 0 : 1) + (TiketiOdProtivnika?.Count ?? 0);

    /// <summary>
    /// Uses equality with PlayerCount, so a game holding fewer tickets than PlayerCount is not
    /// ready.
    /// </summary>
    [JsonIgnore]
    public bool IsReday => BrojIgracaUPartiji() == PlayerCount;

    [JsonIgnore]
    public bool IgraJeOtvorena => status == GameStatuses.Waiting || status == GameStatuses.UToku;

    [JsonIgnore]
    public bool IgraJePocela
    {
        get
        {
            // The game counts as started once any ticket, local or opponent, has at least one
            // move; without MyTiket it never counts as started.
            bool start = false;
            if(MyTiket is null)
                return false;

            if (MyTiket.PotezNo > 0)
                return true;

            foreach (var item in TiketiOdProtivnika)
            {
                if(item.PotezNo > 0)
                {
                    start = true;
                    break;
                }
            }

            return start;
        }
    }

    [JsonIgnore]
    public bool IsEnd
    {
        get
        {
            // Opponents who left are skipped, and in pair games only Sidro tickets are checked,
            // because SidroPlayerIdZa returns a Sidro player's own id. Any unfinished ticket that
            // counts ends the check with false.
            foreach (var item in TiketiOdProtivnika)
            {
                if (item.Igrac.LocalStatus != GameLocalStatuses.Napustio)
                    if (!JeParovi || SidroPlayerIdZa(item.Igrac.PlayerId) == item.Igrac.PlayerId)
                        if (!item.IsEnd())
                            return false;
            }

            // When the local ticket belongs to a non-Sidro partner, its own state is not
            // consulted, because the team's Sidro ticket was already checked among the opponents
            // above.
            if (JeParovi && SidroPlayerIdZa(MyTiket.Igrac.PlayerId) != MyTiket.Igrac.PlayerId)
                return true;

            // A local player who left does not hold back the end.
            if (MyTiket.Igrac.LocalStatus != GameLocalStatuses.Napustio && !MyTiket.IsEnd())
                return false;
            
            return true;
        }
    }

    [JsonIgnore]
    public string NickUListi
    {
        get
        {
            // Builds text such as "2/4 (Owner, Other)": the count over PlayerCount, then the
            // owner's nick and the other players in seat order. Without an Owner, only the count
            // is returned.
            var broj = BrojIgracaUPartiji().ToString() + "/" + PlayerCount.ToString();
            if (Owner == null) return (broj);
            string nicks = Owner.NickName;
            foreach (var item in IgraciUIgri)
            {
                if (item.Igrac.PlayerId != Owner.PlayerId)
                    nicks += ", " + item.Igrac.NickName;
            }
            return broj + " (" + nicks + ")";
        }
    }

    [JsonIgnore]
    public string BrojKolona
    {
        get
        { 
            string kolona = string.Empty;

            var brojKolona = SelectedKombinacijaKolona.ListKolona.FindAll(k => k.IsChecked).Count;

            // Chooses the word form by count: 1 and 5 or more use "kolona", while 0 and 2 to 4 use
            // "kolone". For example, 3 gives "3 kolone".
            if (brojKolona == 1 || brojKolona > 4)
                kolona = "kolona";
            else 
                kolona = "kolone";

            return brojKolona + " " + kolona;
        }
    }

    [JsonIgnore]
    public string StatusToolTip
    {
        get
        {
            var tooltip = string.Empty;
            switch (Status)
            {
                case GameStatuses.Waiting:
                    tooltip = "Ceka se pocetak igre";
                    break;
                case GameStatuses.UToku:
                    tooltip = "Igra je u toku";
                    break;
                case GameStatuses.Zavrseno:
                    tooltip = "Igra je zavrsena";
                    break;
                case GameStatuses.Prekinuta:
                    tooltip = "Igra je prekinuta";
                    break;
            }
            return tooltip;
        }
    }

    [JsonIgnore]
    public string ColumnsString
    {
        get
        {
            string columns = string.Empty;
            var helper = SelectedKombinacijaKolona.ListKolona.FindAll(k => k.IsChecked);
            foreach (var item in helper)
            {
                // Each checked column adds its name and ", ", and the last separator is cut by
                // [..^2]. For example, two columns give "A, B".
                columns += $"{item.columnTyps}, ";
            }
            // The cut runs only when something was added, so with no checked columns the result is
            // an empty string rather than a range error.
            if (!string.IsNullOrWhiteSpace(columns))
                columns = columns[..^2];
            return columns;
        }
    }

    [JsonIgnore]
    public string BrojKolonaToolTip
    {
        get
        {
            string columns = string.Empty;
            var list = SelectedKombinacijaKolona.ListKolona.FindAll(k => k.IsChecked);
            foreach (var item in list)
            {
                columns += $"{item.columnTyps}{Environment.NewLine}";
            }
            // Trims one trailing newline by its platform length, so the last column has no line
            // break after it.
            if (!string.IsNullOrWhiteSpace(columns))
                columns = columns[..^Environment.NewLine.Length];
            return columns;
        }
    }

    /// <summary>
    /// Both pair variants of Rangiranost switch IsEnd, NaPotezuPlayerId and DozvoljenJeSledeciPotez
    /// to the team rules.
    /// </summary>
    [JsonIgnore]
    public bool JeParovi => Rangiranost == VrstaRangiranosti.ParoviRangirana || Rangiranost == VrstaRangiranosti.ParoviSlobodna;

    public int SidroPlayerIdZa(int playerId)
    {
        // Returns 0 when either the player or the Sidro seat is missing from
        // MetaDateListaProtivnika. For example, a player at seat 2 is in team 0 and gets the id of
        // seat 1, and the seat 1 player gets his own id.
        var playerEntry = MetaDateListaProtivnika.Find(p => p.PlayerId == playerId);
        if (playerEntry == null)
            return 0;

        int tim = TimZaPoRedu(playerEntry.PoReduIgrac);
        int sidroPoRedu = SidroPoReduZaTim(tim);

        var sidro = MetaDateListaProtivnika.Find(p => p.PoReduIgrac == sidroPoRedu);
        return sidro?.PlayerId ?? 0;
    }

    public int PartnerPlayerIdZa(int playerId)
    {
        var playerEntry = MetaDateListaProtivnika.Find(p => p.PlayerId == playerId);
        if (playerEntry == null)
            return 0;

        int tim = TimZaPoRedu(playerEntry.PoReduIgrac);
        // The partner is the first other entry in the same team. With seats 1 to 4 filled, seat 3
        // gets seat 4's player, and 0 is returned if no teammate is listed.
        var partner = MetaDateListaProtivnika.Find(p => p.PlayerId != playerId && TimZaPoRedu(p.PoReduIgrac) == tim);
        return partner?.PlayerId ?? 0;
    }

    public bool IgracJeUIgri(int id)
    {
        if (MyTiket != null && MyTiket.Igrac.PlayerId == id)
            return true;

        foreach (var item in TiketiOdProtivnika)
        {
            if (item.Igrac.PlayerId == id)
                return true;
        }
        return false;
    }
    //
    #endregion LokalnaOsobine

    #region EventHandler
    //
    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string property)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(property));
    }
    //
    #endregion EventHandler

    public Game(int id, int ownerId, GameStatuses status)
    {
        // Unlike the other constructors, this one leaves TiketiOdProtivnika null and CreateTime at
        // its default.
        this.GameId = id;
        this.Status = status;
        this.OwnerId = ownerId;
    }

    public Game(int id, GameTypes typ, int playerCount, int ownerId)
    {
        this.GameId = id;
        this.Typ = typ;
        TiketiOdProtivnika = new List<Tiket>();
        this.PlayerCount = playerCount;
        this.CreateTime = DateTime.Now;
        // Games created this way start in Waiting, ready for players to join.
        Status = GameStatuses.Waiting;
        this.OwnerId = ownerId;
    }

    public Game()
    {
        TiketiOdProtivnika = new List<Tiket>();
        this.CreateTime = DateTime.Now;
        // A game built without arguments starts in UKreiranju, which DisplayBrojPoteza treats like
        // Waiting.
        Status = GameStatuses.UKreiranju;
    }

    public bool AddMyTiket(Player loggedPlayer, int poRedu)
    {
        // Only the first call creates a ticket; later calls return false until NapustiIgru clears
        // it. Owner must be set, and the ticket takes the currently checked columns, so column
        // choice must be final first.
        if (MyTiket == null)
        {
            bool isLoggedOwner = loggedPlayer.PlayerId == Owner.PlayerId;
            MyTiket = new Tiket(loggedPlayer, SelectedKombinacijaKolona.ListKolona.Where(s => s.IsChecked).Select(s => s.columnTyps).ToList(), poRedu, isLoggedOwner);
            NotifyPropertyChanged("IgraciUIgri");
            NotifyPropertyChanged("NickUListi");
            return true;
        }
        return false;
    }

    public bool AddProtvnik(Player protivnik, int poRedu, int loggedPlayerId)
    {
        // Opponent capacity is PlayerCount minus the local seat if taken; for example, PlayerCount
        // 4 with MyTiket allows 3 opponents. A player who is already present is rejected.
        var countProtivnika = PlayerCount - (MyTiket != null ? 1 : 0);
        if (TiketiOdProtivnika.Count < countProtivnika && !TiketiOdProtivnika.Any(t => t.Igrac.PlayerId == protivnik.PlayerId))
        {
            // Records whether the local player, not the added opponent, owns the game.
            bool isLoggedOwner = loggedPlayerId == Owner.PlayerId;
            TiketiOdProtivnika.Add(new Tiket(protivnik, SelectedKombinacijaKolona.ListKolona.Where(s => s.IsChecked).Select(s => s.columnTyps).ToList(), poRedu, isLoggedOwner));
            NotifyPropertyChanged("NickUListi");
            NotifyPropertyChanged("DisplayBrojPoteza");

            return true;
        }
        return false;
    }

    public bool RefreshPoRedu(int playerId, int noviPoRedu)
    {
        // Returns true only when a seat actually changed; an unknown player or an unchanged seat
        // gives false.
        bool wasChanged = false;
        if (MyTiket != null && (MyTiket.Igrac.PlayerId == playerId))
        {
            if (MyTiket.PoReduIgrac != noviPoRedu)
            {
                MyTiket.PoReduIgrac = noviPoRedu;
                wasChanged = true;
            }
            return wasChanged;
        }

        foreach (var tiketProtivnik in TiketiOdProtivnika)
        {
            if (tiketProtivnik.Igrac.PlayerId == playerId)
            {
                if (tiketProtivnik.PoReduIgrac != noviPoRedu)
                {
                    tiketProtivnik.PoReduIgrac = noviPoRedu;
                    wasChanged = true;
                }
                break;
            }
        }
        return wasChanged;
    }

    public bool RemovePritvnik(int protivnikId)
    {
        // Removing during foreach works here only because the method returns immediately, before
        // the enumerator advances.
        foreach (var item in TiketiOdProtivnika)
        {
            if (item.Igrac.PlayerId == protivnikId)
            {
                TiketiOdProtivnika.Remove(item);
                NotifyPropertyChanged("NickUListi");
                return true;
            }
        }
        return false;
    }

    public bool NapustiIgru()
    {
        // Clears only the local ticket; opponent tickets stay in place.
        if(MyTiket != null)
        {
            MyTiket = null;
            NotifyPropertyChanged("IgraciUIgri");
            return true;
        }
        return false;
    }

    // Vraća true akko je pokušaj upisivanja prošao.
    // ovde se očekuje da je samo jedan potez u sebi (upoređuje se move.PotezNo)
    //ovde se dodaje samo potez tuđeg igraca
    public bool AddOneMoveOdProtivnika(Move move)
    {
        // Moves for another game are rejected before any ticket is touched.
        if(move.GameId != GameId)
            return false;

        int counter = 0;
        bool success = false;
        foreach (var item in TiketiOdProtivnika)
        {
            if (move.PlayerId == item.Igrac.PlayerId)
            {
                // Moves must arrive in order: a ticket at PotezNo 5 accepts only MoveNo 6, and any
                // other number returns false with nothing changed.
                if ((item.PotezNo + 1) != move.MoveNo)
                    return false;
                foreach (var column in item.columns)
                {
                    if (move.ColumnTyp == column.Typ)
                    {
                        // On a successful write, PotezNo advances and KonacanPotezUpisan clears
                        // the player's proposal and rebuilds the Dirigovana announcement. A
                        // refused write returns false at once, skipping IzracunajSume.
                        if(column.PokusajUpisVrijednosti(move.RowTyp, move.Value, true, true))
                        {
                            item.PotezNo = move.MoveNo;
                            KonacanPotezUpisan(move);
                            success = true;
                        }
                        else
                            return false;
                        success = true;
                        break;
                    }
                }

                // Sums are recalculated even when no column has the move's ColumnTyp, in which
                // case success stays false.
                item.IzracunajSume();
                break;
            }

            if (counter == TiketiOdProtivnika.Count - 1) 
                NotifyPropertyChanged("DisplayBrojPoteza");
            counter++;
        }
        return success;
    }

    public bool PrimiPotezUMojTiket(Tiket tiket, Move move)
    {
        // Null arguments, or a MoveNo other than PotezNo + 1, give false; a ticket without a
        // column of the move's type also gives false.
        if (tiket == null || move == null || tiket.PotezNo + 1 != move.MoveNo)
            return false;

        foreach (var column in tiket.columns)
        {
            if (move.ColumnTyp == column.Typ)
            {
                if (!column.PokusajUpisVrijednosti(move.RowTyp, move.Value, true, true))
                    return false;

                tiket.PotezNo = move.MoveNo;
                tiket.IzracunajSume();
                KonacanPotezUpisan(move);
                return true;
            }
        }

        return false;
    }

    public void AddMovesOdProtivnika(List<Move> moves)
    {
        // Each move is applied on its own and its result is ignored, so a rejected move does not
        // stop later ones. Later moves still need the next MoveNo of their ticket.
        foreach (var item in moves)
        {
            AddOneMoveOdProtivnika(item);
        }
    }

    [JsonIgnore]
    public List<Move> NeprimijenjeniPotezi { get; } = new List<Move>();

    /// <summary>
    /// Keyed by PlayerId, with at most one pending proposal per player, where a newer proposal
    /// replaces the older. Final moves remove the entry again.
    /// </summary>
    public Dictionary<int, Move> PrijedloziPoListicu { get; set; } = new Dictionary<int, Move>();

    /// <summary>
    /// Latest final move seen; IzvediDirigovanu takes the announced row from it.
    /// </summary>
    private Move posljednjiKonacanPotez;

    public Move Prijedlog(int sidroPlayerId)
    {
        return PrijedloziPoListicu.TryGetValue(sidroPlayerId, out var move) ? move : null;
    }

    // Čuva privremeni potez (prijedlog),
    // ali NIKAD ga ne upisuje u tiket i ne menja PotezNo
    public bool PrimiPrijedlog(Move move)
    {
        // Only temporal moves of this game are stored; final moves must go through the Tiket write
        // paths.
        if (move == null || move.GameId != GameId || !move.IsTemporal)
            return false;

        PrijedloziPoListicu[move.PlayerId] = move;
        return true;
    }

    // POTEZ PO POTEZ
    // iteriram kroz potezi i primjenjujem svaki na tiket u igri koji mu pripada.
    public void RestoreMoves(int playerId, List<Move> moves)
    {
        // playerId must belong to MyTiket or an opponent ticket, and MyTiket must be set, because
        // GetTiket reads it and the loop uses the result.
        Tiket tiket = GetTiket(playerId);

        foreach (var move in moves)
        {
            // Moves from other games or other players are skipped without notice.
            if (move.GameId != GameId || move.PlayerId != tiket.Igrac.PlayerId)
                continue;

            // A temporal move only replaces the stored proposal; a later final move from the same
            // player removes it.
            if (move.IsTemporal)
            {
                // Čuva se prijedlog. Ovde se ne menja tiket.
                PrijedloziPoListicu[tiket.Igrac.PlayerId] = move;
                continue;
            }

            PrijedloziPoListicu.Remove(tiket.Igrac.PlayerId);

            foreach (var column in tiket.columns)
            {
                if (move.ColumnTyp == column.Typ)
                {
                    bool pokusaj = column.PokusajUpisVrijednosti(move.RowTyp, move.Value, true, true);

                    // A move is listed as unapplied if the write fails or it is not the next
                    // MoveNo. For example, at PotezNo 3 a MoveNo 5 is written but still listed,
                    // and PotezNo jumps to 5.
                    if (!pokusaj || tiket.PotezNo + 1 != move.MoveNo)
                        NeprimijenjeniPotezi.Add(move);

                    if (!pokusaj)
                        break;

                    if (move.MoveNo <= tiket.PotezNo)
                        break;
                    tiket.PotezNo = move.MoveNo;

                    break;
                }
            }

            // Every final move of this player is remembered and the sums are updated, even when no
            // column matched.
            ZapamtiKonacanPotez(move);
            tiket.IzracunajSume();
        }

        // The Dirigovana announcement is rebuilt once after all moves, from the latest remembered
        // final move.
        IzvediDirigovanu();
    }
    //
    // ishod primjene DIRIGOVANE NAJAVE na tiket
    public enum IshodDirigovane { Nema, Postavljena, PoljeVecPopunjeno }

    /// <summary>
    /// Result of the latest IzvediDirigovanu run, reset to Nema at the start of each run.
    /// </summary>
    [JsonIgnore]
    public IshodDirigovane IshodPosljednjeDirigovane { get; private set; } = IshodDirigovane.Nema;

    public IshodDirigovane KonacanPotezUpisan(Move potez)
    {
        // Removing by the mover's PlayerId lets a final move replace that player's pending
        // proposal.
        if (potez != null)
            PrijedloziPoListicu.Remove(potez.PlayerId);
        ZapamtiKonacanPotez(potez);

        return IzvediDirigovanu();
    }

    private void ZapamtiKonacanPotez(Move potez)
    {
        if (potez == null) return;
        // Keeps the move with the highest moveId, but a moveId of 0 always replaces the stored
        // move. For example, with 40 stored, an incoming 38 is ignored and an incoming 0 is taken.
        if (posljednjiKonacanPotez == null || potez.moveId == 0 || potez.moveId > posljednjiKonacanPotez.moveId)
            posljednjiKonacanPotez = potez;
    }

    public IshodDirigovane IzvediDirigovanu()
    {
        // Every active Dirigovana column on every ticket is switched off first, so after the run
        // at most one announcement is set.
        foreach (var tiket in SviTiketi())
            foreach (var c in tiket.columns)
                if (c.Typ == ColumnTyps.Dirigovana && c.IsDirigovanaAktivna)
                    c.PodesiNajavu_Dirigovanu(false, c.RowNajava);

        IshodPosljednjeDirigovane = IshodDirigovane.Nema;
        // Only a final move in the Najava column creates an announcement; any other latest move
        // leaves all of them cleared.
        if (posljednjiKonacanPotez == null || posljednjiKonacanPotez.ColumnTyp != ColumnTyps.Najava)
            return IshodPosljednjeDirigovane;

        // The announcement goes to the ticket of the player on turn, or to that player's Sidro
        // ticket in pair games, and to MyTiket in solo play.
        var mojTiket = TiketZaDirigovanu();
        var col = mojTiket?.columns.FirstOrDefault(c => c.Typ == ColumnTyps.Dirigovana);
        if (col == null)
            return IshodPosljednjeDirigovane;

        var red = posljednjiKonacanPotez.RowTyp;
        // If the announced row is already filled in the Dirigovana column, nothing is set and
        // PoljeVecPopunjeno is returned.
        if (!col.JePrazno(red))
        {
            IshodPosljednjeDirigovane = IshodDirigovane.PoljeVecPopunjeno;
            return IshodPosljednjeDirigovane;
        }

        col.PodesiNajavu_Dirigovanu(true, red);
        IshodPosljednjeDirigovane = IshodDirigovane.Postavljena;
        return IshodPosljednjeDirigovane;
    }

    private Tiket TiketZaDirigovanu()
    {
        if (JeSoloIgra) return MyTiket;

        int naPotezu = NaPotezuPlayerId();
        if (naPotezu == 0) return null;

        return NadjiTiket(JeParovi ? SidroPlayerIdZa(naPotezu) : naPotezu);
    }

    /// <summary>
    /// Yields MyTiket first and then opponents, skipping nulls and tolerating a null opponent list.
    /// </summary>
    private IEnumerable<Tiket> SviTiketi()
    {
        if (MyTiket != null) yield return MyTiket;
        if (TiketiOdProtivnika == null) yield break;
        foreach (var t in TiketiOdProtivnika)
            if (t != null) yield return t;
    }

    /// <summary>
    /// When true, JeSoloIgra is true, NaPotezuPlayerId returns 0 outside pair games, and
    /// DozvoljenJeSledeciPotez skips the turn-order checks.
    /// </summary>
    [JsonIgnore]
    public bool SoloNastavak { get; set; } = false;

    public int OdigranoPoteza { get; set; } = 0;
    public int Verzija { get; set; } = 0;

    public int UkupnoPoteza { get; set; } = 0;

    /// <summary>
    /// Postavlja napredak koji šalje server (pogađa sve klijente u partiji).
    /// </summary>
    public void PostaviNapredak(int odigrano, int ukupno)
    {
        OdigranoPoteza = odigrano;
        // A total of 0 or less keeps the previous UkupnoPoteza, so an update without a total does
        // not bring back the computed bound.
        if (ukupno > 0) UkupnoPoteza = ukupno;
        NotifyPropertyChanged(nameof(DisplayBrojPoteza));

    }

    [JsonIgnore]
    public bool JeSoloIgra => Typ == GameTypes.SoloIgranje || PlayerCount == 1 || SoloNastavak;

    public void PotezZavrsen(Tiket tiket, Column col, RowTyps row)
    {
        if (tiket == null || col == null) return;

        // The ticket records the move first. The Move built here carries only game, player, column
        // and row, which is what the Dirigovana step reads.
        tiket.PotezZavrsen(col, row);
        KonacanPotezUpisan(new Move
        {
            GameId = GameId,
            PlayerId = tiket.Igrac != null ? tiket.Igrac.PlayerId : 0,
            ColumnTyp = col.Typ,
            RowTyp = row
        });
    }

    // ---------- stanje izvođenja ----------

    private Tiket NadjiTiket(int playerId)
    {
        // Returns null when no ticket has the id; callers treat that as nobody on turn.
        if (MyTiket != null && MyTiket.Igrac.PlayerId == playerId) return MyTiket;
        return TiketiOdProtivnika.FirstOrDefault(t => t.Igrac.PlayerId == playerId);
    }

    // Koji igrač je na potezu: u parovima Tim A pa Tim B; inače onaj sa manje upisanih poteza.
    // Vraća 0 ako nema ko.
    public int NaPotezuPlayerId()
    {
        // Nobody is on turn unless the game is running, its type is not SoloIgranje, and the local
        // ticket exists.
        if (Status != GameStatuses.UToku || Typ == GameTypes.SoloIgranje || MyTiket == null) return 0;

        if (JeParovi) return NaPotezuPlayerIdTim();
        if (SoloNastavak) return 0;

        // Picks the active ticket with the fewest moves and breaks ties by the lower seat. For
        // example, seat 1 at 4 and seat 2 at 3 gives seat 2, while both at 3 gives seat 1.
        Tiket naPotezu = MyTiket.Igrac.LocalStatus == GameLocalStatuses.Napustio ? null : MyTiket;
        foreach (var t in TiketiOdProtivnika)
            if (t.Igrac.LocalStatus != GameLocalStatuses.Napustio
                && (naPotezu == null || t.PotezNo < naPotezu.PotezNo || (t.PotezNo == naPotezu.PotezNo && t.PoReduIgrac < naPotezu.PoReduIgrac)))
                naPotezu = t;
        return naPotezu?.Igrac.PlayerId ?? 0;
    }

    private int NaPotezuPlayerIdTim()
    {
        // The two teams are read through the local team's Sidro ticket and the Sidro ticket of the
        // first metadata entry in the other team; if either is missing, the result is 0.
        Tiket timA = NadjiTiket(SidroPlayerIdZa(MyTiket.Igrac.PlayerId));
        if (timA == null) return 0;
        if (SoloNastavak) return NaPotezuUTimu(timA);

        var drugi = MetaDateListaProtivnika.FirstOrDefault(p => TimZaPoRedu(p.PoReduIgrac) != TimZaPoRedu(timA.PoReduIgrac));
        Tiket timB = drugi != null ? NadjiTiket(SidroPlayerIdZa(drugi.PlayerId)) : null;
        if (timB == null) return 0;

        // Team 0 moves first in each round: equal PotezNo puts team 0 on turn, otherwise the other
        // team is on turn. For example, team 0 at 5 and team 1 at 4 gives team 1.
        Tiket naPotezu = TimZaPoRedu(timA.PoReduIgrac) == 0 ? timA : timB;
        Tiket drugi2 = ReferenceEquals(naPotezu, timA) ? timB : timA;
        return NaPotezuUTimu(naPotezu.PotezNo == drugi2.PotezNo ? naPotezu : drugi2);
    }

    private int NaPotezuUTimu(Tiket timNaPotezu)
    {
        // Within a team, the Sidro player is on turn until a proposal exists under his id, and
        // then the partner is. The Sidro player stays on turn when no partner is listed, and a
        // Sidro player who left stops the team.
        if (timNaPotezu.Igrac.LocalStatus == GameLocalStatuses.Napustio) return 0;
        if (Prijedlog(timNaPotezu.Igrac.PlayerId) == null) return timNaPotezu.Igrac.PlayerId;

        return MetaDateListaProtivnika.FirstOrDefault(p => p.PlayerId != timNaPotezu.Igrac.PlayerId
            && TimZaPoRedu(p.PoReduIgrac) == TimZaPoRedu(timNaPotezu.PoReduIgrac))?.PlayerId
            ?? timNaPotezu.Igrac.PlayerId;
    }

    // Dozvoljen sledeći potez po pravilima tipa igre + jesam li na potezu.
    private bool DozvoljenJeSledeciPotezTim()
    {
        if (MyTiket == null) return false;
        int mojiPlayerId = MyTiket.Igrac.PlayerId;

        int sidroMe = SidroPlayerIdZa(mojiPlayerId);
        Tiket mojeTimskoTiket = NadjiTiket(sidroMe);
        if (mojeTimskoTiket == null) return false;

        if (SoloNastavak)
        {
            // Even when the team plays alone, its Sidro ticket is bounded by MaxBrojPoteza and
            // stops if that player left.
            if (mojeTimskoTiket.PotezNo >= MaxBrojPoteza || mojeTimskoTiket.Igrac.LocalStatus == GameLocalStatuses.Napustio)
                return false;
            // The Sidro player may act only while no proposal is stored, and the partner only once
            // a proposal exists.
            return Prijedlog(sidroMe) == null && mojiPlayerId == sidroMe || Prijedlog(sidroMe) != null && mojiPlayerId != sidroMe;
        }

        // Compares against the opposing team's anchor ticket.
        var protivnik = MetaDateListaProtivnika.FirstOrDefault(p => TimZaPoRedu(p.PoReduIgrac) != TimZaPoRedu(mojeTimskoTiket.PoReduIgrac));
        if (protivnik == null) return false;

        int protivnikPlayerId = protivnik.PlayerId;
        int sidroProtivnika = SidroPlayerIdZa(protivnikPlayerId);
        Tiket protivnickoTimskoTiket = NadjiTiket(sidroProtivnika);
        if (protivnickoTimskoTiket == null) return false;

        // MaxBrojPoteza is read from MyTiket, which inside SmijeIgrati is the candidate.
        if (mojeTimskoTiket.PotezNo >= MaxBrojPoteza)
            return false;

        if (mojeTimskoTiket.Igrac.LocalStatus == GameLocalStatuses.Napustio || protivnickoTimskoTiket.Igrac.LocalStatus == GameLocalStatuses.Napustio)
            return false;

        // Team 0 may move only when both tickets have equal PotezNo, and team 1 only when it is
        // exactly one behind. For example, team 0 at 6 and team 1 at 5 lets team 1 move and blocks
        // team 0.
        bool isMyTimFirst = TimZaPoRedu(mojeTimskoTiket.PoReduIgrac) == 0;
        if (isMyTimFirst && mojeTimskoTiket.PotezNo != protivnickoTimskoTiket.PotezNo)
            return false;
        if (!isMyTimFirst && mojeTimskoTiket.PotezNo + 1 != protivnickoTimskoTiket.PotezNo)
            return false;

        bool imaPrijedlog = Prijedlog(sidroMe) != null;
        bool jeSidro = mojiPlayerId == sidroMe;

        // Same alternation as above: without a proposal only the Sidro player may act, and with
        // one only the partner may.
        return imaPrijedlog && !jeSidro || !imaPrijedlog && jeSidro;
    }

    // Provjerava da li bi kandidat smio igrati sad.
    // Ne ostavlja nikakav trag u stanju igre, pa ga nesmetano zovem za svakog od igrača.
    public bool SmijeIgrati(Tiket kandidat)
    {
        // Temporarily treats the candidate as MyTiket and all other tickets as opponents, so
        // DozvoljenJeSledeciPotez judges the candidate. Both fields are restored before returning,
        // and no events are raised because both are auto-properties.
        if (kandidat == null) return false;

        Tiket sacuvaniMojTiket = MyTiket;
        List<Tiket> neprijatelji = TiketiOdProtivnika;

        // rezervna svi igraci iz ovog
        List<Tiket> svi = new List<Tiket> { sacuvaniMojTiket };

        svi.AddRange(neprijatelji);

        MyTiket = kandidat;
        // The candidate is excluded by reference, and a null original MyTiket is dropped.
        TiketiOdProtivnika = svi.Where(t => !ReferenceEquals(t, kandidat) && t != null).ToList();

        bool dozvoljen = DozvoljenJeSledeciPotez();

        MyTiket = sacuvaniMojTiket;
        TiketiOdProtivnika = neprijatelji;

        return dozvoljen;
    }

    // PlayerId-evi svih koji smiju igrati, ko su u igri i nisu otišli
    public List<int> SviNaPotezu()
    {
        var rez = new List<int>();
        // Only running games are checked; candidates are tried in seat order and only with
        // LocalStatus Igra, so the ids come back ordered by seat.
        if (Status != GameStatuses.UToku) return rez;

        foreach (var tiketKandidat in SviTiketi().OrderBy(t => t.PoReduIgrac))
        {
            if (tiketKandidat.Igrac == null || tiketKandidat.Igrac.LocalStatus != GameLocalStatuses.Igra)
                continue;
            if (SmijeIgrati(tiketKandidat))
                rez.Add(tiketKandidat.Igrac.PlayerId);
        }

        return rez;
    }

    // Stanje Stola za mog igrača player
    public StanjeStola Stanje { get; set; }

    // Tiket po playerId-u (bilo moj bilo protivnikov)
    public Tiket TiketIgraca(int playerId)
    {
        // Unlike NadjiTiket, this checks Igrac and the opponent list for null and returns null
        // instead of dereferencing them.
        if (MyTiket != null && MyTiket.Igrac != null && MyTiket.Igrac.PlayerId == playerId)
            return MyTiket;
        return TiketiOdProtivnika?.Find(t => t?.Igrac != null && t.Igrac.PlayerId == playerId);
    }

    public bool DozvoljenJeSledeciPotez()
    {
        // Pair games use the team rules; every other check below reads MyTiket, which must be set.
        if (JeParovi) return DozvoljenJeSledeciPotezTim();

        if (MyTiket.Igrac.LocalStatus == GameLocalStatuses.Napustio || MyTiket.PotezNo >= MaxBrojPoteza)
            return false;

        if (SoloNastavak)
            return true;

        bool result = true;
        switch (Typ)
        {
            // SvakoZaSebe, URazlicitimVremenima and SoloIgranje impose no order beyond the checks
            // above.
            case GameTypes.SvakoZaSebe:
                result = true;
                break;
            case GameTypes.IstovremenoPotez:
                // A player is blocked while ahead of any active opponent, which keeps all players
                // within one move of each other. For example, at PotezNo 3 against opponents at 3
                // and 2, the move waits.
                foreach (var item in TiketiOdProtivnika)
                {
                    if (item.Igrac.LocalStatus != GameLocalStatuses.Napustio && MyTiket.PotezNo > item.PotezNo)
                    {
                        result = false;
                        break;
                    }
                }
                break;
            case GameTypes.URazlicitimVremenima:
                result = true;
                break;
            case GameTypes.SoloIgranje:
                result = true;
                break;
            case GameTypes.StandardniPotez:

                // A ticket may move when every earlier seat has more moves and no later seat has
                // fewer. For example, with seats 1, 2, 3 at 5, 5, 4, only seat 3 may move.
                foreach (var item in TiketiOdProtivnika)
                {
                    if (item.Igrac.LocalStatus != GameLocalStatuses.Napustio)
                    {
                        if (MyTiket.PoReduIgrac < item.PoReduIgrac && MyTiket.PotezNo > item.PotezNo)
                        {
                            result = false;
                            break;
                        }
                        if (MyTiket.PoReduIgrac > item.PoReduIgrac && MyTiket.PotezNo >= item.PotezNo)
                        {
                            result = false;
                            break;
                        }
                    }
                }
                break;
            default:
                break;
        }

        return result;
    }
    public bool IgraJePrekinuta()
    {
        // True for a local player who does not own the game and has no opponents left; MyTiket
        // must be set.
        return TiketiOdProtivnika.Count == 0 && !MyTiket.IsLoggedOwner;
    }

    // ---------- pomoćne metode ----------

    private Tiket GetTiket(int playerId)
    {
        Tiket tiket = null;
        // Reads MyTiket without a null check and returns null when no ticket has the id.
        if (MyTiket.Igrac.PlayerId == playerId)
        {
            tiket = MyTiket;
        }
        else
        {
            foreach (var item in TiketiOdProtivnika)
            {
                if (item.Igrac.PlayerId == playerId)
                {
                    tiket = item;
                    break;
                }
            }
        }
        return tiket;
    }

    private static void SetVrstaPotezaList()
    {
        // Under the lock, the list is either built once or, if it already exists, only renamed in
        // place.
        lock (vrstaPotezaLock)
        {
                if (vrstaPotezaList == null)
                {
                    var nextList = new List<VrstaPoteza>();
                    foreach (GameTypes typ in (GameTypes[])Enum.GetValues(typeof(GameTypes)))
                    {
                        VrstaPoteza item = new();
                        item.Typ = typ;
                        // Each name comes from a Lokalizacija key made of "VrstaPoteza" and the
                        // enum member name.
                        item.Name = Lokalizacija.GetString("VrstaPoteza" + typ.ToString());
                        nextList.Add(item);
                    }
                    // The field is assigned only after every item has been added.
                    vrstaPotezaList = nextList;
                    return;
                }

                foreach (var item in vrstaPotezaList)
                {
                    item.Name = Lokalizacija.GetString("VrstaPoteza" + item.Typ.ToString());
                }
        }
    }
}
