/*
 * A WPF user control that draws the board for the local player's game or a spectated one, rolls
 * the dice with a spin animation, and sends chosen moves through Businnes.Facade. Clicking a field
 * starts a pending move that can be undone until a countdown ends. CommitPendingMove then updates
 * the sheet and queues the send behind the slanjeReda semaphore, so sends go out one at a time.
 * Server callbacks (DiceRolled, MoveIsPlayed, table-state and deadline changes) run on the
 * dispatcher and mostly end in SetForNextMove. That method enables the roll button and refreshes
 * turn labels, hints and team proposals. Spectator mode reuses the same board without click
 * handlers and can replay recorded moves on a timer, while PresinhronizujPartiju waits for queued
 * sends, pulls a snapshot and redraws when local state falls behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using AppRes;
using Businnes;
using Common;
using Common.Skinovi;
using YambDesktop.Controls;
using YambDesktop.Converters;
using SkinRender;
using Color = System.Windows.Media.Color;

namespace YambDesktop
{
    public partial class panelGame : UserControl
    {
        /// <summary>
        /// Dice state behind the dice controls, since the control is its own DataContext. It holds
        /// the local player's live roll, the spectated player's roll, random faces while a spin
        /// runs, or a recorded roll during replay.
        /// </summary>
        public Kockice ObjKockice { get; set; } = new Kockice();
        public MainWindow mainWindow;
        /// <summary>
        /// Id of the game whose board is currently drawn, or 0 when none is drawn; isGameShow reads
        /// and writes it.
        /// </summary>
        private int nacrtanaPartijaId;

        /// <summary>
        /// True only while the drawn board belongs to CurrentGame. Setting true stores
        /// CurrentGame's id, so a later switch to another game (for example entering spectator
        /// mode) reads as false without an explicit reset. Setting false, or setting with no
        /// current game, stores 0.
        /// </summary>
        public bool isGameShow
        {
            get { return nacrtanaPartijaId != 0 && CurrentGame != null && CurrentGame.GameId == nacrtanaPartijaId; }
            set { nacrtanaPartijaId = (value && CurrentGame != null) ? CurrentGame.GameId : 0; }
        }
        /// <summary>
        /// Name labels keyed by player id, filled while the board is drawn and rewritten by
        /// RefreshNaPotezuLabels; cleared at the start of each redraw because the old labels leave
        /// the tree.
        /// </summary>
        private readonly Dictionary<int, TextBlock> nameLabels = new Dictionary<int, TextBlock>();
        /// <summary>
        /// Read and cleared in CommitPendingMove, where it becomes Move.Bacanja for a non-pairs
        /// move; it is also cleared when a commit is dropped.
        /// </summary>
        private string bacanjaOvogPoteza;
        /// <summary>
        /// For pairs games: per anchor player id, the field buttons of that team's sheet keyed by
        /// (column type, row type). IndexTeamButtons fills it and PoljeTima looks proposals up in
        /// it.
        /// </summary>
        private readonly Dictionary<int, Dictionary<(ColumnTyps, RowTyps), Button>> teamButtonsByAnchor
            = new Dictionary<int, Dictionary<(ColumnTyps, RowTyps), Button>>();
        /// <summary>
        /// Proposal currently painted on a team field, keyed by anchor player id, so
        /// OsvjeziPrijedloge can tell when it goes stale and restore the field.
        /// </summary>
        private readonly Dictionary<int, NacrtanPrijedlog> nacrtaniPrijedlozi
            = new Dictionary<int, NacrtanPrijedlog>();
        /// <summary>
        /// What a field looked like before a proposal was painted on it. Bindings are kept apart
        /// from plain values because assigning a local value replaces a binding; VratiIzgledPolja
        /// restores the binding when there was one and the plain value otherwise.
        /// </summary>
        private class NacrtanPrijedlog
        {
            public Button Polje;
            public ColumnTyps Kolona;
            public RowTyps Red;
            public Brush StaraPozadina;
            public BindingBase StaraPozadinaBinding;
            public BindingBase StariSadrzajBinding;
            public Brush StaraBoja;
        }
        /// <summary>
        /// One replay timer step: either a single recorded roll (Bacanje set) or applying the move
        /// itself (Bacanje null). Frakcija is the share of the per-move time waited before this
        /// step fires, and KorakaUPotezu is the move's roll count plus one.
        /// </summary>
        private class ReplayKorak
        {
            public Move Potez { get; set; }
            public Bacanje Bacanje { get; set; }
            public int KorakaUPotezu { get; set; }
            public double Frakcija { get; set; }
        }
        /// <summary>
        /// UTC return deadlines of other absent players in the local player's game;
        /// RefreshAbsenceText counts them down every second.
        /// </summary>
        private readonly Dictionary<int, DateTime> absenceDeadlines = new Dictionary<int, DateTime>();
        private DispatcherTimer absenceTimer;
        /// <summary>
        /// The fields from here to pendingSekundeTekst describe the one pending, still undoable
        /// move: its button, target column and row, value, the button's original look and bindings,
        /// and the UTC moment it commits. A non-null pendingButton means a move is pending, and
        /// ClearPending resets it.
        /// </summary>
        private Button pendingButton;
        private Column pendingColumn;
        private RowTyps pendingRowTyp;
        private int pendingValue;
        private Brush pendingOldBackground;
        private BindingBase pendingBackgroundBinding;
        private BindingBase pendingContentBinding;
        private Cursor pendingOldCursor;
        private object pendingOldToolTip;
        private DispatcherTimer undoTimer;
        private DateTime pendingRok;
        private TextBlock pendingSekundeTekst;

        /// <summary>
        /// One slot, so at most one move send runs at a time; SacekajPoslataSlanja takes and
        /// releases it to wait for sends already queued.
        /// </summary>
        private readonly SemaphoreSlim slanjeReda = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Sheet that clicks write to, set while drawing; in pairs games it is the anchor's sheet,
        /// which may belong to the partner.
        /// </summary>
        private Tiket currentEditTiket;
        /// <summary>
        /// Guards the two drawing methods against re-entry while one of them is still building the
        /// board.
        /// </summary>
        private bool crtamTablu;
        /// <summary>
        /// Player followed when spectating a simultaneous game; 0 until one is chosen or the first
        /// opponent board is drawn.
        /// </summary>
        private int gledamId;
        /// <summary>
        /// True while a spin animation runs. New rolls and field clicks are refused, and DiceRolled
        /// parks an incoming roll in stigloSaServera instead of showing it.
        /// </summary>
        private bool kotrljam;
        private Kockice stigloSaServera;
        private readonly Random kotrljanjeRnd = new Random();
        /// <summary>
        /// True while an announcement request is outstanding; SetForNextMove keeps the roll button
        /// disabled until the reply clears it.
        /// </summary>
        private bool cekamNajavu;
        /// <summary>
        /// Per-player UTC move deadlines, the small label beside each name that shows them, and the
        /// players whose expiry was already reported so SendIstekaoRok goes out once per deadline.
        /// </summary>
        private readonly Dictionary<int, DateTime> moveDeadlines = new Dictionary<int, DateTime>();
        private readonly Dictionary<int, TextBlock> deadlineLabels = new Dictionary<int, TextBlock>();
        private readonly HashSet<int> istekloJavljeno = new HashSet<int>();
        private DispatcherTimer moveDeadlineTimer;
        /// <summary>
        /// Flipped on each deadline refresh, so the last five seconds alternate red and black once
        /// per second.
        /// </summary>
        private bool moveDeadlineBlinkOn;
        /// <summary>
        /// Duration of one replayed move at the slowest slider position; ReplayInterval scales it
        /// by one minus the slider fraction.
        /// </summary>
        private const double ReplayPoPotezuMs = 15000;
        private const double ReplayNajbrzeUkupnoMs = 15000;
        /// <summary>
        /// Replay steps built by PokreniReplay, the number of moves they came from, the next step
        /// to play, and whether a replay is active or paused.
        /// </summary>
        private readonly List<ReplayKorak> replayKoraci = new List<ReplayKorak>();
        private int replayBrojPoteza;
        private int replayIndex;
        private bool jeReplay;
        private DispatcherTimer replayTimer;
        private bool replayPauziran;
        /// <summary>
        /// Volatile because the resync task on the thread pool reads and writes these while the UI
        /// thread may request another pass.
        /// </summary>
        private volatile bool sinhronizacijaUToku;
        private volatile bool trebaJosJednom;
        /// <summary>
        /// Whether the replayed game is the one set as featured on the user's profile; drives the
        /// toggle button's label.
        /// </summary>
        private bool istaknutaJeOva;

        /// <summary>
        /// True whenever a spectated game is set, even if the user also has a game of their own.
        /// </summary>
        public bool IsSpectating => Businnes.GlobalCache.Instance.SpectatingGame != null;
        /// <summary>
        /// The spectated game wins over the user's own game, so every drawing and refresh method
        /// follows the spectated one while it is set.
        /// </summary>
        private Game CurrentGame => Businnes.GlobalCache.Instance.SpectatingGame ?? Businnes.GlobalCache.Instance.MyGame;

        private bool JaSamOwner()
        {
            return Businnes.GlobalCache.Instance.MyGame != null
                    && Businnes.GlobalCache.Instance.LoggedUser != null
                    && Businnes.GlobalCache.Instance.MyGame.OwnerId == Businnes.GlobalCache.Instance.LoggedUser.PlayerId;
        }

        /// <summary>
        /// Stopping deletes the game only while it has not started and the user owns it; in every
        /// other case it means resigning. btnPrekini_Click branches on the same condition.
        /// </summary>
        private String PrekiniKey() =>
            (Businnes.GlobalCache.Instance.MyGame != null && !Businnes.GlobalCache.Instance.MyGame.IgraJePocela && JaSamOwner())
            ? "CmdObrisiIgru"
            : "CmdPredaj";

        /// <summary>
        /// Skin change notifications are marshalled with Dispatcher.Invoke because they touch the
        /// dice and the board. KlikNaIkonuKolone is set through the type name, so it replaces
        /// whatever handler was assigned before.
        /// </summary>
        public panelGame()
        {
            InitializeComponent();
            mainWindow = Application.Current.MainWindow as MainWindow;
            YambDesktop.Controls.EmotePicker.Zakaci(btnEmote, txtMessage);
            SetTexts();
            PrimijeniSkinKockica();
            SkinCache.Promijenjen += (s, e) => Dispatcher.Invoke(SkinoviPromijenjeni);
            DynamicCreateControls.KlikNaIkonuKolone = PrikaziObjasnjenjeKolone;
        }

        /// <summary>
        /// The Sume column gets no explanation. A missing name falls back to the enum name, a
        /// missing text to an empty message.
        /// </summary>
        private void PrikaziObjasnjenjeKolone(ColumnTyps typ)
        {
            if (typ == ColumnTyps.Sume) return;
            string naziv = Resource.GetString("Column" + typ) ?? typ.ToString();
            string objasnjenje = Resource.GetString("ColumnOpis_" + typ) ?? "";
            MessageBox.Show(objasnjenje, naziv, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Asks SkinCache to load skins for the user's sheet and all opponent sheets. Redrawing
        /// with the loaded skins happens in SkinoviPromijenjeni when SkinCache raises Promijenjen.
        /// </summary>
        private async Task UcitajSkinoveUcesnika()
        {
            Game g = CurrentGame;
            if (g == null) return;
            List<Player> igraci = new List<Player>();
            if (g.MyTiket != null) igraci.Add(g.MyTiket.Igrac);
            igraci.AddRange(g.TiketiOdProtivnika.Select(t => t.Igrac));
            await SkinCache.UcitajZaIgrace(igraci);
        }

        /// <summary>
        /// Dice skins are always refreshed, but the board is rebuilt only if one is drawn. When the
        /// control is hidden, isGameShow stays false, so the next IsVisibleChanged or
        /// OsiguajNacrtanuTablu redraws it.
        /// </summary>
        private void SkinoviPromijenjeni()
        {
            PrimijeniSkinKockica();
            if (!isGameShow || CurrentGame == null) return;
            stackPanelIgra.Children.Clear();
            isGameShow = false;
            if (IsVisible)
            {
                PrikaziMyTiket();
                PrikaziTiketeOdProtivnike();
                isGameShow = true;
            }
        }

        private void PrimijeniSkinKockica() => PrimijeniSkinKockica(IgracCijeSuKockice());

        private void PrimijeniSkinKockica(Player igrac)
        {
            DiceSkin skin = SkinCache.KockiceZa(igrac);
            dice1.Skin = skin; dice2.Skin = skin; dice3.Skin = skin;
            dice4.Skin = skin; dice5.Skin = skin; dice6.Skin = skin;
        }

        /// <summary>
        /// Only for spectators. The dice are reset because the previously followed player's roll no
        /// longer applies, then the skin and the labels follow the new player.
        /// </summary>
        private void IzaberiZaGledanje(int playerId)
        {
            if (!IsSpectating || playerId <= 0) return;
            gledamId = playerId;
            ObjKockice.ResetujKockice();
            PrimijeniSkinKockica();
            RefreshNaPotezuLabels();
        }

        /// <summary>
        /// Chooses whose dice skin to show. A spectator of a simultaneous game gets the followed
        /// player, a participant of a simultaneous game gets themselves, and a turn-based game gets
        /// the player on turn. Anything unresolved, such as nobody on turn or an unknown id, falls
        /// back to the logged user.
        /// </summary>
        private Player IgracCijeSuKockice()
        {
            Player ja = Businnes.GlobalCache.Instance.LoggedUser;
            Game g = CurrentGame;
            if (g == null) return ja;
            if (IsSpectating && JeSimultaniTip(g) && gledamId > 0)
                return FindTiketByPlayerId(g, gledamId)?.Igrac ?? ja;
            if (JeSimultaniTip(g))
                return ja;
            int naPotezu = Businnes.Sto.StoStanje.PrviNaPotezu(g.GameId);
            if (naPotezu == 0) return ja;
            if (g.MyTiket != null && g.MyTiket.Igrac.PlayerId == naPotezu) return g.MyTiket.Igrac;
            return g.TiketiOdProtivnika.FirstOrDefault(t => t.Igrac.PlayerId == naPotezu)?.Igrac ?? ja;
        }

        /// <summary>
        /// Also re-reads the stop button text, since PrekiniKey depends on whether the game has
        /// started.
        /// </summary>
        internal void SetTexts()
        {
            btnBacaj.Content = Resource.GetString("CmdBacaj");
            btnPause.Content = Resource.GetString("CmdPauziraj");
            btnPrekini.Content = Resource.GetString(PrekiniKey());
            btnLeaveSpectate.Content = Resource.GetString("CmdIzadjiIzPosmatranja");
            lbPlayers.Lokalizuj();
        }

        /// <summary>
        /// The control binds to itself, so XAML reaches ObjKockice and the other public members
        /// directly.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = this;
            lbPlayers.ItemsSource = Businnes.GlobalCache.Instance.Players;
            lbPlayers.IgracOtvoren += IgracOtvoren;
            tcMessage.ItemsSource = ViewModel.Tabs;
        }

        /// <summary>
        /// Looks in the user's own sheet first and then among the opponents; null when the id is in
        /// neither.
        /// </summary>
        private Tiket FindTiketByPlayerId(Game game, int playerId)
        {
            if (game.MyTiket != null && game.MyTiket.Igrac.PlayerId == playerId)
                return game.MyTiket;
            return game.TiketiOdProtivnika.FirstOrDefault(t => t.Igrac.PlayerId == playerId);
        }

        /// <summary>
        /// Before the first draw currentEditTiket is null, so clicks and hints fall back to the
        /// user's own sheet.
        /// </summary>
        private Tiket EditTiket() => currentEditTiket ?? CurrentGame?.MyTiket;

        /// <summary>
        /// Only buttons directly inside a column frame whose Tag is a two-element array of Column
        /// and RowTyps are indexed; anything else is skipped. The map for the anchor is replaced
        /// whole, so buttons from an earlier board do not linger.
        /// </summary>
        private void IndexTeamButtons(int anchorPlayerId, StackPanel columnsStackPanel)
        {
            var map = new Dictionary<(ColumnTyps, RowTyps), Button>();

            foreach (StackPanel colFrame in columnsStackPanel.Children.OfType<StackPanel>())
            {
                foreach (Button btn in colFrame.Children.OfType<Button>())
                {
                    if (!(btn.Tag is object[] tag) || tag.Length != 2) continue;
                    if (!(tag[0] is Column colObj)) continue;
                    if (!(tag[1] is RowTyps rowEnum)) continue;
                    map[(colObj.Typ, rowEnum)] = btn;
                }
            }
            teamButtonsByAnchor[anchorPlayerId] = map;
        }

        /// <summary>
        /// The flag is reset in finally, so an exception while drawing does not block every later
        /// draw.
        /// </summary>
        private void PrikaziMyTiket()
        {
            if (crtamTablu) return;
            crtamTablu = true;
            try { PrikaziMyTiketUnutra(); } finally { crtamTablu = false; }
        }

        /// <summary>
        /// Requires CurrentGame.MyTiket. The maps are cleared first because they point at controls
        /// of the old board. The board is laid out as the row-label column, the editable sheet with
        /// its footer, then the dice panel.
        /// </summary>
        private void PrikaziMyTiketUnutra()
        {
            nameLabels.Clear();
            deadlineLabels.Clear();
            teamButtonsByAnchor.Clear();
            nacrtaniPrijedlozi.Clear();
            ObjKockice.BrojKockica = CurrentGame.BrojKockica;
            btnKocka6.Visibility = CurrentGame.BrojKockica >= 6 ? Visibility.Visible : Visibility.Collapsed;
            // Every field size on the board derives from this one value, so the user's sheet and
            // opponents' sheets line up row for row.
            double dimension = mainWindow.izracunjDimenzijuJednogPolja();

            StackPanel teamtStackPanel = new StackPanel();
            teamtStackPanel.Orientation = Orientation.Vertical;
            teamtStackPanel.HorizontalAlignment = HorizontalAlignment.Left;
            teamtStackPanel.VerticalAlignment = VerticalAlignment.Top;

            StackPanel teamColumnsStackPanel = new StackPanel();
            teamColumnsStackPanel.Orientation = Orientation.Horizontal;
            teamColumnsStackPanel.HorizontalAlignment = HorizontalAlignment.Left;
            teamColumnsStackPanel.VerticalAlignment = VerticalAlignment.Top;

            StackPanel rowLabelsStackPanel = DynamicCreateControls.GetLabelsColumn(dimension, SkinCache.TabelaZa(CurrentGame.MyTiket.Igrac));
            stackPanelIgra.Children.Add(rowLabelsStackPanel);

            int mojPlayerId = CurrentGame.MyTiket.Igrac.PlayerId;
            Tiket aktivniTiket = CurrentGame.MyTiket;
            string headerText = CurrentGame.MyTiket.Igrac.NickName;
            // In pairs the team writes into one sheet kept by the anchor; if the partner is the
            // anchor, aktivniTiket is the partner's sheet, not MyTiket.
            if (CurrentGame.JeParovi)
            {
                int sidroPartnera = CurrentGame.SidroPlayerIdZa(mojPlayerId);
                aktivniTiket = sidroPartnera == mojPlayerId
                    ? CurrentGame.MyTiket
                    : FindTiketByPlayerId(CurrentGame, sidroPartnera);
                int partnerId = CurrentGame.PartnerPlayerIdZa(mojPlayerId);
                Tiket sidroT = FindTiketByPlayerId(CurrentGame, sidroPartnera);
                Tiket partnerT = FindTiketByPlayerId(CurrentGame, partnerId);
                headerText = sidroT?.Igrac.NickName + " & " + partnerT?.Igrac.NickName;
            }

            currentEditTiket = aktivniTiket;
            // Spectators get no click handler, so the fields cannot start a move.
            var clickHandler = IsSpectating ? (RoutedEventHandler)null : BtnClick;
            foreach (Column col in aktivniTiket.columns)
            {
                StackPanel columnFrame = DynamicCreateControls.GetColumnGrid(col, dimension, clickHandler, SkinCache.TabelaZa(aktivniTiket.Igrac));
                teamColumnsStackPanel.Children.Add(columnFrame);
            }

            teamtStackPanel.Children.Add(teamColumnsStackPanel);

            // Proposals are drawn only in pairs games, so only there is a button index needed.
            if (CurrentGame.JeParovi)
            {
                IndexTeamButtons(aktivniTiket.Igrac.PlayerId, teamColumnsStackPanel);
            }

            // The move progress text is bound to the editable sheet, so in pairs it shows the
            // anchor's count.
            PoveziNapredakUzStatus(aktivniTiket);

            if (CurrentGame.JeParovi)
            {
                int sidroZaFooter = CurrentGame.SidroPlayerIdZa(mojPlayerId);
                // Anchor and partner are derived again from the anchor, so the footer lists both
                // team members whichever of them is the user.
                teamtStackPanel.Children.Add(FooterTima(sidroZaFooter, CurrentGame.PartnerPlayerIdZa(sidroZaFooter)));
            }
            else
            {
                TextBlock lbl = DynamicCreateControls.GetUserLabel(headerText);
                nameLabels[CurrentGame.MyTiket.Igrac.PlayerId] = lbl;
                teamtStackPanel.Children.Add(FooterSaAvatarom(CurrentGame.MyTiket.Igrac,
                    RedSaImenom(lbl, CurrentGame.MyTiket.Igrac.PlayerId),
                    Red2SaStatusom(aktivniTiket.Igrac)));
            }
            // The player id in Tag lets NadjiTablu find this board when a win celebration is
            // placed over it.
            teamtStackPanel.Tag = CurrentGame.MyTiket.Igrac?.PlayerId ?? 0;
            stackPanelIgra.Children.Add(teamtStackPanel);

            // The dice panel is moved out of the master grid into the board row; a WPF element can
            // have only one parent, so it must leave its old one first.
            gridPanelMaster.Children.Remove(gridPanelKockice);
            stackPanelIgra.Children.Add(gridPanelKockice);
        }

        /// <summary>
        /// Prefers the cached Player instance (the logged user, the lobby list, then favourites)
        /// over the ticket's copy, so avatar changes on the cached object reach the footer through
        /// bindings.
        /// </summary>
        private Player IzvorAvatara(Player p)
        {
            if (p == null) return null;
            Player ja = Businnes.GlobalCache.Instance.LoggedUser;
            if (ja != null && p.PlayerId == ja.PlayerId) return ja;
            return Businnes.GlobalCache.Instance.Players.FirstOrDefault(x => x.PlayerId == p.PlayerId)
                ?? Businnes.GlobalCache.Instance.Favorites.FirstOrDefault(x => x.PlayerId == p.PlayerId)
                ?? p;
        }

        /// <summary>
        /// Text and visibility are both bound to DisplayLocalStatus, so the status line appears,
        /// changes and hides as the player's status changes, with StandardStatusToCollapsed
        /// deciding visibility.
        /// </summary>
        private StackPanel Red2SaStatusom(Player statusIgrac)
        {
            StackPanel redovi = new StackPanel { Orientation = Orientation.Horizontal };
            TextBlock txt = DynamicCreateControls.GetUserLabel(statusIgrac.DisplayLocalStatus);
            txt.FontWeight = FontWeights.Normal;
            txt.FontSize = 12;
            txt.Margin = new Thickness(0);

            Binding txtBind = new Binding("DisplayLocalStatus")
            {
                Source = statusIgrac,
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            BindingOperations.SetBinding(txt, TextBlock.TextProperty, txtBind);

            Binding visBind = new Binding("DisplayLocalStatus")
            {
                Source = statusIgrac,
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = new StandardStatusToCollapsed()
            };
            BindingOperations.SetBinding(txt, TextBlock.VisibilityProperty, visBind);

            redovi.Children.Add(txt);
            return redovi;
        }

        /// <summary>
        /// Head-to-head is shown only in the user's own one-on-one game, for the single opponent:
        /// never when spectating, never for the user, and never with more than one opponent sheet.
        /// </summary>
        private bool PrikaziH2HZa(Player igrac)
        {
            if (igrac == null || Businnes.GlobalCache.Instance.SpectatingGame != null) return false;
            int ja = Businnes.GlobalCache.Instance.LoggedUser?.PlayerId ?? 0;
            if (ja == 0 || igrac.PlayerId == ja) return false;
            Game g = Businnes.GlobalCache.Instance.MyGame;
            return g?.MyTiket != null && g.TiketiOdProtivnika != null && g.TiketiOdProtivnika.Count == 1;
        }

        /// <summary>
        /// Started without awaiting from the footer builder; any failure is logged and the label
        /// stays empty. Zero games played shows the first-match text instead of a score.
        /// </summary>
        private async Task PopuniH2H(TextBlock lbl, int protivnikId)
        {
            try
            {
                H2HResult h = await Businnes.Facade.Facade.Instance.GetH2H(protivnikId);
                lbl.Text = (h != null && h.Odigrano != 0) ? h.KratkiSkor
                    : (Resource.GetString("H2HPrviMecKratko") ?? "Prvi meč");
            }
            catch (Exception ex) { Dnevnik.Greska(ex); }
        }

        /// <summary>
        /// One deadline label is shared by all given ids, so a team row shows one countdown for
        /// either member; zero ids are skipped.
        /// </summary>
        private StackPanel RedSaImenom(TextBlock nameLabel, params int[] playerIds)
        {
            StackPanel red = new StackPanel { Orientation = Orientation.Horizontal };
            red.HorizontalAlignment = HorizontalAlignment.Left;
            red.Children.Add(nameLabel);
            TextBlock deadlineLabel = new TextBlock
            {
                Width = 46,
                Margin = new Thickness(4, 0, 0, 0),
                FontSize = nameLabel.FontSize,
                FontWeight = nameLabel.FontWeight,
                VerticalAlignment = VerticalAlignment.Center
            };
            red.Children.Add(deadlineLabel);
            foreach (int id in playerIds)
                if (id != 0) deadlineLabels[id] = deadlineLabel;
            return red;
        }

        /// <summary>
        /// Builds one footer row per member, anchor first. videni stops a second row when both ids
        /// are the same, and members without a sheet are skipped.
        /// </summary>
        private StackPanel FooterTima(int sidroId, int partnerId)
        {
            StackPanel imena = new StackPanel { Orientation = Orientation.Vertical };
            imena.HorizontalAlignment = HorizontalAlignment.Left;
            HashSet<int> videni = new HashSet<int>();
            foreach (int id in new[] { sidroId, partnerId })
            {
                Tiket t = FindTiketByPlayerId(CurrentGame, id);
                if (t?.Igrac == null || !videni.Add(id)) continue;
                TextBlock lbl = DynamicCreateControls.GetUserLabel(t.Igrac.NickName);
                nameLabels[id] = lbl;
                imena.Children.Add(FooterSaAvatarom(t.Igrac, RedSaImenom(lbl, id), Red2SaStatusom(t.Igrac)));
            }
            return imena;
        }

        /// <summary>
        /// Without a source the avatar is set to empty values. Otherwise the three properties are
        /// bound one way, so later changes on the source Player show up.
        /// </summary>
        private void VeziAvatar(AvatarView avatar, Player izvor)
        {
            if (izvor == null)
            {
                avatar.AvatarKind = 0;
                avatar.AvatarRef = "";
                avatar.AvatarFrame = 0;
                return;
            }
            BindingOperations.SetBinding(avatar, AvatarView.AvatarKindProperty, new Binding("AvatarKind") { Source = izvor, Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(avatar, AvatarView.AvatarRefProperty, new Binding("AvatarRef") { Source = izvor, Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(avatar, AvatarView.AvatarFrameProperty, new Binding("AvatarFrame") { Source = izvor, Mode = BindingMode.OneWay });
        }

        /// <summary>
        /// The flag image comes from calling the CountryToFlag converter directly on the country.
        /// Any extra rows are stacked to the right of the avatar and flag.
        /// </summary>
        private StackPanel FooterSaAvatarom(Player igrac, params UIElement[] redovi)
        {
            StackPanel red = new StackPanel { Orientation = Orientation.Horizontal };
            red.HorizontalAlignment = HorizontalAlignment.Left;

            AvatarView avatar = new AvatarView
            {
                Width = 32,
                Height = 32,
                Margin = new Thickness(0, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            VeziAvatar(avatar, IzvorAvatara(igrac));
            red.Children.Add(avatar);

            Image zastava = new Image
            {
                Width = 20,
                Height = 15,
                Stretch = Stretch.Uniform,
                Margin = new Thickness(0, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Source = (System.Windows.Media.Imaging.BitmapImage)new CountryToFlag().Convert(igrac?.Country, typeof(System.Windows.Media.Imaging.BitmapImage), null, System.Globalization.CultureInfo.CurrentCulture)
            };
            red.Children.Add(zastava);

            StackPanel desno = new StackPanel { Orientation = Orientation.Vertical, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left };
            foreach (UIElement el in redovi)
            {
                if (el is FrameworkElement fe) fe.HorizontalAlignment = HorizontalAlignment.Left;
                desno.Children.Add(el);
            }
            if (PrikaziH2HZa(igrac))
            {
                TextBlock h2h = new TextBlock { FontSize = 11, Foreground = new SolidColorBrush(Color.FromRgb(85, 85, 85)) };
                h2h.HorizontalAlignment = HorizontalAlignment.Left;
                h2h.Margin = new Thickness(0, 1, 0, 0);
                desno.Children.Add(h2h);
                // The head-to-head text fills in later, when the request returns.
                _ = PopuniH2H(h2h, igrac.PlayerId);
            }
            red.Children.Add(desno);
            return red;
        }

        /// <summary>
        /// Same re-entry guard as PrikaziMyTiket.
        /// </summary>
        private void PrikaziTiketeOdProtivnike()
        {
            if (crtamTablu) return;
            crtamTablu = true;
            try { PrikaziTiketeOdProtivnikeUnutra(); } finally { crtamTablu = false; }
        }

        /// <summary>
        /// Opponent boards follow the user's own board in stackPanelIgra, so this runs after
        /// PrikaziMyTiket.
        /// </summary>
        private void PrikaziTiketeOdProtivnikeUnutra()
        {
            // If the logged user's own sheet is in the opponents list, it is removed from the
            // game's list itself. The break is needed because a List enumerator throws once the
            // list changes.
            foreach (Tiket v in CurrentGame.TiketiOdProtivnika)
            {
                if (Businnes.GlobalCache.Instance.LoggedUser != null
                    && v.Igrac.PlayerId == Businnes.GlobalCache.Instance.LoggedUser.PlayerId)
                {
                    CurrentGame.TiketiOdProtivnika.Remove(v);
                    break;
                }
            }

            // Without opponents not even a label column is added.
            if (CurrentGame.TiketiOdProtivnika.Count == 0) return;

            double dimension = mainWindow.izracunjDimenzijuJednogPolja();
            // The second label column uses the first opponent's table skin.
            StackPanel labelsStackPanel = DynamicCreateControls.GetLabelsColumn(dimension, SkinCache.TabelaZa(CurrentGame.TiketiOdProtivnika[0].Igrac));
            stackPanelIgra.Children.Add(labelsStackPanel);

            double razmak = 0;
            int counter = 0;
            // Pairs games draw one board per opposing team, other games one board per opponent
            // sheet.
            if (CurrentGame.JeParovi)
            {
                PrikaziProtivnickeTimove(dimension);
            }
            else
            foreach (Tiket t in CurrentGame.TiketiOdProtivnika)
            {
                // From the second board on, the first column gets a 15 px left margin; razmak is
                // reset after that first column, so only the gap between boards grows.
                if (counter > 0) razmak = 15;

                StackPanel stackTima = new StackPanel();
                stackTima.Orientation = Orientation.Vertical;
                stackTima.HorizontalAlignment = HorizontalAlignment.Left;
                stackTima.VerticalAlignment = VerticalAlignment.Top;

                StackPanel teamStackPanel = new StackPanel();
                teamStackPanel.Orientation = Orientation.Horizontal;
                teamStackPanel.HorizontalAlignment = HorizontalAlignment.Left;
                teamStackPanel.VerticalAlignment = VerticalAlignment.Top;

                foreach (Column col in t.columns)
                {
                    StackPanel columnFrame = DynamicCreateControls.GetColumnGrid(col, dimension, null, SkinCache.TabelaZa(t.Igrac));
                    columnFrame.Margin = new Thickness(razmak, 0, 0, 0);
                    razmak = 0;
                    teamStackPanel.Children.Add(columnFrame);
                }

                stackTima.Children.Add(teamStackPanel);

                TextBlock userLabel = DynamicCreateControls.GetUserLabel(t.Igrac.NickName);
                nameLabels[t.Igrac.PlayerId] = userLabel;
                stackTima.Children.Add(FooterSaAvatarom(t.Igrac,
                    RedSaImenom(userLabel, t.Igrac.PlayerId),
                    Red2SaStatusom(t.Igrac)));
                stackTima.Tag = t.Igrac?.PlayerId ?? 0;
                // For a spectator of a simultaneous game, clicking an opponent's board follows
                // that player, and the first board drawn is followed by default.
                if (IsSpectating && JeSimultaniTip(CurrentGame))
                {
                    int izabraniId = t.Igrac?.PlayerId ?? 0;
                    stackTima.MouseLeftButtonDown += (s, e) => IzaberiZaGledanje(izabraniId);
                    if (gledamId == 0) gledamId = izabraniId;
                }
                stackPanelIgra.Children.Add(stackTima);
                counter++;
            }
        }

        /// <summary>
        /// Requires the user's id in MetaDateListaProtivnika, since First throws otherwise. Each
        /// opponent is mapped to their team's anchor, and Distinct leaves one board per team; for
        /// example opponents A and B with anchor A yield the single entry A.
        /// </summary>
        private void PrikaziProtivnickeTimove(double dimension)
        {
            int myId = CurrentGame.MyTiket.Igrac.PlayerId;
            GameHasPlayer mojeBiljeske = CurrentGame.MetaDateListaProtivnika.First(p => p.PlayerId == myId);
            int mojTim = Game.TimZaPoRedu(mojeBiljeske.PoReduIgrac);

            var sidraTimova = CurrentGame.MetaDateListaProtivnika
                .Where(p => Game.TimZaPoRedu(p.PoReduIgrac) != mojTim)
                .Select(p => CurrentGame.SidroPlayerIdZa(p.PlayerId))
                .Distinct()
                .ToList();

            double razmak = 0;
            foreach (int sidroId in sidraTimova)
            {
                Tiket sidroTiket = FindTiketByPlayerId(CurrentGame, sidroId);
                // A team whose anchor has no sheet is skipped and adds no gap.
                if (sidroTiket == null) continue;
                int partnerId = CurrentGame.PartnerPlayerIdZa(sidroId);

                StackPanel stackTima = new StackPanel();
                stackTima.Orientation = Orientation.Vertical;
                stackTima.HorizontalAlignment = HorizontalAlignment.Left;
                stackTima.VerticalAlignment = VerticalAlignment.Top;

                StackPanel teamStackPanel = new StackPanel();
                teamStackPanel.Orientation = Orientation.Horizontal;
                teamStackPanel.HorizontalAlignment = HorizontalAlignment.Left;
                teamStackPanel.VerticalAlignment = VerticalAlignment.Top;

                foreach (Column col in sidroTiket.columns)
                {
                    StackPanel columnFrame = DynamicCreateControls.GetColumnGrid(col, dimension, null, SkinCache.TabelaZa(sidroTiket.Igrac));
                    columnFrame.Margin = new Thickness(razmak, 0, 0, 0);
                    razmak = 0;
                    teamStackPanel.Children.Add(columnFrame);
                }
                stackTima.Children.Add(teamStackPanel);
                // Indexed so proposals for this team's sheet can be painted on its fields.
                IndexTeamButtons(sidroId, teamStackPanel);
                stackTima.Children.Add(FooterTima(sidroId, partnerId));
                stackTima.Tag = sidroTiket.Igrac?.PlayerId ?? 0;

                stackPanelIgra.Children.Add(stackTima);
                razmak = 15;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: a roll must exist, a pending move blocks everything but its
        /// own undo, the announcement cases come next, then the column restrictions, and only then
        /// is the value written tentatively.
        /// </summary>
        private void BtnClick(object sender, RoutedEventArgs e)
        {
            if (ObjKockice.BrojBacanja == 0)
            {
                txtAppMessage.Text = Resource.GetString(nameof(Resource.StoNemaBacanja));
                return;
            }
            Button clickedButton = (Button)sender;
            object[] tag = (object[])clickedButton.Tag;
            Column column = (Column)tag[0];
            RowTyps rowTyp = (RowTyps)tag[1];

            // While a move is pending only a second click on the same field does anything, and
            // that undoes it.
            if (pendingButton != null)
            {
                if (column == pendingColumn && rowTyp == pendingRowTyp)
                    UndoPendingMove();
                return;
            }

            txtAppMessage.Text = "";

            // Announcing is only possible right after the first roll. Clicking the row already
            // announced at that point withdraws the announcement instead of writing; the server
            // withdraws it when the same row is announced again.
            if (ObjKockice.BrojBacanja == 1 && column.IsNajavaAktivna && column.RowNajava == rowTyp)
            {
                // The withdrawal is applied locally before the request goes out; the request is
                // not awaited.
                column.PodesiNajavu_Dirigovanu(false, rowTyp);
                _ = Businnes.Facade.Facade.Instance.Najavi(Businnes.GlobalCache.Instance.MyGame.GameId, rowTyp);
                return;
            }

            // PokusajIzvrsitiNajavu marks the announcement locally. The roll button is then
            // disabled until the server answers, so no second roll can happen before the
            // announcement is accepted.
            if (ObjKockice.BrojBacanja == 1 && column.PokusajIzvrsitiNajavu(rowTyp))
            {
                int gameIdNajava = Businnes.GlobalCache.Instance.MyGame.GameId;
                cekamNajavu = true;
                btnBacaj.IsEnabled = false;
                // The request runs on the thread pool and the result returns to the UI thread. A
                // failed request undoes the local announcement, and SetForNextMove re-enables
                // rolling either way.
                _ = Task.Run(async () =>
                {
                    bool prihvacena = true;
                    try { await Businnes.Facade.Facade.Instance.Najavi(gameIdNajava, rowTyp); }
                    catch (Exception ex) { prihvacena = false; Dnevnik.Greska(ex); }
                    Dispatcher.Invoke(() =>
                    {
                        cekamNajavu = false;
                        if (!prihvacena)
                        {
                            column.PodesiNajavu_Dirigovanu(false, rowTyp);
                            txtAppMessage.Text = Resource.GetString(nameof(Resource.StoNajavaPrvoBacanje));
                        }
                        SetForNextMove();
                    });
                });
                return;
            }

            // An empty field in the announcement column can only be written after it was
            // announced.
            if (column.Typ == ColumnTyps.Najava && !column.IsNajavaAktivna && column.JePrazno(rowTyp))
            {
                txtAppMessage.Text = Resource.GetString(nameof(Resource.StoNajavaPrvoBacanje));
                return;
            }

            // While the sheet has an active Dirigovana target, the only field that accepts a write
            // is that target row in the Dirigovana column.
            if (ObjKockice.BrojBacanja > 0 && EditTiket().IsDirigovanaAktivna && !(column.Typ == ColumnTyps.Dirigovana && column.RowNajava == rowTyp))
            {
                txtAppMessage.Text = Resource.GetString(nameof(Resource.StoDirigovano));
                return;
            }

            // Likewise, an active announcement allows a write only to the announced row of the
            // announcement column.
            if (EditTiket().IsNajavaAktivna && !(column.Typ == ColumnTyps.Najava && column.RowNajava == rowTyp))
            {
                txtAppMessage.Text = Resource.GetString(nameof(Resource.StoImaNajavu));
                return;
            }

            // While the dice spin, ObjKockice holds animation faces, not the real roll.
            if (kotrljam) return;
            // Score this row would get from the dice now shown.
            int value = ObjKockice.GetValues(rowTyp);
            // A successful write is tentative: UndoPendingMove takes it back with PonistiUpis if
            // the user clicks again before the countdown ends.
            if (column.PokusajUpisVrijednosti(rowTyp, value, ObjKockice.IsRucnoBacanje, false))
            {
                StartPendingMove(clickedButton, column, rowTyp, value);
            }
            else
            {
                txtAppMessage.Text = Resource.GetString(nameof(Resource.StoPoljeNeMoze));
            }
        }

        /// <summary>
        /// Only the user's own game is handled. The user's own absence becomes a chat notice with
        /// the local-time deadline, or a notice that they came back in time when the deadline is
        /// cleared. Other players' deadlines feed the countdown text.
        /// </summary>
        public void AbsenceDeadlineChanged(int gameId, int playerId, DateTime? deadlineUtc)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Businnes.GlobalCache.Instance.MyGame == null || Businnes.GlobalCache.Instance.MyGame.GameId != gameId)
                    return;
                if (Businnes.GlobalCache.Instance.LoggedUser != null && playerId == Businnes.GlobalCache.Instance.LoggedUser.PlayerId)
                {
                    if (deadlineUtc.HasValue)
                    {
                        string rok = Datum.Vrijeme(deadlineUtc.Value.ToLocalTime());
                        ViewModel.AddSystemNotice(string.Format(Resource.GetString("MsgRokPovratka"), rok));
                    }
                    else
                    {
                        ViewModel.AddSystemNotice(Resource.GetString("MsgVratioSeNaVrijeme"));
                    }
                    return;
                }
                if (deadlineUtc.HasValue)
                    absenceDeadlines[playerId] = deadlineUtc.Value;
                else
                    absenceDeadlines.Remove(playerId);
                RefreshAbsenceText();
            });
        }

        /// <summary>
        /// Drops every tracked absence; RefreshAbsenceText then blanks the text and stops its
        /// timer.
        /// </summary>
        public void ClearAbsence()
        {
            absenceDeadlines.Clear();
            RefreshAbsenceText();
        }
        /// <summary>
        /// Drops every move deadline and blanks the main countdown. The small labels beside names
        /// are not cleared here.
        /// </summary>
        public void ClearMoveDeadlines()
        {
            moveDeadlines.Clear();
            txtRokPoteza.Text = "";
            moveDeadlineTimer?.Stop();
        }

        /// <summary>
        /// Rebuilds the text every second while any absence is tracked. Remaining time is clamped
        /// at zero and printed as m:ss, so 95 s left shows 1:35. The timer is created once and
        /// stopped when nothing is tracked or there is no game.
        /// </summary>
        private void RefreshAbsenceText()
        {
            if (absenceDeadlines.Count == 0 || Businnes.GlobalCache.Instance.MyGame == null)
            {
                txtAbsence.Text = "";
                absenceTimer?.Stop();
                return;
            }
            var parts = new List<string>();
            foreach (var kvp in absenceDeadlines)
            {
                TimeSpan preostalo = kvp.Value - DateTime.UtcNow;
                if (preostalo < TimeSpan.Zero) preostalo = TimeSpan.Zero;
                string ime = NickZaIgraca(kvp.Key);
                string fmt = Resource.GetString("CekaPovratak");
                parts.Add(String.Format(fmt, ime, preostalo.ToString(@"m\:ss")));
            }
            txtAbsence.Text = string.Join("   ", parts);

            if (absenceTimer == null)
            {
                absenceTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                absenceTimer.Tick += (s, e) => RefreshAbsenceText();
            }
            absenceTimer.Start();
        }

        /// <summary>
        /// Looks in the sheets first and then in the game's player metadata; an unknown id yields
        /// an empty string.
        /// </summary>
        private string NickZaIgraca(int playerId)
        {
            Game g = CurrentGame;
            if (g.MyTiket != null && g.MyTiket.Igrac.PlayerId == playerId)
                return g.MyTiket.Igrac.NickName;
            foreach (Tiket t in g.TiketiOdProtivnika)
                if (t.Igrac.PlayerId == playerId)
                    return t.Igrac.NickName;
            GameHasPlayer meta = CurrentGame?.MetaDateListaProtivnika?.Find(m => m.PlayerId == playerId);
            return meta != null ? meta.NickName ?? "" : "";
        }

        /// <summary>
        /// Marks the move as chosen to the server and turns the field into a countdown. Background
        /// and Content are set to local values below, which replaces any bindings on them, so those
        /// bindings are saved here for RestorePendingVisuals.
        /// </summary>
        private void StartPendingMove(Button button, Column column, RowTyps rowTyp, int value)
        {
            pendingButton = button;
            pendingColumn = column;
            pendingRowTyp = rowTyp;
            pendingValue = value;
            if (Businnes.GlobalCache.Instance.MyGame != null)
                Businnes.Facade.Facade.Instance.SendOdabranPotez(Businnes.GlobalCache.Instance.MyGame.GameId, true);

            pendingBackgroundBinding = BindingOperations.GetBindingBase(button, Button.BackgroundProperty);
            pendingContentBinding = BindingOperations.GetBindingBase(button, ContentControl.ContentProperty);

            pendingOldBackground = button.Background;
            pendingOldCursor = button.Cursor;
            pendingOldToolTip = button.ToolTip;

            // The fade starts at the skin's undo colour (orange when unset) and ends at the
            // field's own colour, or light blue when the field has no solid brush, over
            // MoveUndoSeconds.
            Color orange = SkinRender.SkinColors.ParseColor(SkinCache.TabelaZa(EditTiket()?.Igrac).PonistavanjeBoja, System.Windows.Media.Colors.Orange);
            Color origBg = (pendingOldBackground is SolidColorBrush os) ? os.Color : Colors.LightBlue;

            SolidColorBrush animBg = new SolidColorBrush(orange);
            button.Background = animBg;

            ColorAnimation anim = new ColorAnimation(
                orange,
                origBg,
                new Duration(TimeSpan.FromSeconds((long)Businnes.GlobalCache.Instance.MoveUndoSeconds))
            );
            animBg.BeginAnimation(SolidColorBrush.ColorProperty, anim);

            Grid wrapper = new Grid();
            // With an explicit button size, the wrapper fills the area inside the border, so the
            // seconds counter sits in the top-right corner.
            if (!double.IsNaN(button.Width) && !double.IsNaN(button.Height))
            {
                wrapper.Width = Math.Max(0, button.Width - button.BorderThickness.Left - button.BorderThickness.Right);
                wrapper.Height = Math.Max(0, button.Height - button.BorderThickness.Top - button.BorderThickness.Bottom);
            }

            TextBlock vrijednostTekst = new TextBlock { Text = value.ToString()};
            vrijednostTekst.HorizontalAlignment = HorizontalAlignment.Center;
            vrijednostTekst.VerticalAlignment = VerticalAlignment.Center;
            wrapper.Children.Add(vrijednostTekst);

            pendingSekundeTekst = new TextBlock { Text = Businnes.GlobalCache.Instance.MoveUndoSeconds.ToString(), Foreground = button.Foreground };
            pendingSekundeTekst.Opacity = 0.85;
            pendingSekundeTekst.FontSize = 9;
            pendingSekundeTekst.FontWeight = FontWeights.Bold;
            pendingSekundeTekst.HorizontalAlignment = HorizontalAlignment.Right;
            pendingSekundeTekst.VerticalAlignment = VerticalAlignment.Top;
            pendingSekundeTekst.Margin = new Thickness(0, 0, 2, 0);
            wrapper.Children.Add(pendingSekundeTekst);

            button.Content = wrapper;
            button.Cursor = System.Windows.Input.Cursors.Hand;
            button.ToolTip = Resource.GetString("UndoTooltip");
            // No rolling during the undo window; UndoPendingMove or SetForNextMove decide later
            // whether it comes back.
            btnBacaj.IsEnabled = false;

            // UndoOtkucaj compares against this UTC deadline, so the commit does not drift even if
            // ticks arrive late.
            pendingRok = DateTime.UtcNow.AddSeconds(Businnes.GlobalCache.Instance.MoveUndoSeconds);

            if (undoTimer == null)
            {
                undoTimer = new DispatcherTimer();
                undoTimer.Tick += (s, args) => UndoOtkucaj();
            }
            // Ticks every 150 ms so the counter changes close to each whole second.
            undoTimer.Interval = TimeSpan.FromMilliseconds(150);
            undoTimer.Start();
        }

        /// <summary>
        /// Commits once the deadline has passed. Otherwise the counter shows whole seconds rounded
        /// up, so 2100 ms left reads 3, and the text is set only when it changes.
        /// </summary>
        private void UndoOtkucaj()
        {
            double preostalo = (pendingRok - DateTime.UtcNow).TotalMilliseconds;
            if (preostalo <= 0)
            {
                CommitPendingMove();
            }
            else if (pendingSekundeTekst != null)
            {
                string sada = ((int)Math.Ceiling(preostalo / 1000.0)).ToString();
                if (pendingSekundeTekst.Text != sada) pendingSekundeTekst.Text = sada;
            }
        }

        /// <summary>
        /// Plays only for the rows EfekatPravila.DobitakZaRed counts as a win, and only on a
        /// visible field. The field's RenderTransform is replaced by a fresh scale that the effect
        /// player animates.
        /// </summary>
        private void PustiEfekat(Button polje, RowTyps rowTyp, int value, Player upisao = null)
        {
            if (polje == null || efektiSloj == null || !polje.IsVisible) return;
            if (!EfekatPravila.DobitakZaRed(rowTyp, out EfekatDobitak tip)) return;
            try
            {
                // Coordinates are taken relative to the effect layer so the effect is drawn over
                // the field. A failure, such as the field not sharing a visual tree with the
                // layer, is logged and the effect skipped.
                System.Windows.Point xy = polje.TransformToVisual(efektiSloj).Transform(new System.Windows.Point(0, 0));
                Rect r = new Rect(xy.X, xy.Y, polje.ActualWidth, polje.ActualHeight);
                ScaleTransform skala = new ScaleTransform();
                polje.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                polje.RenderTransform = skala;
                EffectPlayer.Pusti(efektiSloj, SkinCache.EfektiZa(upisao ?? Businnes.GlobalCache.Instance.LoggedUser), tip, value, r, skala);
            }
            catch (Exception ex) { Dnevnik.Greska(ex); }
        }

        public bool MozdaProslaviPobjedu(int gameId, Game zavrsena = null)
        {
            // The game that has just ended is no longer MyGame (GlobalCache clears it first), so
            // MainWindow hands it in.
            Game g = CurrentGame ?? zavrsena;
            // Nothing plays for another game, for pairs games or when the setting is off.
            if (g == null || g.GameId != gameId || efektiSloj == null) return false;
            if (g.JeParovi) return false;
            if (!ProslavaUkljucena()) return false;

            List<Tiket> lista = new List<Tiket>();
            if (g.MyTiket != null) lista.Add(g.MyTiket);
            if (g.TiketiOdProtivnika != null) lista.AddRange(g.TiketiOdProtivnika);

            // Every winning player with an effect skin other than "nema" and a laid-out board gets
            // a 2800 ms celebration over that board; the result tells whether any of them played.
            bool bilaProslava = false;
            foreach (Tiket t in lista)
            {
                if (t?.Igrac == null || t.Igrac.LocalStatus != GameLocalStatuses.Pobijedio) continue;
                EffectSkin efekt = SkinCache.EfektiZa(t.Igrac);
                if (efekt == null || efekt.Tip == "nema") continue;
                StackPanel tabla = NadjiTablu(t.Igrac.PlayerId);
                if (tabla == null || tabla.ActualWidth <= 0) continue;
                try
                {
                    System.Windows.Point xy = tabla.TransformToVisual(efektiSloj).Transform(new System.Windows.Point(0, 0));
                    Rect r = new Rect(xy.X, xy.Y, tabla.ActualWidth, tabla.ActualHeight);
                    bilaProslava |= EffectPlayer.PustiProslavu(efektiSloj, efekt, r, 2800);
                }
                catch (Exception ex) { Dnevnik.Greska(ex); }
            }
            return bilaProslava;
        }

        /// <summary>
        /// A missing or unparsable setting counts as on, and so does an error while reading it.
        /// </summary>
        private bool ProslavaUkljucena()
        {
            try
            {
                string v = Businnes.Facade.Facade.Instance.GetSetting(SettingsEnum.WinCelebration, "true");
                bool ukljucena;
                return !bool.TryParse(v, out ukljucena) || ukljucena;
            }
            catch (Exception ex) { Dnevnik.Greska(ex); return true; }
        }

        /// <summary>
        /// Looks only at direct children of stackPanelIgra whose Tag is an int, which are the
        /// player and team boards; the label columns have no Tag.
        /// </summary>
        private StackPanel NadjiTablu(int playerId)
        {
            foreach (object dijete in stackPanelIgra.Children)
            {
                if (!(dijete is StackPanel tablaStack)) continue;
                if (tablaStack.Tag is int id && id == playerId) return tablaStack;
            }
            return null;
        }

        /// <summary>
        /// The column is matched by reference, so a Column from an older copy of the sheet finds no
        /// button.
        /// </summary>
        private Button NadjiPolje(Column kolona, RowTyps rowTyp)
        {
            if (kolona == null) return null;
            foreach (Button dugme in VisualnaDugmad(stackPanelIgra))
            {
                object[] tag = dugme.Tag as object[];
                if (tag == null || tag.Length != 2) continue;
                if (tag[0] != kolona) continue;
                if ((RowTyps)tag[1] != rowTyp) continue;
                return dugme;
            }
            return null;
        }

        /// <summary>
        /// Depth-first walk of the visual tree that yields every Button and keeps descending into
        /// buttons as well.
        /// </summary>
        private static IEnumerable<Button> VisualnaDugmad(DependencyObject korijen)
        {
            int n = VisualTreeHelper.GetChildrenCount(korijen);
            for (int i = 0; i < n; i++)
            {
                DependencyObject dijete = VisualTreeHelper.GetChild(korijen, i);
                if (dijete is Button d) yield return d;
                foreach (Button unuk in VisualnaDugmad(dijete))
                    yield return unuk;
            }
        }

        /// <summary>
        /// Bindings saved in StartPendingMove are put back; a field without a background binding
        /// gets its old brush. Cursor and tooltip are restored as plain values.
        /// </summary>
        private void RestorePendingVisuals()
        {
            if (pendingBackgroundBinding != null)
                BindingOperations.SetBinding(pendingButton, Button.BackgroundProperty, pendingBackgroundBinding);
            else
                pendingButton.Background = pendingOldBackground;

            if (pendingContentBinding != null)
                BindingOperations.SetBinding(pendingButton, ContentControl.ContentProperty, pendingContentBinding);

            pendingButton.Cursor = pendingOldCursor;
            pendingButton.ToolTip = pendingOldToolTip;
        }

        /// <summary>
        /// The timer stops first so a tick cannot commit in the middle of the undo. The tentative
        /// write is taken back, the server is told the move is no longer chosen, and rolling
        /// returns only if fewer than 3 rolls were used.
        /// </summary>
        private void UndoPendingMove()
        {
            undoTimer.Stop();
            pendingColumn.PonistiUpis(pendingRowTyp);
            RestorePendingVisuals();
            ClearPending();
            if (Businnes.GlobalCache.Instance.MyGame != null)
                Businnes.Facade.Facade.Instance.SendOdabranPotez(Businnes.GlobalCache.Instance.MyGame.GameId, false);
            btnBacaj.IsEnabled = ObjKockice.BrojBacanja < 3;
        }

        /// <summary>
        /// Also called by the pause and stop buttons so a pending move is settled before the game
        /// changes. With no game in progress, or no user, the move is dropped and only the field's
        /// look is restored.
        /// </summary>
        internal void CommitPendingMove()
        {
            if (pendingButton == null) return;
            if (Businnes.GlobalCache.Instance.MyGame == null || Businnes.GlobalCache.Instance.LoggedUser == null
                    || Businnes.GlobalCache.Instance.MyGame.Status != GameStatuses.UToku)
            {
                undoTimer.Stop();
                RestorePendingVisuals();
                ClearPending();
                bacanjaOvogPoteza = null;
                return;
            }
            undoTimer.Stop();
            RestorePendingVisuals();

            // Copied out before ClearPending resets the pending fields.
            Column column = pendingColumn;
            RowTyps rowTyp = pendingRowTyp;
            int value = pendingValue;

            // The effect still needs pendingButton, so it runs before ClearPending and after the
            // field got its normal look back.
            PustiEfekat(pendingButton, rowTyp, value);
            ClearPending();

            ObjKockice.ResetujKockice();

            string bacanja = bacanjaOvogPoteza;
            bacanjaOvogPoteza = null;
            int mojId = Businnes.GlobalCache.Instance.LoggedUser.PlayerId;

            // In pairs the tentative write is taken back and only column and row are sent, with no
            // value or move number; the sheet is not advanced here.
            if (Businnes.GlobalCache.Instance.MyGame.JeParovi)
            {
                column.PonistiUpis(rowTyp);
                Move timski = new Move
                {
                    GameId = Businnes.GlobalCache.Instance.MyGame.GameId,
                    PlayerId = mojId,
                    ColumnTyp = column.Typ,
                    RowTyp = rowTyp
                };
                PosaljiUPozadini(() => Businnes.Facade.Facade.Instance.AddMove(timski));
            }
            else
            {
                // PotezZavrsen advances the sheet first, so MoveNo below is the new PotezNo.
                // MoveIsPlayed later ignores the echo of this move because its number is no longer
                // ahead.
                Businnes.GlobalCache.Instance.MyGame.PotezZavrsen(Businnes.GlobalCache.Instance.MyGame.MyTiket, column, rowTyp);
                Move move = new Move();
                move.GameId = Businnes.GlobalCache.Instance.MyGame.GameId;
                move.PlayerId = mojId;
                move.MoveNo = Businnes.GlobalCache.Instance.MyGame.MyTiket.PotezNo;
                move.ColumnTyp = column.Typ;
                move.RowTyp = rowTyp;
                move.Value = value;
                move.Bacanja = bacanja;
                PosaljiUPozadini(() => Businnes.Facade.Facade.Instance.AddMove(move));
            }

            btnBacaj.IsEnabled = false;
            SetForNextMove();
            // The stop button may switch from delete to resign once the first move is in.
            btnPrekini.Content = Resource.GetString(PrekiniKey());
        }
        /// <summary>
        /// Sends a move on the thread pool behind slanjeReda, so sends go out one at a time and in
        /// the order they were queued. A send is tried up to 5 times while the outcome stays GreskaVeze.
        /// Sukob triggers a full resync. Any other outcome except Ok withdraws the "move
        /// chosen" signal and shows a no-connection message. The lock is released in finally, so a
        /// send that throws cannot block the ones after it.
        /// </summary>
        private void PosaljiUPozadini(Func<System.Threading.Tasks.Task<IshodPoteza>> slanje)
        {
            _ = Task.Run(async () =>
            {
                await slanjeReda.WaitAsync();
                try
                {
                    // Starting at GreskaVeze makes the loop run at least once. For example
                    // GreskaVeze, GreskaVeze, Ok stops after three tries, while five connection
                    // errors in a row fall through to the no-connection branch.
                    IshodPoteza ishod = IshodPoteza.GreskaVeze;
                    for (int pokusaj = 0; ishod == IshodPoteza.GreskaVeze && pokusaj < 5; pokusaj++)
                        ishod = await slanje();

                    if (ishod == IshodPoteza.Sukob)
                    {
                        // The game id is read at this point on the pool thread; with no current
                        // game nothing is resynced.
                        int gameId = Businnes.GlobalCache.Instance.MyGame?.GameId ?? 0;
                        if (gameId > 0)
                            Dispatcher.Invoke(() => PresinhronizujPartiju(gameId));
                    }
                    else if (ishod != IshodPoteza.Ok)
                    {
                        int gameId = Businnes.GlobalCache.Instance.MyGame?.GameId ?? 0;
                        if (gameId > 0)
                            await Businnes.Facade.Facade.Instance.SendOdabranPotez(gameId, false);
                        Dispatcher.Invoke(() => txtAppMessage.Text
                            = (Resource.GetString("MsgNemaVeze") ?? "Nema veze sa serverom. Pokušaj ponovo."));
                    }
                }
                catch (Exception ex) { Dnevnik.Greska(ex); }
                finally
                {
                    slanjeReda.Release();
                }
            });
        }
        /// <summary>
        /// pendingRowTyp, pendingValue and pendingRok are left as they are; they are read only
        /// while pendingButton is set.
        /// </summary>
        private void ClearPending()
        {
            pendingButton = null;
            pendingColumn = null;
            pendingOldBackground = null;
            pendingBackgroundBinding = null;
            pendingContentBinding = null;
            pendingOldCursor = null;
            pendingOldToolTip = null;
            pendingSekundeTekst = null;
        }

        /// <summary>
        /// Holding a die is allowed only while the roll button is enabled and never for spectators.
        /// The button's Tag string picks the die.
        /// </summary>
        private void Kocka_Click(object sender, RoutedEventArgs e)
        {
            if (IsSpectating || !btnBacaj.IsEnabled) return;
            switch ((string)((Button)sender).Tag)
            {
                case "Kocka1": ObjKockice.KockaLock1 = !ObjKockice.KockaLock1; break;
                case "Kocka2": ObjKockice.KockaLock2 = !ObjKockice.KockaLock2; break;
                case "Kocka3": ObjKockice.KockaLock3 = !ObjKockice.KockaLock3; break;
                case "Kocka4": ObjKockice.KockaLock4 = !ObjKockice.KockaLock4; break;
                case "Kocka5": ObjKockice.KockaLock5 = !ObjKockice.KockaLock5; break;
                case "Kocka6": ObjKockice.KockaLock6 = !ObjKockice.KockaLock6; break;
            }
        }

        private void btnBacaj_Click(object sender, RoutedEventArgs e)
        {
            BaciIObavijestiOstale();
        }

        /// <summary>
        /// When the panel is shown again, the roll already in progress is fetched so the dice match
        /// it. A null result or zero rolls leaves the local dice unchanged.
        /// </summary>
        private void PreuzmiBacanjeSaServera()
        {
            if (Businnes.GlobalCache.Instance.MyGame == null) return;
            int gameId = Businnes.GlobalCache.Instance.MyGame.GameId;
            _ = Task.Run(async () =>
            {
                Kockice saServera = null;
                try { saServera = await Businnes.Facade.Facade.Instance.DohvatiTekuceBacanje(gameId); }
                catch (Exception ex) { Dnevnik.Greska(ex); }
                if (saServera == null || saServera.BrojBacanja == 0)
                    return;
                Dispatcher.Invoke(() => ObjKockice.PreuzmiStanje(saServera));
            });
        }

        private void BaciIObavijestiOstale()
        {
            _ = KotrljajPaBaci();
        }

        /// <summary>
        /// Without an animation time the roll is sent and the hint and buttons update right away.
        /// Otherwise the dice spin while the request is sent, and the roll that DiceRolled parks in
        /// stigloSaServera is shown when the spin ends.
        /// </summary>
        private async Task KotrljajPaBaci()
        {
            if (kotrljam || Businnes.GlobalCache.Instance.MyGame == null) return;
            if (Businnes.GlobalCache.Instance.KotrljanjeStvarnoMs <= 0)
            {
                await PosaljiBacanje(ObjKockice);
                PrikaziSavjet();
                SetForNextMove();
                return;
            }
            kotrljam = true;
            stigloSaServera = null;
            btnBacaj.IsEnabled = false;

            // Index 0 is unused so indices match die numbers 1 to 6; only dice that are not held
            // spin.
            bool[] kotrlja = new bool[]
            {
                false,
                !ObjKockice.KockaLock1, !ObjKockice.KockaLock2, !ObjKockice.KockaLock3,
                !ObjKockice.KockaLock4, !ObjKockice.KockaLock5, !ObjKockice.KockaLock6
            };
            PokreniVrtenje(kotrlja, true);

            // Copy taken before the spin starts writing random faces into ObjKockice, so the sent
            // locks are the player's and there is a fallback to show.
            Kockice stvarne = new Kockice();
            stvarne.PreuzmiStanje(ObjKockice);
            Task slanje = PosaljiBacanje(stvarne);
            System.Diagnostics.Stopwatch sat = System.Diagnostics.Stopwatch.StartNew();
            do
            {
                for (int i = 1; i <= 6; i++)
                    if (kotrlja[i])
                        PostaviKocku(ObjKockice, i, kotrljanjeRnd.Next(1, 7));
                await Task.Delay(KotrljanjePravila.IntervalPromjeneMs);
            }
            // The spin ends at KotrljanjeMaxMs at the latest. Before that it goes on until the
            // minimum time has passed, the send has finished and the server roll has arrived. For
            // example, with a 600 ms minimum and a 3000 ms maximum, a roll arriving at 200 ms
            // stops the spin near 600 ms; if none arrives it stops at 3000 ms and the pre-roll
            // copy is shown.
            while (sat.ElapsedMilliseconds < Businnes.GlobalCache.Instance.KotrljanjeMaxMs
                   && (sat.ElapsedMilliseconds < Businnes.GlobalCache.Instance.KotrljanjeMs || slanje.IsCompleted == false || stigloSaServera == null));

            PokreniVrtenje(kotrlja, false);
            ObjKockice.PreuzmiStanje(stigloSaServera ?? stvarne);
            stigloSaServera = null;
            kotrljam = false;
            PrikaziSavjet();
            // The send is awaited only now, so its exception is observed and logged without
            // cutting the animation short.
            try { await slanje; } catch (Exception ex) { Dnevnik.Greska(ex); }
            SetForNextMove();
        }

        /// <summary>
        /// Writes one die by number; anything other than 1 to 5 goes to die 6.
        /// </summary>
        private static void PostaviKocku(Kockice k, int redni, int vrijednost)
        {
            switch (redni)
            {
                case 1: k.Kocka1 = vrijednost; break;
                case 2: k.Kocka2 = vrijednost; break;
                case 3: k.Kocka3 = vrijednost; break;
                case 4: k.Kocka4 = vrijednost; break;
                case 5: k.Kocka5 = vrijednost; break;
                default: k.Kocka6 = vrijednost; break;
            }
        }

        /// <summary>
        /// Index 0 is unused, as in the caller's array. Stopping removes the running rotation first
        /// and then the transform, so a die that spins again starts fresh.
        /// </summary>
        private void PokreniVrtenje(bool[] kotrlja, bool pokreni)
        {
            FrameworkElement[] dice = new FrameworkElement[] { null, dice1, dice2, dice3, dice4, dice5, dice6 };
            for (int i = 1; i <= 6; i++)
            {
                if (dice[i] == null || !kotrlja[i]) continue;
                if (!pokreni)
                {
                    (dice[i].RenderTransform as System.Windows.Media.RotateTransform)?.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, null);
                    dice[i].RenderTransform = null;
                    continue;
                }
                dice[i].RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                System.Windows.Media.RotateTransform rt = new System.Windows.Media.RotateTransform();
                dice[i].RenderTransform = rt;
                System.Windows.Media.Animation.DoubleAnimation spin = new System.Windows.Media.Animation.DoubleAnimation(
                    0, 360, new Duration(TimeSpan.FromMilliseconds(KotrljanjePravila.PunKrugMs)))
                {
                    RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever
                };
                rt.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, spin);
            }
        }

        /// <summary>
        /// Only the hold flags are sent; the rolled values come back through DiceRolled.
        /// </summary>
        private async Task PosaljiBacanje(Kockice bacene)
        {
            if (Businnes.GlobalCache.Instance.MyGame == null) return;
            bool[] lockovi = new bool[]
            {
                bacene.KockaLock1, bacene.KockaLock2, bacene.KockaLock3,
                bacene.KockaLock4, bacene.KockaLock5, bacene.KockaLock6
            };
            await Businnes.Facade.Facade.Instance.Baci(Businnes.GlobalCache.Instance.MyGame.GameId, lockovi);
        }

        /// <summary>
        /// Runs on the UI thread and drops rolls for another game or with fewer than six values. A
        /// spectator of a simultaneous game takes only the followed player's rolls. A player in a
        /// simultaneous game takes only their own. In a turn-based game another player's roll is
        /// not shown while the user's own roll count is above zero.
        /// </summary>
        public void DiceRolled(int gameId, int playerId, int[] values, bool[] locked, int brojBacanja)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Game g = CurrentGame;
                if (g == null || g.GameId != gameId || values == null || values.Length < 6) return;
                bool trenutnaIgraMoja = !IsSpectating
                    && Businnes.GlobalCache.Instance.LoggedUser != null
                    && Businnes.GlobalCache.Instance.LoggedUser.PlayerId == playerId;
                if (IsSpectating && JeSimultaniTip(g) && gledamId > 0 && playerId != gledamId) return;
                if (!trenutnaIgraMoja && !IsSpectating && JeSimultaniTip(g)) return;
                if (!trenutnaIgraMoja && !IsSpectating && ObjKockice.BrojBacanja > 0) return;

                // Starts as a copy of the current dice, so fields the message does not carry keep
                // their local values.
                Kockice stiglo = new Kockice();
                stiglo.PreuzmiStanje(ObjKockice);
                // Only the local player's own roll carries the roll count, and it was a manual
                // throw when no die was held. For anyone else the local count is kept, so another
                // player's throw cannot change it.
                if (trenutnaIgraMoja)
                {
                    stiglo.BrojBacanja = brojBacanja;
                    stiglo.IsRucnoBacanje = locked == null || !locked.Any(l => l);
                }
                stiglo.Kocka1 = values[0]; stiglo.Kocka2 = values[1]; stiglo.Kocka3 = values[2];
                stiglo.Kocka4 = values[3]; stiglo.Kocka5 = values[4]; stiglo.Kocka6 = values[5];
                if (locked != null && locked.Length >= 6)
                {
                    stiglo.KockaLock1 = locked[0]; stiglo.KockaLock2 = locked[1]; stiglo.KockaLock3 = locked[2];
                    stiglo.KockaLock4 = locked[3]; stiglo.KockaLock5 = locked[4]; stiglo.KockaLock6 = locked[5];
                }

                // During the user's own spin the roll is parked and shown when the spin ends.
                if (kotrljam)
                {
                    stigloSaServera = stiglo;
                    return;
                }
                if (Businnes.GlobalCache.Instance.KotrljanjeStvarnoMs <= 0)
                {
                    ObjKockice.PreuzmiStanje(stiglo);
                    return;
                }
                _ = OtkrijBacanje(stiglo);
            });
        }

        /// <summary>
        /// Reveals a roll received from the server with a fixed-length spin of KotrljanjeStvarnoMs.
        /// A newer roll that arrives meanwhile is parked and wins over the one that started the
        /// spin.
        /// </summary>
        private async Task OtkrijBacanje(Kockice stiglo)
        {
            if (kotrljam || stiglo == null) return;
            kotrljam = true;
            stigloSaServera = null;
            btnBacaj.IsEnabled = false;

            bool[] kotrlja = new bool[]
            {
                false,
                !stiglo.KockaLock1, !stiglo.KockaLock2, !stiglo.KockaLock3,
                !stiglo.KockaLock4, !stiglo.KockaLock5, !stiglo.KockaLock6
            };
            PokreniVrtenje(kotrlja, true);
            System.Diagnostics.Stopwatch sat = System.Diagnostics.Stopwatch.StartNew();
            while (sat.ElapsedMilliseconds < Businnes.GlobalCache.Instance.KotrljanjeStvarnoMs)
            {
                for (int i = 1; i <= 6; i++)
                    if (kotrlja[i])
                        PostaviKocku(ObjKockice, i, kotrljanjeRnd.Next(1, 7));
                await Task.Delay(KotrljanjePravila.IntervalPromjeneMs);
            }
            PokreniVrtenje(kotrlja, false);
            ObjKockice.PreuzmiStanje(stigloSaServera ?? stiglo);
            stigloSaServera = null;
            kotrljam = false;
            // Spectators stop here, so no hint or button state changes for them.
            if (IsSpectating) return;
            PrikaziSavjet();
            SetForNextMove();
        }

        /// <summary>
        /// Reports presence for the player list on every visibility change. The first time the
        /// board is shown, it loads skins, draws the board and, for the user's own game, fetches
        /// the current roll.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                Businnes.Facade.Facade.Instance.SpisakIgracaPrisustvo((bool)e.NewValue);
                if ((bool)e.NewValue)
                {
                    if (!isGameShow)
                    {
                        if (CurrentGame == null) return;
                        _ = UcitajSkinoveUcesnika();
                        PrikaziMyTiket();
                        PrikaziTiketeOdProtivnike();
                        if (!IsSpectating)
                        {
                            btnPrekini.Content = Resource.GetString(PrekiniKey());
                            PreuzmiBacanjeSaServera();
                        }
                        isGameShow = true;
                    }
                    if (IsSpectating) RefreshNaPotezuLabels(); else SetForNextMove();
                }
            }
            catch (Exception ex) { Dnevnik.Greska(ex); }
        }

        /// <summary>
        /// Does nothing while a move is pending, so the roll button stays disabled through the undo
        /// window.
        /// </summary>
        public void SetForNextMove()
        {
            if (Businnes.GlobalCache.Instance.MyGame == null) return;
            if (pendingButton != null) return;

            OsiguajNacrtanuTablu();

            // Rolling is possible on the user's turn, or when a roll already started (1 or 2 rolls
            // used). Example: not on turn with 1 roll used still allows rolling, while 3 rolls
            // used never does; an outstanding announcement or a choose-only table also blocks it.
            bool naPotezu = Businnes.Sto.StoStanje.JeNaPotezu(Businnes.GlobalCache.Instance.MyGame.GameId,
                                        Businnes.GlobalCache.Instance.LoggedUser?.PlayerId ?? 0);
            bool mozeNastaviti = ObjKockice.BrojBacanja > 0 && ObjKockice.BrojBacanja < 3;
            bool samoIzbor = Businnes.Sto.StoStanje.JeSamoIzbor(Businnes.GlobalCache.Instance.MyGame.GameId);
            btnBacaj.IsEnabled = (naPotezu || mozeNastaviti) && ObjKockice.BrojBacanja < 3 && !cekamNajavu && !samoIzbor;
            if (samoIzbor)
                txtAppMessage.Text = Resource.GetString(nameof(Resource.StoSamoIzbor));
            // The end is reported to the server whenever the game is over, except in a solo
            // continuation after the opponent left.
            if (Businnes.GlobalCache.Instance.MyGame.IsEnd && !Businnes.GlobalCache.Instance.MyGame.SoloNastavak)
                Businnes.Facade.Facade.Instance.GameRegularEnd(Businnes.GlobalCache.Instance.MyGame.GameId);
            RefreshNaPotezuLabels();
            OsvjeziPrijedloge();
            PrikaziSavjet();
        }

        /// <summary>
        /// Only the hint codes "najavi" and "baci-sve" write a message; any other value leaves the
        /// current message as it is.
        /// </summary>
        private void PrikaziSavjet()
        {
            if (IsSpectating || Businnes.GlobalCache.Instance.MyGame == null) return;
            string savjet = EditTiket()?.SavjetZaPotez(ObjKockice);
            if (savjet == "najavi")
                txtAppMessage.Text = Resource.GetString(nameof(Resource.StoSavjetNajavi));
            else if (savjet == "baci-sve")
                txtAppMessage.Text = Resource.GetString(nameof(Resource.StoSavjetBaciSve));
        }

        /// <summary>
        /// Labels of players with a running move deadline are skipped. In simultaneous games each
        /// name gets its move count, for example "Ana (3/20)" with MaxBrojPoteza 20.
        /// </summary>
        private void RefreshNaPotezuLabels()
        {
            Game g = CurrentGame;
            if (g == null) return;

            int naPotezuPlayerId = Businnes.Sto.StoStanje.PrviNaPotezu(g.GameId);
            bool simultano = JeSimultaniTip(g);
            foreach (KeyValuePair<int, TextBlock> par in nameLabels)
            {
                if (moveDeadlines.ContainsKey(par.Key)) continue;
                par.Value.Text = simultano
                    ? $"{NickZaIgraca(par.Key)} ({PotezNoZaIgraca(g, par.Key)}/{g.MaxBrojPoteza})"
                    : NickZaIgraca(par.Key);
            }
            RefreshTurnIndicator(g, naPotezuPlayerId);
            PrimijeniSkinKockica();
        }

        /// <summary>
        /// Game types in which players move at the same time rather than in turn.
        /// </summary>
        private static bool JeSimultaniTip(Game game) =>
            game.Typ == GameTypes.SoloIgranje || game.Typ == GameTypes.IstovremenoPotez || game.Typ == GameTypes.SvakoZaSebe;

        /// <summary>
        /// Move count of the player's sheet, 0 when the player has none.
        /// </summary>
        private static int PotezNoZaIgraca(Game game, int playerId)
        {
            if (game.MyTiket != null && game.MyTiket.Igrac.PlayerId == playerId)
                return game.MyTiket.PotezNo;
            Tiket t = game.TiketiOdProtivnika.FirstOrDefault(x => x.Igrac.PlayerId == playerId);
            return t != null ? t.PotezNo : 0;
        }

        /// <summary>
        /// Only the game whose board is shown reacts; spectators just refresh labels.
        /// </summary>
        public void StanjeStolaChanged(int gameId)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (CurrentGame == null || CurrentGame.GameId != gameId || !isGameShow) return;
                if (IsSpectating) RefreshNaPotezuLabels(); else SetForNextMove();
            });
        }

        /// <summary>
        /// A new or cleared deadline re-arms the one-time expiry report for that player. Clearing
        /// also blanks the small label beside the name.
        /// </summary>
        public void MoveDeadlineChanged(int gameId, int playerId, DateTime? deadlineUtc)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (CurrentGame == null || CurrentGame.GameId != gameId) return;
                istekloJavljeno.Remove(playerId);
                if (deadlineUtc.HasValue)
                    moveDeadlines[playerId] = deadlineUtc.Value;
                else
                {
                    moveDeadlines.Remove(playerId);
                    if (deadlineLabels.TryGetValue(playerId, out TextBlock lbl))
                    {
                        lbl.Text = "";
                        lbl.Foreground = System.Windows.Media.Brushes.Black;
                    }
                }
                RefreshMoveDeadlines();
            });
        }

        /// <summary>
        /// Reports an expired deadline of another player once; spectators and the user's own
        /// deadline never report.
        /// </summary>
        private void JaviIstekaoRok(int playerId)
        {
            Game g = CurrentGame;
            if (g == null || IsSpectating) return;
            if (Businnes.GlobalCache.Instance.LoggedUser != null
                && playerId == Businnes.GlobalCache.Instance.LoggedUser.PlayerId) return;
            if (!istekloJavljeno.Add(playerId)) return;
            _ = Businnes.Facade.Facade.Instance.SendIstekaoRok(g.GameId);
        }

        /// <summary>
        /// With a single deadline the main countdown shows it and the small label stays empty; with
        /// several, each player's small label shows "(Ns)". Seconds round up, so 4.2 s shows 5 and
        /// blinks red. An expired deadline also triggers the expiry report.
        /// </summary>
        private void RefreshMoveDeadlines()
        {
            if (moveDeadlines.Count == 0)
            {
                txtRokPoteza.Text = "";
                moveDeadlineTimer?.Stop();
                return;
            }
            moveDeadlineBlinkOn = !moveDeadlineBlinkOn;
            bool jedanRok = moveDeadlines.Count == 1;

            if (!jedanRok)
                txtRokPoteza.Text = "";

            // Iterates a copy of the deadlines rather than the dictionary itself.
            foreach (KeyValuePair<int, DateTime> rokIgraca in moveDeadlines.ToList())
            {
                TimeSpan preostalo = rokIgraca.Value - DateTime.UtcNow;
                if (preostalo < TimeSpan.Zero) preostalo = TimeSpan.Zero;
                int sek = (int)Math.Ceiling(preostalo.TotalSeconds);
                string tekst = "(" + sek + "s)";
                Brush boja = (sek <= 5 && moveDeadlineBlinkOn) ? Brushes.Red : Brushes.Black;

                if (jedanRok)
                {
                    txtRokPoteza.Text = sek + " s";
                    txtRokPoteza.Foreground = boja;
                    if (deadlineLabels.TryGetValue(rokIgraca.Key, out TextBlock vLbl))
                        vLbl.Text = "";
                }
                else
                {
                    if (deadlineLabels.TryGetValue(rokIgraca.Key, out TextBlock lbl))
                    {
                        lbl.Text = tekst;
                        lbl.Foreground = boja;
                    }
                }
                if (preostalo <= TimeSpan.Zero)
                    JaviIstekaoRok(rokIgraca.Key);
            }
            if (moveDeadlineTimer == null)
            {
                moveDeadlineTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                moveDeadlineTimer.Tick += (s, e) => RefreshMoveDeadlines();
            }
            moveDeadlineTimer.Start();
        }

        /// <summary>
        /// The old binding is cleared first, so a redraw or spectator mode does not keep showing
        /// the previous sheet's progress.
        /// </summary>
        private void PoveziNapredakUzStatus(Tiket moj)
        {
            if (txtNapredak == null) return;
            BindingOperations.ClearBinding(txtNapredak, TextBlock.TextProperty);
            if (IsSpectating || moj == null)
            {
                txtNapredak.Text = "";
                return;
            }
            Binding napredak = new Binding("DisplayBrojPoteza")
            {
                Source = moj,
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                StringFormat = " · {0}"
            };
            BindingOperations.SetBinding(txtNapredak, TextBlock.TextProperty, napredak);
        }

        /// <summary>
        /// Blank with no one on turn or a single player. A spectator of a simultaneous game sees
        /// the followed player. In IstovremenoPotez, the awaited players are the unfinished ones with the
        /// lowest PotezNo; for example PotezNo 4, 3, 3 lists the two at 3. SoloIgranje and SvakoZaSebe show
        /// nothing.
        /// </summary>
        private void RefreshTurnIndicator(Game game, int naPotezuPlayerId)
        {
            int brojIgraca = (game.MyTiket != null ? 1 : 0) + game.TiketiOdProtivnika.Count;
            if (naPotezuPlayerId == 0 || brojIgraca <= 1)
            {
                txtNaPotezu.Text = "";
                return;
            }
            if (JeSimultaniTip(game))
            {
                if (IsSpectating && gledamId > 0)
                {
                    txtNaPotezu.Text = string.Format(Resource.GetString("IgracJeNaPotezu"), NickZaIgraca(gledamId));
                    return;
                }
                if (game.Typ == GameTypes.IstovremenoPotez)
                {
                    if (!IsSpectating && Businnes.Sto.StoStanje.JeNaPotezu(game.GameId, Businnes.GlobalCache.Instance.LoggedUser?.PlayerId ?? 0))
                    {
                        txtNaPotezu.Text = Resource.GetString(nameof(Resource.TiSiNaPotezu));
                        return;
                    }
                    int minPotezNo = Int32.MaxValue;
                    List<string> imena = new List<string>();
                    List<Tiket> svi = new List<Tiket>();
                    if (game.MyTiket != null) svi.Add(game.MyTiket);
                    svi.AddRange(game.TiketiOdProtivnika);
                    // Players who left are not waited for.
                    foreach (Tiket t in svi.Where(t => t.Igrac.LocalStatus != GameLocalStatuses.Napustio))
                    {
                        if (t.PotezNo < minPotezNo)
                        {
                            minPotezNo = t.PotezNo;
                            imena.Clear();
                        }
                        if (t.PotezNo == minPotezNo) imena.Add(t.Igrac.NickName);
                    }
                    txtNaPotezu.Text = string.Format(Resource.GetString(nameof(Resource.CekaSe)), string.Join(", ", imena));
                    return;
                }
                txtNaPotezu.Text = "";
                return;
            }
            bool trebamJa = !IsSpectating && Businnes.GlobalCache.Instance.LoggedUser != null
                            && naPotezuPlayerId == Businnes.GlobalCache.Instance.LoggedUser.PlayerId;
            txtNaPotezu.Text = trebamJa
                ? Resource.GetString(nameof(Resource.TiSiNaPotezu))
                : string.Format(Resource.GetString(nameof(Resource.IgracJeNaPotezu)), NickZaIgraca(naPotezuPlayerId));
        }

        /// <summary>
        /// Shows the text as a system notice in chat on the UI thread; the game id is not used.
        /// </summary>
        public void RewardNotice(int gameId, string text)
        {
            Application.Current.Dispatcher.Invoke(() => ViewModel.AddSystemNotice(text));
        }

        /// <summary>
        /// After the opponent left and a solo continuation was accepted, the move deadlines go away
        /// and play resumes.
        /// </summary>
        public void PredajaNastavakPrihvacen()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ClearMoveDeadlines();
                ViewModel.AddSystemNotice(
                    Resource.GetString("MsgSoloNastavakInfo")
                    ?? "Protivnik je otišao. Odigraj listić do kraja da upišeš svoj rezultat.");
                SetForNextMove();
            });
        }

        /// <summary>
        /// Works in two passes. First it removes painted proposals whose proposal is gone, points
        /// at another field, or whose button was replaced by a redraw. Then, in pairs games only,
        /// it paints each new proposal whose field exists.
        /// </summary>
        private void OsvjeziPrijedloge()
        {
            Game g = CurrentGame;
            foreach (int sidro in nacrtaniPrijedlozi.Keys.ToList())
            {
                Move prijedlog = g?.Prijedlog(sidro);
                NacrtanPrijedlog nacrtan = nacrtaniPrijedlozi[sidro];
                bool i_dalje_vrijedi = prijedlog != null
                    && prijedlog.ColumnTyp == nacrtan.Kolona
                    && prijedlog.RowTyp == nacrtan.Red
                    && nacrtan.Polje == PoljeTima(sidro, prijedlog.ColumnTyp, prijedlog.RowTyp);
                if (!i_dalje_vrijedi)
                {
                    VratiIzgledPolja(nacrtan);
                    nacrtaniPrijedlozi.Remove(sidro);
                }
            }
            if (g == null || !g.JeParovi) return;
            foreach (KeyValuePair<int, Move> par in g.PrijedloziPoListicu)
            {
                if (nacrtaniPrijedlozi.ContainsKey(par.Key) || par.Value == null) continue;
                Button polje = PoljeTima(par.Key, par.Value.ColumnTyp, par.Value.RowTyp);
                if (polje == null) continue;
                nacrtaniPrijedlozi[par.Key] = NacrtajPrijedlog(polje, par.Key, par.Value);
            }
        }

        /// <summary>
        /// Null when the anchor has no index or the field is not on its sheet.
        /// </summary>
        private Button PoljeTima(int sidroPlayerId, ColumnTyps kolona, RowTyps red)
        {
            return teamButtonsByAnchor.TryGetValue(sidroPlayerId, out Dictionary<(ColumnTyps, RowTyps), Button> mapa)
                && mapa.TryGetValue((kolona, red), out Button dugme)
                ? dugme
                : null;
        }

        /// <summary>
        /// Bindings and old values are saved before they are cleared, then the field shows the
        /// proposed value in the anchor's skin colours (medium purple and white when unset).
        /// </summary>
        private NacrtanPrijedlog NacrtajPrijedlog(Button polje, int sidroPlayerId, Move prijedlog)
        {
            NacrtanPrijedlog nacrtan = new NacrtanPrijedlog
            {
                Polje = polje,
                Kolona = prijedlog.ColumnTyp,
                Red = prijedlog.RowTyp,
                StaraPozadinaBinding = BindingOperations.GetBindingBase(polje, Control.BackgroundProperty),
                StariSadrzajBinding = BindingOperations.GetBindingBase(polje, ContentControl.ContentProperty),
                StaraPozadina = polje.Background,
                StaraBoja = polje.Foreground
            };
            TableSkin skin = SkinCache.TabelaZa(FindTiketByPlayerId(CurrentGame, sidroPlayerId)?.Igrac);
            BindingOperations.ClearBinding(polje, Control.BackgroundProperty);
            BindingOperations.ClearBinding(polje, ContentControl.ContentProperty);
            polje.Background = new SolidColorBrush(SkinRender.SkinColors.ParseColor(skin.PrijedlogBoja, System.Windows.Media.Colors.MediumPurple));
            polje.Foreground = new SolidColorBrush(SkinRender.SkinColors.ParseColor(skin.PrijedlogTekst, System.Windows.Media.Colors.White));
            polje.Content = prijedlog.Value.ToString();
            return nacrtan;
        }

        /// <summary>
        /// A field whose content was not bound is emptied rather than given back its earlier text.
        /// </summary>
        private void VratiIzgledPolja(NacrtanPrijedlog nacrtan)
        {
            if (nacrtan?.Polje == null) return;
            if (nacrtan.StaraPozadinaBinding != null)
                BindingOperations.SetBinding(nacrtan.Polje, Control.BackgroundProperty, nacrtan.StaraPozadinaBinding);
            else
                nacrtan.Polje.Background = nacrtan.StaraPozadina;

            if (nacrtan.StariSadrzajBinding != null)
                BindingOperations.SetBinding(nacrtan.Polje, ContentControl.ContentProperty, nacrtan.StariSadrzajBinding);
            else
                nacrtan.Polje.Content = null;

            nacrtan.Polje.Foreground = nacrtan.StaraBoja;
        }

        /// <summary>
        /// The pending move is committed before pausing so it is not lost.
        /// </summary>
        private async void btnPause_Click(object sender, RoutedEventArgs e)
        {
            CommitPendingMove();
            await Businnes.Facade.Facade.Instance.SetGameLocalStatus(GameLocalStatuses.Pauzira, Businnes.GlobalCache.Instance.MyGame.GameId);
        }

        /// <summary>
        /// Resigning asks for confirmation and returns to the main panel; deleting an unstarted
        /// game does neither.
        /// </summary>
        private async void btnPrekini_Click(object sender, RoutedEventArgs e)
        {
            if (Businnes.GlobalCache.Instance.MyGame.IgraJePocela || !JaSamOwner())
            {
                if (MessageBox.Show(Resource.GetString("PotvrdaPredaje"), Resource.GetString("CmdPredaj"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
                CommitPendingMove();
                Businnes.Facade.Facade.Instance.GameResign(Businnes.GlobalCache.Instance.MyGame.GameId);
                mainWindow.SetPanel(nameof(mainWindow.pnlMaster));
            }
            else
            {
                CommitPendingMove();
                await Businnes.Facade.Facade.Instance.GameDelete(Businnes.GlobalCache.Instance.MyGame.GameId);
            }
        }

        /// <summary>
        /// Setting SpectatingGame makes CurrentGame and IsSpectating follow the spectated game. The
        /// board is cleared and isGameShow reset so the next draw builds it fresh, and the playing
        /// buttons are hidden.
        /// </summary>
        public void EnterSpectatorMode(Game game)
        {
            Businnes.GlobalCache.Instance.SpectatingGame = game;
            ViewModel.OsvjeziZatvaranjePartija();
            jeReplay = false;
            _ = UcitajSkinoveUcesnika();
            stackPanelIgra.Children.Clear();
            isGameShow = false;
            ClearMoveDeadlines();
            btnBacaj.Visibility = Visibility.Collapsed;
            btnPause.Visibility = Visibility.Collapsed;
            btnPrekini.Visibility = Visibility.Collapsed;
            btnLeaveSpectate.Visibility = Visibility.Visible;

            if (IsVisible)
            {
                PrikaziMyTiket();
                PrikaziTiketeOdProtivnike();
                isGameShow = true;
                RefreshNaPotezuLabels();
            }
        }

        private void btnLeaveSpectate_Click(object sender, RoutedEventArgs e) => IzadjiIzPosmatranja();

        /// <summary>
        /// Redraws only when the control's Visibility is Visible, no board for the current game is
        /// drawn, and that game is running with a sheet of the user's.
        /// </summary>
        public void OsiguajNacrtanuTablu()
        {
            if (Visibility != Visibility.Visible || isGameShow) return;
            Game g = CurrentGame;
            if (g == null || g.Status != GameStatuses.UToku || g.MyTiket == null) return;
            Dnevnik.Poruka(nameof(panelGame), $"tabla partije {g.GameId} se ponovo crta");
            stackPanelIgra.Children.Clear();
            PrikaziMyTiket();
            PrikaziTiketeOdProtivnike();
            isGameShow = true;
            RefreshNaPotezuLabels();
        }

        /// <summary>
        /// Ends spectating once the watched game is over, except during a replay. With no game at
        /// all it goes back to the main panel.
        /// </summary>
        public void VratiSeAkoNemaPartije()
        {
            if (Visibility != Visibility.Visible) return;
            OsiguajNacrtanuTablu();
            Game posmatrana = Businnes.GlobalCache.Instance.SpectatingGame;
            if (posmatrana != null && posmatrana.Status != GameStatuses.UToku && !jeReplay)
            {
                Dnevnik.Poruka(nameof(panelGame), $"posmatrana partija {posmatrana.GameId} je završena - izlazim iz posmatranja");
                IzadjiIzPosmatranja();
                return;
            }
            if (CurrentGame != null)
            {
                if (IsSpectating)
                    btnLeaveSpectate.Visibility = Visibility.Visible;
                return;
            }
            Dnevnik.Poruka(nameof(panelGame), "panel igre otvoren bez partije - vraćam na glavni ekran");
            ExitSpectatorMode();
            mainWindow.SetPanel(nameof(mainWindow.pnlMaster));
        }

        /// <summary>
        /// The id is read first because ExitSpectatorMode clears SpectatingGame, and it is used to
        /// unsubscribe from the server.
        /// </summary>
        public void IzadjiIzPosmatranja()
        {
            int? zaOdjavu = Businnes.GlobalCache.Instance.SpectatingGame?.GameId;
            ExitSpectatorMode();
            mainWindow.SetPanel(nameof(mainWindow.pnlMaster));
            if (zaOdjavu.HasValue)
                Businnes.Facade.Facade.Instance.StopSpectateGame(zaOdjavu.Value);
        }

        /// <summary>
        /// Each move becomes one step per recorded roll plus a final step that applies it. The
        /// waits share the move's time: with 3 rolls they are 0.25, 0.25 and 0, then 0.5 for the
        /// move; with 1 roll 0.5 and 0.5; with none the move waits 1.0.
        /// </summary>
        public void PokreniReplay(List<Move> potezi)
        {
            ZaustaviReplay();
            replayKoraci.Clear();
            replayBrojPoteza = potezi?.Count ?? 0;
            foreach (Move p in potezi ?? new List<Move>())
            {
                List<Bacanje> bacanja = BacanjaZapis.Procitaj(p.Bacanja);
                int brojBacanja = bacanja.Count;
                int koraka = brojBacanja + 1;
                for (int k = 0; k < brojBacanja; k++)
                {
                    double frakcija = brojBacanja == 1 ? 0.5
                        : k < brojBacanja - 1 ? 0.5 / (brojBacanja - 1) : 0.0;
                    replayKoraci.Add(new ReplayKorak { Potez = p, Bacanje = bacanja[k], KorakaUPotezu = koraka, Frakcija = frakcija });
                }
                replayKoraci.Add(new ReplayKorak { Potez = p, KorakaUPotezu = koraka, Frakcija = brojBacanja == 0 ? 1.0 : 0.5 });
            }
            replayIndex = 0;
            replayPauziran = false;
            jeReplay = true;

            txtReplayBrzina.Text = Resource.GetString("ReplayBrzina");
            btnReplayPauza.Content = Resource.GetString("ReplayPauza") ?? "Pauza";
            pnlReplayBrzina.Visibility = replayKoraci.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // Runs without awaiting; it shows the profile toggle only when the user took part in
            // the replayed game.
            _ = PripremiIsticanje();
            if (replayKoraci.Count == 0) return;

            replayTimer = new DispatcherTimer { Interval = ReplayInterval() };
            replayTimer.Tick += ReplayTimer_Tick;
            replayTimer.Start();
        }

        /// <summary>
        /// Slider at half: 15000 × 0.5 = 7500 ms per move, so a step with share 0.25 waits 1875 ms.
        /// At the fastest position every wait hits the 30 ms floor.
        /// </summary>
        private TimeSpan ReplayInterval()
        {
            double brzina = sldReplayBrzina.Value / sldReplayBrzina.Maximum;
            double ukupnoMs = ReplayPoPotezuMs * (1.0 - brzina);
            double frakcija = replayIndex < replayKoraci.Count ? replayKoraci[replayIndex].Frakcija : 1.0;
            return TimeSpan.FromMilliseconds(Math.Max(30, ukupnoMs * frakcija));
        }

        /// <summary>
        /// After each step the interval is recomputed from the next step's share, so every step
        /// waits its own part of the move.
        /// </summary>
        private void ReplayTimer_Tick(object sender, EventArgs e)
        {
            if (replayIndex >= replayKoraci.Count)
            {
                ZaustaviReplay();
                return;
            }
            ReplayKorak korak = replayKoraci[replayIndex++];
            if (korak.Bacanje != null)
            {
                PrimijeniSkinKockica(IgracZaId(korak.Potez.PlayerId));
                PrikaziKockice(korak.Bacanje);
            }
            else
            {
                PrimijeniPotezPosmatrac(korak.Potez);
                // A move with no recorded rolls clears the dice when applied.
                if (korak.KorakaUPotezu <= 1)
                    ObjKockice.ResetujKockice();
            }
            replayTimer.Interval = ReplayInterval();
        }

        /// <summary>
        /// Expects at least six values and six hold flags in the recorded roll.
        /// </summary>
        private void PrikaziKockice(Bacanje bacanje)
        {
            ObjKockice.Kocka1 = bacanje.Vrijednosti[0];
            ObjKockice.Kocka2 = bacanje.Vrijednosti[1];
            ObjKockice.Kocka3 = bacanje.Vrijednosti[2];
            ObjKockice.Kocka4 = bacanje.Vrijednosti[3];
            ObjKockice.Kocka5 = bacanje.Vrijednosti[4];
            ObjKockice.Kocka6 = bacanje.Vrijednosti[5];
            ObjKockice.KockaLock1 = bacanje.Zakljucane[0];
            ObjKockice.KockaLock2 = bacanje.Zakljucane[1];
            ObjKockice.KockaLock3 = bacanje.Zakljucane[2];
            ObjKockice.KockaLock4 = bacanje.Zakljucane[3];
            ObjKockice.KockaLock5 = bacanje.Zakljucane[4];
            ObjKockice.KockaLock6 = bacanje.Zakljucane[5];
        }

        private void sldReplayBrzina_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (replayTimer != null)
                replayTimer.Interval = ReplayInterval();
        }

        private void btnReplayPauza_Click(object sender, RoutedEventArgs e)
        {
            if (replayTimer == null) return;
            replayPauziran = !replayPauziran;
            if (replayPauziran)
            {
                replayTimer.Stop();
                btnReplayPauza.Content = Resource.GetString("ReplayNastavi") ?? "Nastavi";
            }
            else
            {
                replayTimer.Start();
                btnReplayPauza.Content = Resource.GetString("ReplayPauza") ?? "Pauza";
            }
        }

        /// <summary>
        /// Unsubscribing and dropping the timer means a stopped replay cannot tick into the board
        /// again.
        /// </summary>
        private void ZaustaviReplay()
        {
            if (replayTimer != null)
            {
                replayTimer.Stop();
                replayTimer.Tick -= ReplayTimer_Tick;
                replayTimer = null;
            }
            jeReplay = false;
        }

        /// <summary>
        /// Outside spectating, or for an unknown id, the logged user is returned.
        /// </summary>
        private Player IgracZaId(int playerId)
        {
            Game g = Businnes.GlobalCache.Instance.SpectatingGame;
            if (g == null) return Businnes.GlobalCache.Instance.LoggedUser;
            if (g.MyTiket != null && g.MyTiket.Igrac.PlayerId == playerId) return g.MyTiket.Igrac;
            return g.TiketiOdProtivnika.FirstOrDefault(t => t.Igrac.PlayerId == playerId)?.Igrac
                ?? Businnes.GlobalCache.Instance.LoggedUser;
        }

        /// <summary>
        /// Applies a move to the spectated game only. A temporal move is a proposal and only
        /// repaints proposals. A real move is added to the right sheet and plays its effect, except
        /// during replay.
        /// </summary>
        private void PrimijeniPotezPosmatrac(Move move)
        {
            Game g = Businnes.GlobalCache.Instance.SpectatingGame;
            if (g == null || g.GameId != move.GameId) return;

            if (move.IsTemporal)
            {
                g.PrimiPrijedlog(move);
                OsvjeziPrijedloge();
                RefreshNaPotezuLabels();
                return;
            }

            bool mojiPotez = g.MyTiket != null && g.MyTiket.Igrac.PlayerId == move.PlayerId;
            bool primljen = mojiPotez
                ? g.PrimiPotezUMojTiket(g.MyTiket, move)
                : g.AddOneMoveOdProtivnika(move);
            if (!primljen) return;

            Tiket t = mojiPotez
                ? g.MyTiket
                : g.TiketiOdProtivnika.FirstOrDefault(x => x.Igrac.PlayerId == move.PlayerId);
            Column kolona = t != null ? t.columns.FirstOrDefault(c => c.Typ == move.ColumnTyp) : null;
            if (!jeReplay)
                PustiEfekat(NadjiPolje(kolona, move.RowTyp), move.RowTyp, move.Value, t?.Igrac);
            OsvjeziPrijedloge();
            RefreshNaPotezuLabels();
        }

        /// <summary>
        /// The spectated game's id is read before clearing it, so its chat tab is closed and the
        /// user's own game chat is added back.
        /// </summary>
        private void ExitSpectatorMode()
        {
            ZaustaviReplay();
            pnlReplayBrzina.Visibility = Visibility.Collapsed;
            btnIstakniProfil.Visibility = Visibility.Collapsed;
            txtIstaknutaStatus.Visibility = Visibility.Collapsed;
            int? spectatingGameId = Businnes.GlobalCache.Instance.SpectatingGame?.GameId;
            Businnes.GlobalCache.Instance.SpectatingGame = null;
            if (spectatingGameId.HasValue)
            {
                ViewModel.DeteleGameTab(spectatingGameId.Value);

                if (Businnes.GlobalCache.Instance.MyGame != null)
                    ViewModel.AddGameChat(Businnes.GlobalCache.Instance.MyGame);
            }
            ViewModel.OsvjeziZatvaranjePartija();
            stackPanelIgra.Children.Clear();
            isGameShow = false;
            ClearMoveDeadlines();
            btnBacaj.Visibility = Visibility.Visible;
            btnPause.Visibility = Visibility.Visible;
            btnPrekini.Visibility = Visibility.Visible;
            btnLeaveSpectate.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs on the UI thread. It looks for the game among all the user's games and then hands
        /// the move to the spectator path, which ignores it unless it belongs to the spectated
        /// game.
        /// </summary>
        public void MoveIsPlayed(object sender)
        {
            Move newMove = (Move)sender;
            Application.Current.Dispatcher.Invoke(() =>
            {
                bool moveIsPlayed = false;
                foreach (Game game in Businnes.GlobalCache.Instance.Games)
                {
                    if (game.GameId == newMove.GameId)
                    {
                        // Games without a sheet of the user's are not updated here.
                        if (game.MyTiket == null) break;
                        if (newMove.IsTemporal)
                        {
                            game.PrimiPrijedlog(newMove);
                            if (Businnes.GlobalCache.Instance.MyGame == null
                                || Businnes.GlobalCache.Instance.MyGame.GameId != game.GameId) break;
                            SetForNextMove();
                            break;
                        }
                        if (game.MyTiket.Igrac.PlayerId == newMove.PlayerId)
                        {
                            // Only a move ahead of the sheet is applied, so the echo of a move
                            // this client already committed is ignored. A pending move is undone
                            // first, and a gap in move numbers triggers a resync.
                            if (game.MyTiket.PotezNo < newMove.MoveNo)
                            {
                                if (pendingButton != null)
                                    UndoPendingMove();
                                moveIsPlayed = game.PrimiPotezUMojTiket(game.MyTiket, newMove);
                                if (!game.JeParovi)
                                    ObjKockice.ResetujKockice();
                                if (!moveIsPlayed)
                                {
                                    Dnevnik.Poruka(nameof(panelGame) + "." + nameof(MoveIsPlayed),
                                        $"rupa u potezima (stigao {newMove.MoveNo}, imam {game.MyTiket.PotezNo}) - sinhronizujem");
                                    PresinhronizujPartiju(game.GameId);
                                }
                                else if (Businnes.GlobalCache.Instance.MyGame != null
                                    && Businnes.GlobalCache.Instance.MyGame.GameId == game.GameId)
                                {
                                    Column kolona = game.MyTiket.columns.FirstOrDefault(c => c.Typ == newMove.ColumnTyp);
                                    PustiEfekat(NadjiPolje(kolona, newMove.RowTyp), newMove.RowTyp, newMove.Value, game.MyTiket.Igrac);
                                }
                            }
                        }
                        else
                        {
                            // A pending move is undone when the incoming move belongs to the sheet
                            // being edited, as with a partner writing to the shared team sheet.
                            if (pendingButton != null && EditTiket()?.Igrac?.PlayerId == newMove.PlayerId)
                                UndoPendingMove();
                            moveIsPlayed = game.AddOneMoveOdProtivnika(newMove);
                            if (!moveIsPlayed)
                            {
                                Dnevnik.Poruka(nameof(panelGame) + "." + nameof(MoveIsPlayed),
                                    $"rupa u protivnikovim potezima (stigao {newMove.MoveNo}) - sinhronizujem");
                                PresinhronizujPartiju(game.GameId);
                            }
                            if (moveIsPlayed && Businnes.GlobalCache.Instance.MyGame != null
                                && Businnes.GlobalCache.Instance.MyGame.GameId == game.GameId)
                            {
                                Tiket t = game.TiketiOdProtivnika.FirstOrDefault(x => x.Igrac.PlayerId == newMove.PlayerId);
                                Column kolona = t != null ? t.columns.FirstOrDefault(c => c.Typ == newMove.ColumnTyp) : null;
                                PustiEfekat(NadjiPolje(kolona, newMove.RowTyp), newMove.RowTyp, newMove.Value, t?.Igrac);
                            }
                        }
                        // Turn state refreshes only after a move was applied to the game the user
                        // is playing.
                        if (!moveIsPlayed || Businnes.GlobalCache.Instance.MyGame == null || Businnes.GlobalCache.Instance.MyGame.GameId != game.GameId) break;
                        SetForNextMove();
                        break;
                    }
                }
                PrimijeniPotezPosmatrac(newMove);
            });
        }

        /// <summary>
        /// Enter sends the text to the selected tab. Private messages are shown locally before
        /// sending and get the server's id afterwards; any error is logged.
        /// </summary>
        private async void TxtMessage_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter && tcMessage.SelectedItem != null && !string.IsNullOrWhiteSpace(txtMessage.Text))
                {
                    MyTabItem tabItem = (MyTabItem)tcMessage.SelectedItem;
                    Message msg = new Message(Businnes.GlobalCache.Instance.LoggedUser.PlayerId, txtMessage.Text);
                    msg.messageTyp = tabItem.Typ;
                    msg.ContextKomeId = tabItem.ContextId;
                    txtMessage.Text = "";

                    bool privatna = tabItem.Typ == MessageTyp.OnePlayer;
                    if (privatna)
                        tabItem.AddChatText(msg);

                    int serverskiId = await Businnes.Facade.Facade.Instance.AddMessage(msg);
                    if (privatna && serverskiId > 0)
                        msg.MessageId = serverskiId;
                }
            }
            catch (Exception ex) { Dnevnik.Greska(ex); }
        }

        private void tcMessage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tcMessage.SelectedItem == null) return;
            ((MyTabItem)tcMessage.SelectedItem).SetIsNewMessage(false);
        }

        private void PorukaMenu_Opened(object sender, RoutedEventArgs e) =>
            panelMaster.PorukaMenuOpened(sender);

        /// <summary>
        /// Reports the message the context menu was opened on through the main panel.
        /// </summary>
        private async void menuPrijaviPoruku_Click(object sender, RoutedEventArgs e)
        {
            if (mainWindow?.pnlMaster != null)
                await mainWindow.pnlMaster.PrijaviPoruku(panelMaster.PorukaIzMenija(sender));
        }

        private void IgracOtvoren(Player player)
        {
            if (player == null) return;
            OtvoriStatistiku(player.PlayerId);
        }

        private void OtvoriStatistiku(int playerId)
        {
            mainWindow.pnlPlayerStats.PlayerId = playerId;
            mainWindow.SetPanel(nameof(mainWindow.pnlPlayerStats));
        }

        private void BtnHelpGame_Click(object sender, RoutedEventArgs e)
        {
            HelpWindow.ShowSection("tok-partije");
        }

        /// <summary>
        /// The button's Tag is the tab type and its Uid the context id. Closing a private tab also
        /// closes that chat on the server, and a bad Uid is logged.
        /// </summary>
        private void MsgTabDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                MessageTyp typ = (MessageTyp)btn.Tag;
                int contextId = Int32.Parse(btn.Uid);
                if (typ == MessageTyp.OnePlayer)
                    Businnes.Facade.Facade.Instance.ClosePrivateChat(contextId);
                ViewModel.DeteleTab(typ, contextId);
            }
            catch (Exception ex) { Dnevnik.Greska(ex); }
        }

        /// <summary>
        /// Resyncs only when the lagging game is the user's current game.
        /// </summary>
        public void UzmiSnimakPartije(int gameId)
        {
            Game trenutnaIgra = Businnes.GlobalCache.Instance.MyGame;
            if (trenutnaIgra == null || trenutnaIgra.GameId != gameId) return;
            Dnevnik.Poruka(nameof(panelGame), $"partija {gameId} je zaostala - uzimam snimak");
            PresinhronizujPartiju(gameId);
        }

        /// <summary>
        /// Requests made while a resync runs merge into one extra pass, so three requests during a
        /// run cause one more sync. Queued move sends are awaited first so the snapshot includes
        /// them.
        /// </summary>
        private void PresinhronizujPartiju(int gameId)
        {
            if (sinhronizacijaUToku)
            {
                trebaJosJednom = true;
                return;
            }
            sinhronizacijaUToku = true;
            trebaJosJednom = false;
            Task.Run(async () =>
            {
                try
                {
                    await SacekajPoslataSlanja();
                    await Businnes.Facade.Facade.Instance.SinhronizujPartiju(gameId);
                    Application.Current.Dispatcher.Invoke(PrimijeniSnimak);
                    if (trebaJosJednom)
                    {
                        trebaJosJednom = false;
                        await Businnes.Facade.Facade.Instance.SinhronizujPartiju(gameId);
                        Application.Current.Dispatcher.Invoke(PrimijeniSnimak);
                    }
                }
                catch (Exception ex) { Dnevnik.Greska("panelGame.PresinhronizujPartiju", ex); }
                finally { sinhronizacijaUToku = false; }
            });
        }

        /// <summary>
        /// Acquiring and releasing at once returns only after every send queued earlier has
        /// finished.
        /// </summary>
        private async Task SacekajPoslataSlanja()
        {
            await slanjeReda.WaitAsync();
            slanjeReda.Release();
        }

        /// <summary>
        /// Clearing isGameShow forces OsiguajNacrtanuTablu to rebuild the board from the new
        /// snapshot.
        /// </summary>
        private void PrimijeniSnimak()
        {
            ObjKockice.ResetujKockice();
            isGameShow = false;
            OsiguajNacrtanuTablu();
            SetForNextMove();
        }

        /// <summary>
        /// Members used to drive the panel programmatically; they go through the same click paths
        /// and checks as the user does.
        /// </summary>
        public Kockice BotKockice => ObjKockice;
        public Tiket BotTiket() => EditTiket();
        public bool BotMozeBacati => !IsSpectating && btnBacaj != null && btnBacaj.IsEnabled;
        public bool BotCekaNajavu => cekamNajavu;

        public void BotBaci()
        {
            if (!BotMozeBacati) return;
            btnBacaj_Click(btnBacaj, null);
        }

        /// <summary>
        /// The field is found by the Column reference. If none matches, diagnostics are logged and
        /// false is returned; otherwise the normal click path runs, with all its refusals.
        /// </summary>
        public bool BotKlikNaPolje(Column kolona, RowTyps red)
        {
            Button dugme = NadjiDugmePolja(stackPanelIgra, kolona, red);
            if (dugme == null)
            {
                DijagnostikaPolja(kolona, red);
                return false;
            }
            BtnClick(dugme, null);
            Dnevnik.Dij(nameof(panelGame) + ".BotKlikNaPolje",
                $"klik {kolona.Typ}/{red} -> poljePrazno={kolona.JePrazno(red)} " +
                $"prikaz={kolona.Prikaz(red)} bacanja={Businnes.GlobalCache.Instance.MyGame?.MyTiket?.PotezNo}");
            return true;
        }

        /// <summary>
        /// Counts buttons by column type, by type and row, and by column reference, which tells
        /// whether the field is missing from the board or the Column instance differs from the
        /// drawn one.
        /// </summary>
        private void DijagnostikaPolja(Column kolona, RowTyps red)
        {
            int istiTip = 0, istaReferenca = 0, istiTipIRed = 0;
            SviPodaciDugmadi(stackPanelIgra, (c, r) =>
            {
                if (c.Typ == kolona.Typ) istiTip++;
                if (ReferenceEquals(c, kolona)) istaReferenca++;
                if (c.Typ == kolona.Typ && r == red) istiTipIRed++;
            });
            Tiket edit = EditTiket();
            bool uEdit = edit != null && edit.columns.Any(c => ReferenceEquals(c, kolona));
            Dnevnik.Poruka(nameof(panelGame),
                $"polje {kolona.Typ}/{red} nije nadjeno: dugmadi istog tipa={istiTip}, "
                + $"tip+red={istiTipIRed}, ista referenca kolone={istaReferenca}, "
                + $"kolona je u EditTiket={uEdit}, tabela nacrtana={isGameShow}");
        }

        /// <summary>
        /// Depth-first walk that calls the action for every button tagged with a Column and a
        /// RowTyps.
        /// </summary>
        private static void SviPodaciDugmadi(DependencyObject korijen, Action<Column, RowTyps> radi)
        {
            if (korijen == null) return;
            int n = VisualTreeHelper.GetChildrenCount(korijen);
            for (int i = 0; i < n; i++)
            {
                DependencyObject dijete = VisualTreeHelper.GetChild(korijen, i);
                if (dijete is Button dugme && dugme.Tag is object[] tag && tag.Length >= 2
                    && tag[0] is Column kol && tag[1] is RowTyps red)
                    radi(kol, red);
                SviPodaciDugmadi(dijete, radi);
            }
        }

        /// <summary>
        /// Depth-first, first match wins; unlike NadjiPolje it accepts tags with more than two
        /// entries.
        /// </summary>
        private static Button NadjiDugmePolja(DependencyObject korijen, Column kolona, RowTyps red)
        {
            if (korijen == null) return null;
            int n = VisualTreeHelper.GetChildrenCount(korijen);
            for (int i = 0; i < n; i++)
            {
                DependencyObject dijete = VisualTreeHelper.GetChild(korijen, i);
                if (dijete is Button dugme && dugme.Tag is object[] tag && tag.Length >= 2
                    && tag[0] == (object)kolona && tag[1] is RowTyps r && r == red)
                    return dugme;
                Button nadjeno = NadjiDugmePolja(dijete, kolona, red);
                if (nadjeno != null) return nadjeno;
            }
            return null;
        }

        /// <summary>
        /// True only during a replay of a game in which the logged user played.
        /// </summary>
        private bool GledamSvojuPartiju()
        {
            Game g = Businnes.GlobalCache.Instance.SpectatingGame;
            Player ja = Businnes.GlobalCache.Instance.LoggedUser;
            return jeReplay && g != null && ja != null && g.IgraciUIgri != null
                && g.IgraciUIgri.Any(t => t.Igrac != null && t.Igrac.PlayerId == ja.PlayerId);
        }

        /// <summary>
        /// Hides the controls first, then shows them only for the user's own game, marked by
        /// whether the profile already features this game.
        /// </summary>
        private async Task PripremiIsticanje()
        {
            btnIstakniProfil.Visibility = Visibility.Collapsed;
            txtIstaknutaStatus.Visibility = Visibility.Collapsed;
            if (!GledamSvojuPartiju()) return;

            ProfilPodesavanjaResponse p = await Businnes.Facade.Facade.Instance.ProfilPodesavanja();
            int gameId = Businnes.GlobalCache.Instance.SpectatingGame?.GameId ?? 0;
            istaknutaJeOva = p != null && gameId > 0 && p.IstaknutaPartijaId == gameId;
            OsvjeziIsticanje();
        }

        private void OsvjeziIsticanje()
        {
            btnIstakniProfil.Visibility = Visibility.Visible;
            btnIstakniProfil.Content = istaknutaJeOva
                ? (Resource.GetString("ProfilUkloniIstaknutu") ?? "Ukloni s profila")
                : (Resource.GetString("ProfilIstakni") ?? "Istakni na profilu");
            txtIstaknutaStatus.Text = istaknutaJeOva
                ? (Resource.GetString("ProfilIstaknutaJeste") ?? "Ova partija stoji na tvom profilu.")
                : string.Empty;
            txtIstaknutaStatus.Visibility = istaknutaJeOva ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Toggles the featured game; sending 0 removes it. A non-empty error shows a warning and
        /// leaves the state as it was.
        /// </summary>
        private async void btnIstakniProfil_Click(object sender, RoutedEventArgs e)
        {
            int gameId = Businnes.GlobalCache.Instance.SpectatingGame?.GameId ?? 0;
            if (gameId == 0) return;
            bool da = !istaknutaJeOva;
            btnIstakniProfil.IsEnabled = false;
            string greska = await Businnes.Facade.Facade.Instance.PostaviIstaknutu(da ? gameId : 0, string.Empty);
            btnIstakniProfil.IsEnabled = true;
            if (greska.Length > 0)
            {
                MessageBox.Show(
                    Window.GetWindow(this),
                    Resource.GetString("MsgServerNeRadi") ?? "Server trenutno ne odgovara.",
                    "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            istaknutaJeOva = da;
            OsvjeziIsticanje();
        }
    }
}
