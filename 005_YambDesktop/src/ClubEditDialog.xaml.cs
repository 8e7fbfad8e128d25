/*
 * Collects a club's name, tag, tag colours, description and join policy for a new or existing
 * club, and returns them through read-only properties once OK sets DialogResult to true. The two
 * colour pickers and the tag text all feed one refresh routine, which repaints the tag preview,
 * the club avatar and the crest gallery. For an existing club only, crest and uploaded-image
 * avatars are saved right away through the facade, whether or not the dialog is later confirmed.
 * The chosen shield and symbol are shared state: they are read when gallery cells are built and
 * clicked, and changed only after a successful save.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using AppRes;
using Businnes;
using Businnes.Facade;
using Businnes.Service;
using Common;
using Microsoft.Win32;
using WPFControls;
using YambDesktop.Controls;
using Color = System.Windows.Media.Color;

namespace YambDesktop
{
    /// <summary>
    /// Dijalog za stvaranje i uredjivanje kluba: ime + tag + boje. Tag je kratica (2-4 znaka)
    /// koja se crta na obojenoj pozadini obojenim tekstom.
    /// </summary>
    public partial class ClubEditDialog : Window
    {
        /// <summary>Id uredjivanog kluba; 0 je novi.</summary>
        private readonly int clubId;

        /// <summary>
        /// These start at the Grb defaults and change only in the constructor or after PostaviGrb
        /// saves successfully, so the gallery always shows the last saved choice.
        /// </summary>
        private string izabraniStit = Grb.PodrazumijevaniStit;
        private string izabraniSimbol = Grb.PodrazumijevaniSimbol;

        /// <summary>
        /// Trimmed values that the caller reads after the dialog closes with true.
        /// </summary>
        public string Ime { get { return this.txtIme.Text.Trim(); } }
        public string Tag { get { return this.txtTag.Text.Trim(); } }
        /// <summary>
        /// The picker holds #RRGGBB and the caller gets #AARRGGBB, e.g. "#1E90FF" becomes
        /// "#FF1E90FF"; malformed picker text yields the given fallback.
        /// </summary>
        public string Boja { get { return this.SaAlfom(this.pickerBoja.Hex, "#FF1E90FF"); } }
        public string BojaTeksta { get { return this.SaAlfom(this.pickerBojaTeksta.Hex, "#FFFFFFFF"); } }
        public string Opis { get { return this.txtOpis.Text.Trim(); } }
        /// <summary>
        /// Plain cast of the combo index, so it depends on the constructor adding the two items in
        /// the same order as the enum's numeric values.
        /// </summary>
        public ClubJoinPolicy Ulazak { get { return (ClubJoinPolicy)this.cboUlazak.SelectedIndex; } }

        /// <summary>Kreira dijalog; postojeci != null znaci uredjivanje postojeceg kluba.</summary>
        public ClubEditDialog(Club postojeci)
        {
            // Must run first, because every control field used below is created here.
            this.InitializeComponent();
            // Tekstovi s XAML-a (XAML ne vidi runtime-lokalizaciju).
            this.Title = Resource.GetString(postojeci == null ? "KlubNovi" : "KlubUredi");
            this.grpIdentitet.Header = Resource.GetString("KlubGrupaIdentitet");
            this.grpIzgledTaga.Header = Resource.GetString("KlubGrupaIzgledTaga");
            this.lblIme.Text = Resource.GetString("KlubIme");
            this.lblTag.Text = Resource.GetString("KlubTag");
            this.lblBoja.Text = Resource.GetString("KlubBoja");
            this.lblBojaTeksta.Text = Resource.GetString("KlubBojaTeksta");
            this.grpOpis.Header = Resource.GetString("KlubOpis");
            this.grpUlazak.Header = Resource.GetString("KlubUlazak");
            this.btnOk.Content = Resource.GetString(postojeci == null ? "KlubNapravi" : "CmdSnimi");
            this.btnCancel.Content = Resource.GetString("CmdZatvori");
            this.cboUlazak.Items.Add(Resource.GetString("KlubOtvoren"));
            this.cboUlazak.Items.Add(Resource.GetString("KlubNaZahtjev"));
            // natpis svjetline u biracu boje
            ColorPicker.TekstSvjetlina = Resource.GetString("SkinSvjetlina") ?? "Svjetlina";
            // klub boji pozadinu i tekst znacke; "bez boje" se ne dozvoljava
            this.pickerBoja.DozvoliBezBoje = false;
            // Neither picker may be left without a colour, so the hex values read below stay
            // parseable.
            this.pickerBojaTeksta.DozvoliBezBoje = false;
            this.pickerBoja.HexChanged += (s, e) => this.OsvjeziPregled();
            this.pickerBojaTeksta.HexChanged += (s, e) => this.OsvjeziPregled();
            if (postojeci == null)
            {
                this.pickerBoja.Hex = "#1E90FF";
                this.pickerBojaTeksta.Hex = "#FFFFFF";
                this.cboUlazak.SelectedIndex = (int)ClubJoinPolicy.Otvoren;
            }
            else
            {
                // clubId keeps its default 0 for a new club.
                this.clubId = postojeci.ClubId;
                this.txtIme.Text = postojeci.Name;
                // ime postojeceg kluba se ne mijenja
                this.txtIme.IsEnabled = false;
                this.txtTag.Text = postojeci.Tag;
                // Stored colours may carry alpha; the picker gets #RRGGBB, and Boja/BojaTeksta put
                // an FF alpha back on return, so any stored alpha other than FF is lost.
                this.pickerBoja.Hex = BezAlfe(postojeci.TagColor, "#1E90FF");
                this.pickerBojaTeksta.Hex = BezAlfe(postojeci.TagTextColor, "#FFFFFF");
                this.txtOpis.Text = postojeci.Description ?? "";
                this.cboUlazak.SelectedIndex = (int)postojeci.JoinPolicy;
                // Avatar se bira samo za vec postojeci klub.
                this.pnlAvatar.Visibility = Visibility.Visible;
                this.pnlAvatar.Header = Resource.GetString("KlubAvatar");
                this.btnAvatarPreset.Content = Resource.GetString("KlubAvatarPreset");
                // The button caption includes the upload price taken from the cached club
                // settings.
                this.btnAvatarUpload.Content = string.Format(Resource.GetString("KlubAvatarOtpremi") ?? "Otpremi sliku ({0})", GlobalCache.Instance.Klubovi.CijenaUploadAvatara);
                this.avKlub.AvatarKind = postojeci.AvatarKind;
                // An empty stored reference shows a fixed fallback reference instead.
                this.avKlub.AvatarRef = string.IsNullOrWhiteSpace(postojeci.AvatarRef) ? "1" : postojeci.AvatarRef;
                // stit i simbol zasebno: promjena jednog ne smije dirati drugi
                Grb.Rastavi(postojeci.AvatarRef, out string s, out string simb);
                this.izabraniStit = s;
                if (postojeci.AvatarKind == (int)AvatarKind.Grb)
                    this.izabraniSimbol = simb;
            }
            this.txtOpis.MaxLength = GlobalCache.Instance.Klubovi.MaxDuzinaOpisa;
            // Explicit first paint of the preview for the values set above.
            this.OsvjeziPregled();
        }

        /// <summary>#RRGGBB se proširuje na puni #AARRGGBB; već puni format ostaje.</summary>
        private string SaAlfom(string hex, string rezerva)
        {
            // Examples: "#1E90FF" (7 chars) gives "#FF1E90FF", "#801E90FF" (9 chars) is returned
            // as is, and null, "" or "blue" give rezerva.
            string h = (hex ?? "").Trim();
            if (h.Length == 7 && h[0] == '#') return "#FF" + h.Substring(1);
            return h.Length == 9 && h[0] == '#' ? h : rezerva;
        }

        /// <summary>#AARRGGBB se skraćuje na #RRGGBB; već kratki format ostaje.</summary>
        private string BezAlfe(string hex, string rezerva)
        {
            // Drops the two alpha digits: "#FF1E90FF" gives "#1E90FF"; a 7-char "#RRGGBB" is kept,
            // anything else gives rezerva.
            string h = (hex ?? "").Trim();
            if (h.Length == 9 && h[0] == '#') return "#" + h.Substring(3);
            return h.Length == 7 && h[0] == '#' ? h : rezerva;
        }

        /// <summary>
        /// Otvara ili zatvara galeriju grbova: stit i simbol biraju se zasebnim klikom
        /// na stavku galerije.
        /// </summary>
        private async void BtnAvatarPreset_Click(object sender, RoutedEventArgs e)
        {
            // A second click on the button hides an open gallery.
            if (this.pnlPresetiSkrol.Visibility == Visibility.Visible)
            {
                this.pnlPresetiSkrol.Visibility = Visibility.Collapsed;
                return;
            }
            // The gallery is built lazily on first open and reused afterwards.
            if (this.pnlPreseti.Children.Count == 0)
            {
                this.txtGrbOblik.Text = Resource.GetString("KlubGrbOblik");
                this.txtGrbSimbol.Text = Resource.GetString("KlubGrbSimbol");
                foreach (Grb.Oblik oblik in Grb.Oblici)
                {
                    // Each handler captures its own shield key, but reads izabraniSimbol when
                    // clicked, so it pairs that shape with the symbol current at click time.
                    string k = oblik.Kljuc;
                    AvatarView stavka = this.StavkaGrba(k, this.izabraniSimbol);
                    stavka.MouseLeftButtonUp += async (s, ev) => await this.PostaviGrb(k, this.izabraniSimbol);
                    this.pnlOblici.Children.Add(stavka);
                }
                // Symbol cells mirror the shape cells: each keeps its own symbol and takes
                // izabraniStit at click time.
                foreach (string sim in await Facade.Instance.SimboliGrba())
                {
                    AvatarView stavka = this.StavkaGrba(this.izabraniStit, sim);
                    stavka.MouseLeftButtonUp += async (snd, ev) => await this.PostaviGrb(this.izabraniStit, sim);
                    this.pnlPreseti.Children.Add(stavka);
                }
            }
            this.pnlPresetiSkrol.Visibility = Visibility.Visible;
        }

        /// <summary>Jedna celija galerije grbova: zadani stit i simbol u bojama kluba.</summary>
        private AvatarView StavkaGrba(string stit, string simbol)
        {
            // A 40x40 crest cell in the current picker colours; a malformed background colour
            // shows grey.
            return new AvatarView
            {
                Width = 40, Height = 40, Margin = new Thickness(0, 0, 4, 4),
                AvatarKind = (int)AvatarKind.Grb, AvatarRef = Grb.Sastavi(stit, simbol),
                TagColor = this.SaAlfom(this.pickerBoja.Hex, "#FF808080"),
                TagTextColor = this.SaAlfom(this.pickerBojaTeksta.Hex, "#FFFFFFFF"),
                Cursor = System.Windows.Input.Cursors.Hand
            };
        }

        /// <summary>Snima grb (odmah, izvan dijaloga) i odrazava ga u pregledu i galeriji.</summary>
        private async System.Threading.Tasks.Task PostaviGrb(string stit, string simbol)
        {
            // The save happens immediately and is not undone by Cancel; the panel that leads here
            // is shown only for existing clubs, so clubId is a real id.
            var k = await Facade.Instance.PostaviAvatarKluba(this.clubId, (int)AvatarKind.Grb, Grb.Sastavi(stit, simbol));
            // On failure the fields, preview and gallery keep their previous state and the gallery
            // stays open.
            if (!k.Ok) return;
            this.izabraniStit = stit;
            this.izabraniSimbol = simbol;
            this.avKlub.AvatarKind = (int)AvatarKind.Grb;
            this.avKlub.AvatarRef = Grb.Sastavi(stit, simbol);
            // Refreshing makes the shape row show the new symbol and the symbol row the new
            // shield.
            this.OsvjeziGaleriju();
            this.pnlPresetiSkrol.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Celije galerije preuzimaju boje kluba; oblici dobivaju izabrani simbol,
        /// a simboli izabrani stit.
        /// </summary>
        private void OsvjeziGaleriju()
        {
            // Colours are computed once and applied to every cell in both rows.
            string boja = this.SaAlfom(this.pickerBoja.Hex, "#FF808080");
            string bojaTeksta = this.SaAlfom(this.pickerBojaTeksta.Hex, "#FFFFFFFF");
            foreach (AvatarView stavka in this.pnlOblici.Children.OfType<AvatarView>())
            {
                // Shape cells keep their own shield and take the chosen symbol.
                Grb.Rastavi(stavka.AvatarRef, out string o, out string t);
                stavka.AvatarRef = Grb.Sastavi(o, this.izabraniSimbol);
                stavka.TagColor = boja;
                stavka.TagTextColor = bojaTeksta;
            }
            foreach (AvatarView stavka in this.pnlPreseti.Children.OfType<AvatarView>())
            {
                // Symbol cells keep their own symbol and take the chosen shield.
                Grb.Rastavi(stavka.AvatarRef, out string o, out string t);
                stavka.AvatarRef = Grb.Sastavi(this.izabraniStit, t);
                stavka.TagColor = boja;
                stavka.TagTextColor = bojaTeksta;
            }
        }

        /// <summary>Otprema odabranu sliku i postavlja je kao avatar kluba.</summary>
        private async void BtnAvatarUpload_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog { Filter = "Slike (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg" };
            if (dlg.ShowDialog() != true) return;
            byte[] bytes;
            // A file that cannot be read is logged and the click ends quietly, with nothing
            // uploaded.
            try { bytes = File.ReadAllBytes(dlg.FileName); }
            catch (Exception greska) { Dnevnik.Greska(greska); return; }
            // Disabling stops a repeat upload while one is in flight; the finally block re-enables
            // it even if the await throws.
            this.btnAvatarUpload.IsEnabled = false;
            try
            {
                var r = await Facade.Instance.UploadAvatarKluba(this.clubId, bytes, Path.GetFileName(dlg.FileName));
                // Item1 is the status and Item2 the new image reference; other statuses map to the
                // token-shortage or no-permission message and fall back to a generic error.
                if (r.Item1 == ClubService.UploadResult.Ok)
                {
                    this.avKlub.AvatarKind = (int)AvatarKind.Slika;
                    this.avKlub.AvatarRef = r.Item2;
                }
                else
                    MessageBox.Show(Resource.GetString(r.Item1 == ClubService.UploadResult.NedovoljnoTokena ? "KlubAvatarNedovoljno" : r.Item1 == ClubService.UploadResult.NemaPrava ? "KlubNemaPrava" : "KlubAvatarGreska"), "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally { this.btnAvatarUpload.IsEnabled = true; }
        }

        /// <summary>
        /// Text-change handler that repaints the preview whenever the tag is edited.
        /// </summary>
        private void Izgled_Promijenjen(object sender, System.Windows.Controls.TextChangedEventArgs e) { this.OsvjeziPregled(); }

        /// <summary>
        /// Repaints the tag preview from the pickers and the tag text, then pushes the same colours
        /// to the avatar and gallery.
        /// </summary>
        private void OsvjeziPregled()
        {
            this.brdPregled.Background = this.Cetka(this.pickerBoja.Hex);
            this.txtPregledTag.Foreground = this.Cetka(this.pickerBojaTeksta.Hex, Brushes.White);
            // An empty or blank tag previews as "TAG".
            this.txtPregledTag.Text = string.IsNullOrWhiteSpace(this.txtTag.Text) ? "TAG" : this.txtTag.Text.Trim();
            // Avatar u dijalogu i galerija prate boje znacke.
            if (this.avKlub != null)
            {
                this.avKlub.TagColor = this.SaAlfom(this.pickerBoja.Hex, "#FF808080");
                this.avKlub.TagTextColor = this.SaAlfom(this.pickerBojaTeksta.Hex, "#FFFFFFFF");
                this.OsvjeziGaleriju();
            }
        }

        /// <summary>
        /// Parses a colour string into a brush; a parse failure is logged and returns rezerva, or
        /// grey when none is given.
        /// </summary>
        private Brush Cetka(string hex, Brush rezerva = null)
        {
            try { return new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(hex)); }
            catch (Exception greska) { Dnevnik.Greska(greska); return rezerva ?? Brushes.Gray; }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // The name is checked only while the field is enabled, which means only for a new
            // club: at least 3 characters after trimming.
            if (this.txtIme.IsEnabled && this.Ime.Length < 3)
            {
                MessageBox.Show(Resource.GetString("KlubImeKratko"), "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The trimmed tag must be 2 to 4 characters long, e.g. "AB" and "ABCD" pass and "A" or
            // "ABCDE" are rejected.
            if (this.Tag.Length < 2 || this.Tag.Length > 4)
            {
                MessageBox.Show(Resource.GetString("KlubTagDuzina"), "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Setting DialogResult closes the window and tells the caller to read the properties.
            this.DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) { this.DialogResult = false; }
    }
}
