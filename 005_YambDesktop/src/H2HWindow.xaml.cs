/*
 * Loads the head-to-head record against one opponent once the window is shown. It fills a summary
 * line and a list of past matches, each converted into a display row. Choosing a match closes this
 * window and asks the main window to start a replay of that game. Every localized string has a
 * built-in fallback for when the resource lookup returns null.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace YambDesktop
{
    // Međusobni dueli (H2H) s jednim protivnikom.
    public partial class H2HWindow : Window
    {
        private readonly int opponentId;
        private readonly string opponentNick;
        private readonly MainWindow mainWindow;

        public H2HWindow(int opponentId, string opponentNick)
        {
            InitializeComponent();
            this.opponentId = opponentId;
            this.opponentNick = opponentNick;
            // This is null when the application's main window is not a MainWindow, and in that
            // case Replay_Click does nothing.
            mainWindow = Application.Current.MainWindow as MainWindow;

            txtNaslov.Text = string.Format(AppRes.Resource.GetString("H2HNaslov")
                ?? "Međusobni dueli - {0}", opponentNick);
            // Loading runs asynchronously after the window appears, so the summary and list are
            // empty until GetH2H completes.
            Loaded += async (s, e) => await Ucitaj();
        }

        private async System.Threading.Tasks.Task Ucitaj()
        {
            var h = await Businnes.Facade.Facade.Instance.GetH2H(opponentId);
            // With no result or zero games played, only the "first match" message is shown and the
            // list is left without items.
            if (h == null || h.Odigrano == 0)
            {
                txtSazetak.Text = AppRes.Resource.GetString("H2HPrviMec")
                    ?? "Još niste igrali jedan protiv drugog.";
                return;
            }
            string nereseno = h.Nerjeseno > 0
                ? string.Format(AppRes.Resource.GetString("H2HNerjesenoFmt") ?? " (nerešeno {0})", h.Nerjeseno) : "";
            string zadnji = h.ZadnjiDuel.HasValue
                ? " · " + string.Format(AppRes.Resource.GetString("H2HZadnjiFmt")
                    ?? "zadnji duel {0}", AppRes.Datum.Kratki(h.ZadnjiDuel.Value.ToLocalTime())) : "";
            // For example, 5 played with 3 wins, 1 loss and 1 draw gives "Odigrano: 5 · Ti 3 : 1
            // On (nerešeno 1)", plus the last-duel part when a date is present.
            txtSazetak.Text = string.Format(AppRes.Resource.GetString("H2HSazetakFmt")
                ?? "Odigrano: {0} · Ti {1} : {2} On{3}{4}",
                h.Odigrano, h.MojePobjede, h.NjegovePobjede, nereseno, zadnji);

            lvMecevi.ItemsSource = h.Mecevi.Select(m => new Red(m)).ToList();
        }

        // Red u listi meceva — pretvoren za prikaz.
        private class Red
        {
            public Red(Common.H2HMec m)
            {
                GameId = m.GameId;
                // DateTime.MinValue marks a missing date and is shown as an empty string.
                DatumStr = m.Datum == DateTime.MinValue
                    ? "" : AppRes.Datum.Kratki(m.Datum.ToLocalTime());
                TipStr = TipIme(m.Typ);
                RezultatStr = $"{m.MojRezultat} : {m.NjegovRezultat}";
                // Only the sign of Ishod matters: positive means a win, negative a loss, and zero
                // a draw.
                IshodStr = m.Ishod > 0
                    ? (AppRes.Resource.GetString("H2HPobjeda") ?? "Pobjeda")
                    : m.Ishod < 0 ? (AppRes.Resource.GetString("H2HPoraz") ?? "Poraz")
                                  : (AppRes.Resource.GetString("H2HNerjeseno") ?? "Nerešeno");
            }
            public int GameId { get; }
            public string DatumStr { get; }
            public string TipStr { get; }
            public string RezultatStr { get; }
            public string IshodStr { get; }

            private static string TipIme(int typ)
            {
                // An integer with no matching enum member produces its digits from ToString. The
                // lookup key then has no resource, so that number is shown.
                var gt = (Common.GameTypes)typ;
                return AppRes.Resource.GetString("Vrsta" + gt.ToString()) ?? gt.ToString();
            }
        }

        private void Replay_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold a boxed int game id greater than zero, or nothing
            // happens.
            if ((sender as Button)?.Tag is not int gameId || gameId <= 0
                || mainWindow == null) return;
            Close();
            mainWindow.pnlMaster.PokreniReplayJavno(gameId);
        }
    }
}
