/*
 * Main window code-behind that restores saved window geometry, connects the facade's hub proxy and
 * then routes GlobalCache events to the panels it hosts. Its SomethingChanged and InternalChanged
 * handlers turn each event's loosely typed sender into arguments for the matching panel method,
 * mostly marshalling onto the UI thread because events can arrive from other threads. SetPanel
 * shows one of six panels at a time and remembers where to return from statistics. Invites,
 * surrender offers and bot checks ask the user and send the answer through Facade. On close it
 * saves geometry, detaches its handlers and logs out a logged-in user.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using Common;
using Businnes;
using Businnes.Facade;
using AppRes;
using WPFControls;
using Ixvavia;
using Common.Exceptions;
using Businnes.Service;
using System.Resources;
using System.Runtime.CompilerServices;

namespace YambDesktop
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Exposed publicly and reachable from bindings because Window_Loaded sets DataContext to
		/// this window; its buttons are refreshed after login and whenever a game is added.
		/// </summary>
		public ViewMaster viewMaster { get; set; } = new ViewMaster();
		/// <summary>
		/// Read-only public access to the game panel pnlGame.
		/// </summary>
		public panelGame BotSto => pnlGame;
		private double screenWidth;
		private double screenHeight;
		/// <summary>
		/// Deadline of the logged-in player's own move, shown as a countdown in the bottom bar. It
		/// is compared with DateTime.UtcNow, and null hides the label.
		/// </summary>
		private DateTime? rokMogPoteza;
		/// <summary>
		/// Created on the first deadline and never recreated. Once started it keeps ticking every
		/// 500 ms, and when there is no deadline each tick just hides the label.
		/// </summary>
		private DispatcherTimer rokTajmer;

		// Svaka greška se upiše u dnevnik; u botovskom režimu se dijalog ne prikazuje.
		private void PrikaziGresku(Exception ex, [CallerMemberName] string gdje = "")
		{
			// CallerMemberName fills gdje with the calling method, so a failure in the constructor
			// is logged under a tag such as "MainWindow..ctor".
			Dnevnik.Greska("MainWindow."+gdje, ex);
			if (BotVozac.BotRezim) return;
			PokaziDijalog(Resource.GetString("MsgNesamPosloNaopako"), MessageBoxImage.Warning);
		}
		private void PrikaziPoruku(ExceptionJamb ex, [CallerMemberName] string gdje = "")
		{
			Dnevnik.Greska("MainWindow."+gdje, ex);
			if (BotVozac.BotRezim) return;
			// Unlike PrikaziGresku, the exception's own message is shown with an information icon,
			// while other exceptions get a fixed resource text.
			PokaziDijalog(ex.Message, MessageBoxImage.Information);
		}

		// MessageBox se uvijek otvara na UI niti.
		private void PokaziDijalog(string poruka, MessageBoxImage ikona)
		{
			// BeginInvoke only queues the dialog and returns at once, so a caller on a background
			// thread is not blocked and the box is still owned by this window.
			Dispatcher.BeginInvoke(() =>
				MessageBox.Show(this, poruka, "Yamb Arena", MessageBoxButton.OK, ikona));
		}

		public MainWindow()
		{
			try
			{
				// Must run first: the named controls used below are null until the XAML is loaded.
				InitializeComponent();
				// Runs before the window is shown, so the restored size, position and maximized
				// state take effect at startup. It also loads the settings that Window_Loaded
				// later reads.
				VratiGeometrijuProzora();
				Facade.Instance.SetHubProxy();
				// The culture is set before the GetString calls below so that the tooltips come
				// out in the current culture.
				AppRes.Resource.culture = CultureInfo.CurrentCulture;
				imgTokeni.ToolTip = Resource.GetString("Tokeni");
				btnLogoutTop.ToolTip = Resource.GetString("CmdLogout");
				btnHelpTop.ToolTip = Resource.GetString("HelpTooltip");
				btnWebTop.ToolTip = Resource.GetString("CmdWebStranica");
				PreviewKeyDown += MainWindow_PreviewKeyDown;
			}
			catch (ExceptionJamb ex) { PrikaziPoruku(ex); }
			catch (Exception ex) { PrikaziGresku(ex); }
		}


		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Uses postavke loaded in the constructor; if that load failed, the default
				// Postavke instance supplies the width.
				pnlMaster.PostaviSirinuIgraca(postavke.SirinaIgraca);
				SetScreenParameter();
				// Bindings such as TokenCount and viewMaster resolve against this window.
				DataContext = this;
				SetPanel("pnlLogin");
				// Handlers are attached only once the window has loaded, so GlobalCache events
				// raised earlier are not handled here; Window_Closed detaches both.
				GlobalCache.Instance.SomethingChanged += new GlobalCache.MyEventHandler(Refresh_SomethingChanged);
				GlobalCache.Instance.InternalChanged += new GlobalCache.MyEventHandler(Refresh_InternalChanged);
			}
			catch (ExceptionJamb ex) { PrikaziPoruku(ex); }
			catch (Exception ex) { PrikaziGresku(ex); }
		}

		// https://msdn.microsoft.com/en-us/library/ms743529(v=vs.110).aspx
		// https://msdn.microsoft.com/en-us/library/ms750417(v=vs.110).aspx

		private void Refresh_SomethingChanged(object sender, MyEventArgs e)
		{
			// The sender carries the payload, and its shape depends on EventTyp: a bare int id, a
			// string, a KeyValuePair, or an object[] read by fixed position. A payload of the
			// wrong shape throws InvalidCastException, which the catch below logs.
			try
			{
				switch (e.EventTyp)
				{
				case RefreshEventTyp.GameLocalStatusChenged:
					pnlMaster.RefreshLocalStatusInGame(sender);
					break;
				case RefreshEventTyp.PlayersPoReduChanged:
					pnlCreateGame.PlayersPoReduChanged(sender);
					break;
				case RefreshEventTyp.MoveIsPlayed:
					pnlGame.MoveIsPlayed(sender);
					break;
				case RefreshEventTyp.PartijaZaostala:
					pnlGame.UzmiSnimakPartije((int)sender);
					break;
				case RefreshEventTyp.MessageAdded:
					pnlMaster.MessageAdded(sender);
					break;
				case RefreshEventTyp.MessageHidden:
					pnlMaster.MessageHidden((int)sender);
					break;
				case RefreshEventTyp.AbsenceDeadline:
					// The three positions are two ints and a nullable DateTime, passed unchanged
					// to both the game panel and the master panel so the two views stay in step.
					object[] odsustvo = (object[])sender;
					pnlGame.AbsenceDeadlineChanged((int)odsustvo[0], (int)odsustvo[1], (DateTime?)odsustvo[2]);
					pnlMaster.AbsenceDeadlineChanged((int)odsustvo[0], (int)odsustvo[1], (DateTime?)odsustvo[2]);
					break;
				case RefreshEventTyp.BotCheckRequired:
					BotCheckRequired((int)sender);
					break;
				case RefreshEventTyp.PredajaPonuda:
					PredajaPonudaReceived((int)sender);
					break;
				case RefreshEventTyp.GameInvite:
					object[] invite = (object[])sender;
					GameInviteReceived((int)invite[0], (string)invite[1], (int)invite[2]);
					break;
				case RefreshEventTyp.ClubInvite:
					object[] clubInvite = (object[])sender;
					ClubInviteReceived((int)clubInvite[0], (string)clubInvite[1], (string)clubInvite[2]);
					break;
				case RefreshEventTyp.ClubChanged:
				case RefreshEventTyp.ClubMemberRemoved:
				case RefreshEventTyp.ClubRoleChanged:
				case RefreshEventTyp.ClubPendingChanged:
				case RefreshEventTyp.ClubDeleted:
				case RefreshEventTyp.ClubTagChanged:
				case RefreshEventTyp.ClubRequestResolved:
				case RefreshEventTyp.ClubMembershipChanged:
					// Every club-related event leads to the same full refresh of the clubs panel,
					// run synchronously on the UI thread.
					Application.Current.Dispatcher.Invoke(() => pnlMaster.pnlClubs.Osvjezi());
					break;
				case RefreshEventTyp.SystemNotice:
					Application.Current.Dispatcher.Invoke(() =>
					{
						pnlMaster.SystemNotice((string)sender);
						pnlMaster.OsvjeziZadatke();
						pnlMaster.OsvjeziReferral();
					});
					break;
				case RefreshEventTyp.ClubQuestReward:
					object[] nagrada = (object[])sender;
					Application.Current.Dispatcher.Invoke(() =>
					{
						// If the resource is missing, the inline format string is used; nagrada[1]
						// fills {0}, and nagrada[0] is not read here.
						pnlMaster.SystemNotice(string.Format(Resource.GetString("KlupskaNagradaZadaci") ?? "Klupski zadatak izvršen! Klub je zaradio {0} tokena.", (int)nagrada[1]));
						pnlMaster.pnlClubs.Osvjezi();
					});
					break;
				case RefreshEventTyp.DiceRolled:
					object[] kocke = (object[])sender;
					// The array must have exactly these element types in this order: int, int,
					// int[], bool[], int.
					pnlGame.DiceRolled((int)kocke[0], (int)kocke[1], (int[])kocke[2], (bool[])kocke[3], (int)kocke[4]);
					break;
				case RefreshEventTyp.StanjeStolaChanged:
					pnlGame.StanjeStolaChanged((int)sender);
					break;
				case RefreshEventTyp.MoveDeadlineChanged:
					object[] md = (object[])sender;
					// md[1] is the player id: the table gets every deadline, but PostaviRokUTraci
					// shows it in the bottom bar only when md[1] is the logged-in player.
					pnlGame.MoveDeadlineChanged((int)md[0], (int)md[1], (DateTime?)md[2]);
					PostaviRokUTraci((int)md[1], (DateTime?)md[2]);
					break;
				case RefreshEventTyp.RewardNotice:
					// The sender is unboxed as a KeyValuePair whose int key and string value are
					// passed on separately.
					var nagradaPoteza = (KeyValuePair<int, string>)sender;
					pnlGame.RewardNotice(nagradaPoteza.Key, nagradaPoteza.Value);
					break;
				}
			}
			catch (ExceptionJamb ex) { PrikaziPoruku(ex); }
			catch (Exception ex) { PrikaziGresku(ex); }
		}

		internal void AddOnePlayer(object sender)
		{
			// The sender is ignored; adding a player only refreshes the favourites indicators.
			App.Current.Dispatcher.Invoke(() =>
			{
				pnlMaster.OsvjeziFavoritiIndikatore();
			});
		}

		public void RemoveOnePlayer(object sender)
		{
			App.Current.Dispatcher.Invoke(() =>
			{
				pnlMaster.OsvjeziFavoritiIndikatore();
			});
		}

		public void NewGameAdded(object sender)
		{
			App.Current.Dispatcher.Invoke(() =>
			{
				// Unlike the player events, a new game also refreshes the view-model buttons.
				viewMaster.RefreshBtn();
				pnlMaster.OsvjeziFavoritiIndikatore();
			});
		}

		internal void GameStatusChanged(object sender)
		{
			App.Current.Dispatcher.Invoke(() =>
			{
				// The payload is a two-element list: [0] is the game id and [1] is the
				// GameStatuses value as an int.
				List<int> ld = (List<int>)sender;
				int gameId = ld[0];
				GameStatuses gameStatus = (GameStatuses)ld[1];
				// Kad je posmatrana partija gotova, posmatrač izlazi iz posmatranja.
				bool gotova = gameStatus == GameStatuses.Zavrseno || gameStatus == GameStatuses.Prekinuta
					|| gameStatus == GameStatuses.Obisana;
				// A finished spectated game has its status updated. If the game panel is showing,
				// the spectator leaves it; otherwise only the stale move deadlines are cleared.
				Game posmatranaPartija = GlobalCache.Instance.SpectatingGame;
				if (posmatranaPartija != null && posmatranaPartija.GameId == gameId && gotova)
				{
					posmatranaPartija.Status = gameStatus;
					if (pnlGame.Visibility == Visibility.Visible) pnlGame.IzadjiIzPosmatranja();
					else pnlGame.ClearMoveDeadlines();
				}
				// _game is null when the game is not in the cached list. Participation can still
				// be established through MyGame.
				Game _game = GlobalCache.Instance.Games.FirstOrDefault(g => g.GameId == gameId);
				// Prijavljeni igrač učestvuje u partiji ili je to njegova partija
				bool ucestvujem = GlobalCache.Instance.LoggedUser != null
					&& ((_game != null && _game.IgracJeUIgri(GlobalCache.Instance.LoggedUser.PlayerId))
						|| (GlobalCache.Instance.MyGame != null && GlobalCache.Instance.MyGame.GameId == gameId));
				// Read before ClearAbsence runs below; after that call the absence would already
				// be gone and the end-of-game notice could never appear.
				bool bioNaOdsustvu = pnlMaster.ImaOdsustvo(gameId);
				if (_game != null)
				{
					_game.Status = gameStatus;
					switch (gameStatus)
					{
					case GameStatuses.Zavrseno:
						// Finished and cancelled games stay in the list only while their display
						// switch is on, whereas games with status Obisana are always removed.
						if (!GlobalCache.Instance.EndedGamesDisplay) GlobalCache.Instance.Games.Remove(_game);
						break;
					case GameStatuses.Prekinuta:
						if (!GlobalCache.Instance.CanceledGamesDisplay) GlobalCache.Instance.Games.Remove(_game);
						break;
					case GameStatuses.Obisana:
						GlobalCache.Instance.Games.Remove(_game);
						break;
					}
				}
				if (gotova)
				{
					pnlMaster.ClearAbsence(gameId);
					pnlGame.ClearAbsence();
					pnlGame.ClearMoveDeadlines();
					// The notice only appears for a participant who was marked absent and is not
					// looking at the game panel, so a player at the table is not interrupted.
					if (ucestvujem && bioNaOdsustvu && pnlGame.Visibility != Visibility.Visible)
						MessageBox.Show(this,
							Resource.GetString(gameStatus == GameStatuses.Obisana ? "MsgIgraObrisanaOdsutnost" : "MsgIgraZavrsenaOdsutnost"),
							"Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
					// Two exits are possible: a participant viewing their own game goes back to
					// the master panel, and a spectator still viewing this game leaves spectating.
					bool povratakSvojePartije = ucestvujem && GlobalCache.Instance.SpectatingGame == null
						&& pnlGame.Visibility == Visibility.Visible;
					bool posmatracIzlaz = GlobalCache.Instance.SpectatingGame != null && GlobalCache.Instance.SpectatingGame.GameId == gameId
						&& pnlGame.Visibility == Visibility.Visible;
					if (povratakSvojePartije || posmatracIzlaz)
					{
						Action izlaz = () =>
						{
							if (posmatracIzlaz) pnlGame.IzadjiIzPosmatranja();
							else SetPanel("pnlMaster");
						};
						// Igrač završene partije najprije vidi slavlje pobjede,
						// pa tek onda odlazi na masku.
						bool slavlje = false;
						if (!posmatracIzlaz && gameStatus == GameStatuses.Zavrseno)
						{
							// A failure in the celebration is logged and counts as no celebration,
							// so the exit still happens immediately.
							try { slavlje = pnlGame.MozdaProslaviPobjedu(gameId, _game); }
							catch (Exception ex) { Dnevnik.Greska("MainWindow.MozdaProslaviPobjedu", ex); }
						}
						if (slavlje)
						{
							// One-shot delay: the timer stops itself on its first tick and then
							// runs izlaz. A win at time t therefore leaves the game panel at about
							// t + 3 s.
							DispatcherTimer proslavaTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(3000) };
							proslavaTimer.Tick += (s, e) => { proslavaTimer.Stop(); izlaz(); };
							proslavaTimer.Start();
						}
						else izlaz();
					}
				}
				// The create-game panel is told only when it is editing this exact game.
				if (pnlCreateGame.editGame != null && gameId == pnlCreateGame.editGame.GameId)
					pnlCreateGame.GameStatusChanged(gameStatus);
				pnlMaster.OsvjeziFavoritiIndikatore();
				// Runs last, after the cache and all panels have been updated for the new status.
				pnlGame.VratiSeAkoNemaPartije();
			});
		}

		private void Refresh_InternalChanged(object sender, MyEventArgs e)
		{
			try
			{
				// Some targets marshal to the UI thread themselves (GameStatusChanged,
				// LoginIsEnded, LogOffIsEnded and others); the LoginIsStarted and
				// LoginPlayerIsSeted calls go straight to pnlMaster on the raising thread.
				switch (e.InternalTyp)
				{
				case InternalEventTyp.GameStatusChanged:
					GameStatusChanged(sender);
					break;
				case InternalEventTyp.LoginIsStarted:
					pnlMaster.LoginIsStarted();
					break;
				case InternalEventTyp.LoginPlayerIsSeted:
					pnlMaster.LoginPlayerIsSeted();
					break;
				case InternalEventTyp.LoginIsEnded:
					LoginIsEnded();
					break;
				case InternalEventTyp.LogOffIsEnded:
					LogOffIsEnded();
					break;
				case InternalEventTyp.TokenNumberChanged:
					TokenNumberChanged();
					break;
				case InternalEventTyp.PramionToChanged:
					PramionToChanged();
					break;
				case InternalEventTyp.AddOnePlayer:
					AddOnePlayer(sender);
					break;
				case InternalEventTyp.RemoveOnePlayer:
					RemoveOnePlayer(sender);
					break;
				case InternalEventTyp.NewGameAdded:
					NewGameAdded(sender);
					break;
				case InternalEventTyp.LanguageChanged:
					LanguageChanged();
					break;
				}
			}
			catch (ExceptionJamb ex) { PrikaziPoruku(ex); }
			catch (Exception ex) { PrikaziGresku(ex); }
		}
		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(string property)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(property));
		}

		private void SetScreenParameter()
		{
			// Primary screen size in device-independent units, taken once when the window loads.
			screenWidth = SystemParameters.PrimaryScreenWidth;
			screenHeight = SystemParameters.PrimaryScreenHeight;
		}

		// Dok igrač čeka svoj potez, pri dnu glavnog prozora stoji odbrojavanje preostalog
		// vremena (isti rok kao red "Rok za potez" u tablici partije). Rok stiže preko istog
		// eventa kao i u tabeli pa se prikaz gasi i onda kad igrač nije/više nije u partiji.
		private void PostaviRokUTraci(int playerId, DateTime? rok)
		{
			// Deadlines of other players, or any deadline while logged out, leave the bar
			// untouched.
			if (GlobalCache.Instance.LoggedUser == null || playerId != GlobalCache.Instance.LoggedUser.PlayerId) return;
			Dispatcher.Invoke(() =>
			{
				// A null deadline makes the next refresh hide the label.
				rokMogPoteza = rok;
				// Only the first call creates and starts the timer; later calls just replace the
				// deadline.
				if (rokTajmer == null)
				{
					rokTajmer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
					rokTajmer.Tick += (s, e) => OsvjeziRokUTraci();
					rokTajmer.Start();
				}
				// Refreshes immediately so a new deadline appears without waiting up to 500 ms for
				// a tick.
				OsvjeziRokUTraci();
			});
		}

		private void OsvjeziRokUTraci()
		{
			if (!rokMogPoteza.HasValue)
			{
				lblRokPoteza.Visibility = Visibility.Hidden;
				return;
			}
			// Rounded up, so 4.2 s left shows "5 s" and 0.3 s shows "1 s"; once the deadline is
			// reached or passed, the label hides.
			int preostalo = (int)Math.Ceiling((rokMogPoteza.Value - DateTime.UtcNow).TotalSeconds);
			if (preostalo <= 0)
			{
				lblRokPoteza.Visibility = Visibility.Hidden;
				return;
			}
			lblRokPoteza.Text = preostalo + " s";
			// Turns red for the last five seconds.
			lblRokPoteza.Foreground = preostalo <= 5 ? Brushes.Red : Brushes.DarkGreen;
			lblRokPoteza.Visibility = Visibility.Visible;
		}

		private void LoginIsEnded()
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				// The master panel is shown and its first tab selected before its contents are
				// refreshed.
				SetPanel("pnlMaster");
				pnlMaster.tcMaster.SelectedIndex = 0;
				viewMaster.RefreshBtn();
				pnlMaster.DaLiJaNekuIgruIgram();
				pnlMaster.OsvjeziCjenovnike();
				pnlMaster.OsvjeziFavoritiIndikatore();
				pnlMaster.LoginKlubChatIPropusteno();
				pnlMaster.OsvjeziZadatke();
				pnlCreateGame.LoginIsEnded();
				// Falls back to an empty nick if the login ended without a user.
				lblNick.Text = GlobalCache.Instance.LoggedUser != null ? GlobalCache.Instance.LoggedUser.NickName : "";
				PostaviMojAvatar();
			});
		}

		private void LanguageChanged()
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				// These are the same four tooltips the constructor sets; a new tooltip has to be
				// added in both places to follow language changes.
				imgTokeni.ToolTip = Resource.GetString("Tokeni");
				btnLogoutTop.ToolTip = Resource.GetString("CmdLogout");
				btnHelpTop.ToolTip = Resource.GetString("HelpTooltip");
				btnWebTop.ToolTip = Resource.GetString("CmdWebStranica");
				SetPlayerTypIcon();
				pnlLogin.SetTexts();
				pnlPlayer.SetTexts();
				pnlCreateGame.SetTexts();
				pnlGame.SetTexts();
			});
		}

		public void PramionToChanged()
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				// A premium change affects the icon, the premium tab and the create-game options,
				// which are rebuilt through LoginIsEnded.
				SetPlayerTypIcon();
				pnlMaster.SetInfoInPremiumTab();
				pnlCreateGame.LoginIsEnded();
			});
		}
		private void TokenNumberChanged()
		{
			// Only raises the notification; the value itself is read fresh from LoggedUser by the
			// TokenCount getter.
			NotifyPropertyChanged("TokenCount");
		}
		public int TokenCount
		{
			get
			{
				// Shows 0 while nobody is logged in.
				if (GlobalCache.Instance.LoggedUser == null) return 0;
				return GlobalCache.Instance.LoggedUser.TokenCount;
			}
		}

		/// <summary>
		/// Default settings until VratiGeometrijuProzora replaces them with the loaded ones;
		/// ZapamtiPostavkeProzora writes them back on closing.
		/// </summary>
		private Postavke postavke = new Postavke();

		// Zadnji valjani raspored (i maksimizovano stanje) prozora.
		// Provjera vidljivosti — ako je sačuvana pozicija van svih
		// trenutnih ekrana (izvađen monitor), padamo na automatsko pozicioniranje.
		private void VratiGeometrijuProzora()
		{
			postavke = Postavke.Ucitaj();
			// Size is applied only when both saved dimensions are usable, so a zero or NaN entry
			// keeps the XAML size.
			if (JeUpotrebljiva(postavke.Sirina) && JeUpotrebljiva(postavke.Visina))
			{
				Width = postavke.Sirina;
				Height = postavke.Visina;
			}
			// At least 50 px of the saved width must overlap the virtual screen horizontally, and
			// the top edge must lie at least 50 px above its bottom. Example with a 1920-wide
			// screen at 0: Lijevo 1900 fails because 1900 is not below 1870, so the window falls
			// back to its default startup location. Sirina > 0 rejects settings that were never
			// saved.
			bool vidljiv = postavke.Sirina > 0 &&
				postavke.Lijevo + postavke.Sirina > SystemParameters.VirtualScreenLeft + 50 &&
				postavke.Lijevo < SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - 50 &&
				postavke.Gore >= SystemParameters.VirtualScreenTop &&
				postavke.Gore < SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - 50;
			if (vidljiv)
			{
				WindowStartupLocation = WindowStartupLocation.Manual;
				Left = postavke.Lijevo;
				Top = postavke.Gore;
			}
			// Maximization is restored even when the saved position was rejected.
			if (postavke.Maksimizovan)
				WindowState = WindowState.Maximized;
		}

		// Nevaljane dimenzije (NaN, beskonačno, nula ili manje) se ne koriste.
		private static bool JeUpotrebljiva(double vrijednost)
		{
			return !double.IsNaN(vrijednost) && !double.IsInfinity(vrijednost) && vrijednost > 0;
		}

		// RestoreBounds daje normalnu geometriju i dok je prozor maksimizovan;
		// vrijednost Normal znači da korisnik trenutno koristi "običan" prozor.
		private void ZapamtiPostavkeProzora()
		{
			Rect normalno = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
			// With unusable geometry, the previously saved bounds are kept, while the maximized
			// flag and player width are still updated and saved.
			if (JeUpotrebljiva(normalno.Width) && JeUpotrebljiva(normalno.Height))
			{
				postavke.Sirina = normalno.Width;
				postavke.Visina = normalno.Height;
				postavke.Lijevo = normalno.Left;
				postavke.Gore = normalno.Top;
			}
			postavke.Maksimizovan = WindowState == WindowState.Maximized;
			// The player column width from the master panel, reapplied in Window_Loaded on the
			// next start.
			postavke.SirinaIgraca = pnlMaster.SirinaIgraca();
			postavke.Snimi();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// A failure here is only logged, so saving settings can never block or interrupt
			// closing.
			try { ZapamtiPostavkeProzora(); }
			catch (Exception ex) { Dnevnik.Greska(ex); }
		}
		private void Window_Closed(object sender, System.EventArgs e)
		{
			try
			{
				// Detaching before logging out means events raised during the logout no longer
				// reach this window's panels.
				GlobalCache.Instance.SomethingChanged -= new GlobalCache.MyEventHandler(Refresh_SomethingChanged);
				GlobalCache.Instance.InternalChanged -= new GlobalCache.MyEventHandler(Refresh_InternalChanged);
				if (GlobalCache.Instance.LoggedUser != null)
					Facade.Instance.Logout();
			}
			catch (ExceptionJamb ex) { PrikaziPoruku(ex); }
			catch (Exception ex) { PrikaziGresku(ex); }
		}

		// Pomoć — otvara poglavlje pomoći za trenutno vidljivi panel.
		private void BtnHelpTop_Click(object sender, RoutedEventArgs e)
		{
			// GetHelpAnchor returns null when no known panel is visible, and that null is passed
			// through.
			HelpWindow.ShowSection(GetHelpAnchor());
		}

		// Otvara naslovnu web stranicu u podrazumijevanom pregledniku.
		private void BtnWebTop_Click(object sender, RoutedEventArgs e)
		{
			// UseShellExecute must be true for a URL to open in the default browser; failures are
			// only logged.
			try { Process.Start(new ProcessStartInfo(GlobalCache.Instance.NaslovnaUrl) { UseShellExecute = true }); }
			catch (Exception ex) { Dnevnik.Greska(ex); }
		}

		// Poziv u partiju: igrač bira da li prihvata, odgovor ide serveru,
		// a kod prihvata se igrač dodaje u partiju.
		private void GameInviteReceived(int inviterId, string inviterNick, int gameId)
		{
			// Invoke runs the lambda on the UI thread until its first await, so the calling thread
			// stays blocked while the question box is open. Failures after that point are caught
			// by the inner catch and only logged.
			App.Current.Dispatcher.Invoke(async () =>
			{
				try
				{
					string poruka = string.Format(Resource.GetString("MsgPozivnicaTekst") ?? "{0} te poziva u partiju. Pridružiti se?", inviterNick);
					bool prihvatam = MessageBox.Show(this, poruka, "Yamb Arena", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
					// The answer goes to the server in every case; joining the game is a separate
					// call made only after accepting.
					await Facade.Instance.RespondInvite(inviterId, gameId, prihvatam);
					if (prihvatam)
					{
						await Facade.Instance.AddPlayerInGame(gameId);
						// The facade reports a failed join through this cached message rather than
						// an exception, so it is read right after the call.
						string s = GlobalCache.Instance.ErrorMessagegge;
						if (!string.IsNullOrWhiteSpace(s))
							MessageBox.Show(this, s, "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
					}
				}
				catch (Exception ex) { Dnevnik.Greska(ex); }
			});
		}

		// Pozivnica u klub: primalac prihvata ili odbija; greška prihvata
		// se prikazuje porukom KlubGreska*.
		private void ClubInviteReceived(int clubId, string clubName, string clubTag)
		{
			App.Current.Dispatcher.Invoke(async () =>
			{
				try
				{
					string poruka = string.Format(Resource.GetString("KlubPozivnicaTekst") ?? "Pozvan si u klub [{0}] {1}. Prihvatiti?", clubTag, clubName);
					if (MessageBox.Show(this, poruka, "Yamb Arena", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						ClubActionResult d = await Facade.Instance.PrihvatiPozivUKlub(clubId);
						if (!d.Ok)
						{
							// The message key is "KlubGreska" followed by the result's Greska
							// code; a null code gives "KlubGreskaGreska", and a missing key also
							// falls back to that text. Returning here skips the clubs refresh.
							MessageBox.Show(Resource.GetString("KlubGreska" + (d.Greska ?? "Greska")) ?? Resource.GetString("KlubGreskaGreska"),
								"Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Warning);
							return;
						}
					}
					else await Facade.Instance.OdbijPozivUKlub(clubId);
					// Reached after a successful accept or after declining, so the clubs panel
					// shows the new membership or the removed invite.
					await pnlMaster.pnlClubs.Osvjezi();
				}
				catch (Exception ex) { Dnevnik.Greska(ex); }
			});
		}

		// Avatar prijavljenog igrača u traci; bez prijave se skriva.
		internal void PostaviMojAvatar()
		{
			Player ja = GlobalCache.Instance.LoggedUser;
			// Without a logged-in user, the avatar border is collapsed and the avatar fields are
			// left as they were.
			if (ja == null) { borderAvatar.Visibility = Visibility.Collapsed; return; }
			avSelf.AvatarKind = ja.AvatarKind;
			avSelf.AvatarRef = ja.AvatarRef;
			avSelf.AvatarFrame = ja.AvatarFrame;
			borderAvatar.Visibility = Visibility.Visible;
		}

		// Protivnik je predao partiju: igrač bira da li će odigrati preostale
		// poteze i upisati svoj rezultat.
		private void PredajaPonudaReceived(int gameId)
		{
			App.Current.Dispatcher.Invoke(async () =>
			{
				try
				{
					Common.Game game = GlobalCache.Instance.MyGame;
					// Offers for any game other than the player's current MyGame are ignored.
					if (game == null || game.GameId != gameId) return;
					string poruka = Resource.GetString("MsgPredajaPonuda") ?? "Protivnik je predao. Želiš li da odigraš preostale poteze i upišeš svoj rezultat?";
					// The window is restored and brought forward so the question is not hidden
					// behind other windows.
					if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
					Activate();
					bool nastavlja = MessageBox.Show(this, poruka, "Yamb Arena", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
					await Facade.Instance.PredajaNastavak(gameId, nastavlja);
					if (nastavlja)
					{
						// The local flag is set only after the server has been told, and the game
						// panel is shown if the player was elsewhere.
						game.SoloNastavak = true;
						if (pnlGame.Visibility != Visibility.Visible) SetPanel("pnlGame");
						pnlGame.PredajaNastavakPrihvacen();
					}
				}
				catch (Exception ex) { Dnevnik.Greska(ex); }
			});
		}

		// Provjera protiv botova: igrač rješava zadatak u BotCheckWindow,
		// a rješenje (ili prazan odgovor) ide serveru.
		private void BotCheckRequired(int gameId)
		{
			// The hub event comes on another thread; the window is made on the UI thread.
			App.Current.Dispatcher.Invoke(async () =>
			{
				try
				{
					// ShowDialog blocks until the check window closes. A null Token is sent as an
					// empty string, so the server always receives an answer.
					BotCheckWindow win = new BotCheckWindow { Owner = this };
					win.ShowDialog();
					await Facade.Instance.VerifyBotCheck(gameId, win.Token ?? "");
				}
				catch (Exception ex) { Dnevnik.Greska(ex); }
			});
		}

		// F1 otvara pomoć za trenutno vidljivi panel; PreviewKeyDown hvata taster
		// i kad je fokus u polju za unos.
		private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.F1) return;
			// Marking the key handled stops F1 from also reaching the focused control.
			e.Handled = true;
			HelpWindow.ShowSection(GetHelpAnchor());
		}

		// Anchor poglavlja pomoći za trenutno vidljivi panel. Redoslijed je bitan.
		private string GetHelpAnchor()
		{
			if (pnlGame.Visibility == Visibility.Visible) return "tok-partije";
			if (pnlCreateGame.Visibility == Visibility.Visible) return "kreiranje-partije";
			if (pnlPlayerStats.Visibility == Visibility.Visible) return "statistika";
			// Login and player registration share one help chapter; master-panel anchors come from
			// its active tab.
			if (pnlLogin.Visibility == Visibility.Visible || pnlPlayer.Visibility == Visibility.Visible) return "registracija";
			if (pnlMaster.Visibility == Visibility.Visible) return pnlMaster.GetHelpAnchor();
			return null;
		}

		// Panel koji je trenutno vidljiv — piše se u StatsPovratakPanel prije
		// skrivanja svih panela kad se otvara statistika (Btn nazad se onda vrati
		// tamo gdje je igrač bio, ne samo na master/login postavku).
		private string TrenutniVidljiviPanel()
		{
			if (pnlGame.Visibility == Visibility.Visible) return "pnlGame";
			if (pnlCreateGame.Visibility == Visibility.Visible) return "pnlCreateGame";
			if (pnlPlayer.Visibility == Visibility.Visible) return "pnlPlayer";
			if (pnlLogin.Visibility == Visibility.Visible) return "pnlLogin";
			// The stats panel itself is not listed, so opening stats from stats remembers
			// pnlMaster.
			return "pnlMaster";
		}

		public string StatsPovratakPanel { get; private set; } = "pnlMaster";

		public void SetPanel(string panelName)
		{
			// Captured before every panel is collapsed below, since afterwards nothing would be
			// visible to record.
			if (panelName == "pnlPlayerStats") StatsPovratakPanel = TrenutniVidljiviPanel();
			// An unknown panel name leaves every panel collapsed and the status bar unchanged.
			pnlLogin.Visibility = Visibility.Collapsed;
			pnlMaster.Visibility = Visibility.Collapsed;
			pnlGame.Visibility = Visibility.Collapsed;
			pnlPlayer.Visibility = Visibility.Collapsed;
			pnlCreateGame.Visibility = Visibility.Collapsed;
			pnlPlayerStats.Visibility = Visibility.Collapsed;
			switch (panelName)
			{
			case "pnlLogin":
				pnlLogin.Visibility = Visibility.Visible;
				// The status bar is hidden only on the login panel.
				borderStatus.Visibility = Visibility.Collapsed;
				break;
			case "pnlMaster":
				pnlMaster.Visibility = Visibility.Visible;
				borderStatus.Visibility = Visibility.Visible;
				break;
			case "pnlGame":
				pnlGame.Visibility = Visibility.Visible;
				borderStatus.Visibility = Visibility.Visible;
				break;
			case "pnlPlayer":
				pnlPlayer.Visibility = Visibility.Visible;
				borderStatus.Visibility = Visibility.Visible;
				break;
			case "pnlCreateGame":
				pnlCreateGame.Visibility = Visibility.Visible;
				borderStatus.Visibility = Visibility.Visible;
				break;
			case "pnlPlayerStats":
				pnlPlayerStats.Visibility = Visibility.Visible;
				borderStatus.Visibility = Visibility.Visible;
				break;
			}
		}
		public double izracunjDimenzijuJednogPolja()
		{
			double dimenzija = 0;
			// The numeric value of the highest RowTyps member serves as the table's row count.
			int maxNumberOfRowsInTable = (int)Enum.GetValues(typeof(RowTyps)).Cast<RowTyps>().Max();
			// Example: ActualHeight 750 and a highest row value of 17 give 700 / 24 ≈ 29.2 per
			// field. With ActualWidth 1000 and 6 ticket columns, the width gives 2 × 9 + 8 = 26
			// columns, so 1000 / 26 ≈ 38.5. The smaller value, 29.2, is then capped to 25.
			var dimenzijaVisina = (mainWindow.ActualHeight - 50) / (maxNumberOfRowsInTable + 7);
			int normalRow = 2;
			// Requires SpectatingGame or MyGame to be set; with neither, the MyTiket access below
			// throws.
			Common.Game _game = GlobalCache.Instance.SpectatingGame ?? GlobalCache.Instance.MyGame; // kad posmatra, koristi posmatranu partiju
			int numberOfColumnInTable = normalRow * (_game.MyTiket.columns.Count + 3) + 8;
			var dimenzijaSirina = mainWindow.ActualWidth / numberOfColumnInTable;
			dimenzija = Math.Min(dimenzijaVisina, dimenzijaSirina);
			if (dimenzija > 25) dimenzija = 25;
			// Rounded down and never below 1, so a tiny or not-yet-measured window still gets a
			// positive size.
			return Math.Max(1, Math.Floor(dimenzija));
		}

		private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}
		
		private void LogOff_Click(object sender, RoutedEventArgs e)
		{
			// Only starts the logout; the interface is reset when the LogOffIsEnded event arrives.
			try { Facade.Instance.Logout(); }
			catch (ExceptionJamb ex) { PrikaziPoruku(ex); }
			catch (Exception ex) { PrikaziGresku(ex); }
		}
		private void LogOffIsEnded()
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				// User-bound state is cleared before switching to the login panel, so the next
				// login starts without the previous user's game, messages or game setup.
				pnlMaster.AzurirajFavoritiHeader();
				NotifyPropertyChanged("TokenCount");
				lblNick.Text = "";
				borderAvatar.Visibility = Visibility.Collapsed;
				SetPlayerTypIcon();
				pnlMaster.SetInfoInPremiumTab();
				pnlMaster.SetMyGame(null);
				pnlGame.isGameShow = false;
				SetPanel("pnlLogin");
				pnlMaster.MessageDelete();
				pnlCreateGame.novaIgraPodesenaZaIgraca = null;
			});
		}
		public void SetPlayerTypIcon()
		{
			// A new Path is built on every call. Because it is not in the visual tree,
			// FindResource resolves the geometry through application resources.
			Path ikonica = new Path();
			ikonica.Height = 16; ikonica.Width = 16; ikonica.Stretch = Stretch.Fill;
			// Branch order sets the priority: logged out, then admin, then IsPramion, then friend,
			// then an ordinary player.
			if (GlobalCache.Instance.LoggedUser == null)
			{
				ikonica.Data = (Geometry)ikonica.FindResource("NormalUser");
				ikonica.Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0F52BA");
				labelUserTyp.ToolTip = Resource.GetString("UserTypIgrac");
			}
			else if (GlobalCache.Instance.LoggedUser.IsAdmin)
			{
				ikonica.Data = (Geometry)ikonica.FindResource("AdminUser");
				ikonica.Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0F52BA");
				labelUserTyp.ToolTip = Resource.GetString("UserTypAdmin");
			}
			else if (GlobalCache.Instance.LoggedUser.IsPramion)
			{
				ikonica.Data = (Geometry)ikonica.FindResource("PramionUser");
				ikonica.Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#F9A602");
				// Expects PremionTo to have a value whenever IsPramion is set.
				labelUserTyp.ToolTip = Resource.GetString("UserTypPremiumDo")+" "+AppRes.Datum.SaVremenom(GlobalCache.Instance.LoggedUser.PremionTo.Value);
			}
			else if (GlobalCache.Instance.LoggedUser.IsFriend)
			{
				ikonica.Data = (Geometry)ikonica.FindResource("FreundUser");
				ikonica.Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0F52BA");
				labelUserTyp.ToolTip = Resource.GetString("UserTypPrijatelj");
			}
			else
			{
				ikonica.Data = (Geometry)ikonica.FindResource("NormalUser");
				ikonica.Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0F52BA");
				labelUserTyp.ToolTip = Resource.GetString("UserTypIgrac");
			}
			// Replaces any icon set by an earlier call.
			labelUserTyp.Content = ikonica;
		}
	}
}
