/*
 * Keeps at most one help window open and shows server help pages in an embedded WebView2. The page
 * language comes from the current UI culture. Until WebView2 has initialized, the requested
 * address is stored in pendingUrl and applied on Loaded. If initialization or window creation
 * fails, the error is logged and the address is opened in the system browser instead.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace YambDesktop
{
    // Uputstvo u aplikaciji. Prikazuje server /help u ugrađenom WebView2 pregledniku;
    // ako WebView2 ne radi, stranica se otvara u sistemskom pregledniku.
    public partial class HelpWindow : Window
    {
        static HelpWindow instance;
        bool webReady;
        string pendingUrl;

        /// <summary>
        /// This builds an address of the form &lt;server&gt;/help/&lt;lang&gt;/ followed by #anchor
        /// when an anchor is given. Any trailing slash on the server address is removed first, so
        /// the result never contains a double slash.
        /// </summary>
        static string HelpLang => Common.Jezici.Kod(AppRes.Resource.culture?.Name);

        public static string HelpUrl(string anchor) =>
            Businnes.GlobalCache.ServerUrl.TrimEnd('/') + "/help/" + HelpLang + "/" +
            (string.IsNullOrEmpty(anchor) ? "" : "#" + anchor);

        public static void ShowSection(string anchor)
        {
            string url = HelpUrl(anchor);
            try
            {
                if (instance == null)
                {
                    instance = new HelpWindow();
                    instance.Owner = Application.Current.MainWindow;
                    // Clearing the static reference on close makes the next ShowSection call
                    // create a fresh window.
                    instance.Closed += (s, e) => instance = null;
                    // The address is stored rather than navigated to because the WebView2 core
                    // does not exist yet. HelpWindow_Loaded applies it once initialization has
                    // finished.
                    instance.pendingUrl = url;
                    instance.Show();
                }
                else
                {
                    instance.NavigateTo(url, anchor);
                    if (instance.WindowState == WindowState.Minimized)
                        instance.WindowState = WindowState.Normal;
                    instance.Activate();
                }
            }
            catch (Exception ex)
            {
                Businnes.Dnevnik.Greska(ex);    // tiho odustati — otvori se u sistemskom pregledniku
                OtvoriUBrowseru(url);
            }
        }

        public HelpWindow()
        {
            InitializeComponent();
            Title = AppRes.Resource.GetString("HelpNaslov") ?? "Uputstvo";
            Loaded += HelpWindow_Loaded;
        }

        private async void HelpWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await web.EnsureCoreWebView2Async();
                webReady = true;
                if (pendingUrl != null)
                {
                    web.Source = new Uri(pendingUrl);
                    pendingUrl = null;
                }
            }
            catch (Exception ex)
            {
                Businnes.Dnevnik.Greska(ex);
                // When no address is pending, the help root for the current language is used.
                string url = pendingUrl ?? HelpUrl(null);
                Close();
                OtvoriUBrowseru(url);   // bez WebView2 → sistemski preglednik
            }
        }

        // Ista adresa samo drugi #anchor: nav u WebView2 to nikad ne odskroluje — ručno.
        private void NavigateTo(string url, string anchor)
        {
            // A request that arrives before WebView2 is ready replaces any earlier pending
            // address, so only the latest one is loaded.
            if (!webReady) { pendingUrl = url; return; }
            if (web.Source != null
                && web.Source.GetLeftPart(UriPartial.Path) == new Uri(url).GetLeftPart(UriPartial.Path)
                && !string.IsNullOrEmpty(anchor))
            {
                // The hash is cleared first so that assigning the same anchor again still changes
                // it and scrolls. Serializing the anchor yields a quoted, escaped JavaScript
                // string literal. The script call is not awaited.
                web.ExecuteScriptAsync(
                    "location.hash='';location.hash=" + System.Text.Json.JsonSerializer.Serialize(anchor) + ";");
            }
            else
                web.Source = new Uri(url);
        }

        private static void OtvoriUBrowseru(string url)
        {
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (Exception ex) { Businnes.Dnevnik.Greska(ex); }
        }
    }
}
