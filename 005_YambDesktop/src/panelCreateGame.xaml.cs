/*
 * Drives a panel that either builds a new game or shows an existing one in its waiting stage. For
 * a new game it edits the Game held in editGame through data-bound properties and the named
 * controls; for an existing one it locks the controls and shows the buttons that fit the logged
 * user's role. Control changes are routed into PodesiDozvoleZaKontrole, which uses the
 * kontroleSeprilagodjavaju flag so its own programmatic changes do not re-enter it, and which
 * re-derives player count, Rangiranost, move type, the solo box and the time controls through
 * PravilaPartije. SetStatusThisDialog runs each time the panel becomes visible and picks its mode
 * from isNewGame, which NewGameAdded and GameStatusChanged set. Server actions go through
 * Facade.Instance, while player-list updates arrive as GlobalCache InternalChanged events and are
 * marshalled onto the UI thread.
 */
using Businnes;
using Businnes.Facade;
using Common;
using Ixvavia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace YambDesktop
{
    public partial class panelCreateGame : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Taken from Application.Current.MainWindow in the constructor with an as-cast, so it is
        /// null when the main window is of another type; panel switches and the context-menu
        /// actions all go through it.
        /// </summary>
        public MainWindow mainWindow;
        /// <summary>
        /// Holds one Rangiranost per VrstaRangiranosti value, in enum order, and keeps those same
        /// instances for the panel's lifetime. SelectedRangiranost finds items by Vrsta, and
        /// PostaviDozvoljeneRangiranosti flips their IsEnabled, so the combo and the rules share
        /// one set of objects.
        /// </summary>
        public List<Rangiranost> RangiranostList { get; set; }

        /// <summary>
        /// Privremeni flag za programsko postavljanje kontrola igre (bez okidanja događaja)
        /// </summary>
        private bool kontroleSeprilagodjavaju = false;

        /// <summary>
        /// The Game being created or shown. SetStatusThisDialog swaps in a fresh Game the first
        /// time a given player opens a new game, and NewGameAdded swaps in the server's game once
        /// it is saved; every bound property below reads through whichever instance is current.
        /// </summary>
        public Game editGame { get; set;}
        /// <summary>
        /// True while the panel creates a game, false while it shows an existing one read-only.
        /// PodesiDozvoleZaKontrole returns at once when this is false, and MoguMijenjatiBrojKockica
        /// uses it to lock the 5/6 dice choice.
        /// </summary>
        public bool isNewGame = true;

        /// <summary>
        /// Broj igrača iz prethodnog postavljanja kontrola (vidi PodesiDozvoleZaKontrole)
        /// </summary>
        private double prethodniBrojIgraca = 2;

        /// <summary>
        /// Igrač za kojeg je zadnji put podešena nova igra — svježe postavke pri otvaranju.
        /// </summary>
        internal int? novaIgraPodesenaZaIgraca;

        /// <summary>
        /// The DataContext is set and RangiranostList is filled before InitializeComponent, so
        /// bindings that resolve while the XAML loads already find the list and editGame. Selection
        /// events raised during loading reach PodesiDozvoleZaKontrole, which returns early because
        /// IsLoaded is still false.
        /// </summary>
        public panelCreateGame()
        {
            this.DataContext = this;
            editGame = new Game();
            editGame.Owner = GlobalCache.Instance.LoggedUser;
            RangiranostList = new List<Rangiranost>();
            foreach (var enumValue in Enum.GetValues(typeof(Common.VrstaRangiranosti)))
            {
                Rangiranost r = new Rangiranost();
                r.Vrsta=(Common.VrstaRangiranosti)enumValue;
                // The display name comes from the Translator key "Rangiranost" plus the enum name;
                // for example, the value Slobodna reads the key "RangiranostSlobodna".
                r.VrstaName = Translator.Instance["Rangiranost" + enumValue.ToString()];
                RangiranostList.Add(r);
            }
            InitializeComponent();
            this.mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            // SetTexts writes into named controls, so it has to run after InitializeComponent has
            // created them.
            SetTexts();
        }

        /// <summary>
        /// Popunjava tekstove ekrana nove partije na jeziku iz resursa (poziva se i pri promjeni jezika).
        /// </summary>
        internal void SetTexts()
        {
            // Also called on a language change, so every label is read again from the resources
            // and nothing here keeps earlier text.
            txtBrojIgraca.Text = AppRes.Resource.GetString("BrojIgraca");
            txtIgraciHeader.Text = AppRes.Resource.GetString("Igraci");
            txtVrijemeZaPotez.Text = AppRes.Resource.GetString("VrijemeZaPotez") + ":";
            txtRokZavrsetka.Text = AppRes.Resource.GetString("RokZavrsetka") + ":";
            chkBezLimita.Content = AppRes.Resource.GetString("BezOgranicenja");
            chkSoloIgranje.Content = AppRes.Resource.GetString("VrstaPotezaSoloIgranje");
            Common.Game.ResetVrstaPotezaList();
            foreach (Rangiranost rang in RangiranostList)
            {
                // Only the names are refreshed and the Rangiranost objects stay the same, so the
                // current selection in the ranking combo keeps its identity across a language
                // change.
                rang.VrstaName = Translator.Instance["Rangiranost" + rang.Vrsta.ToString()];
            }
            // The reward message is built from translated text, so it is raised again to be
            // re-read in the new language.
            NotifyPropertyChanged("Porukaonagradi");
            // The save button's text depends on the solo box, so it is rebuilt from the current
            // box state rather than set once here.
            PostaviTekstDugmetaDodaj();
            btnDelete.Content = AppRes.Resource.GetString("CmdObrisiIgru");
            btnJoin.Content = AppRes.Resource.GetString("CmdPrikljuciSe");
            btnLeave.Content = AppRes.Resource.GetString("CmdNapustiIgru");
            btnStart.Content = AppRes.Resource.GetString("CmdStartujIgru");
            btnCancel.Content = AppRes.Resource.GetString("CmdNazadULobi");
        }

        /// <summary>
        /// Tekst glavnog dugmeta: u solo partiji dodaje i startuje igru, inače samo dodaje.
        /// </summary>
        private void PostaviTekstDugmetaDodaj()
        {
            // IsChecked is a nullable bool; comparing it with true treats both unchecked and
            // indeterminate as a non-solo game.
            bool jeSolo = chkSoloIgranje.IsChecked == true;
            btnSave.Content = AppRes.Resource.GetString(jeSolo ? "CmdAddAndStartGame" : "CmdAddGame");
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(String property) 
        { 
            if (PropertyChanged != null) 
            { 
                PropertyChanged(this, new PropertyChangedEventArgs(property)); 
            }
        }

        /// <summary>
        /// Reads and writes the static custom column list in Common.KombinacijeKolona rather than
        /// per-panel state, so a value set here replaces the list that ChcColumn_Click and
        /// IskljuciDirigovanu also tick.
        /// </summary>
        public List<ColumnTypClass> CustomKombinacija
        {
            set
            {
                Common.KombinacijeKolona.CustomKombinacija.ListKolona= value;
            }
            get
            {
                return Common.KombinacijeKolona.CustomKombinacija.ListKolona;
            }
        }
        /// <summary>
        /// Returns the shared static list of combinations. The code maps the combination combo's
        /// SelectedIndex to KombinacijaName by casting in both directions, and treats index 0 as
        /// the custom combination whose columns the player ticks.
        /// </summary>
        public List<Kombinacija> CombinacijaKolonaList
        {
            get
            {
                return Common.KombinacijeKolona.MVVMKombinacije;
            }
        }
        public Kombinacija SelectedKombinacijaKolona
        {   get
            {
                return this.editGame.SelectedKombinacijaKolona;
            }
            set
            {
                // Predefined combinations always start fully checked; only Null keeps the columns
                // the player picked.
                this.editGame.SetSelektovanaKombinacija(value.Name);
                // Predefinisana kombinacija: sve njene kolone su čekirane
                if (value.Name != KombinacijaName.Null)
                {
                    // A click in the column list can untick a column of a predefined combination
                    // directly; re-ticking every column here means that choosing a predefined
                    // combination again brings back its full set.
                    foreach (ColumnTypClass column in value.ListKolona)
                    {
                        column.IsChecked = true;
                    }
                }
                // Ranking permissions depend on whether the combination is Null, so they are
                // recomputed on every selection.
                PostaviDozvoljeneRangiranosti();
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(SelectedKombinacijaKolona)));     
                PropertyChanged(this, new PropertyChangedEventArgs("Porukaonagradi"));
            }
        }
        /// <summary>
        /// Counts the checked columns of the selected combination, takes the player count from
        /// numPlayerCount when it exists, and asks TokenManager for the reward. Example: with 6
        /// checked columns, 3 players and JeParovi false, brojRazigranihKolona is 2, so
        /// GetNagraduZaPartiju receives (Rangiranost, 6, 2). A solo game with 1 player gives max(0,
        /// 0) = 0, while a pairs game always passes 1. The result is inserted as argument 0 of the
        /// translated PorukaONagradi text.
        /// </summary>
        public string Porukaonagradi
        {
            get
            {
                int brojOdigranihKolona = this.editGame.SelectedKombinacijaKolona.ListKolona.FindAll(k => k.IsChecked).Count;
                // numPlayerCount is still null while bindings resolve before InitializeComponent
                // has assigned it, so the stored PlayerCount of editGame is used instead.
                int brojIgracaZaToken = numPlayerCount != null ? (int)numPlayerCount.Value : this.editGame.PlayerCount;
                int brojRazigranihKolona = this.editGame.JeParovi ? 1 : Math.Max(0, brojIgracaZaToken - 1);
                int nagradaPartije = TokenManager.GetNagraduZaPartiju(this.editGame.Rangiranost, brojOdigranihKolona, brojRazigranihKolona);

                return string.Format(Ixvavia.Translator.Instance["PorukaONagradi"] , nagradaPartije);
            }
        }
        public Common.Rangiranost SelectedRangiranost
        {
            get
            {
                // List.Find returns null when no item has the game's Rangiranost, which leaves the
                // combo without a selection.
                return RangiranostList.Find(s => s.Vrsta == editGame.Rangiranost);
            }

            set
            {
            // The steps run in order: store the kind, notify, fix the dice count, recompute
            // move-type permissions, then notify the three dice-related properties that derive
            // from the new values. Example: choosing Rangirana sets BrojKockica to 5, so
            // Igra6Kockica reads false, JeRangirano true and MoguMijenjatiBrojKockica false. A
            // kind not listed in the switch leaves BrojKockica unchanged.
            this.editGame.Rangiranost = value.Vrsta; 
            PropertyChanged(this, new PropertyChangedEventArgs(nameof(SelectedRangiranost)));     
            PropertyChanged(this, new PropertyChangedEventArgs("Porukaonagradi"));     
            switch (value.Vrsta)
            {
                case VrstaRangiranosti.Rangirana:
                case VrstaRangiranosti.ParoviRangirana:
                    this.editGame.BrojKockica = 5;
                    break;
                case VrstaRangiranosti.Slobodna:
                case VrstaRangiranosti.ParoviSlobodna:
                    this.editGame.BrojKockica = 6;
                    break;
            }
            // PostaviDozvoljeneTipovePoteza also reads igraSeDirigovana, so the permitted move
            // types reflect both the new kind and the columns of the current combination.
            PostaviDozvoljeneTipovePoteza(value.Vrsta);
            PropertyChanged(this, new PropertyChangedEventArgs(nameof(Igra6Kockica)));
            PropertyChanged(this, new PropertyChangedEventArgs(nameof(JeRangirano)));
            PropertyChanged(this, new PropertyChangedEventArgs(nameof(MoguMijenjatiBrojKockica)));
            }   
        }

        /// <summary>
        /// Nerangirane partije (Regularna) mogu imati 5 ili 6 kockica
        /// </summary>
        public bool Igra6Kockica
        {
            get
            {
                // Any count of 6 or more reads as the six-dice game.
                return this.editGame.BrojKockica >= 6;
            }
            set
            {
                // Maps true to 6 and false to 5. A later change of SelectedRangiranost overwrites
                // this with the fixed count for the listed kinds.
                this.editGame.BrojKockica = value ? 6 : 5;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(Igra6Kockica)));
            }
        }

        /// <summary>
        /// Rangirana 5k i timska 5k partija imaju fiksan broj kockica — bez izbora
        /// </summary>
        public bool JeRangirano
        {
            get 
            { 
                // Only the 5-dice kinds count here. With Slobodna and ParoviSlobodna the 5/6 buttons
                // stay enabled for a new game.
                return this.editGame.Rangiranost == VrstaRangiranosti.Rangirana ||
                       this.editGame.Rangiranost == VrstaRangiranosti.ParoviRangirana; 
            }
        }

        /// <summary>
        /// Izbor 5/6 kockica dostupan samo pri kreiranju nerangirane partije
        /// </summary>
        public bool MoguMijenjatiBrojKockica
        {
            get
            {
                // Neither isNewGame nor Rangiranost raises a change by itself, so
                // SetStatusThisDialog and the SelectedRangiranost setter raise this property
                // explicitly whenever either may have changed.
                return this.isNewGame && !JeRangirano;
            }
        }

        /// <summary>
        /// Da li je među kolonama izabrane kombinacije dirigovana kolona.
        /// </summary>
        private bool igraSeDirigovana => PravilaPartije.ImaDirigovanu(editGame.SelectedKombinacijaKolona.ListKolona);

        /// <summary>
        /// Postavlja koje rangiranosti su izborive za trenutno izabranu kombinaciju kolona.
        /// </summary>
        private void PostaviDozvoljeneRangiranosti()
        {
            // Only the Null combination counts as free. Each item's IsEnabled is then taken from
            // PravilaPartije.RangiranostDozvoljena for that kind and that flag.
            bool jeSlobodnaKombinacija = editGame.SelectedKombinacijaKolona.Name == KombinacijaName.Null;
            foreach (Rangiranost r in RangiranostList)
            {
                r.IsEnabled = PravilaPartije.RangiranostDozvoljena(r.Vrsta, jeSlobodnaKombinacija);
            }
        }

        /// <summary>
        /// Postavlja koje vrste poteza su izborive za trenutnu rangiranost.
        /// </summary>
        private void PostaviDozvoljeneTipovePoteza(VrstaRangiranosti rangiranost)
        {
            // Game.VrstaPotezaList is static, and the move-type dropdown is filled with a ToList
            // copy of references to the same objects, so the IsEnabled values set here are the
            // ones the dropdown items show.
            foreach (var item in Game.VrstaPotezaList)
            {
                item.IsEnabled = PravilaPartije.TipDozvoljen(item.Typ, rangiranost, igraSeDirigovana);
            }
        }

        /// <summary>
        /// Redoslijed u padajućoj listi izbora vrste poteza.
        /// </summary>
        private static int SortKljucTipaPoteza(GameTypes typ)
        {
            // Gives SoloIgranje and any other type outside the four listed the key 99, so they
            // sort after the listed types; LINQ OrderBy is stable, so equal keys keep the order
            // they have in VrstaPotezaList.
            switch (typ)
            {
                case GameTypes.SvakoZaSebe: return 0;
                case GameTypes.IstovremenoPotez: return 1;
                case GameTypes.StandardniPotez: return 2;
                case GameTypes.URazlicitimVremenima: return 3;
                default: return 99;
            }
        }

        public VrstaPoteza SelectedVrstaPoteza
        {
            get
            {
                return this.editGame.SelectedVrstaPoteza;
            }
            set
            {
                // Writes straight into editGame; permissions that depend on the move type are
                // updated from the combo's SelectionChanged handler, not here.
                this.editGame.SelectedVrstaPoteza = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(SelectedVrstaPoteza)));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed on every Loaded and removed in UserControl_Unloaded, so each load is
            // balanced by one unload. The dropdown built next leaves SoloIgranje out and sorts the
            // rest with SortKljucTipaPoteza.
            GlobalCache.Instance.InternalChanged += Refresh_InternalChanged;
            // Padajuća lista vrste poteza bez SoloIgranje, poredana po SortKljucTipaPoteza
            cboGameTyp.ItemsSource = Game.VrstaPotezaList
                .Where(g => g.Typ != Common.GameTypes.SoloIgranje)
                .OrderBy(g => SortKljucTipaPoteza(g.Typ))
                .ToList();
            
                // SoloIgranje is left out of the dropdown and also disabled in the shared list. Solo
                // selects it only from code.
                Common.Game.VrstaPotezaList.Find(g => g.Typ == Common.GameTypes.SoloIgranje).IsEnabled = false;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is a boxed bool; the setup runs only when the panel becomes visible, not
            // when it is hidden.
            if ((bool)e.NewValue == true)
            {
                SetStatusThisDialog();
                // A started existing game gets the interrupt text because btnDelete_Click resigns
                // such a game instead of deleting it; for a new game the button is collapsed by
                // SetStatusThisDialog anyway.
                if (!this.isNewGame && this.editGame.IgraJePocela)
                {
                    btnDelete.Content = AppRes.Resource.GetString("CmdPrekini");
                }
                else
                {
                    btnDelete.Content = AppRes.Resource.GetString("CmdObrisiIgru");
                }
            }
        }
        /// <summary>
        /// "0" clears the message and re-enables saving, "1" shows Off line and disables saving,
        /// and any other text is shown as-is while leaving the save button's state untouched.
        /// </summary>
        public void SetAppMessage(string msg)
        {
            switch (msg)
            {
                case "0":
                    this.txtAppMessage.Text = "";
                    this.btnSave.IsEnabled = true;
                    break;
                case "1":
                    this.txtAppMessage.Text = "Off line";
                    this.btnSave.IsEnabled = false;
                    break;
                default:
                    this.txtAppMessage.Text = msg;
                    break;
            }
        }
        public void SetStatusThisDialog()
        {
            // Without a logged user nothing is set up and no property changes are raised, since
            // both branches below read the logged user's PlayerId.
            if (GlobalCache.Instance.LoggedUser == null)
            {
                return;
            }
            // Raised first so the 5/6 dice buttons follow the current isNewGame before the rest of
            // the dialog is arranged.
            PropertyChanged(this, new PropertyChangedEventArgs(nameof(MoguMijenjatiBrojKockica)));
            if (isNewGame)
            {
                this.btnSave.Visibility = Visibility.Visible;
                this.btnDelete.Visibility = Visibility.Collapsed;
                this.btnJoin.Visibility = Visibility.Collapsed;
                this.btnLeave.Visibility = Visibility.Collapsed;
                this.btnCancel.Visibility = Visibility.Visible;
                this.btnStart.Visibility = Visibility.Collapsed;
                this.cboGameTyp.IsEnabled = true;
                this.numPlayerCount.IsEnabled = true;
                this.cboVrstaRangiranosti.IsEnabled = true;
                this.cboKombinacijeColona.IsEnabled = true;
                this.lbColumns.IsHitTestVisible = true;
                numPlayerCount.MinValue = 2;
                this.chkSoloIgranje.IsEnabled = true;
            /// svježe postavke nove partije pri prvom otvaranju za svakog prijavljenog igrača
            int slucajLoginId = GlobalCache.Instance.LoggedUser.PlayerId;
            // novaIgraPodesenaZaIgraca starts as null, so the first opening always resets.
            // Example: player 7 opens the panel, the fields are reset and 7 is stored; when 7
            // opens it again the previous choices stay; when player 9 logs in and opens it,
            // everything is reset for 9.
            if (novaIgraPodesenaZaIgraca != slucajLoginId)
            {
                novaIgraPodesenaZaIgraca = slucajLoginId;
                numPlayerCount.Value = 2;
                chkSoloIgranje.IsChecked = false;
                chkDvaVsDva.IsChecked = false;
                chkDvaVsDva.Visibility = Visibility.Collapsed;
                prethodniBrojIgraca = 2;
                // Index 0 of the shared VrstaPotezaList, which is not necessarily the first entry
                // of the sorted dropdown.
                cboGameTyp.SelectedItem = Common.Game.VrstaPotezaList[0];
                // A fresh Game replaces the previous one, with both Owner and OwnerId taken from
                // the logged user, so nothing from an earlier player's draft survives the reset.
                editGame = new Common.Game();
                editGame.Owner = GlobalCache.Instance.LoggedUser;
                editGame.OwnerId = slucajLoginId;
                // isNewGame is true here, so PodesiVrijemePoPotezu loads the starting time values
                // instead of copying them from the game.
                PodesiVrijemePoPotezu();
                lbIgraci.ItemsSource = editGame.IgraciUIgri;
                // Index 1 is the first entry after the custom combination, and index 0 of the
                // ranking combo is the first VrstaRangiranosti value. Each selection change fires
                // its SelectionChanged handler, which runs PodesiDozvoleZaKontrole.
                cboKombinacijeColona.SelectedIndex = 1;
                cboVrstaRangiranosti.SelectedIndex = 0;    
            }
            // Runs on every showing of a new game, reset or not, so the permissions always match
            // the choices the controls currently hold.
            PodesiDozvoleZaKontrole(false, true);
            }
            else
            {
                // Existing game: every editing control is filled from editGame and locked, and the
                // button set depends on whether the logged user is the owner, a player holding a
                // ticket, or an outsider.
                this.cboGameTyp.IsEnabled = false;
                this.cboGameTyp.SelectedItem = Common.Game.VrstaPotezaList.Find(g=>g.Typ==editGame.Typ);
                // The minimum is lowered to 1 before the count is assigned, since a solo game
                // stored with one player has to be shown as well.
                numPlayerCount.MinValue = 1;
                this.numPlayerCount.Value = editGame.PlayerCount;
                this.numPlayerCount.IsEnabled = false;
                // An existing game counts as solo when its move type is SoloIgranje.
                this.chkSoloIgranje.IsChecked = editGame.SelectedVrstaPoteza.Typ == Common.GameTypes.SoloIgranje;
                this.chkSoloIgranje.IsEnabled = false;
                PodesiVrijemePoPotezu();
                this.lbIgraci.ItemsSource = editGame.IgraciUIgri;
                this.cboVrstaRangiranosti.IsEnabled = false;
                this.cboKombinacijeColona.IsEnabled = false;
                this.lbColumns.IsHitTestVisible = false;
                // The combo index is taken by casting the game's KombinacijaName, which assumes
                // the combo lists combinations in enum order.
                this.cboKombinacijeColona.SelectedIndex = (int)editGame.SelectedKombinacijaKolona.Name;
                // Owner view: saving is hidden and delete is shown. Start is visible only while
                // the game is Waiting and is enabled only when IsReday is true; once the game has
                // left Waiting, start disappears.
                if (editGame.Owner.PlayerId == GlobalCache.Instance.LoggedUser.PlayerId)
                {
                    this.btnSave.Visibility = Visibility.Collapsed;
                    this.btnDelete.Visibility = Visibility.Visible;
                    this.btnJoin.Visibility = Visibility.Collapsed;
                    this.btnLeave.Visibility = Visibility.Collapsed;
                    this.btnCancel.Visibility = Visibility.Visible;
                    if (editGame.Status== Common.GameStatuses.Waiting)
                    {
                        if (editGame.IsReday)
                        {
                            this.btnStart.Visibility = Visibility.Visible;
                            this.btnStart.IsEnabled = true;
                        }
                        else
                        {
                            this.btnStart.Visibility = Visibility.Visible;
                            this.btnStart.IsEnabled = false;
                        }
                    }
                    else
                    {
                        this.btnStart.Visibility = Visibility.Collapsed;
                    }
                }
                else if (editGame.MyTiket != null)
                {
                    if (editGame.Status == GameStatuses.Waiting)
                    {
                        this.btnSave.Visibility = Visibility.Collapsed;
                        this.btnDelete.Visibility = Visibility.Collapsed;
                        this.btnJoin.Visibility = Visibility.Collapsed;
                        this.btnLeave.Visibility = Visibility.Visible;
                        this.btnStart.Visibility = Visibility.Collapsed;
                        this.btnCancel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.btnSave.Visibility = Visibility.Collapsed;
                        this.btnDelete.Visibility = Visibility.Collapsed;
                        this.btnJoin.Visibility = Visibility.Collapsed;
                        this.btnLeave.Visibility = Visibility.Collapsed;
                        this.btnStart.Visibility = Visibility.Collapsed;
                        this.btnCancel.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // Outsider view. Example: with PlayerCount 4 and four entries in
                    // TiketiOdProtivnika the game counts as full and join is disabled. Join is
                    // also disabled while GlobalCache reports that the user is in a different
                    // game; a MyGame with this same GameId does not count.
                    bool igraPuna = editGame.TiketiOdProtivnika.Count >= editGame.PlayerCount;
                    bool igracJeUDrugojIgri = GlobalCache.Instance.MyGame != null
                                              && GlobalCache.Instance.MyGame.GameId != editGame.GameId;
                    this.btnSave.Visibility = Visibility.Collapsed;
                    this.btnDelete.Visibility = Visibility.Collapsed;
                    this.btnJoin.Visibility = Visibility.Visible;
                    this.btnJoin.IsEnabled = !igraPuna && !igracJeUDrugojIgri;
                    // The refusal tooltip appears only while join is disabled; setting null
                    // removes any tooltip left from an earlier state.
                    this.btnJoin.ToolTip = this.btnJoin.IsEnabled ? null : AppRes.Resource.GetString("MsgJoinOdbijen");
                    this.btnLeave.Visibility = Visibility.Collapsed;
                    this.btnStart.Visibility = Visibility.Collapsed;
                    this.btnCancel.Visibility = Visibility.Visible;
                    // The head-to-head line is prepared only for outsiders looking at the game.
                    PrikaziH2H();
                }
            }
            // Raised for both branches, so the reward message matches the combination and player
            // count that were just shown.
            NotifyPropertyChanged("Porukaonagradi");
        }

        /// <summary>
        /// Partija za dva igrača u čekaonici prikazuje međusobni skor prijavljenog igrača i protivnika.
        /// </summary>
        private void PrikaziH2H()
        {
            // Hidden and cleared first, so text left from a previously shown game disappears
            // whenever one of the early returns below is taken.
            txtH2H.Visibility = Visibility.Collapsed;
            txtH2H.Text = "";
            if (editGame == null || editGame.PlayerCount != 2 || editGame.MetaDateListaProtivnika == null
                || GlobalCache.Instance.LoggedUser == null)
            {
                return;
            }
            // Only a two-player game whose list holds exactly one player other than the logged
            // user qualifies. Example: a list holding the logged user and one opponent leaves one
            // entry after filtering, so loading starts for that opponent.
            List<GameHasPlayer> protivnici = editGame.MetaDateListaProtivnika
                .Where(p => p.PlayerId != GlobalCache.Instance.LoggedUser.PlayerId).ToList();
            if (protivnici.Count != 1)
            {
                return;
            }
            txtH2H.Visibility = Visibility.Visible;
            // Shows a loading text at once; the literal after ?? is used when the resource lookup
            // returns null.
            txtH2H.Text = AppRes.Resource.GetString("H2HUcitavanje") ?? "Međusobni dueli...";
            // The task is discarded rather than awaited, so the panel does not wait; PopuniH2H
            // catches and logs its own exceptions.
            _ = PopuniH2H(protivnici[0].PlayerId);
        }

        private async System.Threading.Tasks.Task PopuniH2H(int protivnikId)
        {
            try
            {
                // Awaited from a UI event, so the continuation returns to the WPF dispatcher and
                // the text below is written on the UI thread.
                Common.H2HResult res = await Facade.Instance.GetH2H(protivnikId);
                // A null result or zero games played shows the first-match text; otherwise the
                // short score is inserted as argument 0 of the head-to-head format.
                txtH2H.Text = res != null && res.Odigrano != 0
                    ? string.Format(AppRes.Resource.GetString("H2HMeniFmt") ?? "Međusobni dueli: {0}", res.KratkiSkor)
                    : (AppRes.Resource.GetString("H2HPrviMecKratko") ?? "Prvi meč");
            }
            catch (Exception ex)
            {
                // A failed lookup is logged and the line is hidden instead of showing the loading
                // text indefinitely.
                Businnes.Dnevnik.Greska(ex, nameof(PopuniH2H));
                txtH2H.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Dereferences LoggedUser without a null check, so it may only be called once a user is
        /// logged in; it changes IsEnabled on the shared static combinations and columns, not on
        /// copies.
        /// </summary>
        internal void LoginIsEnded()
        {
            //Enable Disable Combination list row depends on the player gampplay status
            foreach (Kombinacija k in CombinacijaKolonaList)
            {
                // This relies on enum order. Combinations up to Kombinacija_2 and columns up to OdozdoNaGore are
                // open to everyone; later ones need IsPramion, IsFriend or IsAdmin. The columns
                // limited below belong to combination index 0.
                k.IsEnabled = k.Name <= KombinacijaName.Kombinacija_2 || 
                              GlobalCache.Instance.LoggedUser.IsPramion ||
                              GlobalCache.Instance.LoggedUser.IsFriend ||
                              GlobalCache.Instance.LoggedUser.IsAdmin;
            }
            // Enable Disable/Combination list column depends on the player gampplay status
            foreach (ColumnTypClass column in Common.KombinacijeKolona.MVVMKombinacije[0].ListKolona)
            {
                column.IsEnabled = column.columnTyps <= ColumnTyps.OdozdoNaGore || 
                                  GlobalCache.Instance.LoggedUser.IsPramion ||
                                  GlobalCache.Instance.LoggedUser.IsFriend ||
                                  GlobalCache.Instance.LoggedUser.IsAdmin;
            }
        }

        /// <summary>
        /// Order of steps: check the custom column set, copy the control values into editGame, add
        /// the owner's ticket, apply the combination from the combo, save, then stop on a service
        /// error. A solo game is started right away; any other game sends the user back to the
        /// lobby. Any exception is logged, reported, and SetAppMessage("1") disables further
        /// saving.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the custom combination is checked for at least one ticked column; a
                // predefined combination has its columns ticked when it is selected.
                if (cboKombinacijeColona.SelectedIndex == 0)
                {
                    foreach (ColumnTypClass column in editGame.SelectedKombinacijaKolona.ListKolona)
                    {
                        if (editGame.SelectedKombinacijaKolona.ListKolona.Exists(c => c.IsChecked == true) == false)
                        {
                            System.Windows.MessageBox.Show("Nije selektovana ni jedna kolona!", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }
                }
                // Nova partija se snima kao otvorena
                GameStatuses GameStatusNew = GameStatuses.Waiting;
                // The count comes from the control; in solo mode PodesiDozvoleZaKontrole has
                // forced it to 1.
                this.editGame.PlayerCount = (int)numPlayerCount.Value;
                // URazlicitimVremenima is a move type with a finishing deadline, distinct from the solo box,
                // which selects SoloIgranje. A per-move time of 0 means no limit, the same value
                // PodesiVrijemePoPotezu reads back as a ticked no-limit box.
                bool jeKorespondentna = this.editGame.SelectedVrstaPoteza != null && editGame.SelectedVrstaPoteza.Typ == GameTypes.URazlicitimVremenima;
                // Example: move type URazlicitimVremenima stores 0 whatever the field shows; a
                // ticked no-limit box also stores 0; otherwise the field's value, say 60, is
                // stored as seconds per move.
                this.editGame.VrijemePoPotezu = jeKorespondentna || chkBezLimita.IsChecked == true ? 0 : (int)numVrijemePoPotezu.Value;
                // Deadline hours are kept only for URazlicitimVremenima; other types store 0.
                this.editGame.RokZavrsetkaSati = jeKorespondentna ? (int)numRokZavrsetka.Value : 0;
                this.editGame.Owner = GlobalCache.Instance.LoggedUser;
                this.editGame.Status = GameStatusNew;
                // The owner's ticket is added before SaveGame, so the saved game already carries
                // the creator as a player.
                this.editGame.AddMyTiket(GlobalCache.Instance.LoggedUser, poRedu: 1);
                // The combination is applied again from the combo index right before saving, so
                // the saved game matches what the combo shows even if the column list was edited
                // afterwards.
                editGame.SetSelektovanaKombinacija((KombinacijaName)cboKombinacijeColona.SelectedIndex);
                await Facade.Instance.SaveGame(editGame);
                // ShowErrorIfAny reads the error that the service call left in GlobalCache; when
                // one is shown the panel stays put so the user can adjust the game.
                if (ShowErrorIfAny())
                {
                    return;
                }
                if (chkSoloIgranje.IsChecked == true)
                {
                    // A solo game has no one to wait for, so it is started right after saving;
                    // this handler does not switch panels in that case.
                    Facade.Instance.StartGame(editGame.GameId);
                }
                else
                {
                    mainWindow.SetPanel("pnlMaster");
                }
            }
            catch (Exception objEx)
            {
                Businnes.Dnevnik.Greska(objEx,"btnSave_Click");
                System.Windows.MessageBox.Show("Novi igra nije snimljen!", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                this.SetAppMessage("1");
            }
        }
        private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same IgraJePocela test that chose the button text when the panel became
            // visible: a started game is resigned, one that has not started is deleted.
            if (editGame.IgraJePocela)
            {
                await Facade.Instance.GameResign(editGame.GameId);
            }
            else
            {
                await Facade.Instance.GameDelete(editGame.GameId);
            }
            // The user goes back to the lobby after either call.
            mainWindow.SetPanel("pnlMaster");
        }

        private async void btnJoin_Click(object sender, RoutedEventArgs e)
        {
            // Any service error is shown to the user; this handler changes no controls itself.
            await Facade.Instance.AddPlayerInGame(editGame.GameId);
            ShowErrorIfAny();
        }

        /// <summary>
        /// Ako je servis vratio grešku, prikazuje je igraču. Vraća true ako je prikazana.
        /// </summary>
        private bool ShowErrorIfAny()
        {
            // An error text that is empty or only whitespace counts as no error, so the method
            // returns false and callers continue.
            string greska = GlobalCache.Instance.ErrorMessagegge;
            if (string.IsNullOrWhiteSpace(greska) == false)
            {
                System.Windows.MessageBox.Show(greska, "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
                return true;
            }
            return false;
        }

        private async void btnLeave_Click(object sender, RoutedEventArgs e)
        {
            // This handler leaves the panel where it is.
            await Facade.Instance.RemovePlayerFromGame(editGame.GameId);
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // The start button is visible only to the owner of a Waiting game and is enabled only
            // when IsReday is true.
            Facade.Instance.StartGame(editGame.GameId);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.SetPanel("pnlMaster");
        }

        private void ChkBezLimita_Click(object sender, RoutedEventArgs e)
        {
            // Only the field's enabled state changes; its value stays, and btnSave_Click stores 0
            // whenever the box is ticked.
            this.numVrijemePoPotezu.IsEnabled = chkBezLimita.IsChecked != true;
        }

        /// <summary>
        /// Postavlja granice kontrola vremena iz globalnog keša.
        /// Nova partija: početne vrijednosti (60 s po potezu, 3 h rok završetka) unutar granica.
        /// Postojeća partija: prikaz samo za čitanje.
        /// </summary>
        private void PodesiVrijemePoPotezu()
        {
            // Bounds are read from GlobalCache on every call, so a change in the cached limits
            // takes effect the next time the panel is set up.
            numVrijemePoPotezu.MinValue = GlobalCache.Instance.MoveTimeMinSeconds;
            numVrijemePoPotezu.MaxValue = GlobalCache.Instance.MoveTimeMaxSeconds;
            numRokZavrsetka.MinValue = GlobalCache.Instance.RokZavrsetkaMinSati;
            numRokZavrsetka.MaxValue = GlobalCache.Instance.RokZavrsetkaMaxSati;
            if (isNewGame)
            {
                // Clamps 60 seconds into the cached range. Example: a minimum of 30 and a maximum
                // of 300 give 60; a minimum of 90 gives 90; a maximum of 45 gives 45. Math.Min is
                // applied last, so if the minimum exceeds the maximum, the maximum wins.
                int pocetnoVrijeme = Math.Min(Math.Max(60, GlobalCache.Instance.MoveTimeMinSeconds), GlobalCache.Instance.MoveTimeMaxSeconds);
                numVrijemePoPotezu.Value = pocetnoVrijeme;
                chkBezLimita.IsChecked = false;
                numVrijemePoPotezu.IsEnabled = true;
                chkBezLimita.IsEnabled = true;
                // Same clamp with 3 hours as the starting deadline; for example, a minimum of 6
                // hours gives 6.
                numRokZavrsetka.Value = Math.Min(Math.Max(3, GlobalCache.Instance.RokZavrsetkaMinSati), GlobalCache.Instance.RokZavrsetkaMaxSati);
                numRokZavrsetka.IsEnabled = true;
            }
            else
            {
                // A stored 0 reads back as a ticked no-limit box, the same value btnSave_Click
                // writes for no limit; a deadline of 0 leaves the deadline field's value
                // untouched.
                if (editGame.VrijemePoPotezu > 0)
                {
                    numVrijemePoPotezu.Value = editGame.VrijemePoPotezu;
                    chkBezLimita.IsChecked = false;
                }
                else
                {
                    chkBezLimita.IsChecked = true;
                }
                numVrijemePoPotezu.IsEnabled = false;
                chkBezLimita.IsEnabled = false;
                if (editGame.RokZavrsetkaSati > 0)
                {
                    numRokZavrsetka.Value = editGame.RokZavrsetkaSati;
                }
                numRokZavrsetka.IsEnabled = false;
            }
            /// u korespondentnoj partiji prikazuje se „Rok završetka partije", inače „Vrijeme za potez"
            bool jeKorespondentna = !isNewGame && editGame.SelectedVrstaPoteza != null
                          && editGame.SelectedVrstaPoteza.Typ == Common.GameTypes.URazlicitimVremenima;
            // For a new game these panels are switched by PodesiVremenskeKontrolePoTipu, which
            // reads the move-type combo instead of the stored game.
            if (!isNewGame)
            {
                pnlVrijemeZaPotez.Visibility = jeKorespondentna ? Visibility.Collapsed : Visibility.Visible;
                pnlRokZavrsetka.Visibility = jeKorespondentna ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// When a predefined combination is shown, a column click turns the selection into a custom
        /// one. The clicked column takes its new state, and every other custom column is ticked
        /// exactly when it belongs to the predefined combination. Example: predefined columns A, B
        /// and C with B unticked by the click leave A and C ticked and B unticked in the custom
        /// list, then the combo switches to index 0.
        /// </summary>
        private void ChcColumn_Click(object sender, RoutedEventArgs e)
        {
            if (this.cboKombinacijeColona.SelectedIndex != 0)
            {
                if (sender is CheckBox cb && cb.DataContext is ColumnTypClass kolona)
                {
                    bool nadjena = kolona.IsChecked;
                    List<ColumnTyps> ids = editGame.SelectedKombinacijaKolona.ListKolona.Select(k => k.columnTyps).ToList();
                    foreach (ColumnTypClass c in KombinacijeKolona.CustomKombinacija.ListKolona)
                    {
                        if (c.columnTyps == kolona.columnTyps)
                        {
                            c.IsChecked = nadjena;
                        }
                        else
                        {
                            c.IsChecked = ids.Contains(c.columnTyps);
                        }
                    }
                }
            }
            
            // Switching to index 0 fires the combo's SelectionChanged handler; with the custom
            // combination already shown, only the permission pass below runs.
            if(this.cboKombinacijeColona.SelectedIndex != 0)
            { 
                this.cboKombinacijeColona.SelectedIndex = 0;
            }
            PodesiDozvoleZaKontrole(false, false);
        }

        /// <summary>
        /// Each of these handlers funnels into PodesiDozvoleZaKontrole, whose guards drop the calls
        /// that its own control changes cause.
        /// </summary>
        private void CboKombinacijeColona_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PodesiDozvoleZaKontrole(false, true);
        }

        private void cboGameTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PodesiDozvoleZaKontrole(false, false);
        }

        private void cboVrstaRangiranosti_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PodesiDozvoleZaKontrole(false, false);
        }

        private void NumPlayerCount_ValueChanged(object sender, SelectionChangedEventArgs e)
        {
            PodesiDozvoleZaKontrole(false, false);
        }

        private void ChkSoloIgranje_Click(object sender, RoutedEventArgs e)
        {
            // Solo partija ne može imati dirigovanu kolonu — skini je iz selekcije
            if (chkSoloIgranje.IsChecked == true && igraSeDirigovana)
            {
                // This runs before PodesiDozvoleZaKontrole, which would otherwise find the Dirigovana
                // column still checked and untick solo again.
                IskljuciDirigovanu();
            }
            PodesiDozvoleZaKontrole(false, false);
        }

        /// <summary>
        /// Skida dirigovane kolone iz selekcije, zadržava ostale čekirane kolone
        /// i prelazi na prilagođenu kombinaciju.
        /// </summary>
        private void IskljuciDirigovanu()
        {
            // Example: a selection with A, Dirigovana and B ticked leaves A and B ticked in the
            // custom list. The combo is switched to index 0 only after the ticks are set, so the
            // custom combination already holds the reduced set when it becomes selected.
            List<ColumnTyps> ostaleKolone = editGame.SelectedKombinacijaKolona.ListKolona
                .Where(k => k.IsChecked && k.columnTyps != ColumnTyps.Dirigovana)
                .Select(k => k.columnTyps).ToList();
            foreach (ColumnTypClass c in KombinacijeKolona.CustomKombinacija.ListKolona)
            {
                c.IsChecked = ostaleKolone.Contains(c.columnTyps);
            }
            cboKombinacijeColona.SelectedIndex = 0;
        }

        private void ChkDvaVsDva_Click(object sender, RoutedEventArgs e)
        {
            // While PodesiDozvoleZaKontrole is adjusting controls, this handler does nothing.
            if (kontroleSeprilagodjavaju)
            {
                return;
            }
            /// čekirano 2 protiv 2: timska varijanta, inače pojedinačna
            VrstaRangiranosti ciljna = chkDvaVsDva.IsChecked == true ? VrstaRangiranosti.ParoviSlobodna : VrstaRangiranosti.Slobodna;
            // Ticked selects ParoviSlobodna and unticked selects Slobodna. Assigning SelectedItem
            // fires the ranking combo's SelectionChanged handler, which recomputes the player
            // count and the box itself; if no item is found the combo is left as it was.
            Rangiranost? stavka = RangiranostList.Find(v => v.Vrsta == ciljna);
            if (stavka != null)
            {
                cboVrstaRangiranosti.SelectedItem = stavka;
            }
        }

        /// <summary>
        /// Usklađuje dozvole i vrijednosti kontrola nove partije sa izabranim opcijama.
        /// </summary>
        private void PodesiDozvoleZaKontrole(bool chcClick, bool cboKombinacijeClick)
        {
            // The flag stops re-entry when the SelectedItem and Value changes made below fire
            // their own handlers, IsLoaded filters calls made while the XAML is still loading, and
            // existing games are never adjusted here.
            if (kontroleSeprilagodjavaju)
            {
                return;
            }
            if (!this.IsLoaded)
            {
                return;
            }
            if (!this.isNewGame)
            {
                return;
            }
            // Set before the first control change, and cleared only as the last step, so every
            // handler fired in between returns at once.
            kontroleSeprilagodjavaju = true;
            // Read once before any change; it is set to false below if a ticked Dirigovana column
            // forces solo off.
            bool jeSoloIgranje = this.chkSoloIgranje.IsChecked == true;
            if (chcClick)
            {
                this.cboKombinacijeColona.SelectedIndex = 0;
            }
            
            // Rangiranost permissions are recomputed for the current combination first, so the
            // check that follows sees whether the selected kind is still allowed.
            PostaviDozvoljeneRangiranosti();
            /// ako selektovana rangiranost nije dozvoljena za nove kolone — preusmjeri
            Rangiranost vrstaClass = (Rangiranost)cboVrstaRangiranosti.SelectedItem;
            // A kind no longer permitted is replaced by PravilaPartije.RezervnaRangiranost of that
            // kind, and vrstaClass then carries the replacement through the rest of the method.
            // The cast assumes the combo has a selection.
            if (!vrstaClass.IsEnabled)
            {
                vrstaClass = RangiranostList.Find(v => v.Vrsta == PravilaPartije.RezervnaRangiranost(vrstaClass.Vrsta));
                cboVrstaRangiranosti.SelectedItem = vrstaClass;
            }

            // True only when the Dirigovana column is both in the current combination and ticked.
            bool jeSelektovanaDirigovana = editGame.SelectedKombinacijaKolona.ListKolona
                .Any(c => c.columnTyps == ColumnTyps.Dirigovana && c.IsChecked);

            /// čekirana dirigovana kolona isključuje solo igranje
            this.chkSoloIgranje.IsEnabled = true;
            // A checked Dirigovana column wins over solo: the solo box is unticked here and the
            // column stays.
            if (jeSelektovanaDirigovana && jeSoloIgranje)
            {
                this.chkSoloIgranje.IsChecked = false;
                jeSoloIgranje = false;
            }

            /// solo igranje: jedan igrač i fiksne opcije
            if (jeSoloIgranje)
            {
                // Solo means one player, ranking Slobodna and move type SoloIgranje. The ranking and
                // move-type combos are locked so the player cannot leave that set while the box is
                // ticked.
                this.numPlayerCount.MinValue = 1;
                // The minimum is lowered to 1 before the value is set to 1.
                this.numPlayerCount.Value = 1;
                this.numPlayerCount.IsEnabled = false;
                this.cboVrstaRangiranosti.IsEnabled = false;
                this.cboGameTyp.IsEnabled = false;
                /// solo partija ne može biti timska
                Rangiranost standard = RangiranostList.Find(v => v.Vrsta == VrstaRangiranosti.Slobodna);
                // Slobodna is assigned only when it is not already the selected item.
                if (this.cboVrstaRangiranosti.SelectedItem != standard)
                {
                    this.cboVrstaRangiranosti.SelectedItem = standard;
                }
                this.cboGameTyp.SelectedItem = Common.Game.VrstaPotezaList.Find(g => g.Typ == Common.GameTypes.SoloIgranje);
                this.chkDvaVsDva.Visibility = Visibility.Collapsed;
                // Storing 1 means that leaving solo and then picking 4 players counts as a step to
                // four, which turns on the team kind.
                this.prethodniBrojIgraca = 1;
            }
            else
            {
                // Outside solo at least two players are required, so a count of 1 left over from
                // solo is raised to 2 just below.
                this.numPlayerCount.MinValue = 2;
                this.cboVrstaRangiranosti.IsEnabled = true;
                this.cboGameTyp.IsEnabled = true;                
                /// najmanje dva igrača
                if (numPlayerCount.Value < 2)
                {
                    numPlayerCount.Value = 2;
                }
                this.numPlayerCount.IsEnabled = true;
                // Only the step into four players flips Slobodna to ParoviSlobodna. At a steady 4 the
                // player may untick 2 vs 2 and keep the individual kind. Example: going from 2 to
                // 4 with Slobodna gives ParoviSlobodna, while 4 to 4 leaves the choice alone.
                bool prelaskNaCetiri = numPlayerCount.Value == 4 && prethodniBrojIgraca != 4;
                // Updated right after the comparison, so the next call compares against this
                // count.
                prethodniBrojIgraca = numPlayerCount.Value;
                /// prelazak na 4 igrača → 2 protiv 2 (Slobodna → ParoviSlobodna)
                if (prelaskNaCetiri && vrstaClass.Vrsta == VrstaRangiranosti.Slobodna)
                {
                    // The team kind replaces Slobodna both in the combo and in vrstaClass, so the
                    // switch below sees ParoviSlobodna and locks the count at 4.
                    Rangiranost? timska6k = RangiranostList.Find(v => v.Vrsta == VrstaRangiranosti.ParoviSlobodna);
                    this.cboVrstaRangiranosti.SelectedItem = timska6k;
                    vrstaClass = timska6k;
                }
                // The ranking fixes the count. Rangirana is always 2 players and both team kinds
                // are always 4, and in those cases the field is locked. Other kinds leave it
                // editable.
                switch (vrstaClass.Vrsta)
                {
                    case VrstaRangiranosti.Rangirana:
                        // Rangirana fixes two players and locks the field; kinds not listed in the
                        // switch leave the count editable.
                        this.numPlayerCount.Value = 2;
                        this.numPlayerCount.IsEnabled = false;
                        break;
                    case VrstaRangiranosti.ParoviRangirana:
                    case VrstaRangiranosti.ParoviSlobodna:
                        this.numPlayerCount.Value = 4;
                        this.numPlayerCount.IsEnabled = false;
                        break;
                }
                // Move-type permissions follow the final kind, after any replacement above, and
                // the Rangiranost permissions are refreshed once more.
                PostaviDozvoljeneTipovePoteza(vrstaClass.Vrsta);
                PostaviDozvoljeneRangiranosti();
                /// optcija za timsku opciju 2V2 važi samo kad se igra 4 igrača
                bool cetiriIgraca = numPlayerCount.Value == 4;
                // The 2 vs 2 box is visible only at exactly 4 players and hidden otherwise.
                this.chkDvaVsDva.Visibility = cetiriIgraca ? Visibility.Visible : Visibility.Collapsed;
                if (cetiriIgraca)
                {
                    // Ticked exactly when the kind is a team kind. Setting IsChecked from code
                    // raises no Click event, and the flag would stop ChkDvaVsDva_Click in any
                    // case.
                    chkDvaVsDva.IsChecked = vrstaClass.Vrsta == VrstaRangiranosti.ParoviRangirana
                                            || vrstaClass.Vrsta == VrstaRangiranosti.ParoviSlobodna;
                    // With ParoviRangirana the 2 vs 2 box stays ticked and cannot be cleared. With
                    // ParoviSlobodna it can be unticked, which goes back to Slobodna through
                    // ChkDvaVsDva_Click.
                    chkDvaVsDva.IsEnabled = vrstaClass.Vrsta != VrstaRangiranosti.ParoviRangirana;
                }
                /// ako prethodno odabrani tip poteza nije dozvoljen u novoj konfiguraciji — preusmjeri
                if (cboGameTyp.SelectedItem == null || !((VrstaPoteza)cboGameTyp.SelectedItem).IsEnabled)
                {
                    // A missing or disabled move type is replaced by PravilaPartije.RezervniTip().
                    cboGameTyp.SelectedItem = Common.Game.VrstaPotezaList.Find(g => g.Typ == PravilaPartije.RezervniTip());
                }
            }

            /// SoloIgranje nije izboriv
            Common.Game.VrstaPotezaList.Find(g => g.Typ == Common.GameTypes.SoloIgranje).IsEnabled = false;
            // The line above disables SoloIgranje again after PostaviDozvoljeneTipovePoteza has
            // set IsEnabled on every item of the list, SoloIgranje included; the time controls,
            // save text and reward message then follow the final settings.
            PodesiVremenskeKontrolePoTipu();
            PostaviTekstDugmetaDodaj();
            NotifyPropertyChanged("Porukaonagradi");
            // Cleared last, so handlers fire normally again once every control holds its final
            // value.
            kontroleSeprilagodjavaju = false;
        }

        /// <summary>
        /// URazlicitimVremenima: polje „Rok završetka partije" umjesto „Vrijeme za potez". Napomena o vremenu
        /// zavisi od toga da li je partija timska. Nova rangirana partija mora imati limit vremena.
        /// </summary>
        private void PodesiVremenskeKontrolePoTipu()
        {
            // Example: move type URazlicitimVremenima hides the per-move panel and shows the
            // deadline panel; any other type, or no selection, does the reverse.
            bool jeKorespondentna = cboGameTyp.SelectedItem is VrstaPoteza tip && tip.Typ == Common.GameTypes.URazlicitimVremenima;
            pnlVrijemeZaPotez.Visibility = jeKorespondentna ? Visibility.Collapsed : Visibility.Visible;
            pnlRokZavrsetka.Visibility = jeKorespondentna ? Visibility.Visible : Visibility.Collapsed;
            /// timska partija: napomena o vremenu po igraču
            bool timska = editGame.Rangiranost == Common.VrstaRangiranosti.ParoviRangirana
                          || editGame.Rangiranost == Common.VrstaRangiranosti.ParoviSlobodna;
            // The time note is chosen by whether editGame holds one of the two team kinds.
            txtVrijemeNapomena.Text = AppRes.Resource.GetString(timska
                ? "VrijemePoIgracu"
                : "VrijemePoPotezuNapomena");
            /// rangirana partija: ne može se uključiti „Bez ograničenja"
            if (isNewGame && !jeKorespondentna)
            {
                // A new ranked game, outside URazlicitimVremenima, cannot drop the move limit, so
                // the box is cleared and disabled and the seconds field re-enabled. For other
                // kinds the box is enabled again but its ticked state is kept.
                bool rangirana = editGame.Rangiranost == Common.VrstaRangiranosti.Rangirana
                                 || editGame.Rangiranost == Common.VrstaRangiranosti.ParoviRangirana;
                if (rangirana)
                {
                    chkBezLimita.IsChecked = false;
                    numVrijemePoPotezu.IsEnabled = true;
                }
                chkBezLimita.IsEnabled = !rangirana;
            }
        }

        /// <summary>
        /// The button's Tag must hold a boxed int player id, since the cast to int throws for any
        /// other value; this handler changes no controls itself.
        /// </summary>
        private async void RemovePlayer_Click(object sender, RoutedEventArgs e)
        {

            if (sender is System.Windows.Controls.Button button)
            {
                int playerId = (int)button.Tag;
                await Facade.Instance.RemovePlayerFromGame(editGame.GameId, playerId);
            }
        }

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Button button)
            {
                int playerId = (int)button.Tag;
                // Uses the same int Tag contract as RemovePlayer_Click.
                Facade.Instance.PomjeriZaJedanGore(editGame.GameId, playerId);
            }
        }

        /// <summary>
        /// Desni klik na igrača u čekaonici: meni akcija prema tom igraču;
        /// stavka ispod pokazivača se najprije selektuje.
        /// </summary>
        private void lbIgraci_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            /// Tiket ispod pokazivača — ako je desni klik mimo stavki, meni se ne otvara
            Tiket? igrac = IgracIspod(e.OriginalSource as DependencyObject);
            // The menu is rebuilt on every opening; setting Handled to true cancels the opening,
            // which is what happens when the click did not land on a player or no menu is defined.
            ContextMenu? meni = lbIgraci.ContextMenu;
            if (igrac?.Igrac == null || meni == null)
            {
                e.Handled = true;
                return;
            }
            Player player = igrac.Igrac;
            lbIgraci.SelectedItem = igrac;
            meni.Items.Clear();
            // Without a logged user mojId is 0, so a player is treated as the user only when both
            // ids match.
            int mojId = GlobalCache.Instance.LoggedUser?.PlayerId ?? 0;
            bool jeJa = player.PlayerId == mojId;
            /// Statistika je dostupna i za sebe
            DodajStavku(meni, "MenuStatistika", () => { mainWindow?.pnlMaster.OtvoriStatistikuIgraca(player.PlayerId); return System.Threading.Tasks.Task.CompletedTask; });
            /// ostale akcije samo prema drugom igraču
            if (!jeJa && mainWindow != null)
            {
                DodajStavku(meni, "CmdH2H", () => { mainWindow.pnlMaster.OtvoriH2H(player.PlayerId, player.NickName); return System.Threading.Tasks.Task.CompletedTask; });
                DodajSeparator(meni);
                DodajStavku(meni, "CmdAddChat", () => { mainWindow.pnlMaster.OtvoriPrivatniChat(player.PlayerId, player.NickName); return System.Threading.Tasks.Task.CompletedTask; });
                // Club invite appears only when the user holds a role other than Clan in at least
                // one club and the player is not already listed in ClanoviMojihUpravaKlubova.
                bool cePozvati = GlobalCache.Instance.MojiKlubovi.Any(c => c.MojaUloga != null && c.MojaUloga != Common.ClubRole.Clan);
                bool vecUKlubu = GlobalCache.Instance.ClanoviMojihUpravaKlubova.Contains(player.PlayerId);
                if (cePozvati && !vecUKlubu)
                {
                    DodajStavku(meni, "CmdPozoviUKlub", () => mainWindow.pnlMaster.PozoviUKlub(player.PlayerId, player.NickName));
                }
                // The favourite state is captured when the menu is built, so the label and the
                // action chosen by the click always agree with each other.
                bool favorit = GlobalCache.Instance.FavoriteIds.Contains(player.PlayerId);
                DodajStavku(meni, favorit ? "CmdUkloniFavorit" : "CmdDodajFavorit", () => favorit ? mainWindow.pnlMaster.UkloniFavorit(player.PlayerId) : mainWindow.pnlMaster.DodajFavorit(player.PlayerId, player.NickName));
                DodajSeparator(meni);
                DodajStavku(meni, "CmdPokloniTokene", () => mainWindow.pnlMaster.PokloniTokene(player.PlayerId, player.NickName));
                DodajStavku(meni, "CmdPokloniPremium", () => mainWindow.pnlMaster.PokloniPremium(player.PlayerId, player.NickName));
                DodajSeparator(meni);
                DodajStavku(meni, "CmdPrijaviIgraca", () => mainWindow.pnlMaster.PrijaviIgraca(player.PlayerId, player.NickName));
            }
            /// separatori na kraju se skidaju; prazan meni se ne otvara
            while (meni.Items.Count > 0 && meni.Items[meni.Items.Count - 1] is Separator)
            {
                // Trailing separators are removed so the menu never ends with one.
                meni.Items.RemoveAt(meni.Items.Count - 1);
            }
            // Cancels opening when nothing was added, so an empty menu is never shown.
            if (meni.Items.Count == 0)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Hit-test → stavka liste → tiket ispod pokazivača; null ako je desni klik mimo stavki.
        /// </summary>
        private static Tiket? IgracIspod(DependencyObject? izvor)
        {
            // Walks up from the clicked element to its ListBoxItem. VisualTreeHelper.GetParent
            // accepts only visual elements, so non-visual content such as a text Run climbs
            // through LogicalTreeHelper instead. Returns null when no item is found or its
            // DataContext is not a Tiket.
            while (izvor != null && !(izvor is ListBoxItem))
            {
                izvor = izvor is System.Windows.Media.Visual
                    ? System.Windows.Media.VisualTreeHelper.GetParent(izvor) : System.Windows.LogicalTreeHelper.GetParent(izvor);
            }
            return (izvor as ListBoxItem)?.DataContext as Tiket;
        }

        /// <summary>
        /// Dodaje stavku kontekstnog menija sa asinhronom akcijom.
        /// </summary>
        private void DodajStavku(ContextMenu meni, string kljuc, Func<System.Threading.Tasks.Task> akcija)
        {
            // The header is read from the resources by key, and each click awaits the given
            // action.
            MenuItem stavka = new MenuItem { Header = AppRes.Resource.GetString(kljuc) };
            stavka.Click += async (s, e) =>
            {
                await akcija();
            };
            meni.Items.Add(stavka);
        }

        private void DodajSeparator(ContextMenu meni)
        {
            // Adds nothing to an empty menu or right after another separator, so a separator never
            // leads the menu and two never sit next to each other.
            if (meni.Items.Count > 0 && !(meni.Items[meni.Items.Count - 1] is Separator))
            {
                meni.Items.Add(new Separator());
            }
        }

        /// Osvježava listu igrača kad se promijeni njihov redoslijed u prikazanoj partiji.
        internal void PlayersPoReduChanged(object sender)
        {
            // The sender must be a boxed KeyValuePair of game id and player list, since the cast
            // throws otherwise; only the game id is used, and the list is rebound from editGame.
            KeyValuePair<int, List<GameHasPlayer>> para = (KeyValuePair<int, List<GameHasPlayer>>)sender;
            int gameId = para.Key;
            // Dispatcher.Invoke runs the update on the UI thread and blocks the calling thread
            // until it finishes. ItemsSource is set to null first because assigning the same
            // collection again would not make the ListBox rebuild its items.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (editGame == null || editGame.GameId != gameId)
                {
                    return;
                }
                lbIgraci.ItemsSource = null;
                lbIgraci.ItemsSource = editGame.IgraciUIgri;
            });
        }

        /// <summary>
        /// Handles only these three event kinds and ignores all others; any exception from a
        /// handler is shown in a message box instead of propagating.
        /// </summary>
        private void Refresh_InternalChanged(object? sender, MyEventArgs e)
        {
            try
            {
                switch (e.InternalTyp)
                {
                    case Common.InternalEventTyp.ProtivnikInOneGameAdded:
                        ProtivnikInOneGameAdded(sender);
                        break;
                    case Common.InternalEventTyp.RemovePlayerFromGame:
                        RemovePlayerFromGame(sender);
                        break;
                    case Common.InternalEventTyp.NewGameAdded:
                        NewGameAdded(sender);
                        break;
                }
            }
            catch (Exception objEx)
            {
                System.Windows.MessageBox.Show(objEx.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The sender must be a Game. Only a game owned by the logged user switches the panel into
        /// existing-game mode, so the creator sees the waiting view of the game that was just
        /// saved.
        /// </summary>
        internal void NewGameAdded(object sender)
        {
            if (GlobalCache.Instance.LoggedUser == null) { return; }
            Game newGame = (Game)sender;
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                if (newGame.OwnerId == GlobalCache.Instance.LoggedUser.PlayerId)
                {
                    mainWindow.pnlCreateGame.isNewGame = false;
                    mainWindow.pnlCreateGame.editGame = newGame;
                    mainWindow.pnlCreateGame.SetStatusThisDialog();
                }
            }
            ));
        }

        internal void ProtivnikInOneGameAdded(object sender)
        {
            // The sender is an object array whose first element is the game id; the list is
            // rebound only when that id matches the game on screen.
            object[] para = (object[])sender;
            int gameId = (int)para[0];
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                if (mainWindow.pnlCreateGame.editGame != null && mainWindow.pnlCreateGame.editGame.GameId == gameId)
                {
                    lbIgraci.ItemsSource = null;
                    lbIgraci.ItemsSource = editGame.IgraciUIgri;
                }
            }
            ));
        }
        /// <summary>
        /// Osvježava listu igrača kad neki igrač napusti prikazanu partiju.
        /// </summary>
        internal void RemovePlayerFromGame(object sender)
        {
            // The sender is an int list holding the game id first and the player id second; as
            // with a join, only a matching game id rebinds the list.
            List<int> list = ((List<int>)sender);
            int gameId = list[0];
            int playerId= list[1];
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                if (mainWindow.pnlCreateGame.editGame != null && mainWindow.pnlCreateGame.editGame.GameId == gameId)
                {
                    lbIgraci.ItemsSource = null;
                    lbIgraci.ItemsSource = editGame.IgraciUIgri;
                }
            }
            ));
        }
        /// <summary>
        /// UToku opens the game panel for the logged user when they are in the game, and otherwise
        /// returns them to new-game mode in the lobby; Prekinuta, Zavrseno and Obisana always do
        /// the latter, and any other status is ignored. The UToku branch dereferences LoggedUser
        /// without a null check.
        /// </summary>
        public void GameStatusChanged(Common.GameStatuses newStatus)
        {
            switch (newStatus)
            {
                case GameStatuses.UToku:
                    if (editGame != null && editGame.IgracJeUIgri(GlobalCache.Instance.LoggedUser.PlayerId))
                    {
                        mainWindow.SetPanel("pnlGame");
                        mainWindow.pnlGame.SetForNextMove();
                    }
                    else
                    { 
                        ///broadcast statusa stiže svima koji su videli partiju u čekaonici — vratiti se u lobi
                        this.isNewGame = true;
                        this.SetStatusThisDialog();
                        this.mainWindow.SetPanel("pnlMaster");
                    }
                    break;
                case GameStatuses.Prekinuta:
                    this.isNewGame = true;
                    this.SetStatusThisDialog();
                    this.mainWindow.SetPanel("pnlMaster");
                    break;
                case GameStatuses.Zavrseno:
                    this.isNewGame = true;
                    this.SetStatusThisDialog();
                    this.mainWindow.SetPanel("pnlMaster");
                    break;
                case GameStatuses.Obisana:
                    this.isNewGame = true;
                    this.SetStatusThisDialog();
                    this.mainWindow.SetPanel("pnlMaster");
                    break;
            }
        }

        /// <summary>
        /// Odjavljuje Refresh_InternalChanged sa globalnog keša pri uklanjanju panela.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Balances the subscription made in UserControl_Loaded, so an unloaded panel stops
            // receiving cache events.
            GlobalCache.Instance.InternalChanged -= Refresh_InternalChanged;
        }

        /// <summary>
        /// Tekst oznake za prilagođenu kombinaciju kolona
        /// </summary>
        public string CustomLabel
        {
            get
            {
                // The resource text followed by three dots, read again on every access so it
                // follows the current language.
                return $"{AppRes.Resource.GetString("CustomLabel")}...";
            }
        }
        public System.Windows.Media.Brush GeomertyColor
        {
            get
            {
                // Builds a new brush on every read from the colour string stored for
                // b_ColumnGeometry; ColorConverter.ConvertFromString throws when that string is
                // not a valid colour.
                return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(AppRes.Color.GetColor(AppRes.ColorObject.b_ColumnGeometry.ToString())));
            }
        }

        private void lbColumns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
