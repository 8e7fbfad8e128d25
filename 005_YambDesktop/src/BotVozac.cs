using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Businnes;
using Businnes.Bot;
using Common;

namespace YambDesktop
{
    /// <summary>
    /// Host of bot mode (--bot --nick ...): runs BotJezgro in this program, prints its protocol
    /// lines (GAME|, SUMMARY|, ERROR|) to the console and the log file, opens the game table for
    /// it and ends the program with its exit code (0 ok, 3 failure).
    /// </summary>
    public sealed class BotVozac : IBotOkruzenje
    {
        private readonly BotJezgro jezgro;

        /// <summary>Dialogs are not shown in bot mode.</summary>
        public static bool BotRezim => BotJezgro.BotRezim;

        public BotVozac(BotArgumenti argumenti)
        {
            BotJezgro.UkljuciBotRezim();
            // The program lives until BotJezgro calls Ugasi, even with no window open.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            jezgro = new BotJezgro(argumenti, this);
        }

        /// <summary>
        /// Returns at once: the bot starts when the dispatcher is idle, after the main window has
        /// loaded and subscribed to the game events.
        /// </summary>
        public void Vrti()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                new Action(() => Dnevnik.Prati(jezgro.Vrti(), "BotVozac.Vrti")));
        }

        public void Ispisi(string linija)
        {
            Console.WriteLine(linija);
            Console.Out.Flush();
            DnevnikFajl.Upisi(linija);
        }

        public void Ugasi(int kod)
        {
            // The generated Main ignores Run's result, so the exit code is set here as well.
            Environment.ExitCode = kod;
            Application.Current.Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown(kod)));
        }

        /// <summary>
        /// Makes the game the own game and shows its table; waits up to 30 s for the game to
        /// reach the cache.
        /// </summary>
        public async Task<IBotSto> OtvoriSto(int gameId)
        {
            for (int pokusaj = 0; ; pokusaj++)
            {
                panelGame sto = await Application.Current.Dispatcher.InvokeAsync(() => PrikaziSto(gameId));
                if (sto != null) return new BotSto(sto);
                if (pokusaj >= 60) throw new InvalidOperationException($"Partija {gameId} nije u kešu.");
                await Task.Delay(500);
            }
        }

        private static panelGame PrikaziSto(int gameId)
        {
            if (Application.Current.MainWindow is not MainWindow mw) return null;
            Game g = GlobalCache.Instance.MyGame?.GameId == gameId
                ? GlobalCache.Instance.MyGame
                : GlobalCache.Instance.SnimakPartija().FirstOrDefault(p => p.GameId == gameId);
            if (g == null) return null;
            if (GlobalCache.Instance.MyGame != g) mw.pnlMaster.SetMyGame(g);
            mw.SetPanel("pnlGame");
            mw.pnlGame.SetForNextMove();
            return mw.BotSto;
        }

        /// <summary>The game table as BotJezgro sees it, over panelGame's Bot* members.</summary>
        private sealed class BotSto : IBotSto
        {
            private readonly panelGame p;

            public BotSto(panelGame p) { this.p = p; }

            public Kockice Kockice => p.BotKockice;
            public Tiket Tiket() => p.BotTiket();
            public bool MozeBacati => p.BotMozeBacati;
            public bool CekaNajavu => p.BotCekaNajavu;
            public void Baci() => p.BotBaci();
            public bool KlikNaPolje(Column kolona, RowTyps red) => p.BotKlikNaPolje(kolona, red);
            public Task<T> NaUiNiti<T>(Func<T> posao) => p.Dispatcher.InvokeAsync(posao).Task;
        }
    }
}
