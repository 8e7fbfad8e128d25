/*
 * Builds a player's profile screen in code from one server response and lets the profile's owner
 * edit a short description in place. When the control becomes visible with a positive PlayerId,
 * Ucitaj clears the page and fetches a PlayerStatsResponse through Facade. It fills the fixed
 * header elements (nick, avatar, flag, club line, top medals, sub-line, description) and then
 * appends titled blocks to spProfil in a fixed order, each through DodajBlok. A static cache of
 * frozen brushes and a static cache of badge images are shared by every instance, so repeated
 * colours and medals drawn twice are created once. Record rows keep a game id in the play button's
 * Tag and medal buttons keep their BadgeTile there; the click handlers read these back to start a
 * replay or open a small info window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Businnes.Facade;
using Businnes;
using Common;
using ColumnDefinition = System.Windows.Controls.ColumnDefinition;

namespace YambDesktop
{
    /// <summary>
    /// Profil igrača — statistika sa servera, na jednom ekranu.
    /// </summary>
    public partial class panelPlayerStats : UserControl
    {
        /// <summary>
        /// Set in the constructor from Application.Current.MainWindow. The as-cast leaves it null
        /// when the main window is not a MainWindow. It is used to start replays and to navigate
        /// back.
        /// </summary>
        public MainWindow mainWindow;

        /// <summary>Id igrača čiji se profil traži. Postavlja se prije prikaza panela.</summary>
        public int PlayerId { get; set; }

        public panelPlayerStats()
        {
            InitializeComponent();
            mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
        }

        // =============== paleta ekrana ===============
        private static readonly Brush Pozadina = Cetkica("#F5F2EA");
        /// <summary>
        /// Every palette brush goes through Cetkica, so a hex string used again later in the file
        /// (for example in Plocica) returns the same frozen instance.
        /// </summary>
        private static readonly Brush Povrsina = Cetkica("#E8E3D7");
        private static readonly Brush Povrsina2 = Cetkica("#DED6C6");       // „manji dio" trake i linija
        private static readonly Brush BojaTeksta = Cetkica("#2B2723");
        private static readonly Brush BojaSlaba = Cetkica("#574F43");
        private static readonly Brush Akcenat = Cetkica("#2F6B4F");
        private static readonly Brush AkcenatTamni = Cetkica("#24553F");
        private static readonly Brush Ivica = Cetkica("#D9D1C2");
        private static readonly Brush Greska = Cetkica("#B3261E");
        private static readonly Brush Uspjeh = Cetkica("#1E7A3C");
        private static readonly Brush Zlato = Cetkica("#8A6A12");

        /// <summary>
        /// Četkica se pravi jednom i čuva (zamrznuta) — profil crta mnogo redova, pa se ista
        /// boja ne pravi iznova za svaki element.
        /// </summary>
        private static Dictionary<string, Brush> cetkice;

        /// <summary>
        /// Returns the cached frozen brush for a hex colour and creates it on first request. The
        /// dictionary is created lazily here because the palette fields above are initialized
        /// first, in textual order, and they call this method before the cetkice declaration is
        /// reached. An initializer on cetkice would run after them and replace the already filled
        /// dictionary. An invalid hex string makes ColorConverter throw, and nothing here catches
        /// it.
        /// </summary>
        private static Brush Cetkica(string hex)
        {
            if (cetkice == null) cetkice = new Dictionary<string, Brush>();
            if (!cetkice.TryGetValue(hex, out Brush c))
            {
                c = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
                // Freezing makes the brush immutable, so one instance can be shared by every
                // element and every instance of this control.
                c.Freeze();
                cetkice[hex] = c;
            }
            return c;
        }

        // =============== medalje ===============

        /// <summary>
        /// Učitava sliku bedža sa servera ({ServerUrl}/badges/{imageRef}.png) i čuva je u kešu.
        /// </summary>
        private static readonly Dictionary<string, ImageSource> badgeKes = new Dictionary<string, ImageSource>();

        /// <summary>
        /// Returns null for an empty reference, and Image controls given null show nothing. A
        /// successful result is cached by reference and shared across instances. When building the
        /// Uri or the bitmap throws, the error is logged, null is returned and nothing is cached,
        /// so a later call tries again.
        /// </summary>
        private static ImageSource BadgeSlika(string imageRef)
        {
            if (string.IsNullOrEmpty(imageRef)) return null;
            if (badgeKes.TryGetValue(imageRef, out ImageSource kes)) return kes;
            try
            {
                var bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                // OnLoad keeps the decoded image in memory once it has loaded, instead of reading
                // from the source on demand.
                bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                // The Uri is built as absolute, so GlobalCache.ServerUrl must be a full address.
                // For example, imageRef x resolves to ServerUrl + /badges/x.png.
                bmp.UriSource = new System.Uri(GlobalCache.ServerUrl + "/badges/" + imageRef + ".png", System.UriKind.Absolute);
                bmp.EndInit();
                badgeKes[imageRef] = bmp;
                return bmp;
            }
            catch (System.Exception ex)
            {
                Dnevnik.Greska(ex, "BadgeSlika", @"D:\Projekti\Jamb online\YambDesktop\panelPlayerStats.xaml.cs");
                return null;
            }
        }

        /// <summary>Bedževi sa servera pretvoreni u pločice, poredane po značaju.</summary>
        private IList<BadgeTile> MapBedzevi(List<PlayerBadgeDto> bedzevi)
        {
            // A null list yields an empty result, which every caller treats as no medals.
            var sve = new List<BadgeTile>();
            if (bedzevi == null) return sve;
            foreach (var b in bedzevi)
            {
                // Each tile keeps the display values derived by BedzPrikaz together with the raw
                // numbers (Grupa, ImageRef, Kolicina, JosDoSljedeceg, NagradaSljedeci).
                // PrikaziBadgeInfo needs these raw numbers later, because the tile itself travels
                // in the medal button's Tag.
                sve.Add(new BadgeTile
                {
                    Slika = BadgeSlika(b.ImageRef),
                    Broj = BedzPrikaz.BrojTekst(b),
                    ChipBoja = Cetkica(BedzPrikaz.ChipBoja(b)),
                    BrojBoja = Cetkica(BedzPrikaz.BrojBoja(b.Grupa)),
                    Naziv = BedzPrikaz.Naziv(b),
                    Znacaj = BedzPrikaz.Znacaj(b),
                    Grupa = b.Grupa,
                    ImageRef = b.ImageRef,
                    Kolicina = b.Broj,
                    JosDoSljedeceg = b.JosDoSljedeceg,
                    NagradaSljedeci = b.NagradaSljedeciNivo
                });
            }
            // Sorted ascending by Znacaj. OrderBy is stable, so badges with equal Znacaj keep the
            // server order. PrikaziVrhMedalja takes the first three of this order.
            return sve.OrderBy(t => t.Znacaj).ToList();
        }

        // =============== učitavanje ===============

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on every change of IsVisible, but only a change to true with a PlayerId above zero
        /// starts a load, so PlayerId must be set before the panel is shown. Because the handler is
        /// async void, it returns at the first await and the rest of Ucitaj continues later on the
        /// UI thread.
        /// </summary>
        private async void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Svako otvaranje ide sa servera — statistika se promijeni partijom, ne smije ostati stara.
            if ((bool)e.NewValue && PlayerId > 0)
            {
                await Ucitaj();
            }
        }

        /// <summary>
        /// Clears the block area and shows a placeholder nick first, so a previous player's profile
        /// does not stay visible while the request runs. On an exception or a null response, only
        /// txtNick carries the message and the method stops. Otherwise the header is filled and, if
        /// there are games, the blocks are appended.
        /// </summary>
        private async System.Threading.Tasks.Task Ucitaj()
        {
            spProfil.Children.Clear();
            txtNick.Text = "...";

            PlayerStatsResponse stats;
            try
            {
                // The await resumes on the UI thread, which the control updates below require.
                stats = await Facade.Instance.GetPlayerStats(PlayerId);
            }
            catch (System.Exception ex)
            {
                // Greška se bilježi, a korisnik dobija poruku umjesto profila.
                Dnevnik.Greska(ex, "Ucitaj", @"D:\Projekti\Jamb online\YambDesktop\panelPlayerStats.xaml.cs");
                // The fallback text is used only when the resource lookup returns null.
                txtNick.Text = AppRes.Resource.GetString("MsgServerNeRadi") ?? "Statistika nije dostupna";
                return;
            }
            if (stats == null)
            {
                txtNick.Text = AppRes.Resource.GetString("ProfilNemaIgraca") ?? "Igrač nije pronađen";
                return;
            }

            txtNick.Text = stats.NickName;
            avStats.AvatarKind = stats.AvatarKind;
            // A missing avatar reference falls back to a fixed default reference.
            avStats.AvatarRef = stats.AvatarRef ?? "1";
            avStats.AvatarFrame = stats.AvatarFrame;
            // The flag converter is called directly rather than through a binding, with the
            // current culture.
            imgStatsFlag.Source = (BitmapImage)(new YambDesktop.Converters.CountryToFlag().Convert(stats.Country, typeof(BitmapImage), null, System.Globalization.CultureInfo.CurrentCulture));

            // The header parts are filled before the game-count check, so a player with no games
            // still gets clubs, top medals, sub-line and description.
            PrikaziKlubove(stats.Klubovi);
            PrikaziVrhMedalja(stats);
            PrikaziPodred(stats);
            PrikaziOpis(stats);

            // With zero games the blocks below would only show empty bars and tables, so a single
            // line of text replaces all of them.
            if (stats.Partije == 0)
            {
                spProfil.Children.Add(new TextBlock
                {
                    Text = AppRes.Resource.GetString("ProfilBezPartija") ?? "Bez odigranih partija.",
                    Foreground = BojaSlaba,
                    Margin = new Thickness(0, 8, 0, 0)
                });
                return;
            }

            // Each Dodaj method appends to spProfil, so this call order is the on-screen order of
            // the blocks. Several of them return early and add nothing when their data is missing.
            DodajPlocice(stats);
            DodajTraku(stats);
            DodajIstaknutu(stats);
            DodajRekorde(stats);
            DodajCipove(stats);
            DodajMjere(stats);
            DodajMedalje(stats);
            DodajKlubove(stats);
            DodajTabelu(stats);
        }

        /// <summary>
        /// Rebuilds spOpis from scratch out of stats.Opis. It is also called after saving or
        /// cancelling an edit, which is how the editor gets replaced by the plain view. jeMoj
        /// compares the logged user's PlayerId with this panel's PlayerId and is false when nobody
        /// is logged in.
        /// </summary>
        private void PrikaziOpis(PlayerStatsResponse stats)
        {
            spOpis.Children.Clear();

            // Opis ide odmah ispod ličnih podataka — to je riječ koju igrač poruči svijetu.
            bool jeMoj = GlobalCache.Instance.LoggedUser != null &&
                         GlobalCache.Instance.LoggedUser.PlayerId == PlayerId;

            if (!string.IsNullOrWhiteSpace(stats.Opis))
            {
                spOpis.Children.Add(new TextBlock
                {
                    Text = stats.Opis,
                    FontSize = 12,
                    Foreground = BojaSlaba,
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 520,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0, 2, 0, 0)
                });
            }

            // The link buttons are gathered in one horizontal row. The row is added only if at
            // least one button was created, so a visitor on a profile without a Slug gets no empty
            // row.
            var vezani = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };

            if (jeMoj)
            {
                // The label switches between add and edit depending on whether a description
                // exists. The lambda captures stats, so the editor starts from the current text.
                vezani.Children.Add(VezaDugme(
                    string.IsNullOrWhiteSpace(stats.Opis)
                        ? AppRes.Resource.GetString("ProfilDodajOpis") ?? "Dodaj opis"
                        : AppRes.Resource.GetString("ProfilUrediOpis") ?? "Uredi opis",
                    (s, ev) => UrediOpis(stats)));
            }

            // Link se može kopirati uvijek; vlastitu stranicu i uređivanje opisa vidi samo vlasnik profila.
            if (!string.IsNullOrEmpty(stats.Slug))
            {
                if (jeMoj)
                {
                    // The own-page button appears only for the owner and only when a Slug exists.
                    // It opens the address without the share query.
                    vezani.Children.Add(VezaDugme(
                        AppRes.Resource.GetString("ProfilMojaStranica") ?? "Moja stranica",
                        (s, ev) => OtvoriUBrowseru(JavnaAdresa(stats))));
                }

                // Copying is offered to every viewer whenever a Slug exists.
                vezani.Children.Add(VezaDugme(
                    AppRes.Resource.GetString("ProfilKopirajLink") ?? "Kopiraj link",
                    (s, ev) => KopirajLink(stats)));
            }

            if (vezani.Children.Count > 0)
            {
                spOpis.Children.Add(vezani);
            }
        }

        /// <summary>Tekst-dugme istog tona kao ostali „vezani" gumbovi na ovom ekranu (← Nazad).</summary>
        private Button VezaDugme(string tekst, RoutedEventHandler klik)
        {
            // The template is taken by key from this control's own Resources dictionary. The click
            // handler is attached here, so callers only pass a lambda. A right margin of 14 spaces
            // the buttons in a row.
            var b = new Button
            {
                Content = new TextBlock { Text = tekst, FontSize = 12, Foreground = Akcenat },
                Template = (ControlTemplate)this.Resources["PraznoDugme"],
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 0, 14, 0)
            };
            b.Click += klik;
            return b;
        }

        /// <summary>Javna stranica igrača na sajtu, po slug-u ili nadimku.</summary>
        private static string JavnaAdresa(PlayerStatsResponse stats, bool zaDijeljenje = false)
        {
            // The Slug takes priority and the nick is the fallback. EscapeDataString
            // percent-encodes the value, so a nick with spaces or slashes stays a single path
            // segment.
            string osoba = string.IsNullOrEmpty(stats.Slug) ? stats.NickName : stats.Slug;
            string adresa = GlobalCache.Instance.NaslovnaUrl + "/player/" + System.Uri.EscapeDataString(osoba);

            // „izvor=" se dodaje samo kad se link dijeli (kopiraj link).
            return zaDijeljenje ? adresa + "?izvor=share" : adresa;
        }

        private static void OtvoriUBrowseru(string adresa)
        {
            try
            {
                // UseShellExecute lets the operating system open the address with its default
                // handler; without it, Process.Start would try to run the address as a program.
                // Failures are only logged.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(adresa) { UseShellExecute = true });
            }
            catch (System.Exception ex)
            {
                Dnevnik.Greska(ex, "OtvoriUBrowseru", @"D:\Projekti\Jamb online\YambDesktop\panelPlayerStats.xaml.cs");
            }
        }

        private void KopirajLink(PlayerStatsResponse stats)
        {
            try
            {
                // The copied address carries the izvor=share query. The confirmation box is owned
                // by this control's window. Any exception, including one from the clipboard, is
                // logged and no confirmation appears.
                System.Windows.Clipboard.SetText(JavnaAdresa(stats, zaDijeljenje: true));
                MessageBox.Show(Window.GetWindow(this),
                    AppRes.Resource.GetString("ProfilLinkKopiran") ?? "Link je kopiran.",
                    "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (System.Exception ex)
            {
                Dnevnik.Greska(ex, "KopirajLink", "D:\\Projekti\\Jamb online\\YambDesktop\\panelPlayerStats.xaml.cs");
            }
        }

        /// <summary>Uređivanje opisa na mjestu: ostatak profila ostaje isti.</summary>
        private void UrediOpis(PlayerStatsResponse stats)
        {
            // Clearing spOpis removes the description text and the link buttons. They come back
            // only through PrikaziOpis, on save or on cancel.
            spOpis.Children.Clear();

            // MaxLength 140 stops typing at the limit named in the predugacko message.
            // AcceptsReturn false keeps Enter from adding line breaks, while the text still wraps
            // visually.
            var polje = new TextBox
            {
                Text = stats.Opis ?? string.Empty,
                MaxLength = 140,
                Width = 520,
                Height = 46,
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = false,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            // Stays collapsed until the server returns a rejection reason.
            var greska = new TextBlock
            {
                FontSize = 12,
                Foreground = Greska,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 2, 0, 0),
                Visibility = Visibility.Collapsed
            };

            var dugmad = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };

            var snimi = new Button
            {
                Content = AppRes.Resource.GetString("Snimi") ?? "Snimi",
                Padding = new Thickness(12, 2, 12, 2),
                Margin = new Thickness(0, 0, 8, 0)
            };
            var odustani = new Button
            {
                Content = AppRes.Resource.GetString("Odustani") ?? "Odustani",
                Padding = new Thickness(12, 2, 12, 2)
            };

            snimi.Click += async (s, ev) =>
            {
                // The button stays disabled for the duration of the request, so a second click
                // cannot send the same text again.
                snimi.IsEnabled = false;

                // Server vraća RAZLOG, ne true/false — „ne može" je bilo koje od ovoga, a korisnik mora znati šta.
                string razlog = await Facade.Instance.PostaviOpis(polje.Text ?? string.Empty);
                snimi.IsEnabled = true;

                // An empty string means the save succeeded. Two known reasons have their own
                // messages, and any other non-empty value is shown as the server not responding.
                if (razlog.Length > 0)
                {
                    greska.Text = razlog == "predugacko"
                        ? AppRes.Resource.GetString("ProfilOpisPredugacko") ?? "Opis može imati najviše 140 znakova."
                        : razlog == "nedozvoljeno"
                            ? AppRes.Resource.GetString("ProfilOpisNedozvoljeno") ?? "Opis sadrži nedozvoljene riječi."
                            : AppRes.Resource.GetString("MsgServerNeRadi") ?? "Server trenutno ne odgovara.";
                    greska.Visibility = Visibility.Visible;
                    return;
                }

                // The local copy is trimmed and updated, so the redraw and any later edit start
                // from the saved text without fetching the profile again.
                stats.Opis = (polje.Text ?? string.Empty).Trim();
                PrikaziOpis(stats);
            };

            // Cancel redraws from the unchanged stats.Opis and discards the typed text.
            odustani.Click += (s, ev) => PrikaziOpis(stats);

            dugmad.Children.Add(snimi);
            dugmad.Children.Add(odustani);

            spOpis.Children.Add(polje);
            spOpis.Children.Add(greska);
            spOpis.Children.Add(dugmad);

            // Focusing the box and putting the caret at the end lets the user keep typing after
            // the existing text.
            polje.Focus();
            polje.CaretIndex = polje.Text.Length;
        }

        private void PrikaziVrhMedalja(PlayerStatsResponse stats)
        {
            spVrhMedalje.Children.Clear();
            // With no badges the header strip is left empty.
            if (stats.Bedzevi == null || stats.Bedzevi.Count == 0) return;

            // Tri najznačajnije medalje.
            foreach (var t in MapBedzevi(stats.Bedzevi).Take(3))
            {
                // Each slot is a 46×46 grid holding a 42 px image with the Naziv tooltip, plus an
                // optional count chip in its lower right corner.
                var slot = new Grid { Width = 46, Height = 46, Margin = new Thickness(0, 0, 6, 0) };
                slot.Children.Add(new Image
                {
                    Source = t.Slika,
                    Width = 42,
                    Height = 42,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    ToolTip = t.Naziv
                });

                // The chip is drawn only when BedzPrikaz produced a count text.
                if (!string.IsNullOrEmpty(t.Broj))
                {
                    slot.Children.Add(new Border
                    {
                        Background = t.ChipBoja,
                        CornerRadius = new CornerRadius(7),
                        Padding = new Thickness(3, 0, 3, 1),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        Child = new TextBlock
                        {
                            Text = t.Broj,
                            Foreground = t.BrojBoja,
                            FontSize = 9,
                            FontWeight = FontWeights.Bold
                        }
                    });
                }

                spVrhMedalje.Children.Add(slot);
            }
        }

        /// <summary>
        /// Collects text-and-brush pairs for the parts that have data, then writes them in order
        /// with a light dot separator between neighbours and never before the first. For example,
        /// with only a join date and premium present, the line becomes the join text, a dot, then
        /// Premium.
        /// </summary>
        private void PrikaziPodred(PlayerStatsResponse stats)
        {
            spPodred.Children.Clear();

            var stavke = new List<Tuple<string, Brush>>();

            if (stats.ClanOdUtc != null)
            {
                // The UTC moment is converted to local time, then shown as month name and year in
                // the current culture.
                string datum = stats.ClanOdUtc.Value.ToLocalTime().ToString("MMMM yyyy.");
                stavke.Add(Tuple.Create(Tekst("ProfilClanOd", "član od {0}", datum), BojaSlaba));
            }
            if (stats.DanaIgranja > 0)
            {
                stavke.Add(Tuple.Create(Tekst("ProfilDanaIgranja", "{0} dana igranja", stats.DanaIgranja), BojaSlaba));
            }
            if (stats.IsPremium)
            {
                // Premium is drawn in the gold colour, while the other items use the muted colour.
                stavke.Add(Tuple.Create(AppRes.Resource.GetString("ProfilPremium") ?? "Premium", Zlato));
            }
            if (stats.PosljednjaPartijaUtc != null)
            {
                // The last-game label followed by the relative time from PrijeKoliko.
                string kada = (AppRes.Resource.GetString("ProfilPosljednjaPartija") ?? "Posljednja partija")
                              + " " + PrijeKoliko(stats.PosljednjaPartijaUtc.Value);
                stavke.Add(Tuple.Create(kada, BojaSlaba));
            }

            bool prva = true;
            foreach (var st in stavke)
            {
                if (!prva)
                {
                    spPodred.Children.Add(new TextBlock
                    {
                        Text = " · ",
                        Foreground = System.Windows.Media.Brushes.LightGray,
                        VerticalAlignment = VerticalAlignment.Center
                    });
                }
                spPodred.Children.Add(new TextBlock
                {
                    Text = st.Item1,
                    FontSize = 12,
                    Foreground = st.Item2,
                    VerticalAlignment = VerticalAlignment.Center
                });
                prva = false;
            }
        }

        /// <summary>
        /// Measures the time from a UTC moment to now and reports it in the first unit whose
        /// threshold it is under, always truncated. Examples: 20 seconds gives 1 min because of
        /// Math.Max; 150 minutes gives 2 h; 29.9 days gives 29 days; 75 days gives 2 months (75/30
        /// = 2.5, truncated).
        /// </summary>
        private static string PrijeKoliko(System.DateTime utc)
        {
            var protekao = System.DateTime.UtcNow - utc;
            if (protekao.TotalMinutes < 60) return Tekst("ProfilPrijeMinuta", "prije {0} min", System.Math.Max(1, (int)protekao.TotalMinutes));
            if (protekao.TotalHours < 24) return Tekst("ProfilPrijeSati", "prije {0} h", (int)protekao.TotalHours);
            if (protekao.TotalDays < 30) return Tekst("ProfilPrijeDana", "prije {0} dana", (int)protekao.TotalDays);
            return Tekst("ProfilPrijeMjeseci", "prije {0} mj.", System.Math.Max(1, (int)(protekao.TotalDays / 30)));
        }

        /// <summary>
        /// Looks up a resource with a fallback, and a null or empty resource uses the built-in
        /// text. When arguments are given, they are placed with string.Format. A placeholder
        /// without a matching argument, in either the resource or the fallback, makes Format throw.
        /// </summary>
        private static string Tekst(string kljuc, string fallback, params object[] args)
        {
            string t = AppRes.Resource.GetString(kljuc);
            if (string.IsNullOrEmpty(t)) t = fallback;
            if (args != null && args.Length > 0) return string.Format(t, args);
            return t;
        }

        // =============== pomoćnici za blokove ===============

        private void DodajBlok(string naslov, UIElement sadrzaj, string dopuna = null)
        {
            // Every block has the same shape on spProfil: a header row, a one-pixel bottom line,
            // then the content. The header row has the bold title docked left and an optional note
            // (dopuna). The note is the last DockPanel child, so it fills the remaining space and
            // its right alignment pushes it to the right edge.
            var zaglavlje = new DockPanel { Margin = new Thickness(0, 14, 0, 4) };
            var n = new TextBlock
            {
                Text = naslov,
                FontWeight = FontWeights.Bold,
                FontSize = 15,
                Foreground = BojaTeksta
            };
            DockPanel.SetDock(n, Dock.Left);
            zaglavlje.Children.Add(n);

            if (!string.IsNullOrEmpty(dopuna))
            {
                zaglavlje.Children.Add(new TextBlock
                {
                    Text = dopuna,
                    FontSize = 12,
                    Foreground = BojaSlaba,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Bottom
                });
            }

            spProfil.Children.Add(zaglavlje);
            spProfil.Children.Add(new Border
            {
                BorderBrush = Ivica,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Margin = new Thickness(0, 0, 0, 10)
            });
            spProfil.Children.Add(sadrzaj);
        }

        // =============== dijelovi profila ===============

        private void DodajPlocice(PlayerStatsResponse stats)
        {
            // Games played and win rate are always shown. The table position appears only above
            // zero, and the medal count only when there are badges. Only the win-rate tile uses
            // the highlighted variant.
            var red = new WrapPanel();
            red.Children.Add(Plocica(stats.Partije.ToString(), AppRes.Resource.GetString("ProfilOdigranih") ?? "odigranih partija", false));
            red.Children.Add(Plocica(stats.WinRatePercent + " %", AppRes.Resource.GetString("ProfilPobjeda") ?? "pobjeda", true));
            if (stats.MjestoGlavnaTabela > 0)
            {
                red.Children.Add(Plocica(stats.MjestoGlavnaTabela + ".", AppRes.Resource.GetString("ProfilMjestoGlavna") ?? "mjesto na glavnoj tabeli", false));
            }
            if (stats.Bedzevi != null && stats.Bedzevi.Count > 0)
            {
                red.Children.Add(Plocica(stats.Bedzevi.Count.ToString(), AppRes.Resource.GetString("ProfilOsvojenihMedalja") ?? "osvojenih medalja", false));
            }
            spProfil.Children.Add(red);
        }

        /// <summary>
        /// istaknuta switches the whole tile to the accent background, with a white number and a
        /// light label. MinWidth keeps short numbers from producing narrow tiles.
        /// </summary>
        private Border Plocica(string broj, string natpis, bool istaknuta)
        {
            var sadrzaj = new StackPanel();
            sadrzaj.Children.Add(new TextBlock
            {
                Text = broj,
                FontSize = 25,
                FontWeight = FontWeights.Bold,
                Foreground = istaknuta ? System.Windows.Media.Brushes.White : BojaTeksta
            });
            sadrzaj.Children.Add(new TextBlock
            {
                Text = natpis,
                FontSize = 12,
                Margin = new Thickness(0, 2, 0, 0),
                Foreground = istaknuta ? Cetkica("#DBE7DF") : BojaSlaba
            });

            return new Border
            {
                Background = istaknuta ? Akcenat : Povrsina,
                BorderBrush = istaknuta ? AkcenatTamni : Ivica,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Margin = new Thickness(0, 0, 10, 10),
                Padding = new Thickness(14, 12, 14, 12),
                MinWidth = 140,
                Child = sadrzaj
            };
        }

        /// <summary>
        /// Traka pobjeda, poraza i napuštanja, svaki dio srazmjeran svom broju partija.
        /// </summary>
        private void DodajTraku(PlayerStatsResponse stats)
        {
            // p is the abandonment count, with null read as 0. The losses shown are whatever
            // ProfilPravila.PoraziBezNapustanja returns for the loss total and p.
            int p = stats.NapustioBroj ?? 0;
            int poraza = ProfilPravila.PoraziBezNapustanja(stats.Porazi, p);

            // Three star columns are sized by the raw counts, so each segment's width is its share
            // of the sum. Example: 6 wins, 3 losses and 1 abandonment fill 60 %, 30 % and 10 % of
            // the bar. A zero count gives a zero-width column.
            var traka = new Grid { Height = 16 };
            traka.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(stats.Pobjede, GridUnitType.Star) });
            traka.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(poraza, GridUnitType.Star) });
            traka.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(p, GridUnitType.Star) });
            traka.Children.Add(Dio(Uspjeh, 0));
            traka.Children.Add(Dio(Povrsina2, 1));
            traka.Children.Add(Dio(Greska, 2));

            // ClipToBounds keeps the segment fills inside the border's area.
            var ajTraka = new Border
            {
                BorderBrush = Ivica,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Margin = new Thickness(0, 0, 0, 8),
                ClipToBounds = true,
                Child = traka
            };

            var legenda = new WrapPanel();
            legenda.Children.Add(LegendaStavka(Uspjeh, stats.Pobjede, AppRes.Resource.GetString("StatPobjede") ?? "Pobjede"));
            legenda.Children.Add(LegendaStavka(Povrsina2, poraza, AppRes.Resource.GetString("StatPorazi") ?? "Porazi"));
            // The abandonment legend entry appears only when there is at least one. Wins and
            // losses are always listed, even at zero.
            if (p > 0)
            {
                legenda.Children.Add(LegendaStavka(Greska, p, AppRes.Resource.GetString("StatNapustio") ?? "Napuštanja"));
            }

            var sadrzaj = new StackPanel();
            sadrzaj.Children.Add(ajTraka);
            sadrzaj.Children.Add(legenda);

            DodajBlok(AppRes.Resource.GetString("ProfilPobjedeIPorazi") ?? "Pobjede i porazi", sadrzaj, Tekst("ProfilBrojPartija", "{0} partija", stats.Partije));
        }

        /// <summary>
        /// Returns a plain coloured fill placed in the given column of the bar grid.
        /// </summary>
        private static Border Dio(Brush boja, int kolona)
        {
            var d = new Border { Background = boja };
            Grid.SetColumn(d, kolona);
            return d;
        }

        /// <summary>
        /// Each legend entry is a small colour square, the bold count, then the label in the muted
        /// colour.
        /// </summary>
        private static StackPanel LegendaStavka(Brush boja, int broj, string tekst)
        {
            var s = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 16, 0) };
            s.Children.Add(new Border
            {
                Background = boja,
                Width = 10,
                Height = 10,
                CornerRadius = new CornerRadius(2),
                Margin = new Thickness(0, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            s.Children.Add(new TextBlock
            {
                Text = broj.ToString(),
                FontWeight = FontWeights.Bold,
                FontSize = 12.5,
                Foreground = BojaTeksta
            });
            s.Children.Add(new TextBlock
            {
                Text = " " + tekst,
                FontSize = 12.5,
                Foreground = BojaSlaba
            });
            return s;
        }

        private void DodajIstaknutu(PlayerStatsResponse stats)
        {
            // Without a featured game there is no block.
            if (stats.Istaknuta == null) return;

            // The subtitle is the quoted comment followed by the date, or just the date when the
            // comment is blank. Datum returns an empty string for a missing date.
            string podnaslov = string.IsNullOrWhiteSpace(stats.Istaknuta.Komentar)
                ? Datum(stats.Istaknuta.Utc)
                : "„" + stats.Istaknuta.Komentar + "“ · " + Datum(stats.Istaknuta.Utc);

            var sadrzaj = new StackPanel();
            // The final true marks this as the proud row, which gets a gold number and a gold
            // border.
            sadrzaj.Children.Add(RekordRed(stats.Istaknuta.Rezultat, stats.Istaknuta.Kombinacija, stats.Istaknuta.BrojKockica, stats.Istaknuta.JeParovi, podnaslov, stats.Istaknuta.GameId, true));

            DodajBlok(AppRes.Resource.GetString("ProfilPonosan") ?? "Partija na koju sam ponosan", sadrzaj);
        }

        private void DodajRekorde(PlayerStatsResponse stats)
        {
            // The featured game's id is passed, or 0 when there is none, along with the limit BrojRekorda.
            // Which records are chosen is decided by ProfilPravila.IzaberiRekorde.
            var rekordi = ProfilPravila.IzaberiRekorde(stats.VrsteIgre, stats.Istaknuta == null ? 0 : stats.Istaknuta.GameId, ProfilPravila.BrojRekorda);
            // When no records are selected, no block is added.
            if (rekordi.Count == 0) return;

            var s = new StackPanel();
            foreach (var r in rekordi)
            {
                // Each record's subtitle shows the games played in that game type and the date of
                // the best result.
                string podnaslov = Tekst("ProfilBrojPartija", "{0} partija", r.Partije) + " · " + Datum(r.NajboljiUtc);
                s.Children.Add(RekordRed(r.Najbolji, r.Kombinacija, r.BrojKockica, r.JeParovi, podnaslov, r.NajboljiGameId, false));
            }

            DodajBlok(AppRes.Resource.GetString("ProfilRekordi") ?? "Lični rekordi", s);
        }

        /// <summary>
        /// Builds one record row in three columns. The first is the score, whose MinWidth 48 keeps
        /// scores aligned across rows. The middle stack holds the combination name, a dice chip, an
        /// optional 2 vs 2 chip and the small line. The last is a play button whose Tag holds
        /// gameId for Snimak_Click. The kombinacija int is cast to KombinacijaName for the name
        /// lookup.
        /// </summary>
        private Border RekordRed(int rezultat, int kombinacija, int brojKockica, bool parovi, string sitno, int gameId, bool ponosan)
        {
            var red = new Grid();
            red.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            red.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            red.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var broj = new TextBlock
            {
                Text = rezultat.ToString(),
                FontSize = 20,
                FontWeight = FontWeights.Bold,
                MinWidth = 48,
                VerticalAlignment = VerticalAlignment.Center,
                // Rekord na koji si ponosan dobija zlato — to je cijela poenta tog reda.
                Foreground = ponosan ? Zlato : BojaTeksta
            };
            Grid.SetColumn(broj, 0);
            red.Children.Add(broj);

            var sredina = new StackPanel
            {
                Margin = new Thickness(12, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center
            };

            var naVrhu = new WrapPanel();
            naVrhu.Children.Add(new TextBlock
            {
                Text = KombinacijeKolona.Opis((KombinacijaName)kombinacija),
                FontSize = 14,
                Foreground = BojaTeksta,
                VerticalAlignment = VerticalAlignment.Center
            });
            naVrhu.Children.Add(Oznaka(Tekst("ProfilKockica", "{0} kockica", brojKockica), false));
            if (parovi)
            {
                naVrhu.Children.Add(Oznaka(AppRes.Resource.GetString("Rang2v2") ?? "2 vs 2", true));
            }
            sredina.Children.Add(naVrhu);

            sredina.Children.Add(new TextBlock
            {
                Text = sitno,
                FontSize = 12,
                Foreground = BojaSlaba
            });

            Grid.SetColumn(sredina, 1);
            red.Children.Add(sredina);

            // Dugme za snimak partije.
            var play = new Button
            {
                Content = "▶",
                FontSize = 16,
                Padding = new Thickness(6, 0, 6, 0),
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = Akcenat,
                ToolTip = AppRes.Resource.GetString("ProfilSnimak") ?? "Pogledaj snimak",
                // ID partije se vezuje za taj red.
                Tag = gameId
            };
            play.Click += Snimak_Click;
            Grid.SetColumn(play, 2);
            red.Children.Add(play);

            return new Border
            {
                Background = Povrsina,
                BorderBrush = ponosan ? Zlato : Ivica,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(12, 10, 10, 10),
                Margin = new Thickness(0, 0, 0, 6),
                Child = red
            };
        }

        /// <summary>
        /// Builds a pill label. puna fills it with the accent and white text; otherwise it has only
        /// an accent outline and accent text. CornerRadius 999 is larger than any label height, so
        /// both ends are fully round.
        /// </summary>
        private static Border Oznaka(string tekst, bool puna)
        {
            return new Border
            {
                Background = puna ? Akcenat : System.Windows.Media.Brushes.Transparent,
                BorderBrush = Akcenat,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(999),
                Padding = new Thickness(7, 1, 7, 2),
                Margin = new Thickness(7, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = tekst,
                    FontSize = 11,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = puna ? System.Windows.Media.Brushes.White : Akcenat
                }
            };
        }

        /// <summary>Pokreće snimak partije iz kliknutog reda.</summary>
        private void Snimak_Click(object sender, RoutedEventArgs e)
        {
            // ID se čita iz Tag-a dugmeta, ne iz njegovog Content-a.
            if (sender is Button dugme && dugme.Tag is int id && id > 0)
            {
                // Rows with a gameId of 0 or below do nothing. The null-conditional calls skip the
                // replay when the main window or its master panel is missing.
                mainWindow?.pnlMaster?.PokreniReplayJavno(id);
            }
        }

        private void DodajCipove(PlayerStatsResponse stats)
        {
            NavikeStats n = stats.Navike;
            // Without Navike the whole block is skipped.
            if (n == null) return;

            var cipovi = new WrapPanel();

            // A negative NajcescaKombinacija means there is no most-played combination. A
            // non-negative DrugaKombinacija means a tie, and both names go into one chip.
            if (n.NajcescaKombinacija >= 0)
            {
                string prva = KombinacijeKolona.Opis((KombinacijaName)n.NajcescaKombinacija);
                string tekst = n.DrugaKombinacija >= 0
                    ? Tekst("ProfilCipPodjednako", "podjednako {0} i {1}", prva, KombinacijeKolona.Opis((KombinacijaName)n.DrugaKombinacija))
                    : Tekst("ProfilCipKombinacija", "najviše igra {0}", prva);
                cipovi.Children.Add(Cip(tekst));
            }

            // The ranked-share chip is always added. TekstUdjela picks the always or never
            // wording, or the percentage.
            cipovi.Children.Add(Cip(TekstUdjela(n.UdioRangiranoPct,
                AppRes.Resource.GetString("ProfilCipRangiranoUvijek") ?? "samo rangirano",
                AppRes.Resource.GetString("ProfilCipRangiranoNikad") ?? "samo slobodne partije",
                "ProfilCipRangiranoDio", "{0} % rangirano")));

            // Only a positive most-common player count gets a chip. Exactly 2 players is worded as
            // one on one, and IgraParove appends the pairs note to the same chip.
            if (n.NajcesciBrojIgraca > 0)
            {
                string igraca = n.NajcesciBrojIgraca == 2
                    ? AppRes.Resource.GetString("ProfilCip1na1") ?? "najčešće 1 na 1"
                    : Tekst("ProfilCipIgraca", "najčešće {0} igrača", n.NajcesciBrojIgraca);
                if (n.IgraParove)
                {
                    igraca += AppRes.Resource.GetString("ProfilCipIParove") ?? ", igra i 2 na 2";
                }
                cipovi.Children.Add(Cip(igraca));
            }

            // Here the never-six-dice case is given the always-5-dice text, so 0 % six-dice games
            // reads as always five dice.
            cipovi.Children.Add(Cip(TekstUdjela(n.UdioSestKockicaPct,
                AppRes.Resource.GetString("ProfilCipSestUvijek") ?? "uvijek 6 kockica",
                AppRes.Resource.GetString("ProfilCipPetUvijek") ?? "uvijek 5 kockica",
                "ProfilCipSestDio", "6 kockica u {0} % partija")));

            // The slow-play count and the average minutes below each appear only when positive.
            if (n.SporoIgranjePartije > 0)
            {
                cipovi.Children.Add(Cip(Tekst("ProfilCipSporo", "igra i Sporo igranje ({0})", n.SporoIgranjePartije)));
            }

            if (n.ProsjekMinuta > 0)
            {
                cipovi.Children.Add(Cip(Tekst("ProfilCipTrajanje", "prosječno {0} min po partiji", n.ProsjekMinuta)));
            }

            DodajBlok(AppRes.Resource.GetString("ProfilKakoIgra") ?? "Kako igra", cipovi);
        }

        /// <summary>
        /// „Nikad" i „uvijek" imaju svoje riječi; sve između se ispisuje kao procenat.
        /// </summary>
        private static string TekstUdjela(int procenat, string uvijek, string nikad, string kljucFormat, string fallback)
        {
            // ProfilPravila.Klasifikuj decides the band for the percentage. Anything other than
            // Nikad or Uvijek is formatted with the number; for example, 35 with the ranked
            // fallback gives 35 % rangirano.
            switch (ProfilPravila.Klasifikuj(procenat))
            {
                case Ucestalost.Nikad: return nikad;
                case Ucestalost.Uvijek: return uvijek;
                default: return Tekst(kljucFormat, fallback, procenat);
            }
        }

        /// <summary>Čip (pilula) sa jednom navikom igrača.</summary>
        private static Border Cip(string tekst)
        {
            // CornerRadius 999 gives round ends. The right and bottom margins space chips both
            // along a line and between the wrapped lines of the WrapPanel.
            return new Border
            {
                Background = Povrsina,
                BorderBrush = Ivica,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(999),
                Padding = new Thickness(12, 5, 12, 6),
                Margin = new Thickness(0, 0, 7, 7),
                Child = new TextBlock
                {
                    Text = tekst,
                    FontSize = 13,
                    Foreground = BojaTeksta
                }
            };
        }

        private void DodajMjere(PlayerStatsResponse stats)
        {
            var m = stats.Mjere;
            // Without Mjere nothing is drawn. Below, each measure uses a negative value to mean
            // absent, and that row is left out.
            if (m == null) return;

            var s = new StackPanel();
            if (m.BonusPct >= 0)
                s.Children.Add(MjeraRed(AppRes.Resource.GetString("ProfilBonus") ?? "Bonus na brojevima", AppRes.Resource.GetString("ProfilBonusOpis") ?? "kolone sa 60 i više", m.BonusPct, m.BonusPct + " %", false));
            if (m.YambPct >= 0)
                s.Children.Add(MjeraRed("Yamb", AppRes.Resource.GetString("ProfilUpisanoOpis") ?? "upisano, ne precrtano", m.YambPct, m.YambPct + " %", false));
            if (m.PokerPct >= 0)
                s.Children.Add(MjeraRed("Poker", AppRes.Resource.GetString("ProfilUpisanoOpis") ?? "upisano, ne precrtano", m.PokerPct, m.PokerPct + " %", false));
            if (m.PrecrtanoPoPartiji >= 0)
            {
                // Traka je puna pri 3 precrtana polja po partiji.
                int traka = (int)System.Math.Min(100, m.PrecrtanoPoPartiji * 100 / 3.0);
                // Example: 1.5 crossed-out fields per game gives 1.5·100/3 = 50, a half bar, while
                // 4 gives 133, capped to 100. The value text uses 0.#, so 1.5 keeps one decimal
                // and 2.0 shows as 2, with the current culture's decimal separator. The final true
                // draws the fill in the muted colour.
                s.Children.Add(MjeraRed(AppRes.Resource.GetString("ProfilPrecrtano") ?? "Precrtano", AppRes.Resource.GetString("ProfilPrecrtanoOpis") ?? "praznih polja po partiji", traka, m.PrecrtanoPoPartiji.ToString("0.#"), true));
            }

            DodajBlok(AppRes.Resource.GetString("ProfilKakoMuIde") ?? "Kako mu ide", s);
        }

        /// <summary>
        /// Fixed column widths of 230, 88 and 52 make the rows line up. The columns hold the name
        /// with its description, the bar, and the right-aligned value text.
        /// </summary>
        private static Grid MjeraRed(string naziv, string opis, int postotak, string vrijednost, bool sivo)
        {
            var red = new Grid { Margin = new Thickness(0, 0, 0, 6), HorizontalAlignment = HorizontalAlignment.Left };
            red.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(230) });
            red.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(88) });
            red.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(52) });

            var nazUopis = new StackPanel();
            nazUopis.Children.Add(new TextBlock { Text = naziv, FontSize = 13, Foreground = BojaTeksta });
            nazUopis.Children.Add(new TextBlock { Text = opis, FontSize = 11, Foreground = BojaSlaba });
            Grid.SetColumn(nazUopis, 0);
            red.Children.Add(nazUopis);

            // postotak is clamped to 0..100 and split into two star columns, p and 100 − p.
            // Example: 72 fills about 56 of the bar's 78 pixels (the 88 px column minus the 10 px
            // right margin).
            int p = postotak < 0 ? 0 : (postotak > 100 ? 100 : postotak);
            var traka = new Grid { Height = 7, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) };
            traka.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(p, GridUnitType.Star) });
            traka.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100 - p, GridUnitType.Star) });
            var ispunjeno = new Border { Background = sivo ? BojaSlaba : Akcenat, CornerRadius = new CornerRadius(4) };
            var podloga = new Border { Background = Povrsina2, CornerRadius = new CornerRadius(4) };
            Grid.SetColumn(ispunjeno, 0);
            Grid.SetColumn(podloga, 1);
            traka.Children.Add(ispunjeno);
            traka.Children.Add(podloga);
            Grid.SetColumn(traka, 1);
            red.Children.Add(traka);

            var postotakTekst = new TextBlock
            {
                Text = vrijednost,
                FontSize = 13,
                Foreground = BojaTeksta,
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(postotakTekst, 2);
            red.Children.Add(postotakTekst);

            return red;
        }

        private void DodajMedalje(PlayerStatsResponse stats)
        {
            // Sve osvojene medalje (bedževi), po značaju.
            IList<BadgeTile> tileovi = MapBedzevi(stats.Bedzevi);
            // With no badges there is no block. MapBedzevi runs again here, and BadgeSlika's cache
            // returns the same images as the header strip.
            if (tileovi.Count == 0) return;

            // Medalje se slažu u dva reda: širina = pola medalja (zaokruženo naviše).
            int red = Math.Max(1, (tileovi.Count + 1) / 2);
            var panel = new WrapPanel
            {
                MaxWidth = red * 100,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            foreach (var t in tileovi)
            {
                panel.Children.Add(MedaljaDugme(t));
            }

            DodajBlok(AppRes.Resource.GetString("StatBedzevi") ?? "Medalje", panel);
        }

        /// <summary>
        /// Builds a larger version of the header slot: a 94 px grid, an 86 px image and a chip in
        /// the lower right. The tile goes into Tag for BadgeTile_Click. FindResource also searches
        /// ancestors and application resources, and it throws when the key is found nowhere.
        /// </summary>
        private Button MedaljaDugme(BadgeTile t)
        {
            var slika = new Grid { Width = 94, Height = 94, Margin = new Thickness(3) };
            slika.Children.Add(new Image
            {
                Source = t.Slika,
                Width = 86,
                Height = 86,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            });

            if (!string.IsNullOrEmpty(t.Broj))
            {
                slika.Children.Add(new Border
                {
                    Background = t.ChipBoja,
                    CornerRadius = new CornerRadius(10),
                    Padding = new Thickness(5, 1, 5, 2),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Margin = new Thickness(0, 0, 1, 1),
                    Child = new TextBlock
                    {
                        Text = t.Broj,
                        Foreground = t.BrojBoja,
                        FontSize = 12,
                        FontWeight = FontWeights.Bold
                    }
                });
            }

            var dugme = new Button
            {
                Content = slika,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = t.Naziv,
                Tag = t,
                Template = (ControlTemplate)FindResource("PraznoDugme")
            };
            dugme.Click += BadgeTile_Click;
            return dugme;
        }

        /// <summary>
        /// Klubovi igrača, svaki sa TAG-om u boji kluba i nazivom.
        /// </summary>
        private void DodajKlubove(PlayerStatsResponse stats)
        {
            // Both a null and an empty club list skip the block.
            if (stats.Klubovi == null || stats.Klubovi.Count == 0) return;

            var red = new WrapPanel();
            foreach (var k in stats.Klubovi)
            {
                // Each club chip holds a rounded TAG label in the club's two colours, followed by
                // the club name.
                var cip = new StackPanel { Orientation = Orientation.Horizontal };

                // TAG u boji kluba — klub se raspoznaje i bez čitanja naziva
                cip.Children.Add(new Border
                {
                    Background = Converters.ClubTag.Cetka(BezAlfe(k.TagColor)),
                    CornerRadius = new CornerRadius(5),
                    Padding = new Thickness(7, 1, 7, 2),
                    Margin = new Thickness(0, 0, 8, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = k.Tag,
                        FontSize = 12,
                        FontWeight = FontWeights.Bold,
                        Foreground = Converters.ClubTag.Cetka(BezAlfe(k.TagTextColor))
                    }
                });

                cip.Children.Add(new TextBlock
                {
                    Text = k.Name,
                    FontSize = 14,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = BojaTeksta,
                    VerticalAlignment = VerticalAlignment.Center
                });

                // The outer rounded frame's right and bottom margins separate the chips inside the
                // WrapPanel.
                red.Children.Add(new Border
                {
                    Background = Povrsina,
                    BorderBrush = Ivica,
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(10),
                    Padding = new Thickness(9, 7, 12, 7),
                    Margin = new Thickness(0, 0, 8, 8),
                    Child = cip
                });
            }

            DodajBlok(AppRes.Resource.GetString("TabKlubovi") ?? "Klubovi", red);
        }

        /// <summary>"#AARRGGBB" → "#RRGGBB"; bez boje vraća sivu.</summary>
        private static string BezAlfe(string argb)
        {
            // Drops a leading alpha byte when the value has eight hex digits, so #AABBCCDD becomes
            // #BBCCDD. A six-digit value passes through with the # re-added, and any other length
            // is returned unchanged apart from the #. Null, empty or blank input takes the early
            // return.
            if (string.IsNullOrWhiteSpace(argb)) return "#808080";
            string c = argb.TrimStart('#');
            return c.Length == 8 ? "#" + c.Substring(2) : "#" + c;
        }

        /// <summary>
        /// Sve vrste igre koje je igrao. Gdje kombinacija nije poznata ili nema rekorda,
        /// ćelije dobijaju „–".
        /// </summary>
        private void DodajTabelu(PlayerStatsResponse stats)
        {
            // ProfilPravila.PoredajZaTabelu supplies the rows already ordered. An empty list means
            // no block.
            var redovi = ProfilPravila.PoredajZaTabelu(stats.VrsteIgre);
            if (redovi.Count == 0) return;

            // The table has seven columns: an auto-width name column and six fixed 78 px value
            // columns. Row 0 holds the headers.
            var tabela = new Grid { HorizontalAlignment = HorizontalAlignment.Left };
            tabela.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            for (int k = 0; k < 6; k++)
            {
                tabela.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(78) });
            }
            tabela.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            DodajCeliju(tabela, 0, 0, AppRes.Resource.GetString("ProfilKombinacija") ?? "Kombinacija", true);
            DodajCeliju(tabela, 0, 1, AppRes.Resource.GetString("ProfilKockice") ?? "Kockice", true);
            DodajCeliju(tabela, 0, 2, AppRes.Resource.GetString("ProfilPartije") ?? "Partije", true);
            DodajCeliju(tabela, 0, 3, AppRes.Resource.GetString("ProfilRangirano") ?? "Rangirano", true);
            DodajCeliju(tabela, 0, 4, AppRes.Resource.GetString("StatPobjede") ?? "Pobjede", true);
            DodajCeliju(tabela, 0, 5, AppRes.Resource.GetString("ProfilNajbolji") ?? "Najbolji", true);
            DodajCeliju(tabela, 0, 6, AppRes.Resource.GetString("ProfilProsjek") ?? "Prosjek", true);

            // Data rows start at 1 because row 0 is the header.
            int r = 1;
            foreach (var v in redovi)
            {
                tabela.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Solo rows and rows with an unknown combination (0) get dashes for ranked count
                // and win rate. Rows with an unknown combination or no positive best score get
                // dashes for best and average.
                bool bezRangStatistike = v.JeSolo || v.Kombinacija == 0;
                bool nikadNisam = v.Kombinacija == 0 || v.Najbolji <= 0;

                // Solo rows use the solo label instead of a combination name. Pair rows get the 2
                // vs 2 suffix in parentheses.
                string naziv = v.JeSolo
                    ? (AppRes.Resource.GetString("VrstaPotezaSoloIgranje") ?? "Solo igranje")
                    : KombinacijeKolona.Opis((KombinacijaName)v.Kombinacija);
                if (v.JeParovi) naziv += " (" + (AppRes.Resource.GetString("Rang2v2") ?? "2 vs 2") + ")";

                DodajCeliju(tabela, r, 0, naziv, false);
                DodajCeliju(tabela, r, 1, v.BrojKockica.ToString(), false);
                DodajCeliju(tabela, r, 2, v.Partije.ToString(), false);
                DodajCeliju(tabela, r, 3, bezRangStatistike ? "–" : v.Rangirano.ToString(), false);
                // ProfilPravila.ProcenatPobjeda turns the wins and games into the percentage
                // shown.
                DodajCeliju(tabela, r, 4, bezRangStatistike ? "–" : ProfilPravila.ProcenatPobjeda(v.Pobjede, v.Partije) + " %", false);
                DodajCeliju(tabela, r, 5, nikadNisam ? "–" : v.Najbolji.ToString(), false);
                DodajCeliju(tabela, r, 6, nikadNisam ? "–" : v.Prosjek.ToString(), false);

                // The line is added to the same row after its cells and is top-aligned, so it
                // separates this row from the one above.
                DodajLiniju(tabela, r);
                r++;
            }

            var okvir = new Border
            {
                Background = Povrsina,
                BorderBrush = Ivica,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(14, 10, 14, 12),
                HorizontalAlignment = HorizontalAlignment.Left,
                Child = tabela
            };

            DodajBlok(AppRes.Resource.GetString("ProfilSveVrste") ?? "Sve vrste igara koje igra", okvir);
        }

        /// <summary>Tanka linija iznad reda tabele.</summary>
        private static void DodajLiniju(Grid ta, int red)
        {
            // The line spans all seven columns. Its right margin of 20 matches the cells' right
            // margin.
            var linija = new Border
            {
                BorderBrush = Povrsina2,
                BorderThickness = new Thickness(0, 1, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 0, 20, 0)
            };
            Grid.SetRow(linija, red);
            Grid.SetColumn(linija, 0);
            Grid.SetColumnSpan(linija, 7);
            ta.Children.Add(linija);
        }

        /// <summary>
        /// Header cells are smaller, semi-bold and muted, with 6 px of space below. Data cells get
        /// 5 px above and below. Every cell has a 20 px right margin as column spacing.
        /// </summary>
        private static void DodajCeliju(Grid grid, int red, int kolona, string tekst, bool zaglavlje)
        {
            var celija = new TextBlock
            {
                Text = tekst,
                FontSize = zaglavlje ? 11 : 13,
                FontWeight = zaglavlje ? FontWeights.SemiBold : FontWeights.Normal,
                Foreground = zaglavlje ? BojaSlaba : BojaTeksta,
                Margin = new Thickness(0, zaglavlje ? 0 : 5, 20, zaglavlje ? 6 : 5)
            };
            Grid.SetRow(celija, red);
            Grid.SetColumn(celija, kolona);
            grid.Children.Add(celija);
        }

        /// <summary>
        /// Null gives an empty string. Otherwise the local date is shown as day.month.year with a
        /// trailing dot.
        /// </summary>
        private static string Datum(System.DateTime? utc)
        {
            if (utc == null) return "";
            return utc.Value.ToLocalTime().ToString("dd.MM.yyyy.");
        }

        /// <summary>
        /// Fills the header line of clubs as inline text, separate from the clubs block. The tag
        /// colour is parsed directly from TagColor, so ARGB values keep their alpha here. A blank
        /// or unparseable colour leaves grey, and a parse error is logged without stopping the
        /// loop. The first entry has no left margin, the others 12.
        /// </summary>
        private void PrikaziKlubove(List<ClubBrief> klubovi)
        {
            spKlubovi.Children.Clear();
            if (klubovi == null) return;
            bool prvi = true;
            foreach (ClubBrief k in klubovi)
            {
                Brush boja = Brushes.Gray;
                try
                {
                    if (!string.IsNullOrWhiteSpace(k.TagColor))
                    {
                        boja = new SolidColorBrush((System.Windows.Media.Color)
                            ColorConverter.ConvertFromString(k.TagColor));
                    }
                }
                catch (System.Exception ex)
                {
                    Dnevnik.Greska(ex, "PrikaziKlubove", "D:\\Projekti\\Jamb online\\YambDesktop\\panelPlayerStats.xaml.cs");
                }

                TextBlock blok = new TextBlock
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(prvi ? 0 : 12, 0, 0, 0),
                    FontSize = 13
                };
                // The tag is a bold coloured Run and the name a plain Run in the same TextBlock,
                // so they read as one piece of text.
                blok.Inlines.Add(new Run("[" + k.Tag + "]")
                {
                    Foreground = boja,
                    FontWeight = FontWeights.Bold
                });
                blok.Inlines.Add(new Run(k.Name));

                spKlubovi.Children.Add(blok);
                prvi = false;
            }
        }

        /// <summary>
        /// mainWindow is used without a null check, so this relies on the constructor having found
        /// a MainWindow.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Povratak na panel sa kog je profil otvoren.
            mainWindow.SetPanel(mainWindow.StatsPovratakPanel);
        }

        // =============== medalja -> info prozor ===============
        // Svaka medalja ima Tag sa svojim podacima, a klik otvara info prozor.

        private void BadgeTile_Click(object sender, RoutedEventArgs e)
        {
            // Reads back the BadgeTile that MedaljaDugme placed in Tag; any other sender or tag is
            // ignored.
            if ((sender as Button)?.Tag is BadgeTile t)
            {
                PrikaziBadgeInfo(t);
            }
        }

        /// <summary>
        /// Kratki info o medalji: za nivoovske — koji je sljedeći nivo, koliko treba ukupno i još,
        /// i nagrada; za jednokratne (pionir) — šta znači, bez nivoa.
        /// </summary>
        private void PrikaziBadgeInfo(BadgeTile t)
        {
            // Tekstovi ovog prozora ne idu kroz AppRes.
            string naziv = BedzPrikaz.CistNaziv(t.Grupa);
            // The window content is one stack built here: the title, then either the one-off badge
            // text or the next-level rows.
            var panel = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(18) };
            panel.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = naziv,
                FontSize = 17,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 0, 0, 10)
            });

            // The pionir group is handled by name as a one-off badge, and Kolicina is shown as its
            // number.
            if (t.Grupa == "pionir")
            {
                // Pionir: jednokratna — bez nivoa i ciljeva.
                panel.Children.Add(new System.Windows.Controls.TextBlock
                {
                    Text = $"Jedan od prvih 100 verifikovanih igrača (#{t.Kolicina}).",
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    MaxWidth = 300
                });
                panel.Children.Add(new System.Windows.Controls.TextBlock
                {
                    Text = "Jednokratni bedž - nema nivoe.",
                    Foreground = BojaSlaba,
                    Margin = new System.Windows.Thickness(0, 6, 0, 0)
                });
            }
            else
            {
                // Nivo se čita iz sufiksa ImageRef-a ("-bronze" → "bronze").
                string boja = "";
                // The level is the text after the last dash in ImageRef. A null ImageRef or a
                // missing dash leaves it empty, which IndexOf does not find in TierRed, giving -1.
                int crta = t.ImageRef?.LastIndexOf('-') ?? -1;
                if (crta >= 0) boja = t.ImageRef.Substring(crta + 1);
                int idx = System.Array.IndexOf(TierRed, boja);

                // The next-level rows are shown only when the level is known, is not the last
                // entry of TierRed, and JosDoSljedeceg is above zero. Every other case shows the
                // top-level message.
                if (idx < 0 || idx >= TierRed.Length - 1 || t.JosDoSljedeceg <= 0)
                {
                    panel.Children.Add(new System.Windows.Controls.TextBlock
                    {
                        Text = "Dostigao si najviši nivo (Opsidijan). Čestitamo!",
                        TextWrapping = System.Windows.TextWrapping.Wrap,
                        MaxWidth = 300
                    });
                }
                else
                {
                    // Example: an ImageRef ending in -gold gives idx 2. With Kolicina 40 and
                    // JosDoSljedeceg 10, the rows show TierSr[3] at level idx+2 = 4, a total of 50
                    // with 10 still to go, and the NagradaSljedeci reward.
                    int ukupno = t.Kolicina + t.JosDoSljedeceg;            // = prag sljedećeg nivoa
                    string metrika = BedzPrikaz.MetrikaRijec(t.Grupa);
                    // Each tuple is a label-and-value pair, drawn as one horizontal row with a
                    // fixed 130 px label column.
                    foreach (var red in new (string, string)[] {
                        ("Sljedeći nivo:", $"{TierSr[idx + 1]} (nivo {idx + 2})"),
                        ("Potrebno ukupno:", $"{ukupno} {metrika} (još {t.JosDoSljedeceg})"),
                        ("Nagrada:", $"+{t.NagradaSljedeci} tokena")
                    })
                    {
                        var r = new System.Windows.Controls.StackPanel
                        {
                            Orientation = System.Windows.Controls.Orientation.Horizontal,
                            Margin = new System.Windows.Thickness(0, 2, 0, 2)
                        };
                        r.Children.Add(new System.Windows.Controls.TextBlock
                        {
                            Text = red.Item1,
                            Width = 130,
                            Foreground = BojaSlaba
                        });
                        r.Children.Add(new System.Windows.Controls.TextBlock
                        {
                            Text = red.Item2,
                            FontWeight = System.Windows.FontWeights.SemiBold
                        });
                        panel.Children.Add(r);
                    }
                }
            }

            // Nemodalni prozor centriran iznad glavnog.
            var win = new System.Windows.Window
            {
                Title = naziv,
                Content = new System.Windows.Controls.Border { Child = panel, Background = System.Windows.Media.Brushes.White },
                SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                Owner = System.Windows.Application.Current.MainWindow,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                WindowStyle = System.Windows.WindowStyle.ToolWindow,
                MinWidth = 300
            };

            // Klik bilo gdje na prozor ili gubitak fokusa zatvara info.
            bool zatvoren = false;
            // zatvoren makes sure Close is called only once when both events fire, for example
            // when a click closes the window and the closing then deactivates it.
            win.PreviewMouseDown += (s, ev) => { if (!zatvoren) { zatvoren = true; win.Close(); } };
            win.Deactivated += (s, ev) => { if (!zatvoren) { zatvoren = true; win.Close(); } };

            // Show, not ShowDialog, so the call returns at once and the profile stays usable.
            // Owner keeps the window above the main window and lets CenterOwner position it.
            win.Show();
        }

        /// <summary>
        /// TierRed is the level order matched against the ImageRef suffix, and TierSr holds the
        /// display names at the same indexes. Both arrays must keep the same length and order.
        /// </summary>
        private static readonly string[] TierRed = { "bronze", "silver", "gold", "emerald", "sapphire", "platinum", "amethyst", "ruby", "rosegold", "obsidian" };
        private static readonly string[] TierSr = { "Bronza", "Srebro", "Zlato", "Smaragd", "Safir", "Platina", "Ametist", "Rubin", "Ružičasto zlato", "Opsidijan" };
    }
}
