/*
 * This is the main lobby control of the WPF client. It shows the game list, the online and
 * favorite players, the chat tabs, the rankings, the weekly quests, the tokens, premium and
 * referral pages, and the contact form. Server work goes through Facade.Instance, and results are
 * written back into GlobalCache collections and WPF controls. Events raised through
 * GlobalCache.InternalChanged are routed by Refresh_InternalChanged, and handlers that may arrive
 * off the UI thread marshal through Application.Current.Dispatcher.Invoke. Showing and hiding the
 * control turns lobby presence on and off. The chat tabs live in the static ViewModel.Tabs, where
 * index 0 is the global tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Input;
using Common;
using Businnes;
using Businnes.Facade;
using Businnes.Service;
using WPFControls;

namespace YambDesktop
{
    public partial class panelMaster : UserControl
    {
        /// <summary>
        /// Assigned in the constructor from Application.Current.MainWindow. It is the route to
        /// SetPanel and to the sibling panels pnlGame, pnlCreateGame and pnlPlayerStats.
        /// </summary>
        public MainWindow mainWindow;
        /// <summary>
        /// Created on the first refresh that has entries, then ticks once a second to redraw the
        /// countdowns. RefreshAbsenceMasterText stops it once the dictionary is empty.
        /// </summary>
        DispatcherTimer absenceMasterTimer;
        /// <summary>
        /// Maps a game and player pair to the UTC deadline by which that absent opponent must
        /// return. The logged user's own absence is never stored here, because
        /// AbsenceDeadlineChanged returns early for it.
        /// </summary>
        readonly Dictionary<(int gameId, int playerId), DateTime> absenceMaster = new();

        /// <summary>
        /// Filled by OsvjeziTokenPonudu from the server. When it is positive, PostaviTokenPonudu
        /// puts a synthetic PromoPaket carrying this amount at the top of the offer list.
        /// </summary>
        int pendingBonus = 0;                       // neispaceni bonus za povratak (0 = nema)
        /// <summary>
        /// Id of that synthetic bonus package. PreuzmiPromo compares against it so the bonus goes
        /// to ClaimPendingBonus instead of ClaimPromo.
        /// </summary>
        const string BonusId = "__bonus__";

        // Sedmični zadaci.
        DateTime zadaciKrajUtc;
        /// <summary>
        /// Ticks every 30 seconds to redraw the week-end countdown from zadaciKrajUtc. While that
        /// end time is still default, the countdown shows the expired text.
        /// </summary>
        DispatcherTimer zadaciTimer;

        /// <summary>
        /// Set once RangInitFilteri has filled the combination combo. Until then,
        /// RangFilter_Changed ignores filter events and loads nothing.
        /// </summary>
        bool rangFilteriInit;
        /// <summary>
        /// Re-entrancy guard for RangOsvjezi. It is true while a ranking load is running and is
        /// cleared in its finally block.
        /// </summary>
        bool rangUcitavanje;
        /// <summary>
        /// Tag of the main-table combo entry. RangOsvjezi treats this value as single-table mode:
        /// no right-hand table and no 2v2 choice.
        /// </summary>
        const int KombinacijaKompozit = -1;

        /// <summary>
        /// Row bound in the quest list. MozePreuzeti is true only for a finished, unclaimed quest.
        /// The button is visible for any finished quest, and its text switches between the claim
        /// and claimed labels. Example: Napredak 3 and Cilj 5 give "3/5".
        /// </summary>
        public class ZadatakRed
        {
            public string QuestId { get; set; }
            public string Opis { get; set; }
            public string Napomena { get; set; }
            public Visibility NapomenaVidljiva => string.IsNullOrEmpty(Napomena) ? Visibility.Collapsed : Visibility.Visible;
            public int Cilj { get; set; }
            public int Napredak { get; set; }
            public string NapredakTekst => $"{Napredak}/{Cilj}";
            public string NagradaTekst { get; set; }
            public bool Zavrsen { get; set; }
            public bool Preuzet { get; set; }
            public bool MozePreuzeti => Zavrsen && !Preuzet;
            public string DugmeTekst => !Preuzet ? (AppRes.Resource.GetString("ZadatakPreuzmi") ?? "Preuzmi") : (AppRes.Resource.GetString("ZadatakPreuzeto") ?? "Preuzeto");
            public Visibility DugmeVidljivo => Zavrsen ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Starts empty, so PostaviTokenPonudu can AddRange before the first server load.
        /// OsvjeziTokenPonudu also swaps a null reply for an empty list.
        /// </summary>
        List<PromoPaket> promoPaketi = new List<PromoPaket>();
        /// <summary>
        /// btnKupiTokene_Click sends these items through the checkout with their own Id, unlike
        /// plain price-list entries.
        /// </summary>
        List<PromoAkcija> promoAkcije = new List<PromoAkcija>();        // aktivne promo akcije (rabat)

        /// <summary>
        /// Current title of the referral navigation item, including any waiting-count suffix. It is
        /// kept in a field so that PostaviTokeniNav can rebuild the list without losing the count.
        /// </summary>
        string referralNavNaslov = "Pozovi prijatelja";
        /// <summary>
        /// The constructor needs the application's main window to already be a MainWindow.
        /// Otherwise the cast gives null and reading viewMaster on the next line throws. The
        /// DataContext set here is replaced by a new ViewModel in UserControl_Loaded.
        /// </summary>
        public panelMaster()
        {
            InitializeComponent();
            mainWindow = Application.Current.MainWindow as MainWindow;
            this.DataContext = mainWindow.viewMaster;
            Controls.EmotePicker.Zakaci(btnEmote, txtMessage);


            SetTexts();

        }

        /// <summary>
        /// Pulls every label from AppRes.Resource. Both the constructor and LanguageChanged call
        /// it, so it must stay safe to run again.
        /// </summary>
        void SetTexts()
        {
            ViewModel.LokalizujTabove();
            tabAktivneIgre.Header = AppRes.Resource.GetString("TabAktivneIgre");
            hdrVrsta.Text = AppRes.Resource.GetString("VrstaPartije");
            hdrKolone.Text = AppRes.Resource.GetString("KolonePartije");
            hdrNapredak.Text = AppRes.Resource.GetString("NapredakPartije");
            hdrIgraci.Text = AppRes.Resource.GetString("Igraci");
            tabRezultati.Header = AppRes.Resource.GetString("TabRangListe");
            tabKlubovi.Header = AppRes.Resource.GetString("TabKlubovi");
            // Only a plain-text or empty header is replaced here, and any other header object is
            // left alone. AzurirajBrojaceTabova, called near the end, sets this header again
            // through AzurirajZadaciHeader.
            if (tabZadaci.Header is string || tabZadaci.Header == null)
                tabZadaci.Header = AppRes.Resource.GetString("TabZadaci");

            rangVrstaPojedinacni.Content = AppRes.Resource.GetString("RangVrstaPojedinacni");
            rangVrstaFavoriti.Content = AppRes.Resource.GetString("RangVrstaFavoriti");
            rangVrstaKlubovi.Content = AppRes.Resource.GetString("RangVrstaKlubovi");
            rbRang2.Content = AppRes.Resource.GetString("Rang2Igraca");
            rbRang2v2.Content = AppRes.Resource.GetString("Rang2v2");
            rbRangGlobal.Content = AppRes.Resource.GetString("RangGlobalno");
            rbRangMjesec.Content = AppRes.Resource.GetString("RangMjesec");
            rbRangSedmica.Content = AppRes.Resource.GetString("RangSedmica");
            txtRangUtcNapomena.Text = AppRes.Resource.GetString("RangUtcNapomena");
            txtRangScoreNapomena.Text = AppRes.Resource.GetString("KlubScoreObjasnjenje");
            tabTokeniPremium.Header = AppRes.Resource.GetString("TabTokeniPremium") ?? "Tokeni i premium";
            // Rebuilds the navigation items so their titles follow the current language. The
            // previously selected key stays selected.
            PostaviTokeniNav();
            tabPodesavanja.Header = AppRes.Resource.GetString("PageSettingsTitle");
            tiRemainingLeave.Header = AppRes.Resource.GetString("Kontakt");
            txtTraziIgraca.ToolTip = AppRes.Resource.GetString("TraziIgraca");
            txtKontaktNaslov.Text = AppRes.Resource.GetString("KontaktNaslov");
            txtKontaktOpis.Text = AppRes.Resource.GetString("KontaktOpis");
            btnKontaktPosalji.Content = AppRes.Resource.GetString("KontaktPosalji");
            txtKontaktOAplikaciji.Text = AppRes.Resource.GetString("KontaktOAplikaciji");
            // The version comes from the executing assembly's metadata. A fallback pattern is used
            // when the resource key is missing.
            txtKontaktVerzija.Text = string.Format(AppRes.Resource.GetString("KontaktVerzija") ?? "Verzija {0}",
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
            btnGameCreate.Content = AppRes.Resource.GetString("CmdCreateGame");
            btnNastaviIgrati.Content = AppRes.Resource.GetString("NastaviIgrati");
            tabSviIgraci.Header = AppRes.Resource.GetString("TabSviIgraci");
            txtNemaFavorita.Text = AppRes.Resource.GetString("FavNemaFavorita");
            LokalizujKontekstniMeni();
            lbPlayers.Lokalizuj();
            lbFavoriti.Lokalizuj();
            // Runs after the plain headers above, so the headers with counts for active games, all
            // players, favorites and quests are the ones that remain.
            AzurirajBrojaceTabova();
            btnProduziPremium.Content = AppRes.Resource.GetString("CmdExtendPremium");
            btnKupiTokene.Content = AppRes.Resource.GetString("CmdBuyTokens");
            chkObavjestenje.Content = AppRes.Resource.GetString("KlubObavjestenjeCheck");
            chkObavjestenje.ToolTip = AppRes.Resource.GetString("KlubObavjestenjeOpis");
        }

        /// <summary>
        /// Binds the lists to the shared GlobalCache collections, hooks the open-player events, and
        /// subscribes to InternalChanged. UserControl_Unloaded removes that subscription again.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            btnNastaviIgrati.IsEnabled = GlobalCache.Instance.MyGame != null;
            lbPlayers.ItemsSource = GlobalCache.Instance.Players;
            lbFavoriti.ItemsSource = GlobalCache.Instance.Favorites;
            lbPlayers.IgracOtvoren += IgracOtvoren;
            lbFavoriti.IgracOtvoren += IgracOtvoren;
            AzurirajBrojaceTabova();

            lbGames.ItemsSource = GlobalCache.Instance.Games;
            SortirajPartije();
            GlobalCache.Instance.InternalChanged += Refresh_InternalChanged;

            // The offer is drawn at once from whatever is in the fields. The unawaited refresh
            // then fetches fresh server data and draws it again.
            PostaviTokenPonudu();
            _ = OsvjeziTokenPonudu();
            lbPeremium.ItemsSource = TokenManager.pramionPaket;
            // A fresh ViewModel becomes the DataContext, replacing mainWindow.viewMaster set in
            // the constructor.
            this.DataContext = new ViewModel();
            // The XAML's x:Static read ViewModel.Tabs before the line above made it.
            tcMessage.ItemsSource = ViewModel.Tabs;
        }

        /// <summary>
        /// Returns GridLength.Value, which is a pixel width only when the column width is absolute.
        /// It returns 0 while colIgraci doesn't exist yet.
        /// </summary>
        public double SirinaIgraca() => colIgraci == null ? 0 : colIgraci.Width.Value;
        /// <summary>
        /// A width outside the column's MinWidth to MaxWidth range is ignored silently. Example:
        /// with limits 150 and 400, a request of 500 leaves the width unchanged.
        /// </summary>
        public void PostaviSirinuIgraca(double sirina)
        {
            if (colIgraci != null && sirina >= colIgraci.MinWidth && sirina <= colIgraci.MaxWidth)
                colIgraci.Width = new GridLength(sirina);
        }
        /// <summary>
        /// Passing null clears the current game: the game chat closing state is refreshed, Continue
        /// is disabled, and the game panel is emptied and marked not shown. A game instead becomes
        /// MyGame, gets a chat tab and enables Continue. Neither path switches panels.
        /// </summary>
        public void SetMyGame(Common.Game game)
        {
            if (game == null)
            {
                GlobalCache.Instance.MyGame = null;
                ViewModel.OsvjeziZatvaranjePartija();
                btnNastaviIgrati.IsEnabled = false;
                mainWindow.pnlGame.stackPanelIgra.Children.Clear();
                mainWindow.pnlGame.isGameShow = false;
            }
            else
            {
                GlobalCache.Instance.MyGame = game;
                ViewModel.AddGameChat(game);
                btnNastaviIgrati.IsEnabled = true;
            }
        }

        /// <summary>
        /// Clears the input box and every chat tab except index 0, the global tab, then empties the
        /// global tab's own chat lines.
        /// </summary>
        public void MessageDelete()
        {
            txtMessage.Text = "";
            // Removes from index 1 until only the global tab at index 0 is left.
            while (ViewModel.Tabs.Count > 1)
                ViewModel.Tabs.RemoveAt(1);
            foreach (MyTabItem item in ViewModel.Tabs)
            {
                if (item.Typ != MessageTyp.Global)
                    ViewModel.Tabs.RemoveAt(1);
            }
            ViewModel.Tabs[0].ChatsDelete();

        }

        /// <summary>
        /// The sender carries the boxed player id. The Any check makes sure a matching player
        /// exists before Single is called to fetch the instance to remove.
        /// </summary>
        public void RemoveOneOnlinePlayer(object sender)
        {
            int playerId = (int)sender;
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (GlobalCache.Instance.Players.Any(p => p.PlayerId == playerId))
                    GlobalCache.Instance.Players.Remove(GlobalCache.Instance.Players.Single(p => p.PlayerId == playerId));
            });
        }
        internal void NewGameAdded(object sender)
        {
        }
        internal void RemovePlayerFromGame(object sender)
        {
        }

        internal void ProtivnikInOneGameAdded(object sender)
        {
        }
        // Live osvježavanje lobi prostora dok je panelMaster vidljiv — prisustvo, partije i igrači.
        private async void PokreniOsvjezavanjeSpiska()
        {
            // The order is fixed: register lobby and player-list presence first, then pull fresh
            // games and players. Because the method is async void, failures are logged here and
            // not rethrown.
            try
            {
                await Facade.Instance.LobiPrisustvo(true);
                await Facade.Instance.SpisakIgracaPrisustvo(true);
                await Facade.Instance.RefreshGames();
                await Facade.Instance.RefreshPlayers();
            }
            catch (Exception ex)
            {
                Dnevnik.Greska("panelMaster.OsvjeziSpisakOdmah", ex);
            }
        }

        // Prestanak master prostora — server nema više koga obavještavati o promjenama lobija.
        private async void ZaustaviOsvjezavanjeSpiska()
        {
            try
            {
                await Facade.Instance.LobiPrisustvo(false);
                // Player-list presence is dropped only when the game panel isn't showing. If the
                // lobby was hidden because pnlGame opened, that subscription stays on.
                if (mainWindow == null || mainWindow.pnlGame.Visibility != Visibility.Visible)
                    await Facade.Instance.SpisakIgracaPrisustvo(false);
            }
            catch (Exception ex)
            {
                Dnevnik.Greska("panelMaster.ZaustaviOsvjezavanje", ex);
            }
        }
        /// <summary>
        /// A deadline value adds or replaces the entry for this game and player, and null removes
        /// it. Either way the banner is redrawn on the UI thread.
        /// </summary>
        public void AbsenceDeadlineChanged(int gameId, int playerId, DateTime? deadlineUtc)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (GlobalCache.Instance.LoggedUser != null && playerId == GlobalCache.Instance.LoggedUser.PlayerId)
                    return;                                   // moj odbrojač obrađuje vruća soba
                var key = (gameId, playerId);
                if (deadlineUtc.HasValue)
                    absenceMaster[key] = deadlineUtc.Value;
                else
                    absenceMaster.Remove(key);
                RefreshAbsenceMasterText();
            });
        }

        /// <summary>Ima li igra u lobiju protivnika u odsustvu — oblaček na kartici partije.</summary>
        public bool ImaOdsustvo(int gameId)
        {
            // Linear scan over the keys. It returns true as soon as any absent player belongs to
            // this game.
            foreach (var k in absenceMaster.Keys)
                if (k.gameId == gameId)
                    return true;
            return false;
        }
        public void ClearAbsence(int gameId)    // igra nije više aktivna — briši i njene odsutnosti
        {
            // ToList takes a snapshot first, because removing from the dictionary while
            // enumerating its live Keys would throw InvalidOperationException.
            foreach (var key in absenceMaster.Keys.Where(k => k.gameId == gameId).ToList())
                absenceMaster.Remove(key);
            RefreshAbsenceMasterText();
        }
        private void RefreshAbsenceMasterText()
        {
            // With nothing to show, the banner is blanked and the timer stopped. The next
            // AbsenceDeadlineChanged call restarts it.
            if (absenceMaster.Count == 0)
            {
                txtAbsenceMaster.Text = "";
                absenceMasterTimer?.Stop();
                return;
            }
            var items = new List<string>();
            foreach (var kv in absenceMaster)
            {
                // Remaining time is clamped to zero, so a passed deadline shows 0:00 until the
                // entry is removed. Example: a deadline 90 seconds ahead prints as 1:30.
                var preostalo = kv.Value - DateTime.UtcNow;
                if (preostalo < TimeSpan.Zero)
                    preostalo = TimeSpan.Zero;
                items.Add(string.Format(AppRes.Resource.GetString("CekaPovratak"),
                                        NickIgraca(kv.Key.gameId, kv.Key.playerId),
                                        preostalo.ToString(@"m\:ss")));
            }
            txtAbsenceMaster.Text = string.Join("   ", items);
            // The timer is built only once. Its tick calls this method again, so the countdown
            // keeps redrawing itself until the dictionary empties.
            if (absenceMasterTimer == null)
            {
                absenceMasterTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                absenceMasterTimer.Tick += (_, _) => RefreshAbsenceMasterText();
            }
            absenceMasterTimer.Start();
        }
        /// <summary>
        /// Searches only the first game with a matching id. It checks, in order, the logged user's
        /// ticket, the opponents' tickets, and the opponent metadata list. An empty string means
        /// the player wasn't found.
        /// </summary>
        private string NickIgraca(int gameId, int playerId)
        {
            foreach (var g in GlobalCache.Instance.Games)
            {
                if (g.GameId != gameId)
                    continue;
                if (g.MyTiket != null && g.MyTiket.Igrac.PlayerId == playerId)
                    return g.MyTiket.Igrac.NickName;
                foreach (var t in g.TiketiOdProtivnika)
                    if (t.Igrac.PlayerId == playerId)
                        return t.Igrac.NickName;
                return g.MetaDateListaProtivnika?.Find(m => m.PlayerId == playerId)?.NickName ?? "";
            }
            return "";
        }
        /// <summary>
        /// The sender is a List&lt;int&gt; holding gameId, playerId and the new status cast from
        /// its int. Only the first game with that id is processed, and it is handled differently
        /// depending on whether the player is the logged user or an opponent.
        /// </summary>
        internal void RefreshLocalStatusInGame(object sender)
        {
            List<int> gameIdAndPlayerIdandLocalStatus = (List<int>)sender!;
            int gameId = gameIdAndPlayerIdandLocalStatus[0];
            int playerId = gameIdAndPlayerIdandLocalStatus[1];
            GameLocalStatuses newLocalStatus = (GameLocalStatuses)gameIdAndPlayerIdandLocalStatus[2];
            Console.WriteLine("RefreshLocalStatusInGame: " + gameId + ", " + newLocalStatus);
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (var game in GlobalCache.Instance.Games)
                {
                    if (game.GameId == gameId)
                    {
                        // The logged user's own status change: it is stored on LoggedUser, and
                        // then Igra, Pauzira and Null each decide which panel shows.
                        if (GlobalCache.Instance.LoggedUser!.PlayerId == playerId)
                        {
                            GlobalCache.Instance.LoggedUser.LocalStatus = newLocalStatus;
                            switch (newLocalStatus)
                            {
                                case GameLocalStatuses.Igra:
                                    // The switch happens only while the game panel is hidden.
                                    // MyGame is set only when none is held yet, so an existing
                                    // MyGame is never replaced from here.
                                    if (mainWindow.pnlGame.Visibility != Visibility.Visible)
                                    {
                                        if (game.IgracJeUIgri(GlobalCache.Instance.LoggedUser!.PlayerId)
                                            && GlobalCache.Instance.MyGame is null)
                                        {
                                            SetMyGame(game);
                                            mainWindow.viewMaster.RefreshBtn();
                                        }
                                        mainWindow.SetPanel("pnlGame");
                                        mainWindow.pnlGame.SetForNextMove();
                                    }
                                    break;
                                case GameLocalStatuses.Pauzira:
                                    mainWindow.SetPanel("pnlMaster");           // izašao iz sobe bez svoje igre — vrati master
                                    break;
                                case GameLocalStatuses.Null:
                                    // MyGame is cleared only when it is this game, but the lobby
                                    // panel is shown in both cases.
                                    if (GlobalCache.Instance.MyGame is not null && GlobalCache.Instance.MyGame.GameId == gameId)
                                        SetMyGame(null);
                                    mainWindow.SetPanel("pnlMaster");
                                    break;
                            }
                            // Ends the loop over games once the matching game is handled.
                            break;
                        }
                        else
                        {
                            // An opponent's change is stored on their ticket. An opponent entering
                            // Igra also pulls the logged user into the game panel if they play in
                            // that game and the panel is hidden.
                            foreach (var tiket in game.TiketiOdProtivnika)
                            {
                                if (tiket.Igrac.PlayerId == playerId)
                                {
                                    tiket.Igrac.LocalStatus = newLocalStatus;
                                    switch (newLocalStatus)
                                    {
                                        // For opponents, only a switch to Igra causes anything
                                        // beyond storing the status on their ticket.
                                        case GameLocalStatuses.Waiting:
                                        case GameLocalStatuses.Napustio:
                                        case GameLocalStatuses.Null:
                                            break;
                                        case GameLocalStatuses.Igra:
                                            if (mainWindow.pnlGame.Visibility != Visibility.Visible
                                                && game.IgracJeUIgri(GlobalCache.Instance.LoggedUser!.PlayerId))
                                            {
                                                if (GlobalCache.Instance.MyGame is null)
                                                {
                                                    SetMyGame(game);
                                                    mainWindow.viewMaster.RefreshBtn();
                                                }
                                                mainWindow.SetPanel("pnlGame");
                                                mainWindow.pnlGame.SetForNextMove();
                                            }
                                            break;
                                    }
                                    break;
                                }
                            }
                            // Ends the loop over games, whether or not an opponent ticket matched.
                            break;
                        }
                    }
                }
                // If the game panel is already showing this game, any player's status change
                // redraws whose move it is.
                if (GlobalCache.Instance.MyGame is not null && GlobalCache.Instance.MyGame.GameId == gameId
                    && mainWindow.pnlGame.Visibility == Visibility.Visible)
                {
                    mainWindow.pnlGame.SetForNextMove();
                }
                // If the create or edit dialog has this game open, its status display is refreshed
                // too.
                if (mainWindow.pnlCreateGame.editGame != null && mainWindow.pnlCreateGame.editGame.GameId == gameId)
                {
                    mainWindow.pnlCreateGame.SetStatusThisDialog();
                }
            });
        }
        /// <summary>
        /// The sender is a List&lt;int&gt; holding gameId and the new status cast from its int. All
        /// work runs on the UI thread.
        /// </summary>
        internal void GameStatusChanged(object sender)
        {
            List<int> prop = (List<int>)sender!;
            int gameId = prop[0];
            GameStatuses newStatus = (GameStatuses)prop[1];
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Computed before the switch, because SetMyGame(null) inside it changes MyGame.
                bool mojaAktivna = GlobalCache.Instance.MyGame is not null
                                   && GlobalCache.Instance.MyGame.GameId == gameId;

                switch (newStatus)
                {
                    // A game that just started affects the UI only if it is the logged user's own
                    // game: its chat tab is ensured and the game panel is opened.
                    case GameStatuses.UToku:
                        if (mojaAktivna)
                        {
                            ViewModel.AddGameChat(GlobalCache.Instance.MyGame);
                            mainWindow.SetPanel("pnlGame");
                            mainWindow.pnlGame.SetForNextMove();
                        }
                        break;
                    // A Prekinuta game drops out as MyGame, but its chat tab is kept. End and
                    // ClosedForever remove the tab as well.
                    case GameStatuses.Prekinuta:
                        if (mojaAktivna)
                        {
                            SetMyGame(null);
                        }
                        break;
                    case GameStatuses.Obisana:
                    case GameStatuses.Zavrseno:
                        ViewModel.DeteleGameTab(gameId);
                        if (mojaAktivna)
                        {
                            SetMyGame(null);
                        }
                        break;
                    case GameStatuses.Waiting:
                        break;
                }
                // Runs after every status, including Waiting, so the closing state and the buttons
                // always match the new status.
                ViewModel.OsvjeziZatvaranjePartija();

                mainWindow.viewMaster.RefreshBtn();
            });
        }
        /// <summary>
        /// Removes the message from the chat tabs through ViewModel, on the UI thread.
        /// </summary>
        public void MessageHidden(int messageId)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ViewModel.RemoveMessage(messageId);
            });
        }

        // Istorija privatnih razgovora — svaka poruka ide u tab sagovornika.
        public void RestorePrivateHistory(List<Message> poruke)
        {
            // Returns before any dispatcher call when there is nothing to restore.
            if (poruke is null || poruke.Count == 0)
                return;
            Application.Current.Dispatcher.Invoke(() =>
            {
                int ja = GlobalCache.Instance.LoggedUser?.PlayerId ?? 0;
                foreach (var m in poruke)
                {
                    // The other party is the recipient for messages the user sent and the sender
                    // otherwise. Example: as player 7, a message from 7 to 12 and a message from
                    // 12 both land in the tab for 12.
                    int sagovornik = m.PlayerId == ja ? m.ContextKomeId : m.PlayerId;
                    // Skips messages whose other party has a non-positive id or is the user
                    // themself.
                    if (sagovornik <= 0 || sagovornik == ja)
                        continue;
                    // AddPlayerChat returns the tab for that player, and the message goes into it.
                    ViewModel.AddPlayerChat(Facade.Instance.GetPlayer(sagovornik)).AddChatText(m);
                }
            });
        }

        /// <summary>
        /// Routes an incoming message to its tab by messageTyp. A tab is flagged as having new
        /// messages only when it is not the selected tab.
        /// </summary>
        internal void MessageAdded(object sender)
        {
            Message msg = (Message)sender;
            Application.Current.Dispatcher.Invoke(() =>
            {

                bool existTab = false;
                switch (msg.messageTyp)
                {
                    case MessageTyp.Global:
                        // Global messages always go into tab 0. The flag is raised when nothing is
                        // selected or another tab is selected.
                        ViewModel.Tabs[0].AddChatText(msg);
                        if (tcMessage.SelectedItem != null)
                        {
                            if (((MyTabItem)tcMessage.SelectedItem).Typ != MessageTyp.Global)
                                ViewModel.Tabs[0].SetIsNewMessage(true);
                        }
                        else
                            ViewModel.Tabs[0].SetIsNewMessage(true);
                        break;


                    // Game chat tabs are matched by ContextKomeId, which holds the game id. The
                    // flag depends on AddChatText reporting that it added the line.
                    case MessageTyp.MyGame:
                        foreach (MyTabItem tab in ViewModel.Tabs)
                        {
                            if (tab.Typ == MessageTyp.MyGame && tab.ContextId == msg.ContextKomeId)
                            {
                                bool dodat = tab.AddChatText(msg);
                                // Poruka se pamti uvijek, svježa signalizira samo ako se tab ne gleda.
                                if (dodat)
                                {
                                    if (tcMessage.SelectedItem != null)
                                    {
                                        MyTabItem selTab = (MyTabItem)tcMessage.SelectedItem;
                                        if (selTab.Typ != MessageTyp.MyGame || selTab.ContextId != tab.ContextId)
                                            tab.SetIsNewMessage(true);
                                    }
                                    else
                                        tab.SetIsNewMessage(true);
                                }
                                existTab = true;
                                break;
                            }
                        }
                        // With no tab yet, one is created only for an active game found in Games.
                        // A message for an inactive game is dropped.
                        if (!existTab && GlobalCache.Instance.JeAktivnaPartija(msg.ContextKomeId))
                        {
                            foreach (var g in GlobalCache.Instance.Games)
                            {
                                if (g.GameId == msg.ContextKomeId)
                                {
                                    MyTabItem tab = ViewModel.AddGameChat(g);
                                    tab.AddChatText(msg);
                                    tab.SetIsNewMessage(true);
                                }
                            }
                        }
                        break;
                    // Private tabs are keyed by the sender's PlayerId. Messages the user sends
                    // themself are added to their tab in TxtMessage_KeyDown.
                    case MessageTyp.OnePlayer:
                        foreach (MyTabItem tab in ViewModel.Tabs)
                        {
                            if (tab.Typ == MessageTyp.OnePlayer && tab.ContextId == msg.PlayerId)
                            {
                                bool dodat = tab.AddChatText(msg);
                                if (dodat)
                                {
                                    if (tcMessage.SelectedItem != null)
                                    {
                                        MyTabItem selTab = (MyTabItem)tcMessage.SelectedItem;
                                        if (selTab.Typ != MessageTyp.OnePlayer || selTab.ContextId != msg.PlayerId)
                                            tab.SetIsNewMessage(true);
                                    }
                                    else
                                        tab.SetIsNewMessage(true);
                                }
                                existTab = true;
                                break;
                            }
                        }
                        if (existTab)
                            break;
                        // For a new conversation, the nickname is taken from the message when
                        // GetPlayer returns a player without one. The new tab is always flagged.
                        var player = Facade.Instance.GetPlayer(msg.PlayerId);
                        if (string.IsNullOrEmpty(player.NickName) && !string.IsNullOrEmpty(msg.Nick))
                            player.NickName = msg.Nick;
                        var tabP = ViewModel.AddPlayerChat(player);
                        tabP.AddChatText(msg);
                        tabP.SetIsNewMessage(true);
                        break;

                    // Both plain and announce club messages go into the Club tab whose ContextId
                    // is the club id. With no such tab the message is dropped, so club tabs must
                    // exist first.
                    case MessageTyp.Club:
                    case MessageTyp.ClubAnnounce:
                        foreach (MyTabItem tab in ViewModel.Tabs)
                        {
                            if (tab.Typ == MessageTyp.Club && tab.ContextId == msg.ContextKomeId)
                            {
                                bool dodat = tab.AddChatText(msg);
                                // Svježa poruka signalizira se samo kad korisnik taj tab ne gleda.
                                if (dodat && !(tcMessage.SelectedItem is MyTabItem m
                                               && m.Typ == MessageTyp.Club && m.ContextId == tab.ContextId))
                                    tab.SetIsNewMessage(true);
                                break;
                            }
                        }
                        break;

                }
            });
        }

        /// <summary>Pri (ponovnom) logovanju — ulaz u klupske chat tabove i propuštene poruke.</summary>
        public async Task LoginKlubChatIPropusteno()
        {
            // The order matters. Club tabs are synced before pending messages are replayed through
            // MessageAdded, which drops club messages that have no tab. The first failure is
            // logged and skips the remaining steps.
            try
            {
                var klubovi = await Facade.Instance.MojiKlubovi();
                GlobalCache.Instance.MojiKlubovi = klubovi;
                ViewModel.SyncKlubTabove(klubovi);
                await OsvjeziClanoveUpravaKlubova();
                OsvjeziReferral();

                foreach (var m in await Facade.Instance.GetPendingMessages())
                    MessageAdded(m);

                var istorija = await Facade.Instance.GetPrivateHistory();
                RestorePrivateHistory(istorija);
            }
            catch (Exception ex) { Dnevnik.Greska(ex); }
        }

        /// <summary>
        /// Syncs club tabs from the cached club list without a server call. The member refresh runs
        /// unawaited.
        /// </summary>
        public void OsvjeziKlupskeChatTabove()
        {
            ViewModel.SyncKlubTabove(GlobalCache.Instance.MojiKlubovi);
            _ = OsvjeziClanoveUpravaKlubova();
        }

        /// <summary>Sakuplja članove svih klubova kojima korisnik ima upravljačko pravo.</summary>
        public async Task OsvjeziClanoveUpravaKlubova()
        {
            // The set is rebuilt from scratch on every call and then replaces the cached one.
            var clanovi = new HashSet<int>();
            try
            {
                // A role that is set and is not Clan counts as a management role. Plain members
                // contribute nothing.
                foreach (var k in GlobalCache.Instance.MojiKlubovi.Where(c => c.MojaUloga is not null and not ClubRole.Clan))
                {
                    // One sequential server request per club the user manages. A null detail or a
                    // null member list adds nothing.
                    var detalji = await Facade.Instance.KlubDetalji(k.ClubId);
                    if (detalji?.Clanovi != null)
                        foreach (var m in detalji.Clanovi)
                            clanovi.Add(m.PlayerId);
                }
            }
            catch (Exception ex) { Dnevnik.Greska(ex); }

            // Runs after the try block, so after a failure the cache holds whatever was collected
            // before it, possibly an empty set.
            GlobalCache.Instance.ClanoviMojihUpravaKlubova = clanovi;
        }

        private void btnGameCreate_Click(object sender, RoutedEventArgs e)
        {
            // The new-game flag is set before the switch to pnlCreateGame.
            mainWindow.pnlCreateGame.isNewGame = true;
            mainWindow.SetPanel("pnlCreateGame");

        }



        /// <summary>
        /// "0" clears the status line, "1" shows the offline text, and "11" shows the logged user's
        /// nickname. Any other text is shown as it is. "11" without a logged user changes nothing.
        /// </summary>
        public void SetAppMessage(string msg)
        {
            switch (msg)
            {
                case "0":
                    txtAppMessage.Text = "";
                    break;
                case "1":
                    txtAppMessage.Text = "Off line";
                    break;
                case "11":
                    if (GlobalCache.Instance.LoggedUser is not null)
                    {
                        txtLoggedMessage.Text = GlobalCache.Instance.LoggedUser.NickName;
                        txtAppMessage.Text = "";
                    }
                    break;

                default:
                    txtAppMessage.Text = msg;
                    break;
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Shown means lobby presence on and a fresh list. Hidden means presence off.
            if ((bool)e.NewValue)  // vidljiv
                PokreniOsvjezavanjeSpiska();
            else                    // nevidljiv — npr. otvoren panelGame
                ZaustaviOsvjezavanjeSpiska();
        }
        

        void SetThisDialog()
        {
        }

        internal void LoginIsStarted()
        {
        }

        internal async void LoginPlayerIsSeted()
        {
            // Dispatcher.Invoke returns the lambda's bool. True means no user is set, so the error
            // was shown, the login panel is back, and the rest of the login work is skipped.
            bool nemaKorisnika = Application.Current.Dispatcher.Invoke(() =>
            {
                if (GlobalCache.Instance.LoggedUser is null)
                {
                    MessageBox.Show("Nick i/ili sifra nisu ispravno uneseni!", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                    mainWindow.SetPanel("pnlLogin");
                    return true;
                }
                return false;
            });
            if (nemaKorisnika)
                return;
            // The post-login server step runs only for a set user. On failure, the skin and
            // language steps are skipped.
            var rez = await Facade.Instance.AfterLogin();
            if (!rez)
            {
                MessageBox.Show("Neuspjesno logovanje", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Lična tema sa servera nakon logovanja.
            await SkinCache.Ucitaj();

            // Jezik sa korisnikovog naloga — sa servera se preuzme tek poslije logovanja.
            string jezik = Facade.Instance.GetSetting(SettingsEnum.Language);
            // The account language is applied only when it is set and differs from the current
            // culture. The raised LanguageChanged event reaches Refresh_InternalChanged, which
            // relabels this panel.
            if (!string.IsNullOrWhiteSpace(jezik) && AppRes.Resource.culture.Name != jezik)
            {
                AppRes.Resource.culture = new System.Globalization.CultureInfo(jezik);
                GlobalCache.Instance.InternalgRefresh(InternalEventTyp.LanguageChanged, null);
            }
        }
        /// <summary>
        /// Finds the first running game the user plays in. If it isn't already MyGame, it is set
        /// and the server is told the user is playing. If it is, it is set again only to re-enable
        /// Continue. Afterwards a leftover MyGame is cleared.
        /// </summary>
        internal async void DaLiJaNekuIgruIgram()
        {
            if (GlobalCache.Instance.LoggedUser is null)
                return;

            bool imaJedna = false;
            foreach (Common.Game item in GlobalCache.Instance.Games)
            {
                if (item.IgracJeUIgri(GlobalCache.Instance.LoggedUser!.PlayerId) && item.Status == GameStatuses.UToku)
                {
                    if (GlobalCache.Instance.MyGame is null || GlobalCache.Instance.MyGame.GameId != item.GameId)
                    {
                        SetMyGame(item);
                        await Facade.Instance.SetGameLocalStatus(GameLocalStatuses.Igra, GlobalCache.Instance.MyGame!.GameId);
                    }
                    else if (!btnNastaviIgrati.IsEnabled)
                    {
                        SetMyGame(item);
                    }
                    imaJedna = true;
                    break;
                }
            }

            // With no active game found, any leftover MyGame is cleared. A found game that is
            // Prekinuta or Obisana is dropped as well.
            if (GlobalCache.Instance.MyGame is not null)
            {
                // A found game that is Prekinuta or Obisana is dropped, and with no game found any
                // MyGame is dropped. The buttons are refreshed whenever MyGame was set.
                if (imaJedna)
                {
                    if (GlobalCache.Instance.MyGame.Status == GameStatuses.Prekinuta
                        || GlobalCache.Instance.MyGame.Status == GameStatuses.Obisana)
                        SetMyGame(null);
                }
                else
                {
                    SetMyGame(null);
                }
                mainWindow.viewMaster.RefreshBtn();
            }
        }

        private void LbGames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        private void lbGames_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens when the double-click wasn't on a selected game.
            if ((Common.Game)lbGames.SelectedItem == null)
                return;
            AktivirajPartiju((Common.Game)lbGames.SelectedItem);
        }

        private void LbGamesItem_Click(object sender, MouseButtonEventArgs e)
        {
            // The handler needs a ListBoxItem holding a Game and a logged-in user. The item is
            // selected first so the list shows which game was opened.
            if (sender is not ListBoxItem item || item.Content is not Common.Game game
                || GlobalCache.Instance.LoggedUser is null)
                return;

            lbGames.SelectedItem = game;
            AktivirajPartiju(game);
        }

        // Svoja aktivna partija je vruća soba, tuđa posmatračnica, a neaktivna otvara dijalog partije.
        private async void AktivirajPartiju(Common.Game game)
        {
            // A running game the user plays in means returning to it, a running game of others
            // means spectating, and any other status opens the game dialog.
            if (game.Status == GameStatuses.UToku)
            {
                if (game.IgracJeUIgri(GlobalCache.Instance.LoggedUser!.PlayerId))
                    VratiSeUIgru(game);
                else
                    await PridruziSeKaoPosmatrac(game);
            }
            else
            {
                OtvoriDijalogIgre(game);
            }
        }

        private void VratiSeUIgru(Common.Game game)
        {
            // Only sets the local status to Igra and does not switch panels.
            // RefreshLocalStatusInGame opens pnlGame when an Igra status for this user arrives.
            Facade.Instance.SetGameLocalStatus(GameLocalStatuses.Igra, game.GameId);
        }

        private async Task PridruziSeKaoPosmatrac(Common.Game game)
        {
            try
            {
                // A null result means the server refused. The reason it stored in GlobalCache is
                // shown, or nothing if that is blank.
                var s = await Facade.Instance.SpectateGame(game.GameId);
                if (s is null)
                {
                    // Server ne dozvoljava gledanje — prikaži njegovu poruku.
                    var msg = GlobalCache.Instance.ErrorMessagegge;
                    if (!string.IsNullOrWhiteSpace(msg))
                        MessageBox.Show(msg, "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // The chat tab and spectator mode are set up before the panel is shown.
                ViewModel.AddGameChat(s);
                mainWindow.pnlGame.EnterSpectatorMode(s);
                mainWindow.SetPanel("pnlGame");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OtvoriDijalogIgre(Common.Game game)
        {
            // The dialog opens in edit mode on this game. Both fields are set before the switch.
            mainWindow.pnlCreateGame.isNewGame = false;
            mainWindow.pnlCreateGame.editGame = game;
            mainWindow.SetPanel("pnlCreateGame");
        }

        private async void btnNastaviIgrati_Click(object sender, RoutedEventArgs e)
        {
            // Unlike VratiSeUIgru, this sets the status and then switches to the game panel
            // directly.
            var game = GlobalCache.Instance.MyGame;
            if (game == null)
                return;
            await Facade.Instance.SetGameLocalStatus(GameLocalStatuses.Igra, game.GameId);
            mainWindow.SetPanel("pnlGame");
        }

        private async Task OsvjeziTokenPonudu()
        {
            // Three sequential server calls. Null lists become empty, so PostaviTokenPonudu never
            // adds a null.
            promoPaketi = await Facade.Instance.GetPromoPaketi() ?? new List<PromoPaket>();
            promoAkcije = await Facade.Instance.GetPromoAkcije() ?? new List<PromoAkcija>();
            pendingBonus = await Facade.Instance.GetPendingBonus();
            PostaviTokenPonudu();
        }

        private void PostaviTokenPonudu()
        {
            // The offer list mixes types in this order: the return bonus, free promo packages,
            // discount actions, then the price list. btnKupiTokene_Click tells them apart by type.
            var ponuda = new List<object>();
            if (pendingBonus > 0)
                ponuda.Add(new PromoPaket
                {
                    Id = BonusId,
                    Tokena = pendingBonus,
                    Tekst = string.Format(AppRes.Resource.GetString("BonusZaPovratakTekst") ?? "Bonus za povratak: {0} tokena - klikni da preuzmeš!", pendingBonus)
                });
            ponuda.AddRange(promoPaketi);
            ponuda.AddRange(promoAkcije);
            ponuda.AddRange(TokenManager.cjenovnikTokena);
            lbTokeniPonuda.ItemsSource = ponuda;
        }

        private async Task PreuzmiPromo(PromoPaket promo)
        {
            // The bonus item is claimed through its own call. The message appears only when a
            // positive amount came back, and the offer is reloaded in every case.
            if (promo.Id == BonusId)
            {
                btnKupiTokene.IsEnabled = false;
                try
                {
                    int preuzeto = await Facade.Instance.ClaimPendingBonus();
                    if (preuzeto > 0)
                        MessageBox.Show(string.Format(AppRes.Resource.GetString("BonusPreuzet") ?? "Čestitamo! Preuzeli ste {0} tokena bonusa.", preuzeto),
                            "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
                    await OsvjeziTokenPonudu();
                }
                finally { btnKupiTokene.IsEnabled = true; }
                return;
            }

            // The button is disabled for the duration of the claim, and the finally block enables
            // it again even when the claim throws.
            btnKupiTokene.IsEnabled = false;
            try
            {
                bool ok = await Facade.Instance.ClaimPromo(promo.Id);
                if (ok)
                    MessageBox.Show($"Čestitamo! Dobili ste {promo.Tokena} tokena.", "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    MessageBox.Show("Poklon paket više nije dostupan.", "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
                // The offer is reloaded after a claim, whether it succeeded or not.
                await OsvjeziTokenPonudu();
            }
            finally
            {
                btnKupiTokene.IsEnabled = true;
            }
        }

        private async void btnKupiTokene_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent without a selected package.
            if (lbTokeniPonuda.SelectedItem == null)
            {
                MessageBox.Show("Niste selektovali nijedan paket.", "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Promo paket (nagrada za kontinuitet) se ne plaća — server ga samo dodijeli.
            if (lbTokeniPonuda.SelectedItem is PromoPaket promo)
            {
                await PreuzmiPromo(promo);
                return;
            }

            // Promo akcija (rabat na cjenovnik) — ide kroz checkout (ipg), server primjenjuje popust.
            if (lbTokeniPonuda.SelectedItem is PromoAkcija pakAkcija)
            {
                btnKupiTokene.IsEnabled = false;
                try
                {
                    // The action's Id is sent with the token count so the server can apply its
                    // discount. A null URL means the action isn't available.
                    var url = await Facade.Instance.KupiTokeneCheckout(pakAkcija.Tokena, pakAkcija.Id);
                    if (url != null)
                        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    else
                        MessageBox.Show(AppRes.Resource.GetString("PromoAkcijaNedostupna") ?? "Akcija trenutno nije dostupna.", "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    btnKupiTokene.IsEnabled = true;
                }
                return;
            }

            // Any remaining item is cast to CijenaTokena, the price-list type that
            // PostaviTokenPonudu adds last.
            CijenaTokena uplata = (CijenaTokena)lbTokeniPonuda.SelectedItem;
            btnKupiTokene.IsEnabled = false;
            try
            {
                // Server otvara checkout na ipg-u i vraća URL — korisnik plaća tamo.
                var url = await Facade.Instance.KupiTokeneCheckout(uplata.BrojTokena);
                if (url != null)
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    return;
                }

                // Bez checkout URL-a — direktna uplata.
                Facade.Instance.BayTokens(uplata.BrojTokena);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                btnKupiTokene.IsEnabled = true;
            }
        }

        /// <summary>
        /// Needs a selected package. When it costs more tokens than the user holds, the Tokens tab
        /// opens on the buy page instead. Otherwise the user confirms, the purchase runs under a
        /// wait cursor, and the date text is redrawn.
        /// </summary>
        private async void btnProduziPremium_Click(object sender, RoutedEventArgs e)
        {
            if (lbPeremium.SelectedItem == null)
            {
                MessageBox.Show("Izaberite paket za koji imate dovoljno tokena.", "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            PramionPaket premo = (PramionPaket)lbPeremium.SelectedItem;
            // Example: a 60-token package with a balance of 40 sends the user to buy tokens.
            if (premo.kostaTokena > GlobalCache.Instance.LoggedUser!.TokenCount)
            {
                setActivTab("tabTokeniPremium");
                OtvoriKupiTokene();
                return;
            }

            if (MessageBox.Show("Da li ste sigurni da želite produžiti svoj premium nalog?",
                "Yamb Arena", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            bool uspjesno;
            using (new WaitCursor())
            {
                uspjesno = await Facade.Instance.AddPremiumEntry(premo);
            }
            if (!uspjesno)
            {
                MessageBox.Show(AppRes.Resource.GetString("MsgGreska"), "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Poništi izbor i osvježi tekst o trajanju premiuma.
            lbPeremium.SelectedItem = null;
            AzurirajPremiumNoviDatum();
        }

        private void lbPeremium_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AzurirajPremiumNoviDatum();
        }

        /// <summary>Računa datum do kada premium traje ako se kupi izabrani paket: od sad, ili — ako
        /// je premium već aktivan — od kraja vremena koje je korisnik već platio.</summary>
        private void AzurirajPremiumNoviDatum()
        {
            // Example: with premium active for 5 more days and a 30-day package, the end is 35
            // days from now. Without premium it is 30 days from now. When IsPramion is true,
            // PremionTo is expected to hold a value.
            var ja = GlobalCache.Instance.LoggedUser;
            if (lbPeremium.SelectedItem is PramionPaket paket && ja != null)
            {
                DateTime pocetak = ja.IsPramion ? ja.PremionTo!.Value : DateTime.Now;
                DateTime noviDatum = pocetak.AddDays(paket.brojDana);
                txtPremiumNoviDatum.Text = "Premium će trajati do: " + AppRes.Datum.SaVremenom(noviDatum);
            }
            else
                txtPremiumNoviDatum.Text = "Niste selektovali nijedan paket za premium.";
        }

        public void SetInfoInPremiumTab()
        {
            // The account type is checked in this order: no user, admin, premium, friend, then
            // normal. An admin who also has premium shows as Admin, with no end date.
            System.Windows.Shapes.Path icon = new System.Windows.Shapes.Path();
            icon.Height = icon.Width = 16;
            icon.Stretch = System.Windows.Media.Stretch.Fill;
            string tekst = "Tip naloga: ";
            if (GlobalCache.Instance.LoggedUser == null)
            {
                // FindResource throws if the key can't be resolved from this element or the
                // application resources.
                icon.Data = (Geometry)icon.FindResource("NormalUser");
                icon.Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0F52BA");
                txtNalogTyp.Text = tekst + "Igrac";
                txtPramiumTo.Text = "";
                return;
            }
            if (GlobalCache.Instance.LoggedUser.IsAdmin)
            {
                icon.Data = (Geometry)icon.FindResource("AdminUser");
                icon.Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0F52BA");
                txtNalogTyp.Text = tekst + "Admin";
                txtPramiumTo.Text = "";
                return;
            }
            if (GlobalCache.Instance.LoggedUser.IsPramion)
            {
                icon.Data = (Geometry)icon.FindResource("PramionUser");
                icon.Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#F9A602");
                txtNalogTyp.Text = tekst + "Premium igrac";
                txtPramiumTo.Text = "Prepium nalog traje do: " + AppRes.Datum.SaVremenom(GlobalCache.Instance.LoggedUser.PremionTo!.Value);
                return;
            }
            if (GlobalCache.Instance.LoggedUser.IsFriend)
            {
                icon.Data = (Geometry)icon.FindResource("FreundUser");
                icon.Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0F52BA");
                txtNalogTyp.Text = tekst + "Prijatelj";
                txtPramiumTo.Text = "";
                return;
            }
            icon.Data = (Geometry)icon.FindResource("NormalUser");
            icon.Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0F52BA");
            txtNalogTyp.Text = tekst + "Igrac";
            txtPramiumTo.Text = "";
        }

        private async void TcMaster_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors nested inside the tabs, such as list
            // boxes and combo boxes. Only changes raised by tcMaster itself are handled.
            if (e.Source != tcMaster)
                return;
            if (tabRezultati.IsSelected)
            {
                RangInitFilteri();
                await RangOsvjezi();
            }
            if (tabTokeniPremium.IsSelected)
            {
                // The offer is reloaded only when the Buy page is the current navigation item.
                if ((lbTokeniNav.SelectedItem as TokeniNavItem)?.Key == "kupi")
                    await OsvjeziTokenPonudu();
            }
            if (tabZadaci.IsSelected)
                await OsvjeziZadatke();
        }

        public async Task OsvjeziZadatke()
        {
            // Skipped before login. A failed request is logged and leaves the current list
            // untouched.
            if (GlobalCache.Instance.LoggedUser is null)
                return;
            QuestsResponse resp;
            try
            {
                resp = await Facade.Instance.GetQuests();
            }
            catch (Exception ex) { Dnevnik.Greska(ex); return; }
            if (resp is null)
                return;

            txtZadaciNaslov.Text = AppRes.Resource.GetString("ZadaciNaslov") ?? "Sedmični zadaci";
            txtZadaciNapomena.Text = AppRes.Resource.GetString("ZadaciNapomena") ?? "Zadaci se mijenjaju svake sedmice. Nepreuzeta nagrada propada s krajem sedmice.";

            var redovi = new List<ZadatakRed>();
            // Regular quests come first, and the bonus quest, when present, is appended last.
            foreach (var z in resp.Zadaci)
                redovi.Add(NapraviRed(z));
            if (resp.Bonus is not null)
                redovi.Add(NapraviRed(resp.Bonus));

            icZadaci.ItemsSource = redovi;
            AzurirajZadaciHeader();

            // Odbrojava kraj sedmice (u UTC).
            zadaciKrajUtc = resp.KrajUtc;
            AzurirajZadaciOdbrojavanje();
            // The countdown timer is built once, and every reload starts it again with the new end
            // time.
            if (zadaciTimer == null)
            {
                zadaciTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
                zadaciTimer.Tick += (s, e) => AzurirajZadaciOdbrojavanje();
            }
            zadaciTimer.Start();
        }

        // Obrnuti brojač: dani + sati dok ima veze, zadnjih 24 h prelazi na sate i minute.
        private void AzurirajZadaciOdbrojavanje()
        {
            // Example: 2 d 5 h 20 min left prints days and hours, 3 h 40 min prints hours and
            // minutes, and 40 min prints minutes only. With a 30-second tick, the minutes shown
            // can lag by up to that much.
            TimeSpan preostalo = zadaciKrajUtc - DateTime.UtcNow;
            // A default end time means no quest data has been loaded yet, and it shows the same
            // expired text.
            if (zadaciKrajUtc == default || preostalo <= TimeSpan.Zero)
            {
                txtZadaciOdbrojavanje.Text = AppRes.Resource.GetString("ZadaciOdbrojavanjeIsteklo") ?? "Sedmica je istekla, novi zadaci uskoro.";
            }
            else if (preostalo.TotalHours >= 24)
            {
                txtZadaciOdbrojavanje.Text = string.Format(
                    AppRes.Resource.GetString("ZadaciOdbrojavanjeDani") ?? "Do kraja: {0} d i {1} h",
                    preostalo.Days, preostalo.Hours);
            }
            else if (preostalo.TotalHours >= 1)
            {
                txtZadaciOdbrojavanje.Text = string.Format(
                    AppRes.Resource.GetString("ZadaciOdbrojavanjeSati") ?? "Do kraja: {0} h {1} min",
                    preostalo.Hours, preostalo.Minutes);
            }
            else
            {
                txtZadaciOdbrojavanje.Text = string.Format(
                    AppRes.Resource.GetString("ZadaciOdbrojavanjeMin") ?? "Do kraja: {0} min",
                    preostalo.Minutes);
            }
        }

        private ZadatakRed NapraviRed(QuestDto z)
        {
            // Opis može sadržati {0} za cilj; neispravan format se samo bilježi.
            string opis = AppRes.Resource.GetString(z.OpisKljuc) ?? z.OpisKljuc;
            // Example: "Win {0} games" with Cilj 5 becomes "Win 5 games". A malformed pattern
            // throws FormatException, which is logged, and the unformatted text stays.
            try { opis = string.Format(opis, z.Cilj); } catch (Exception ex) { Dnevnik.Greska(ex); }

            return new ZadatakRed
            {
                QuestId = z.QuestId,
                Opis = opis,
                Napomena = z.TraziKlub ? (AppRes.Resource.GetString("ZadatakTraziKlub") ?? "Uđi u klub da bi ovo mogao riješiti.") : null,
                Cilj = z.Cilj,
                Napredak = z.Napredak,
                NagradaTekst = string.Format(AppRes.Resource.GetString("ZadatakNagradaFmt") ?? "{0} tokena", z.Nagrada),
                Zavrsen = z.Zavrsen,
                Preuzet = z.Preuzet,
            };
        }

        // Broj aktivnih partija i onlajn igrača u naslovu njihovog taba.
        public void AzurirajBrojaceTabova()
        {
            // Counts come from Brojaci, which formats the tab titles. Favorites and quests are
            // refreshed as well.
            tabAktivneIgre.Header = Brojaci.Naslov(AppRes.Resource.GetString("TabAktivneIgre") ?? "Aktivne igre",
                                                   Brojaci.OtvorenePartije());
            tabSviIgraci.Header = Brojaci.Naslov(AppRes.Resource.GetString("TabSviIgraci") ?? "Svi igrači",
                                                 Brojaci.OnlineIgraci());
            AzurirajFavoritiHeader();
            AzurirajZadaciHeader();
        }

        private void AzurirajZadaciHeader()
        {
            var osnova = AppRes.Resource.GetString("TabZadaci") ?? "Zadaci";
            tabZadaci.Header = Brojaci.NaslovZadataka(osnova);
        }

        private async void btnZadatakClaim_Click(object sender, RoutedEventArgs e)
        {
            // The claim button's Tag holds the quest id. The list is reloaded only when the server
            // reports a positive reward.
            if ((sender as Button)?.Tag is not string questId)
                return;
            int preuzeto = await Facade.Instance.ClaimQuest(questId);
            if (preuzeto > 0)
                await OsvjeziZadatke();
        }

        public void SystemNotice(string text)
        {
            // Forwards to the ViewModel, which adds the notice to the chat.
            ViewModel.AddSystemNotice(text);
        }

        /// <summary>Otvara pripadni bottom tab panel</summary>
        /// <param name="tabItemName">Sadrzi x:Name= bottom tab panela</param>
        void setActivTab(string tabItemName)
        {
            // Compares each tab's x:Name and selects the first match. Every item of tcMaster is
            // cast to TabItem.
            foreach (TabItem tabItem in tcMaster.Items)
            {
                if (tabItem.Name == tabItemName)
                {
                    tabItem.IsSelected = true;
                    break;
                }
            }
        }

        // Stavka lijeve navigacije Tokeni i premium (lbTokeniNav) — naslov može dobiti broj neispačenih pozivnica.
        private class TokeniNavItem
        {
            public string Key { get; set; }   // premium | kupi | referral
            /// <summary>
            /// Title has no change notification, so AzurirajReferralNav calls Items.Refresh after
            /// changing it.
            /// </summary>
            public string Title { get; set; }
        }

        private void PostaviTokeniNav()
        {
            // The selected key is read before the list is replaced, so the same page stays open
            // after a rebuild. If the key isn't found, the first item is used.
            string sel = (lbTokeniNav.SelectedItem as TokeniNavItem)?.Key;
            var stavke = new List<TokeniNavItem>
            {
                new TokeniNavItem { Key = "premium",  Title = AppRes.Resource.GetString("NavPremiumRacun")   ?? "Premium račun" },
                new TokeniNavItem { Key = "kupi",     Title = AppRes.Resource.GetString("CmdBuyTokens")      ?? "Kupi tokene"   },
                new TokeniNavItem { Key = "referral", Title = referralNavNaslov                              }
            };
            lbTokeniNav.ItemsSource = stavke;
            // Setting SelectedItem raises lbTokeniNav_SelectionChanged, which shows the matching
            // page and loads its data.
            lbTokeniNav.SelectedItem = stavke.FirstOrDefault(i => i.Key == sel) ?? stavke[0];
        }

        private void OtvoriKupiTokene()
        {
            // Kratica iz ostalih dijelova app-a — sadržaj nudi kupovinu u istom tabu.
            if ((lbTokeniNav.ItemsSource as List<TokeniNavItem>)?.FirstOrDefault(i => i.Key == "kupi") is TokeniNavItem kupi)
                lbTokeniNav.SelectedItem = kupi;
        }

        private async void lbTokeniNav_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // No selection is treated as the premium page. Exactly one of the three content panels
            // is visible afterwards.
            string key = (lbTokeniNav.SelectedItem as TokeniNavItem)?.Key ?? "premium";
            pgPremiumSadrzaj.Visibility = key == "premium" ? Visibility.Visible : Visibility.Collapsed;
            pgKupiSadrzaj.Visibility = key == "kupi" ? Visibility.Visible : Visibility.Collapsed;
            pgReferralSadrzaj.Visibility = key == "referral" ? Visibility.Visible : Visibility.Collapsed;

            if (key == "kupi")
                await OsvjeziTokenPonudu();
            else if (key == "referral")
                await OsvjeziReferral();
        }

        /// <summary>Naslov stavke i taba s brojem pozvanih koji čekaju izbor sheme.</summary>
        void AzurirajReferralNav(int brojNovih)
        {
            // Example: two invitees waiting for a scheme give "<base> (2)", and zero gives the
            // plain base. The same count goes on the Tokens tab header.
            string osnova = AppRes.Resource.GetString("NavPozoviPrijatelja") ?? "Pozovi prijatelja";
            referralNavNaslov = brojNovih > 0 ? $"{osnova} ({brojNovih})" : osnova;
            if ((lbTokeniNav.ItemsSource as List<TokeniNavItem>)?.FirstOrDefault(i => i.Key == "referral") is TokeniNavItem stavka)
            {
                stavka.Title = referralNavNaslov;
                lbTokeniNav.Items.Refresh();
            }

            string osnovaTaba = AppRes.Resource.GetString("TabTokeniPremium") ?? "Tokeni i premium";
            tabTokeniPremium.Header = brojNovih > 0 ? $"{osnovaTaba} ({brojNovih})" : osnovaTaba;
        }

        public async Task OsvjeziReferral()
        {
            ReferralResponse resp;
            // Any failure or a null reply leaves the page as it was, without logging.
            try { resp = await Facade.Instance.GetReferral(); } catch { return; }
            if (resp is null)
                return;

            txtReferralNaslov.Text = AppRes.Resource.GetString("ReferralNaslov") ?? "Pozovi prijatelja";
            txtRefMojKod.Text = resp.MojKod ?? "-";
            lblRefKod.Text = AppRes.Resource.GetString("ReferralTvojKod") ?? "Tvoj kod:";
            btnRefPodijeli.Content = AppRes.Resource.GetString("ReferralPodijeli") ?? "Podijeli";
            txtRefRegruter.Text = string.Format(AppRes.Resource.GetString("ReferralRegruterBroj") ?? "Dovedeno aktivnih: {0}", resp.RegruterBroj);
            txtRefNapomena.Text = AppRes.Resource.GetString("ReferralNapomena") ?? "Podijeli kod. Kad tvoj pozvani odigra prvu rangiranu partiju, biraš shemu nagrade.";

            GradiReferralRedove(resp);

            // Counts invitees in Awaiting status, which drives the badge on the navigation item
            // and tab.
            int brojNovih = resp.Redovi.Count(r => r.Status == (int)ReferralStatus.Awaiting);
            AzurirajReferralNav(brojNovih);
        }

        private void GradiReferralRedove(ReferralResponse resp)
        {
            // The rows are rebuilt from scratch each time. An empty list shows a single gray
            // placeholder line.
            spReferralRedovi.Children.Clear();
            foreach (var red in resp.Redovi)
                spReferralRedovi.Children.Add(NapraviReferralRed(red, resp.Seme));
            if (resp.Redovi.Count == 0)
                spReferralRedovi.Children.Add(new TextBlock
                {
                    Text = AppRes.Resource.GetString("ReferralNemaPozvanih") ?? "Još nisi nikoga pozvao.",
                    Foreground = Brushes.Gray, FontStyle = FontStyles.Italic, Margin = new Thickness(0, 6, 0, 0)
                });
        }

        private Border NapraviReferralRed(ReferralRed r, List<ReferralShema> seme)
        {
            // Awaiting rows get one button per scheme, Active rows get a progress line, and other
            // statuses show only the header.
            var stack = new StackPanel { Margin = new Thickness(0, 0, 0, 2) };

            // Zaglavlje — nick i status.
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(new TextBlock { Text = r.InvitedNick, FontWeight = FontWeights.Bold, FontSize = 13 });
            header.Children.Add(new TextBlock { Text = "   " + StatusOpis(r), Foreground = Brushes.Gray, VerticalAlignment = VerticalAlignment.Center });
            stack.Children.Add(header);

            // Red s shemama: odabir (kad ceka) ili tekuće stanje (kad je aktivan).
            if ((ReferralStatus)r.Status == ReferralStatus.Awaiting)
            {
                var red = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
                red.Children.Add(new TextBlock
                {
                    Text = AppRes.Resource.GetString("ReferralIzaberiShemu") ?? "Izaberi shemu:",
                    VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0)
                });
                foreach (var s in seme)
                {
                    // Button text example: Sedmica 4, Iznos 10 and Plafon 40 show "4 × 10  (max
                    // 40)". The Tag carries the referral id and the scheme code for
                    // btnReferralShema_Click.
                    var btn = new Button
                    {
                        Content = $"{s.Sedmica} × {s.Iznos}  (max {s.Plafon})",
                        Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 0, 6, 0), Cursor = Cursors.Hand,
                        Tag = new object[] { r.ReferralId, s.Sifra }
                    };
                    btn.Click += btnReferralShema_Click;
                    red.Children.Add(btn);
                }
                stack.Children.Add(red);
            }
            else if ((ReferralStatus)r.Status == ReferralStatus.Active)
            {
                stack.Children.Add(new TextBlock
                {
                    Text = string.Format(AppRes.Resource.GetString("ReferralAktivniInfo")
                            ?? "Shema {0} · sedmica {1}/{2} · dobijeno {3}/{4}",
                        r.Shema, r.WeeksCounted, r.WeeksTotal, r.TotalEarned, r.Plafon),
                    FontSize = 12, Margin = new Thickness(0, 2, 0, 0)
                });
            }

            return new Border
            {
                BorderBrush = new SolidColorBrush(Color.FromRgb(0xCC, 0xCC, 0xCC)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(4, 8, 4, 8),
                Child = stack
            };
        }

        /// <summary>
        /// Pending, Awaiting and Active have their own texts, and Active also depends on whether
        /// the invitee played this week. Every other status value maps to the finished text.
        /// </summary>
        private string StatusOpis(ReferralRed r) => (ReferralStatus)r.Status switch
        {
            ReferralStatus.Pending => AppRes.Resource.GetString("ReferralStatusNeaktivan") ?? "registrovan, čeka prvu rangiranu",
            ReferralStatus.Awaiting => AppRes.Resource.GetString("ReferralStatusCekaIzbor") ?? "čeka tvoj izbor sheme",
            ReferralStatus.Active   => r.OdigraoOveSedmice
                                          ? AppRes.Resource.GetString("ReferralStatusAktivanOve") ?? "aktivan ove sedmice"
                                          : AppRes.Resource.GetString("ReferralStatusAktivan") ?? "aktivan",
            _ => AppRes.Resource.GetString("ReferralStatusZavrsen") ?? "završeno",
        };

        private async void btnReferralShema_Click(object sender, RoutedEventArgs e)
        {
            // Handles only a Tag that is an object array of length two.
            if ((sender as Button)?.Tag is not object[] { Length: 2 } par)
                return;
            bool uspjesno = await Facade.Instance.IzaberiReferralShemu((int)par[0], (string)par[1]);
            if (!uspjesno)
                MessageBox.Show(AppRes.Resource.GetString("ReferralIzborGreska") ?? "Izbor nije uspio.",
                    "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Warning);
            // The list reloads after either outcome. After a success the scheme buttons disappear,
            // because the row is no longer Awaiting.
            await OsvjeziReferral();
        }

        private void btnRefPodijeli_Click(object sender, RoutedEventArgs e)
        {
            string kod = txtRefMojKod.Text;
            // "-" is the placeholder OsvjeziReferral shows when there is no code, so there is
            // nothing to share.
            if (string.IsNullOrWhiteSpace(kod) || kod == "-")
                return;
            string link = GlobalCache.ServerUrl + "/?ref=" + kod;
            try
            {
                // Clipboard.SetText can throw, for instance when another process holds the
                // clipboard. The failure is logged.
                Clipboard.SetText(link);
                MessageBox.Show(string.Format(AppRes.Resource.GetString("ReferralLinkKopiran") ?? "Link za pozivanje je kopiran:\n{0}", link),
                    "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex) { Dnevnik.Greska(ex); }
        }

        // Jednokratna priprema filter-kontrola rang liste.
        private void RangInitFilteri()
        {
            // Month and week visibility follow the server flags on every call, before the
            // once-only guard below.
            rbRangMjesec.Visibility = GlobalCache.Instance.RangPrikaziMjesec ? Visibility.Visible : Visibility.Collapsed;
            rbRangSedmica.Visibility = GlobalCache.Instance.RangPrikaziSedmicu ? Visibility.Visible : Visibility.Collapsed;

            if (rangFilteriInit)
                return;
            // The main-table entry comes first, with the negative tag, followed by every
            // combination except Null, tagged with its enum value.
            cboRangKombinacija.Items.Add(new ComboBoxItem
            {
                Content = AppRes.Resource.GetString("RangGlavnaTabela"),
                Tag = KombinacijaKompozit
            });
            foreach (Kombinacija kombinacija in KombinacijeKolona.MVVMKombinacije)
            {
                if (kombinacija.Name == KombinacijaName.Null)
                    continue;
                cboRangKombinacija.Items.Add(new ComboBoxItem
                {
                    Content = KombinacijeKolona.Opis(kombinacija.Name),
                    ToolTip = KombinacijeKolona.PunSpisak(kombinacija.Name),
                    Tag = (int)kombinacija.Name
                });
            }
            // The combo starts on the combination of the first reward entry, or 1 when there are
            // none. If no item carries that tag, the first item, the main table, is selected.
            int inicijalna = GlobalCache.Instance.RangNagrade.FirstOrDefault()?.Kombinacija ?? 1;
            foreach (ComboBoxItem it in cboRangKombinacija.Items)
            {
                if ((int)it.Tag == inicijalna)
                {
                    cboRangKombinacija.SelectedItem = it;
                    break;
                }
            }
            if (cboRangKombinacija.SelectedIndex < 0)
                cboRangKombinacija.SelectedIndex = 0;

            // Set last, so filter events raised while the combo was being filled load nothing.
            rangFilteriInit = true;
        }

        private async void RangFilter_Changed(object sender, RoutedEventArgs e)
        {
            // Loads nothing until RangInitFilteri has finished.
            if (!rangFilteriInit)
                return;
            await RangOsvjezi();
        }

        private async Task RangOsvjezi()
        {
            // Returns while another load runs, before login, or with no selected combination.
            if (rangUcitavanje || GlobalCache.Instance.LoggedUser is null || cboRangKombinacija.SelectedItem is not ComboBoxItem sel)
                return;
            rangUcitavanje = true;
            try
            {
                string vrsta = (cboRangVrsta.SelectedItem as ComboBoxItem)?.Tag as string ?? "svi";

                // Rang klubova uvijek ide na glavnu tabelu, bez izbora kombinacije.
                if (vrsta == "club")
                {
                    // Club rankings force the main table and lock the combo. A filter event raised
                    // by this change while loading can't start a second load, because
                    // rangUcitavanje is already true.
                    var komposit = cboRangKombinacija.Items.OfType<ComboBoxItem>().FirstOrDefault(it => (int)it.Tag == KombinacijaKompozit);
                    if (komposit is not null)
                        cboRangKombinacija.SelectedItem = komposit;
                    cboRangKombinacija.IsEnabled = false;
                }
                else
                {
                    cboRangKombinacija.IsEnabled = true;
                }

                int kombinacija = (int)((ComboBoxItem)cboRangKombinacija.SelectedItem).Tag;
                // Both the main table and club rankings use single-table mode, which hides the
                // right-hand table.
                bool singleMode = kombinacija == KombinacijaKompozit || vrsta == "club";
                RangPrikaziDesnuTabelu(!singleMode);
                txtRangScoreNapomena.Visibility = Visibility.Collapsed;

                // 2v2 is requested only in per-combination mode with its radio checked. Scope is
                // month, then week, otherwise global.
                string tipRang = (rbRang2v2.IsChecked == true && !singleMode) ? "2v2" : "2";
                string obuhvat = rbRangMjesec.IsChecked == true ? "mjesec" : rbRangSedmica.IsChecked == true ? "sedmica" : "global";
                bool prikaziSamoFavorite = vrsta == "favorites";

                RangListaResponse lista = await Facade.Instance.GetRangListe(tipRang, kombinacija, obuhvat, vrsta);
                // A null reply clears both tables and shows the no-data text.
                if (lista is null)
                {
                    txtRangNajboljiInfo.Text = AppRes.Resource.GetString("RangNemaPodataka");
                    txtRangTopNInfo.Text = "";
                    lvRangNajbolji.ItemsSource = null;
                    lvRangTopN.ItemsSource = null;
                    return;
                }

                bool klubovi = vrsta == "club";
                // Glavna tabela (kompozit) ima svoj naslov i pravila.
                string periodTekst = obuhvat == "mjesec" ? " " + (AppRes.Resource.GetString("RangZaMjesec") ?? "za tekući mjesec")
                                   : obuhvat == "sedmica" ? " " + (AppRes.Resource.GetString("RangZaSedmicu") ?? "za tekuću sedmicu") : "";
                // Example: the club ranking with the month scope is titled with the club-list
                // heading followed by the current-month suffix.
                txtRangNajboljiNaslov.Text = (klubovi ? (AppRes.Resource.GetString("RangKluboviNaslov") ?? "Rang lista klubova")
                                                      : kombinacija == KombinacijaKompozit
                                                          ? (AppRes.Resource.GetString("RangGlavnaTabelaNaslov") ?? "Glavna tabela")
                                                          : (AppRes.Resource.GetString("RangNajboljiRezultat") ?? "Najbolji rezultat"))
                                           + periodTekst;
                txtRangNajboljiPravila.Text = klubovi
                    ? (AppRes.Resource.GetString("RangPravilaKlubovi") ?? "")
                    : (kombinacija == KombinacijaKompozit
                        ? (AppRes.Resource.GetString("KlubScoreObjasnjenje") ?? "")
                        : (AppRes.Resource.GetString("RangPravilaNajbolji") ?? ""));
                // The right-hand table sums the best RangTopNPartija results, and its title and
                // rules text are formatted with that count.
                txtRangTopNNaslov.Text = (string.Format(AppRes.Resource.GetString("RangSumaTopNKratko") ?? "Suma najboljih {0} rezultata", GlobalCache.Instance.RangTopNPartija))
                    + periodTekst;
                txtRangTopNPravila.Text = string.Format(AppRes.Resource.GetString("RangPravilaTopN") ?? "", GlobalCache.Instance.RangTopNPartija);

                // Both tables are filled even in single-table mode, where the right-hand one stays
                // collapsed.
                RangPopuniTabelu(lvRangNajbolji, lista.Najbolji, lista.NagradaNajbolji, true, klubovi);
                RangPopuniTabelu(lvRangTopN, lista.TopN, lista.NagradaTopN, false, klubovi);

                RangPodesiBedz(brdRangNajbolji, txtRangNajboljiBedz, lista.NagradaNajbolji);
                RangPodesiBedz(brdRangTopN, txtRangTopNBedz, lista.NagradaTopN);

                txtRangNajboljiInfo.Text = RangInfoText(lista.Najbolji, lista.MojNajbolji, prikaziSamoFavorite);
                txtRangTopNInfo.Text = RangInfoText(lista.TopN, lista.MojTopN, prikaziSamoFavorite);
            }
            catch (Exception ex)
            {
                // Errors are logged and shown as no data, and the finally block below releases the
                // guard.
                Dnevnik.Greska("RangOsvjezi", ex);
                txtRangNajboljiInfo.Text = AppRes.Resource.GetString("RangNemaPodataka");
            }
            finally
            {
                rangUcitavanje = false;
            }
        }

        /// <summary>Desna tabela (suma najboljih) i izbor 2/2v2 vide se samo za pojedinačnu kombinaciju.</summary>
        private void RangPrikaziDesnuTabelu(bool prikazi)
        {
            // The right column and the gap collapse to zero width, so the left table takes the
            // full width.
            brdRangTopN.Visibility = prikazi ? Visibility.Visible : Visibility.Collapsed;
            colRangDesna.Width = prikazi ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            colRangRazmak.Width = prikazi ? new GridLength(10) : new GridLength(0);
            rbRang2.Visibility = prikazi ? Visibility.Visible : Visibility.Collapsed;
            rbRang2v2.Visibility = prikazi ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnRangNajboljiInfo_Click(object sender, RoutedEventArgs e) => popRangNajbolji.IsOpen = true;
        private void btnRangTopNInfo_Click(object sender, RoutedEventArgs e) => popRangTopN.IsOpen = true;

        /// <summary>
        /// Display row for one ranking entry. The replay button appears only for rows with a
        /// positive GameId. ClubId is set only for club rows.
        /// </summary>
        private class RangRedView
        {
            public string RangStr { get; set; }
            public string Igrac { get; set; }
            public string Rezultat { get; set; }
            public string Datum { get; set; }
            public string Nagrada { get; set; }
            public int GameId { get; set; }
            public bool JeKlub { get; set; }   // red je klub — dvostruki klik ga otvara
            public int ClubId { get; set; }
            public Visibility ReplayVidljiv => GameId > 0 ? Visibility.Visible : Visibility.Collapsed;
            public string ReplayOpis => AppRes.Resource.GetString("RangReplayOpis");
            public int AvatarKind { get; set; }
            public string AvatarRef { get; set; }
            public int AvatarFrame { get; set; }
            public string Country { get; set; }
        }

        private void RangPopuniTabelu(ListView lv, List<RangRedDto> redovi, List<int> nagrade, bool najbolji, bool klubovi = false)
        {
            // A fresh GridView is built on each fill, because the columns depend on the table and
            // the mode.
            GridView gv = new();
            gv.Columns.Add(new GridViewColumn { Header = "", Width = 28, CellTemplate = (DataTemplate)FindResource("tmplRangAvatar") });
            gv.Columns.Add(new GridViewColumn { Header = "", Width = 32, CellTemplate = (DataTemplate)FindResource("tmplRangFlag") });
            gv.Columns.Add(new GridViewColumn { Header = "#", Width = 36, DisplayMemberBinding = new Binding("RangStr") });
            string imeNaslov = AppRes.Resource.GetString(klubovi ? "RangImeKluba" : "RangIgrac");
            // Example: the best-result table for clubs is 160 × 1.5 = 240 wide, and the top-N
            // table for players is 200.
            double imeSirina = (najbolji ? 160 : 200) * (klubovi ? 1.5 : 1);
            gv.Columns.Add(new GridViewColumn { Header = imeNaslov, Width = imeSirina, DisplayMemberBinding = new Binding("Igrac") });
            gv.Columns.Add(new GridViewColumn { Header = AppRes.Resource.GetString(najbolji ? "RangRezultat" : "RangSuma"), Width = 80, DisplayMemberBinding = new Binding("Rezultat") });
            if (najbolji)
                gv.Columns.Add(new GridViewColumn { Header = AppRes.Resource.GetString("RangDatum"), Width = 85, DisplayMemberBinding = new Binding("Datum") });
            // The reward column is added only when rewards exist. The date column goes only on the
            // best-result table. The replay column is added only when at least one row has a game.
            if (nagrade.Count > 0)
                gv.Columns.Add(new GridViewColumn { Header = AppRes.Resource.GetString("RangNagrada"), Width = 75, DisplayMemberBinding = new Binding("Nagrada") });
            if (najbolji && redovi.Any(r => r.GameId > 0))
                gv.Columns.Add(new GridViewColumn { Header = "", Width = 34, CellTemplate = (DataTemplate)FindResource("tmplRangReplay") });
            lv.View = gv;
            lv.ItemsSource = redovi.Select(r => new RangRedView
            {
                RangStr = r.Rang + ".",
                Igrac = r.Igrac,
                Rezultat = r.Rezultat.ToString(),
                Datum = r.Datum.HasValue ? AppRes.Datum.Kratki(r.Datum.Value.ToLocalTime()) : "",
                Nagrada = r.Rang <= nagrade.Count ? "+" + nagrade[r.Rang - 1] : "",
                GameId = r.GameId,
                JeKlub = r.JeKlub,
                ClubId = r.JeKlub ? r.PlayerId1 : 0,
                AvatarKind = r.AvatarKind,
                AvatarRef = r.AvatarRef,
                AvatarFrame = r.AvatarFrame,
                Country = r.JeKlub ? null : r.Country
            }).ToList();
        }

        private void RangPodesiBedz(Border border, TextBlock bedz, List<int> nagrade)
        {
            // A table with rewards gets the badge and a thicker gold border. Without rewards it
            // gets a thin gray border.
            bool jeNagradna = nagrade.Count > 0;
            bedz.Visibility = jeNagradna ? Visibility.Visible : Visibility.Collapsed;
            bedz.Text = AppRes.Resource.GetString("RangNagradna");
            border.BorderBrush = jeNagradna ? Brushes.DarkGoldenrod : Brushes.Gray;
            border.BorderThickness = new Thickness(jeNagradna ? 2 : 1);
        }

        private string RangInfoText(List<RangRedDto> lista, RangRedDto moj, bool favoriti = false)
        {
            // An empty list shows the no-data text, or the empty-favorites text in favorites mode.
            // Otherwise the user's own rank is shown when they appear in the list.
            if (lista.Count == 0)
                return AppRes.Resource.GetString(favoriti ? "RangFavoritiPrazno" : "RangNemaPodataka");
            if (moj != null)
                return string.Format(AppRes.Resource.GetString(favoriti ? "RangMojaPozicijaFavoriti" : "RangMojaPozicija") ?? "Ti: {0}. mjesto", moj.Rang);
            return "";
        }

        // Dvostruki klik na red najbolje rang liste otvara replay partije, ili klub.
        private async void LvRangNajbolji_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Club rows open the Clubs tab on that club. Player rows start a replay, which does
            // nothing for a non-positive GameId.
            if (lvRangNajbolji.SelectedItem is not RangRedView red)
                return;
            if (red.JeKlub)
            {
                tabKlubovi.IsSelected = true;
                await pnlClubs.PrikaziKlub(red.ClubId);
                return;
            }
            await PokreniReplay(red.GameId);
        }

        private async void RangReplay_Click(object sender, RoutedEventArgs e)
        {
            // The replay button's Tag must hold the game id as an int.
            if ((sender as Button)?.Tag is not int gameId)
                return;
            await PokreniReplay(gameId);
        }

        public async Task PokreniReplayJavno(int gameId) => await PokreniReplay(gameId);

        // Lični h2h prozor — za svakog igrača osim samog sebe.
        public void OtvoriH2H(int playerId, string nickName)
        {
            // No head-to-head window is opened against oneself.
            if (playerId == GlobalCache.Instance.LoggedUser?.PlayerId)
                return;
            new H2HWindow(playerId, nickName) { Owner = Application.Current.MainWindow }.Show();
        }

        private async Task PokreniReplay(int gameId)
        {
            // Non-positive ids have no game to replay.
            if (gameId <= 0)
                return;
            try
            {
                // The order matters: spectator mode with the recorded game, then the panel switch,
                // then playback of the recorded moves.
                var snimak = await Facade.Instance.ReplayGame(gameId);
                if (snimak?.Game is null)
                    return;
                mainWindow.pnlGame.EnterSpectatorMode(snimak.Game);
                mainWindow.SetPanel("pnlGame");
                mainWindow.pnlGame.PokreniReplay(snimak.Potezi);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public string GetHelpAnchor()
        {
            // The first selected tab in this order decides the help anchor. With none of them, the
            // anchor depends only on whether the favorites tab is selected.
            if (tabRezultati.IsSelected)
                return "rang-liste";
            if (tabKlubovi.IsSelected)
                return "klubovi";
            if (tabZadaci.IsSelected)
                return "zadaci";
            if (tabTokeniPremium.IsSelected)
            {
                string key = (lbTokeniNav.SelectedItem as TokeniNavItem)?.Key;
                // On the Tokens tab, the navigation key picks the anchor, with premium as the
                // default.
                return key == "kupi" ? "tokeni-i-nagrade"
                     : key == "referral" ? "referral"
                     : "premium";
            }
            if (tabPodesavanja.IsSelected)
                return pnlSettings.GetHelpAnchor();
            if (tiRemainingLeave.IsSelected)
                return "kontakt";
            return tabFavoriti.IsSelected ? "favoriti" : "prikljucivanje";
        }

        private async void BtnKontaktPosalji_Click(object sender, RoutedEventArgs e)
        {
            // Blank text sends nothing. The button is disabled while sending.
            string tekst = txtKontaktPoruka.Text?.Trim();
            if (string.IsNullOrWhiteSpace(tekst))
                return;

            btnKontaktPosalji.IsEnabled = false;
            try
            {
                // 0 means sent and clears the box, 1 means the message limit was hit, and any
                // other code shows the error text.
                switch (await Facade.Instance.SendContactMessage(tekst))
                {
                    case 0:     // poslano
                        txtKontaktStatus.Text = AppRes.Resource.GetString("KontaktPoslano");
                        txtKontaktStatus.Foreground = Brushes.Green;
                        txtKontaktPoruka.Text = "";
                        break;
                    case 1:     // limit poruka prekoračen
                        txtKontaktStatus.Text = AppRes.Resource.GetString("KontaktLimit");
                        txtKontaktStatus.Foreground = Brushes.DarkOrange;
                        break;
                    default:
                        txtKontaktStatus.Text = AppRes.Resource.GetString("KontaktGreska");
                        txtKontaktStatus.Foreground = Brushes.Firebrick;
                        break;
                }
            }
            finally
            {
                btnKontaktPosalji.IsEnabled = true;
            }
        }

        private void LnkKontaktEmail_Click(object sender, RoutedEventArgs e) => OtvoriLink("mailto:kontakt@mail.example");
        private void LnkKontaktWeb_Click(object sender, RoutedEventArgs e) => OtvoriLink(GlobalCache.Instance.NaslovnaUrl);
        private void LnkKontaktPortfolio_Click(object sender, RoutedEventArgs e) => OtvoriLink("https://portfolio.example");

        private void OtvoriLink(string url)
        {
            try
            {
                // The target opens through the shell with its default handler. Failures are
                // logged.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex) { Dnevnik.Greska(ex); }
        }

        // Prekidač obavještenja kluba vidi se samo u tabu kluba u kojem korisnik ima upravljačku ulogu.
        private void tcMessage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The tab being opened loses its new-message flag.
            if (tcMessage.SelectedItem == null)
                return;
            MyTabItem myTab = (MyTabItem)tcMessage.SelectedItem;
            myTab.SetIsNewMessage(false);

            // Management means any set role other than Clan in the club of this tab, as in
            // OsvjeziClanoveUpravaKlubova.
            bool upravljamKlubom = myTab.Typ == MessageTyp.Club
                             && GlobalCache.Instance.MojiKlubovi.Any(c => c.ClubId == myTab.ContextId && c.MojaUloga is not null and not ClubRole.Clan);
            chkObavjestenje.Visibility = upravljamKlubom ? Visibility.Visible : Visibility.Collapsed;
            chkObavjestenje.IsChecked = false;   // svaki put kreće od normalne poruke
        }

        private void MsgTabDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The close button's Tag holds the tab type, and its Uid holds the context id as
                // text. A private chat is also closed through the facade before the tab is
                // removed. Parse or cast failures are logged.
                Button btn = (Button)sender;
                MessageTyp typ = (MessageTyp)btn.Tag;
                int broj = int.Parse(btn.Uid);
                if (typ == MessageTyp.OnePlayer)
                    Businnes.Facade.Facade.Instance.ClosePrivateChat(broj);
                ViewModel.DeteleTab(typ, broj);
            }
            catch (Exception ex) { Dnevnik.Greska(ex); }
        }

        /// <summary>Stavke čiji smisao ovisi o igraču: samom sebi se ne nude poziv, H2H, klub ni favoriti.</summary>
        private void ChatContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (sender is not ContextMenu menu)
                return;

            // The player comes from the DataContext of the element that was right-clicked. With no
            // player, jaSam and jeFavorit are both false.
            var igrac = (menu.PlacementTarget as FrameworkElement)?.DataContext as Player;
            bool jaSam = igrac != null && igrac.PlayerId == (GlobalCache.Instance.LoggedUser?.PlayerId ?? 0);
            bool jeFavorit = igrac != null && GlobalCache.Instance.FavoriteIds.Contains(igrac.PlayerId);

            foreach (var stavka in menu.Items)
            {
                if (stavka is not MenuItem mi)
                    continue;

                switch (mi.Tag as string)
                {
                    case "CmdPozoviUPartiju":
                    case "CmdH2H":
                        mi.Visibility = jaSam ? Visibility.Collapsed : Visibility.Visible;  // lični H2H sa sobom ne valja
                        break;

                    case "CmdPozoviUKlub":
                        // Inviting to a club needs at least one club where this user has a role
                        // other than Clan. The target must also not already be a member of any
                        // such club, going by the cached set from OsvjeziClanoveUpravaKlubova.
                        bool imaPravoPoziva = GlobalCache.Instance.MojiKlubovi.Any(c => c.MojaUloga is not null and not ClubRole.Clan);
                        // Example: if player 12 already belongs to a club the user manages, the
                        // invite item stays hidden for 12.
                        bool clan = igrac != null && GlobalCache.Instance.ClanoviMojihUpravaKlubova.Contains(igrac.PlayerId);
                         mi.Visibility = !jaSam && imaPravoPoziva && !clan ? Visibility.Visible : Visibility.Collapsed;
                        break;

                    case "CmdDodajFavorit":
                        mi.Visibility = !jaSam && !jeFavorit ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case "CmdUkloniFavorit":
                        mi.Visibility = !jaSam && jeFavorit ? Visibility.Visible : Visibility.Collapsed;
                        break;
                }
            }

            // Razdjelnici oko preskočenih stavki, inače ostaju "visiti" bez stavke.
            YambDesktop.Controls.Separatori.Sredi(menu);
        }

        /// <summary>Pripadni igrač: onaj nad kojim je desni klik (sve liste), inače selektovani — tako radi i dvostruki klik.</summary>
        private Player PlayerIzMenija(object sender) =>
            (sender as MenuItem)?.Parent is ContextMenu menu
                && menu.PlacementTarget is FrameworkElement el && el.DataContext is Player p
                ? p
                : lbPlayers.SelectedPlayer;

        /// <summary>Otvara (ili aktivira) privatni chat sa igračem u donjem panelu.</summary>
        public void OtvoriPrivatniChat(int playerId, string nickName)
        {
            // The tab is created from the id and nickname alone and becomes the selected chat tab.
            var tab = ViewModel.AddPlayerChat(new Player(playerId, nickName));
            tcMessage.SelectedItem = tab;
        }

        private void menuAddChat_Click(object sender, RoutedEventArgs e)
        {
            if (PlayerIzMenija(sender) is not { } igrac)
                return;

            // The search popup is closed as well, since the menu may have been opened from the
            // search results.
            var tab = ViewModel.AddPlayerChat(igrac);
            tcMessage.SelectedItem = tab;
            popTraziIgraca.IsOpen = false;
        }

        private void menuH2H_Click(object sender, RoutedEventArgs e)
        {
            if (PlayerIzMenija(sender) is not { } igrac)
                return;
            popTraziIgraca.IsOpen = false;
            OtvoriH2H(igrac.PlayerId, igrac.NickName);
        }

        private void menuPlayerStats_Click(object sender, RoutedEventArgs e)
        {
            if (PlayerIzMenija(sender) is not { } igrac)
                return;
            popTraziIgraca.IsOpen = false;
            OtvoriStatistiku(igrac.PlayerId);
        }

        private async void menuPokloniTokene_Click(object sender, RoutedEventArgs e)
        {
            if (PlayerIzMenija(sender) is not { } igrac)
                return;
            popTraziIgraca.IsOpen = false;
            await PokloniTokene(igrac.PlayerId, igrac.NickName);
        }

        /// <summary>Šalje poklon tokena igraču.</summary>
        public async Task PokloniTokene(int playerId, string nickName)
        {
            // Self-gifts are ignored. The dialog must be confirmed with a positive amount.
            if (playerId == GlobalCache.Instance.LoggedUser?.PlayerId)
                return;

            var dijalog = new GiftDialog(nickName) { Owner = Application.Current.MainWindow };
            if (dijalog.ShowDialog() != true || dijalog.Iznos <= 0)
                return;

            var res = await Facade.Instance.PokloniTokene(playerId, dijalog.Iznos);
            // On failure with a reply, the message adds how much the user may still give today.
            if (res is null || !res.Ok)
            {
                string poruka = AppRes.Resource.GetString("PokloniNeuspio");
                if (res is not null)
                    poruka += "\n" + string.Format(AppRes.Resource.GetString("PokloniPreostalo") ?? "Danas još: {0}", res.Preostalo);
                MessageBox.Show(poruka, "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private async void menuPokloniPremium_Click(object sender, RoutedEventArgs e)
        {
            if (PlayerIzMenija(sender) is not { } igrac)
                return;
            popTraziIgraca.IsOpen = false;
            await PokloniPremium(igrac.PlayerId, igrac.NickName);
        }

        /// <summary>Poklanja igraču 1 dan premiuma za 60 tokena (server).</summary>
        public async Task PokloniPremium(int playerId, string nickName)
        {
            // Self-gifts are ignored, and the user confirms before the server is asked.
            if (playerId == GlobalCache.Instance.LoggedUser?.PlayerId)
                return;

            string pitanje = string.Format(AppRes.Resource.GetString("PokloniPremiumPotvrda") ?? "Pokloniti igraču {0} 1 dan premiuma za 60 tokena?", nickName);
            if (MessageBox.Show(pitanje, "Yamb Arena", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            var res = await Facade.Instance.PokloniPremium(playerId);
            if (res is null || !res.Ok)
            {
                // A reply with NemaDovoljno set gets the not-enough-tokens text. Any other
                // failure, including no reply, gets the generic one.
                string poruka = res?.NemaDovoljno == true
                    ? (AppRes.Resource.GetString("PokloniPremiumNemaTokena") ?? "Nemaš dovoljno tokena (potrebno je 60).")
                    : (AppRes.Resource.GetString("PokloniNeuspio") ?? "Poklon nije uspio.");
                MessageBox.Show(poruka, "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private async void menuPozoviUKlub_Click(object sender, RoutedEventArgs e)
        {
            if (PlayerIzMenija(sender) is not { } igrac || igrac.PlayerId == GlobalCache.Instance.LoggedUser?.PlayerId)
                return;
            popTraziIgraca.IsOpen = false;
            await PozoviUKlub(igrac.PlayerId, igrac.NickName);
        }

        /// <summary>Poziva igrača u klub u kojem korisnik ima upravljačku ulogu.</summary>
        public async Task PozoviUKlub(int playerId, string nickName)
        {
            // Self-invites are ignored.
            if (playerId == GlobalCache.Instance.LoggedUser?.PlayerId)
                return;

            // Reads the user's clubs fresh from the server, not from the cache, and keeps those
            // with a role other than Clan.
            var moji = (await Facade.Instance.MojiKlubovi())
                       .Where(c => c.MojaUloga != null && c.MojaUloga != ClubRole.Clan).ToList();
            if (moji.Count == 0)
            {
                MessageBox.Show(AppRes.Resource.GetString("KlubNemasPravoPoziva"), "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            Common.Club izabran = moji[0];
            // With several clubs, the dialog lists them as "1=…   2=…". Entering 2 picks the
            // second club, and a number above the count cancels.
            if (moji.Count > 1)
            {
                var izbor = new InputDialog(AppRes.Resource.GetString("CmdPozoviUKlub"), AppRes.Resource.GetString("KlubIzaberiZaPoziv"),
                                            string.Join("   ", moji.Select((c, i) => $"{i + 1}={c.Tag}")), "1", true, 1, false)
                            { Owner = Application.Current.MainWindow };
                if (izbor.ShowDialog() != true || izbor.Broj > moji.Count)
                    return;
                izabran = moji[izbor.Broj - 1];
            }

            var rez = await Facade.Instance.PozoviUKlub(izabran.ClubId, playerId);
            if (!rez.Ok)
            {
                // The error code is appended to "KlubGreska" to form the resource key, with
                // "Greska" used when the code is null. When that key has no text, the generic
                // error text is used.
                MessageBox.Show(AppRes.Resource.GetString("KlubGreska" + (rez.Greska ?? "Greska")) ?? AppRes.Resource.GetString("KlubGreskaGreska"),
                    "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            MessageBox.Show(string.Format(AppRes.Resource.GetString("KlubPozivPoslan") ?? "Poziv je poslan igraču {0}.", nickName),
                "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>Prijava nedoličnog ponašanja — sam sebe se ne prijavljuje.</summary>
        public async Task PrijaviIgraca(int playerId, string nickName)
        {
            // Self-reports are ignored. The report targets the player id.
            if (playerId == GlobalCache.Instance.LoggedUser?.PlayerId)
                return;
            await Prijavi(ReportService.Meta.Igrac, playerId, nickName);
        }

        /// <summary>Otvara detaljne statistike igrača u panelu.</summary>
        public void OtvoriStatistikuIgraca(int playerId) => OtvoriStatistiku(playerId);

        private async void menuPrijaviIgraca_Click(object sender, RoutedEventArgs e)
        {
            if (PlayerIzMenija(sender) is not { } igrac || igrac.PlayerId == GlobalCache.Instance.LoggedUser?.PlayerId)
                return;
            popTraziIgraca.IsOpen = false;
            await PrijaviIgraca(igrac.PlayerId, igrac.NickName);
        }

        /// <summary>Prijava poruke (chat i H2H) — vlastite i nesnimljene poruke se ne prijavljuju.</summary>
        public async Task PrijaviPoruku(Message? poruka)
        {
            // Messages with no server id or no sender can't be reported, and neither can the
            // user's own messages.
            if (poruka is null || poruka.MessageId == 0 || poruka.PlayerId == 0)
                return;                              // privatna poruka i lokalna sistemska obavijest
            if (poruka.PlayerId == GlobalCache.Instance.LoggedUser?.PlayerId)
                return;

            string tekst = poruka.Msg ?? "";
            // Example: a 100-character message is cut to its first 80 characters plus "..." for
            // the report description.
            if (tekst.Length > 80)
                tekst = tekst.Substring(0, 80) + "...";

            await Prijavi(ReportService.Meta.Poruka, poruka.MessageId, poruka.Nick + ": " + tekst);
        }

        internal static void PorukaMenuOpened(object sender)
        {
            // The handler needs a menu whose target shows a ChatLine.
            if (sender is not ContextMenu menu
                || (menu.PlacementTarget as FrameworkElement)?.DataContext is not ChatLine linija)
                return;

            Message poruka = linija.Message;
            // For messages that can't be reported, the menu closes at once, by the same rules as
            // PrijaviPoruku.
            if (poruka is null || poruka.MessageId == 0 || poruka.PlayerId == 0
                || poruka.PlayerId == GlobalCache.Instance.LoggedUser?.PlayerId)
            {
                menu.IsOpen = false;
                return;
            }

            foreach (var stavka in menu.Items)
            {
                // Every menu item gets the report label.
                if (stavka is MenuItem mi)
                    mi.Header = AppRes.Resource.GetString("CmdPrijaviPoruku") ?? "Prijavi poruku";
            }
        }

        /// <summary>
        /// Returns the message of the right-clicked chat line, or null when the menu wasn't opened
        /// on one.
        /// </summary>
        internal static Message? PorukaIzMenija(object sender) =>
            (sender as MenuItem)?.Parent is ContextMenu menu
                && menu.PlacementTarget is FrameworkElement el && el.DataContext is ChatLine linija
                ? linija.Message
                : null;

        private void PorukaMenu_Opened(object sender, RoutedEventArgs e) => PorukaMenuOpened(sender);

        private async void menuPrijaviPoruku_Click(object sender, RoutedEventArgs e) => await PrijaviPoruku(PorukaIzMenija(sender));

        private async Task Prijavi(ReportService.Meta meta, int targetId, string opisMete)
        {
            // A cancelled dialog sends nothing.
            var dijalog = new ReportDialog(opisMete) { Owner = Application.Current.MainWindow };
            if (dijalog.ShowDialog() != true)
                return;

            ReportService.Rezultat rez = await Facade.Instance.Prijavi(meta, targetId, dijalog.Razlog, dijalog.Komentar);
            // Each report result maps to a resource key, and any other result shows the error
            // text.
            string poruka = rez switch
            {
                ReportService.Rezultat.Poslano => "PrijavaPoslana",
                ReportService.Rezultat.VecPrijavljeno => "PrijavaVecPoslana",
                ReportService.Rezultat.PrekoracenDnevniLimit => "PrijavaLimit",
                _ => "PrijavaGreska"
            };
            MessageBox.Show(AppRes.Resource.GetString(poruka), "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>Stavke kontekstnog menija nose lokalizacijske ključeve u Tag polju.</summary>
        private void LokalizujKontekstniMeni()
        {
            // The menu is read from this control's resources. Each item's Tag holds its
            // localization key, and the header is replaced only when a translation exists.
            if (Resources["ChatContextMenu"] is not ContextMenu menu)
                return;
            foreach (var stavka in menu.Items)
            {
                if (stavka is not MenuItem mi || mi.Tag is not string kljuc)
                    continue;
                string tekst = AppRes.Resource.GetString(kljuc);
                if (!string.IsNullOrEmpty(tekst))
                    mi.Header = tekst;
            }
        }

        private async void menuDodajFavorit_Click(object sender, RoutedEventArgs e)
        {
            if (PlayerIzMenija(sender) is not { } igrac || igrac.PlayerId == GlobalCache.Instance.LoggedUser?.PlayerId)
                return;
            popTraziIgraca.IsOpen = false;
            // The instance that was right-clicked is marked at once, before the shared lists are
            // updated.
            igrac.IsFavorite = true;
            await DodajFavorit(igrac.PlayerId, igrac.NickName);
        }

        /// <summary>Dodaje igrača u listu favorita.</summary>
        public async Task DodajFavorit(int playerId, string nickName)
        {
            // Self is ignored. The HashSet Add returns false for an existing favorite, and then
            // nothing else happens.
            if (playerId == GlobalCache.Instance.LoggedUser?.PlayerId)
                return;
            if (GlobalCache.Instance.FavoriteIds.Add(playerId))
            {
                OznaciFavoritNaSvimListama(playerId, true);
                if (!GlobalCache.Instance.Favorites.Any(p => p.PlayerId == playerId))
                {
                    // Status (online / igra) preuzima se iz spiska onlajn igrača.
                    var poKataloku = GlobalCache.Instance.Players.FirstOrDefault(p => p.PlayerId == playerId);
                    GlobalCache.Instance.Favorites.Add(new Player(playerId, nickName)
                    {
                        IsFavorite = true,
                        IsOnline = poKataloku != null,
                        IsPlaying = poKataloku != null && poKataloku.IsPlaying
                    });
                }
                AzurirajFavoritiHeader();
                // Local state and the header change before the server call.
                await Facade.Instance.AddFavorite(playerId);
            }
        }

        private async void menuUkloniFavorit_Click(object sender, RoutedEventArgs e)
        {
            if (PlayerIzMenija(sender) is not { } igrac)
                return;
            popTraziIgraca.IsOpen = false;
            await UkloniFavorit(igrac.PlayerId);
        }

        /// <summary>Uklanja igrača iz favorita.</summary>
        public async Task UkloniFavorit(int playerId)
        {
            // Does nothing when the id wasn't a favorite. Otherwise it undoes every step of
            // DodajFavorit: flags, list entry and header, and finally the server record.
            if (GlobalCache.Instance.FavoriteIds.Remove(playerId))
            {
                OznaciFavoritNaSvimListama(playerId, false);
                var postojeci = GlobalCache.Instance.Favorites.FirstOrDefault(p => p.PlayerId == playerId);
                if (postojeci != null)
                    GlobalCache.Instance.Favorites.Remove(postojeci);
                AzurirajFavoritiHeader();
                await Facade.Instance.RemoveFavorite(playerId);
            }
        }

        private async void menuPozoviUPartiju_Click(object sender, RoutedEventArgs e)
        {
            if (PlayerIzMenija(sender) is not { } igrac || igrac.PlayerId == GlobalCache.Instance.LoggedUser?.PlayerId)
                return;
            popTraziIgraca.IsOpen = false;
            await PozoviUPartiju(igrac.PlayerId, igrac.NickName);
        }

        /// <summary>Šalje poziv za zajedničku igru.</summary>
        public async Task PozoviUPartiju(int playerId, string nickName)
        {
            // Self-invites are ignored. Only the result code of the returned tuple is used.
            if (playerId == GlobalCache.Instance.LoggedUser?.PlayerId)
                return;

            var (kod, _) = await Facade.Instance.InviteToGame(playerId);
            string poruka = PorukaZaPoziv(kod, nickName);
            if (poruka != null)
                MessageBox.Show(poruka, "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Unknown codes give null, and then PozoviUPartiju shows no message.
        /// </summary>
        private static string? PorukaZaPoziv(PlayerService.InviteCode kod, string nick) => kod switch
        {
            PlayerService.InviteCode.Ok => string.Format(AppRes.Resource.GetString("MsgPozivPoslat") ?? "Poziv poslat igraču {0}.", nick),
            PlayerService.InviteCode.NemaWaitingPartije => AppRes.Resource.GetString("MsgPozivNemaPartije"),
            PlayerService.InviteCode.PartijaPuna => AppRes.Resource.GetString("MsgPozivPuna"),
            PlayerService.InviteCode.VecImaPending => AppRes.Resource.GetString("MsgPozivVecPending"),
            PlayerService.InviteCode.VecOdbio => AppRes.Resource.GetString("MsgPozivVecOdbio"),
            PlayerService.InviteCode.VecUIgri => AppRes.Resource.GetString("MsgPozivVecUIgri"),
            PlayerService.InviteCode.PozvaniOffline => AppRes.Resource.GetString("MsgPozivOffline"),
            _ => null
        };

        /// <summary>Ažurira IsFavorite na svim instancama igrača koje se vide — u spisku igrača i u rezultatima pretrage.</summary>
        private void OznaciFavoritNaSvimListama(int playerId, bool jeFavorit)
        {
            // Updates both the online list and the current search results, so every visible
            // instance shows the same star.
            foreach (var p in GlobalCache.Instance.Players.Where(p => p.PlayerId == playerId))
                p.IsFavorite = jeFavorit;
            if (lbTraziRezultati.ItemsSource is IEnumerable<Player> rezultati)
                foreach (var p in rezultati.Where(p => p.PlayerId == playerId))
                    p.IsFavorite = jeFavorit;
        }

        /// <summary>Header taba sa brojem online favorita; prazna lista prikazuje napomenu.</summary>
        public void AzurirajFavoritiHeader()
        {
            // The header shows the count of online favorites. The empty-list note is visible only
            // when there are no favorites.
            tabFavoriti.Header = Brojaci.Naslov(AppRes.Resource.GetString("TabFavoriti") ?? "Favoriti", Brojaci.OnlineFavoriti());
            txtNemaFavorita.Visibility = GlobalCache.Instance.Favorites.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TcPlayers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only selection changes raised by tcPlayers itself are handled, not ones bubbling
            // from its lists.
            if (e.Source != tcPlayers)
                return;
            AzurirajFavoritiHeader();
        }

        /// <summary>Osvježava oznake favorita u spisku igrača — poziva se poslije svake refresh runde.</summary>
        public void OsvjeziFavoritiIndikatore()
        {
            // Recomputes each player's flag from FavoriteIds, then refreshes all the counted
            // headers.
            foreach (var p in GlobalCache.Instance.Players)
                p.IsFavorite = GlobalCache.Instance.FavoriteIds.Contains(p.PlayerId);
            AzurirajBrojaceTabova();
        }

        private async void TxtTraziIgraca_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Enter key starts a search.
            if (e.Key != Key.Enter)
                return;
            await TraziIgraca();
        }

        private async void BtnTraziIgraca_Click(object sender, RoutedEventArgs e)
        {
            await TraziIgraca();
        }

        private async Task TraziIgraca()
        {
            // A null result changes nothing, and the popup stays closed.
            PlayerService.SearchPlayersResult rez = await Facade.Instance.SearchPlayers(txtTraziIgraca.Text);
            if (rez is null)
                return;

            // Too many matches clears the list and shows the narrow-your-search text. Zero matches
            // shows the no-results text. The popup opens in both cases.
            bool prikaziInfo = rez.TooMany || rez.Players.Count == 0;
            txtTraziInfo.Text = rez.TooMany
                ? AppRes.Resource.GetString("PretragaSuzi")
                : AppRes.Resource.GetString("PretragaNemaRezultata");
            txtTraziInfo.Visibility = prikaziInfo ? Visibility.Visible : Visibility.Collapsed;

            // Oznaka favorita za igrače iz rezultata pretrage.
            if (!rez.TooMany && rez.Players is not null)
                foreach (var p in rez.Players)
                    p.IsFavorite = GlobalCache.Instance.FavoriteIds.Contains(p.PlayerId);

            lbTraziRezultati.ItemsSource = rez.TooMany ? null : rez.Players;
            popTraziIgraca.IsOpen = true;
        }

        private void IgracOtvoren(Player p)
        {
            // A null player is ignored. Otherwise the player's statistics open.
            if (p == null)
                return;
            OtvoriStatistiku(p.PlayerId);
        }

        private void OtvoriStatistiku(int playerId)
        {
            // The player id is set before the switch to pnlPlayerStats.
            mainWindow.pnlPlayerStats.PlayerId = playerId;
            mainWindow.SetPanel("pnlPlayerStats");
        }

        private async void TxtMessage_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Sends only on Enter, with a selected tab and non-blank text. The message takes
                // the tab's type and context id, and the input box is cleared before the send.
                if (e.Key == Key.Enter && tcMessage.SelectedItem != null && !string.IsNullOrWhiteSpace(txtMessage.Text))
                {
                    MyTabItem tab = (MyTabItem)tcMessage.SelectedItem;
                    Message msg = new(GlobalCache.Instance.LoggedUser!.PlayerId, txtMessage.Text);
                    msg.messageTyp = tab.Typ;
                    msg.ContextKomeId = tab.ContextId;
                    txtMessage.Text = "";

                    bool privatna = false;
                    if (tab.Typ == MessageTyp.Club)
                    {
                        // The notice type is used only while the checkbox is visible. That happens
                        // only in a club tab where the user has a role other than Clan (see
                        // tcMessage_SelectionChanged).
                        if (chkObavjestenje.Visibility == Visibility.Visible && chkObavjestenje.IsChecked == true)
                            msg.messageTyp = MessageTyp.ClubAnnounce;
                        // The announcement box is reset after every club message.
                        chkObavjestenje.IsChecked = false;                  // svaki put kreće od normalne poruke
                    }
                    else if (tab.Typ == MessageTyp.OnePlayer)
                    {
                        // Privatna poruka se odmah prikaže u svom tabu.
                        tab.AddChatText(msg);
                        privatna = true;
                    }

                    int serverskiId = await Facade.Instance.AddMessage(msg);
                    if (privatna && serverskiId > 0)
                        msg.MessageId = serverskiId;
                }
            }
            catch (Exception ex) { Dnevnik.Greska(ex); }
        }



        private void Refresh_InternalChanged(object? sender, MyEventArgs e)
        {
            try
            {
                // The sender carries each event's payload, such as the lists the status handlers
                // read. Any exception is shown in a message box.
                switch (e.InternalTyp)
                {
                    case InternalEventTyp.LanguageChanged:
                        LanguageChanged();
                        break;

                    case InternalEventTyp.GameStatusChanged:
                        GameStatusChanged(sender!);
                        break;
                    case InternalEventTyp.ProtivnikInOneGameAdded:
                        ProtivnikInOneGameAdded(sender!);
                        break;
                    case InternalEventTyp.RemovePlayerFromGame:
                        RemovePlayerFromGame(sender!);
                        break;

                    case InternalEventTyp.NewGameAdded:
                        NewGameAdded(sender!);
                        break;
                    case InternalEventTyp.SpisakIgracaOsvjezen:
                        AzurirajBrojaceTabova();
                        break;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void LanguageChanged()
        {
            // Relabels the panel, renames the move types of every game, and rebuilds the offer.
            // The lists are re-bound so their items redraw in the new language.
            SetTexts();
            Common.Game.ResetVrstaPotezaList();
            foreach (Common.Game game in GlobalCache.Instance.Games)
            {
                game.SelectedVrstaPoteza.RefreshName();
            }
            PostaviTokenPonudu();
            RefreshItemsSource(lbPeremium, Common.TokenManager.pramionPaket);
            RefreshItemsSource(lbGames, GlobalCache.Instance.Games);
        }

        /// <summary>Aktivne partije: po statusu, pa najnovije prve.</summary>
        private void SortirajPartije()
        {
            // The default view is shared by every control bound to Games, so this sort applies to
            // all of them. Games are sorted by Status ascending, then newest CreateTime first.
            ICollectionView view = CollectionViewSource.GetDefaultView(GlobalCache.Instance.Games);
            if (view is null)
                return;
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription("Status", ListSortDirection.Ascending));
            view.SortDescriptions.Add(new SortDescription("CreateTime", ListSortDirection.Descending));
            // Live sorting watches only Status, so a status change moves a game at once. Changes
            // to other fields do not re-sort the list.
            if (view is ICollectionViewLiveShaping live && live.CanChangeLiveSorting)
            {
                live.LiveSortingProperties.Clear();
                live.LiveSortingProperties.Add("Status");
                live.IsLiveSorting = true;
            }
        }

        internal void OsvjeziCjenovnike()
        {
            //osvjezava cjenovnike tokena i premium paketa
            PostaviTokenPonudu();
            RefreshItemsSource(lbPeremium, TokenManager.pramionPaket);
        }

        private static void RefreshItemsSource(ItemsControl control, IEnumerable? source)
        {
            // Setting null first makes the control rebuild its items, because setting the same
            // collection instance again does not count as a change.
            control.ItemsSource = null;
            control.ItemsSource = source;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes the InternalChanged handler that UserControl_Loaded added.
            GlobalCache.Instance.InternalChanged -= Refresh_InternalChanged;
        }
    }
}
