/*
 * Startup sequence for the desktop client. It runs the Velopack hook, allows only one running
 * instance through a named mutex, and applies any pending update. It then wires the shared
 * localization and UI-thread delegates before the base startup runs. The command-line arguments
 * then choose between normal desktop mode and a bot mode that drives the process itself. The
 * update check blocks synchronously, and any failure in it is logged rather than stopping startup.
 */
using AppRes;
using Businnes;
using Businnes.Bot;
using Common;
using Velopack;
using System;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace YambDesktop
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field so the owning mutex handle stays referenced for the whole time
        /// the app runs.
        /// </summary>
        private static Mutex? singleInstanceMutex;
        protected override void OnStartup(StartupEventArgs e)
        {
            // Called before anything else so Velopack can handle its install and update hook
            // invocations early in startup.
            VelopackApp.Build().Run();
            // The Local\ prefix scopes the mutex to the current user session; a second launch in
            // the same session gets creatingNew false.
            singleInstanceMutex = new Mutex(true, @"Local\YambDesktop_SingleInstance", out bool creatingNew);
            if (!creatingNew)
            {
                // Aplikacija već radi
                System.Windows.MessageBox.Show(Resource.GetString("AppVecPokrenuta"), "Yamb Arena",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                // Returning right after Shutdown keeps the duplicate instance from wiring
                // delegates or running the base startup.
                Shutdown();
                return;
            }

            // Provjeri za update prije pokretanja UI-ja
            ProvjeriIPrimijeniUpdate();
            // These static delegates let other layers localize text and reach the UI thread, so
            // they must be set before base.OnStartup and the bot driver run.
            Lokalizacija.GetString = Resource.GetString;
            Lokalizacija.GetGeometry = Resource.GetGeometryByName;
            // Invoke blocks the caller until the dispatcher has run the action, while Post queues
            // it at Normal priority and returns at once.
            UiSync.Invoke = (Action akcija) =>
            {
                Application.Current.Dispatcher.Invoke(akcija);
            };
            UiSync.Post = (Action akcija) =>
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, akcija);
            };
            base.OnStartup(e);
           

            BotArgumenti botArgs = BotArgumenti.Procitaj(e.Args);
            // A null result from Procitaj means desktop mode, and the log is then tagged "desktop"
            // instead of the bot nick.
            DnevnikFajl.Ukljuci(botArgs != null ? botArgs.Nick : "desktop");
            UiNadzor.Ukljuci(10);
            if (botArgs != null)
            {
                // Bot režim: konstruktor radi sve, Vrti() drži proces otvorenim
                Resource.culture = new CultureInfo("sr-Latn-RS");
                new BotVozac(botArgs).Vrti();
            }
        }
        /// <summary>
        /// Waits on the async Velopack calls with GetAwaiter().GetResult(), so startup pauses until
        /// the check and download finish. It returns early when the app is not installed or no
        /// update is found.
        /// </summary>
        private static void ProvjeriIPrimijeniUpdate()
        {
            try
            {
                var endpoint = "https://updates.example/download/";
                var manager = new UpdateManager(endpoint);

                // Ako je debug (nije instaliran kroz setup), preskoči
                if (!manager.IsInstalled) return;

                // Provjera postoji li update (sinhrono čekanje)
                var updateInfo = manager.CheckForUpdatesAsync().GetAwaiter().GetResult();

                // Ako nema noviteta, vrati se
                if (updateInfo == null) return;

                // Preuzmi i apliciraj
                manager.DownloadUpdatesAsync(updateInfo).GetAwaiter().GetResult();
                // Restarts the application into the new version, so the rest of OnStartup does not
                // continue once an update is applied.
                manager.ApplyUpdatesAndRestart(updateInfo);
            }
            catch (System.Exception greska)
            {
                // Any exception, such as a network failure, is only logged, and startup continues
                // on the current version.
                Dnevnik.Greska(greska);
            }
        }
        public void Application_Exit(object sender, ExitEventArgs e)
        {
        }
    }
}
