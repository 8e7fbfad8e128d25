/*
 * Builds the settings screen: a grouped list on the left picks one page, and each page loads its
 * data through Businnes.Facade.Facade when it is shown. The avatar, avatar-frame and three skin
 * galleries all follow one pattern: tiles hold their item in Tag, an "active" and a "selected"
 * value are kept side by side, and a repaint method derives borders, labels and the Save button
 * from those two values. A first click on a tile selects it, and a second click on a token item
 * offers a purchase. Check-box pages set a loading flag while they fill in values so that their
 * Changed handlers do not save. A language change arrives as a GlobalCache event, which re-applies
 * every text and rebuilds the navigation without losing the current page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace YambDesktop
{
  public partial class panelSettings : UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// Taken from Application.Current.MainWindow in the constructor; it stays null if the main
    /// window is not a MainWindow, and the save handlers call PostaviMojAvatar on it.
    /// </summary>
    public MainWindow mainWindow;

    // Stavka lijeve navigacije podešavanja, grupisana po naslovu grupe.
    private class SettingsNavItem
    {
      /// <summary>
      /// Identifies the page; PrikaziStranicu and GetHelpAnchor switch on this value.
      /// </summary>
      public string Key { get; set; }
      public string Title { get; set; }
      /// <summary>
      /// The list view groups items by this text, so items that share a localized group title
      /// appear under one header.
      /// </summary>
      public string GrupaNaslov { get; set; }
      public bool Placeholder { get; set; }
    }

    public panelSettings()
    {
      // DataContext is set to the control itself so that XAML bindings, such as the one for
      // SelectedLanguage, resolve against its properties.
      InitializeComponent();
      this.DataContext = this;
      mainWindow = Application.Current.MainWindow as MainWindow;
      SetTexts();
    }

    // Tekstovi iz resursa; jezik se može promijeniti u hodu, pa ih se osvježava i na LanguageChanged.
    private static string R(string key) => AppRes.Resource.GetString(key);

    /// <summary>
    /// Assigns every static label and button caption from resources. It runs once in the
    /// constructor and again from LanguageChanged, so any new label has to be added here to follow
    /// a language switch.
    /// </summary>
    private void SetTexts()
    {
      lblJezik.Text = R("IzaberiJezik");
      lblVazecaSifra.Text = R("PasswordCurent") + ":*";
      lblEmailNaslov.Text = R("EMail");
      lblEmailTrenutni.Text = R("SettEmailTrenutni");
      lblEmailNovi.Text = R("SettEmailNovi");
      lblNovaSifra.Text = R("NovaSifra") + ":*";
      lblSifraPonoviti.Text = R("SifraPonoviti") + ":*";
      btnEmailSave.Content = R("SnimiEmail");
      btnNewPassSave.Content = R("SnimiNovuSifru");
      lblAutoUpdate.Text = R("SettingsAutoUpdate");
      txtNotifNaslov.Text = R("SettNotifNaslov");
      txtUskoroPodnaslov.Text = R("SettUskoro");
      txtAvatarNaslov.Text = R("SettAvatarNaslov");
      btnSnimiAvatar.Content = R("SettSnimiPromjenu");
      txtRamNaslov.Text = R("SettRamAvatara");
      btnSnimiRam.Content = R("SettSnimiPromjenu");
      txtKockiceNaslov.Text = R("SettSkinKockica");
      txtTabelaNaslov.Text = R("SettSkinTabele");
      txtEfektiNaslov.Text = R("SettEfektiKolone");
      btnSnimiKockice.Content = R("SettSnimiPromjenu");
      btnSnimiTabela.Content = R("SettSnimiPromjenu");
      btnSnimiEfekti.Content = R("SettSnimiPromjenu");
      chkEfektProslave.Content = R("SettEfektProslave");
      lblNadimakNaslov.Text = R("SettNadimak");
      lblNadimakTrenutni.Text = R("SettNadimakTrenutni");
      lblNadimakNovi.Text = R("SettNadimakNovi");
      btnPromijeniNadimak.Content = R("SettNadimakPromijeni");
      lblZastavaNaslov.Text = R("SettZastavaNaslov");
      lblZastavaTrenutna.Text = R("SettZastavaTrenutna");
      lblZastavaIzaberi.Text = R("SettZastavaIzaberi");
      btnSnimiZastavu.Content = R("SettSnimiPromjenu");
      lblJavnaNaslov.Text = R("SettJavnaStranica");
      txtJavnaNapomena.Text = R("SettJavnaStranicaNapomena");
      chkJavnaStranica.Content = R("SettJavnaStranicaKvacica");
      btnOtvoriJavnu.Content = R("ProfilMojaStranica");
      lblBrisanjeNaslov.Text = R("SettBrisanjeNaloga");
      txtBrisanjeNapomena.Text = R("SettBrisanjeNapomena");
      btnObrisiNalog.Content = R("SettBrisanjeDugme");
    }

    /// <summary>
    /// The active pair is what the server holds now, and the selected pair is what the user
    /// clicked; Save is offered only while the two differ.
    /// </summary>
    private int aktivniAvatarKind;
    private string aktivniAvatarRef;
    private int selektovaniAvatarKind;
    private string selektovaniAvatarRef;
    /// <summary>
    /// Starts empty rather than null because OsvjeziJavnuAdresu and btnOtvoriJavnu_Click read its
    /// Length.
    /// </summary>
    private string mojaJavnaAdresa = "";
    /// <summary>
    /// Only real avatar tiles are listed here; the "add" tile is left out, so the repaint never
    /// casts its null Tag.
    /// </summary>
    private readonly List<Border> avatarTiles = new List<Border>();
    /// <summary>
    /// The vertical gap between the rows of a card: it is the bottom margin of the active label and
    /// the top margin of every RedUKartici row.
    /// </summary>
    private const double RazmakUKartici = 3;

    // --- skin galerije (kockice / tabela / efekti) ---
    // Isti obrazac kao galerija ramova.
    private class SkinGalerija
    {
      /// <summary>
      /// One of "kockice", "tabela" or "efekti"; it is passed to the facade calls and to
      /// PraviSkinPreview.
      /// </summary>
      public string Tip;
      public WrapPanel Wrap;
      public Button BtnSnimi;
      public TextBlock Status;
      /// <summary>
      /// Aktivni is the equipped skin Id and Selektovani is the clicked one. SelektovaniOwned is
      /// false while an unowned skin is selected, which keeps Save disabled.
      /// </summary>
      public string Aktivni = "";
      public string Selektovani = "";
      public bool SelektovaniOwned = true;
      public readonly List<Border> Tiles = new List<Border>();
    }
    private SkinGalerija galKockice, galTabela, galEfekti;
    /// <summary>
    /// Creates each gallery lazily on first request and caches it in its field. Any value other
    /// than "kockice" or "tabela" maps to the effects gallery.
    /// </summary>
    private SkinGalerija Galerija(string tip)
    {
      if (tip == "kockice") return galKockice ?? (galKockice = new SkinGalerija { Tip = "kockice", Wrap = wrapKockice, BtnSnimi = btnSnimiKockice, Status = txtKockiceStatus });
      if (tip == "tabela") return galTabela ?? (galTabela = new SkinGalerija { Tip = "tabela", Wrap = wrapTabela, BtnSnimi = btnSnimiTabela, Status = txtTabelaStatus });
      return galEfekti ?? (galEfekti = new SkinGalerija { Tip = "efekti", Wrap = wrapEfekti, BtnSnimi = btnSnimiEfekti, Status = txtEfektiStatus });
    }

    /// <summary>
    /// Rebuilds a gallery from scratch, clearing old tiles first so that a reload after a purchase
    /// does not duplicate them. The active Id is the item flagged Aktivan, or else the first item,
    /// or else "". For example, with items A and B and neither flagged, A becomes active. Selection
    /// is reset to the active item, and one GetSkinJson call is awaited per item, in list order,
    /// before the repaint.
    /// </summary>
    private async Task UcitajSkinStranicu(string tip)
    {
      var g = Galerija(tip);
      g.Wrap.Children.Clear();
      g.Tiles.Clear();
      g.Status.Text = "";
      var lista = await Businnes.Facade.Facade.Instance.GetSkins(tip);
      var aktivni = lista.FirstOrDefault(s => s.Aktivan)?.Id ?? lista.FirstOrDefault()?.Id ?? "";
      g.Aktivni = aktivni; g.Selektovani = aktivni; g.SelektovaniOwned = true;
      foreach (var info in lista)
      {
        var json = await Businnes.Facade.Facade.Instance.GetSkinJson(tip, info.Id);
        g.Wrap.Children.Add(NapraviSkinTile(g, info, json));
      }
      OsvjeziSkinTiles(g);
    }
    // Mali pregled skina u kartici; efekti se prikazuju na trenutno aktivnoj tabeli.
    private static UIElement PraviSkinPreview(string tip, string json)
    {
      try
      {
        var opts = new System.Text.Json.JsonSerializerOptions();
        if (tip == "kockice")
        {
          var d = System.Text.Json.JsonSerializer.Deserialize<Common.Skinovi.DiceSkin>(json, opts);
          var sp = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
          sp.Children.Add(new SkinRender.DiceFaceView { Width = 46, Height = 46, Value = 5, Skin = d });
          sp.Children.Add(new SkinRender.DiceFaceView { Width = 46, Height = 46, Value = 3, Locked = true, Skin = d, Margin = new Thickness(4, 0, 0, 0) });
          return sp;
        }
        if (tip == "tabela")
        {
          var d = System.Text.Json.JsonSerializer.Deserialize<Common.Skinovi.TableSkin>(json, opts);
          return new SkinRender.TableView { Width = 96, Height = 64, Skin = d };
        }
        var e = System.Text.Json.JsonSerializer.Deserialize<Common.Skinovi.EffectSkin>(json, opts);
        return new SkinRender.EffectView { Width = 150, Height = 64, Skin = e, PodlogaTabela = SkinCache.Tabela };
      }
      catch (Exception ex)
      {
        Businnes.Dnevnik.Greska(ex);
        return new Border { Width = 64, Height = 64, Background = Brushes.LightGray };
      }
    }

    // Ime proizvoda: lokalizacija po Id-u (SkinNaziv_<kind>_<variant>) pa naziv iz servera kao rezerva.
    private static string SkinIme(string id, string nazivIzJsona)
    {
      // Dashes in the Id become underscores to form the resource key; for example, Id "x-2" looks
      // up "SkinNaziv_x_2". A null Id gives the key "SkinNaziv_".
      var key = "SkinNaziv_" + (id ?? "").Replace('-', '_');
      var loc = R(key);
      // A missing or blank translation falls back to the name sent by the server.
      if (!string.IsNullOrWhiteSpace(loc)) return loc;
      return nazivIzJsona;
    }
    /// <summary>
    /// An Id ending in "-0" counts as the standard variant; a null Id is treated as "".
    /// </summary>
    private static bool JeStandardni(string id) => (id ?? "").EndsWith("-0");
    // Opis cijene u dvije linije: cijena u tokenima, pa trajanje.
    private static string CijenaIPeriod(Businnes.Service.PlayerService.SkinInfo info)
    {
      // A standard variant, or any item priced at zero or less, is shown as free, whatever its
      // duration.
      if (JeStandardni(info.Id) || info.Cijena <= 0) return R("SkinBesplatno") ?? "Besplatno";
      var cijena = string.Format(R("SkinCijenaTokena") ?? "{0} tokena", info.Cijena);
      // A duration of 0 means permanent; otherwise it is a number of days. For example, a price of
      // 50 and a duration of 30 give "50 tokena" on the first line and "30 dana" on the second
      // when no resource overrides the format.
      var period = info.Trajanje == 0 ? (R("SkinTrajno") ?? "trajno")
                                      : string.Format(R("SkinTrajanjeDana") ?? "{0} dana", info.Trajanje);
      return cijena + "\n" + period;
    }
    /// <summary>
    /// The card's child order is fixed: 0 is the active label, 1 the preview, 2 the title, 3 the
    /// price, 4 the expiry. OsvjeziSkinTiles reads children 0 and 4 by index, so the order must be
    /// kept.
    /// </summary>
    private Border NapraviSkinTile(SkinGalerija g, Businnes.Service.PlayerService.SkinInfo info, string json)
    {
      var stack = new StackPanel();
      stack.Children.Add(NapraviOznakuAktivan());
      stack.Children.Add(PraviSkinPreview(g.Tip, json));
      var naslov = RedUKartici(100, 15, 11, false);
      // Only standard variants get a name line; other items leave the title row empty, and the row
      // still takes its fixed height.
      naslov.Text = JeStandardni(info.Id) ? SkinIme(info.Id, info.Naziv) : "";
      stack.Children.Add(naslov);
      var opis = RedUKartici(100, 26, 10, false);
      // Trimming is turned off so that the two-line price text from CijenaIPeriod is not cut with
      // an ellipsis.
      opis.TextTrimming = TextTrimming.None;
      opis.Foreground = Brushes.Gray;
      opis.Text = CijenaIPeriod(info);
      stack.Children.Add(opis);
      stack.Children.Add(RedUKartici(100, 14, 10, true));
      var bt = new Border
      {
        Padding = new Thickness(4), Margin = new Thickness(5), BorderThickness = new Thickness(2),
        CornerRadius = new CornerRadius(4), Cursor = Cursors.Hand,
        Child = stack, Tag = info
      };
      // Each handler captures its own gallery and item, so a click always acts on the tile that
      // was clicked, even after a reload.
      bt.MouseLeftButtonUp += async (s, e) => await SkinTileKlik(g, info);
      g.Tiles.Add(bt);
      return bt;
    }
    /// <summary>
    /// Repaints every card from the gallery state. The selected card gets a blue border and a light
    /// fill, which takes precedence over the gold border of the active card; unrelated cards get
    /// transparent borders.
    /// </summary>
    private void OsvjeziSkinTiles(SkinGalerija g)
    {
      foreach (var b in g.Tiles)
      {
        var info = (Businnes.Service.PlayerService.SkinInfo)b.Tag;
        var aktivan = info.Id == g.Aktivni;
        var selektovan = info.Id == g.Selektovani;
        b.BorderBrush = selektovan ? Brushes.DodgerBlue : (aktivan ? Brushes.DarkGoldenrod : Brushes.Transparent);
        b.Background = selektovan ? new SolidColorBrush(Color.FromRgb(0xEA, 0xF3, 0xFB)) : Brushes.Transparent;
        var sp = (StackPanel)b.Child;
        ((TextBlock)sp.Children[0]).Text = aktivan ? R("SettAvatarAktivan") : "";
        var redIstice = (TextBlock)sp.Children[4];
        // The expiry date is converted from UTC to local time before formatting; items with no
        // expiry get an empty row.
        var isticeLokalno = info.IsticeUtc?.ToLocalTime();
        redIstice.Text = isticeLokalno != null ? string.Format(R("RamIstice") ?? "ističe {0}", AppRes.Datum.Kratki(isticeLokalno.Value)) : "";
        redIstice.Foreground = aktivan ? Brushes.DarkGoldenrod : Brushes.Gray;
      }
      // Save is allowed only for a selection that differs from the active skin and that the user
      // owns.
      g.BtnSnimi.IsEnabled = g.Selektovani != g.Aktivni && g.SelektovaniOwned;
    }
    /// <summary>
    /// A click on a tile that is not yet selected only moves the selection. A second click on the
    /// selected tile offers a purchase, and only for token items.
    /// </summary>
    private async Task SkinTileKlik(SkinGalerija g, Businnes.Service.PlayerService.SkinInfo info)
    {
      if (info.Id != g.Selektovani)
      {
        g.Selektovani = info.Id; g.SelektovaniOwned = info.Owned;
        OsvjeziSkinTiles(g); return;
      }
      if (info.Tip != "token") return;
      // The confirmation shows duration first, then price, matching the {0} and {1} order of the
      // fallback format.
      var ok = MessageBox.Show(string.Format(R("RamKupiPeriod") ?? "Kupiti na {0} dana za {1} tokena?", info.Trajanje, info.Cijena),
        "Yamb Arena", MessageBoxButton.YesNo, MessageBoxImage.Question);
      if (ok != MessageBoxResult.Yes) return;
      var r = await Businnes.Facade.Facade.Instance.BuySkin(g.Tip, info.Id);
      if (r == Businnes.Service.PlayerService.BuyFrameResult.Ok)
      {
        // The Id is kept before the reload because UcitajSkinStranicu resets the selection to the
        // active skin. It is selected again, now marked as owned, so Save becomes available right
        // away.
        var kupljeni = info.Id;
        await UcitajSkinStranicu(g.Tip);
        g.Selektovani = kupljeni; g.SelektovaniOwned = true; OsvjeziSkinTiles(g);
      }
      else MessageBox.Show(r == Businnes.Service.PlayerService.BuyFrameResult.NedovoljnoTokena ? R("RamNemaTokena") : R("RamKupovinaGreska"),
        "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
    }
    private async Task SnimiSkin(string tip)
    {
      var g = Galerija(tip);
      // Repeats the condition that enables the button, so a stale click does nothing.
      if (g.Selektovani == g.Aktivni || !g.SelektovaniOwned) return;
      // The button is disabled for the duration of the request to prevent double submission.
      g.BtnSnimi.IsEnabled = false;
      var ok = await Businnes.Facade.Facade.Instance.EquipSkin(tip, g.Selektovani);
      if (ok)
      {
        g.Aktivni = g.Selektovani;
        // Iscrtavanje čita keš, pa se on osvježava odmah nakon promjene.
        await SkinCache.Ucitaj();
        OsvjeziSkinTiles(g);
        g.Status.Text = R("SettIzmjenaSacuvana");
      }
      else
      {
        g.Status.Text = R("SettAvatarGreska");
        // After a failure the selection is unchanged, so the button is re-enabled to allow a
        // retry.
        g.BtnSnimi.IsEnabled = true;
      }
    }
    private async void btnSnimiKockice_Click(object sender, RoutedEventArgs e) => await SnimiSkin("kockice");
    private async void btnSnimiTabela_Click(object sender, RoutedEventArgs e) => await SnimiSkin("tabela");
    private async void btnSnimiEfekti_Click(object sender, RoutedEventArgs e) => await SnimiSkin("efekti");

    // --- efekat proslave kolone (lokalno podešavanje) ---
    private bool ucitavamProslavu;
    /// <summary>
    /// Reads the local WinCelebration setting with "true" as its default. The box ends up checked
    /// unless the stored text parses as false: "abc" gives checked, "False" gives unchecked. The
    /// flag stops the Changed handler from writing the value back while it is being loaded.
    /// </summary>
    private void UcitajProslavuPrekidac()
    {
      ucitavamProslavu = true;
      var vr = Businnes.Facade.Facade.Instance.GetSetting(Common.SettingsEnum.WinCelebration, "true");
      chkEfektProslave.IsChecked = !bool.TryParse(vr, out var ukljuceno) || ukljuceno;
      ucitavamProslavu = false;
    }
    private async void chkEfektProslave_Changed(object sender, RoutedEventArgs e)
    {
      if (ucitavamProslavu) return;
      // Saves "True" or "False"; an indeterminate box counts as unchecked.
      await Businnes.Facade.Facade.Instance.SaveSetting(Common.SettingsEnum.WinCelebration,
        (chkEfektProslave.IsChecked == true).ToString());
    }

    // --- notifikacije (isključene kategorije; prazno = sve uključene) ---
    private bool ucitavamNotif = true;
    private void UcitajNotifPrekidace()
    {
      ucitavamNotif = true;
      // The setting is a comma-separated list of turned-off categories, trimmed and compared
      // case-insensitively. For example, " Nagrade, pokloni" turns off exactly the rewards and
      // gifts boxes. An empty or missing value leaves every box checked.
      var iskljucene = new HashSet<string>((Businnes.Facade.Facade.Instance.GetSetting(Common.SettingsEnum.NotifOff, "")
        ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), StringComparer.OrdinalIgnoreCase);
      chkNotifBedzevi.IsChecked = !iskljucene.Contains("bedzevi");
      chkNotifNagrade.IsChecked = !iskljucene.Contains("nagrade");
      chkNotifPokloni.IsChecked = !iskljucene.Contains("pokloni");
      chkNotifReferral.IsChecked = !iskljucene.Contains("referral");
      // The leagues check box is stored under the key "klubovi".
      chkNotifLige.IsChecked = !iskljucene.Contains("klubovi");
      ucitavamNotif = false;
    }
    /// <summary>
    /// Rebuilds the whole off-list from all five boxes on every change, rather than toggling a
    /// single entry. When every box is checked, the saved value is the empty string.
    /// </summary>
    private async void chkNotif_Changed(object sender, RoutedEventArgs e)
    {
      if (ucitavamNotif) return;
      var iskljucene = new List<string>();
      if (chkNotifBedzevi.IsChecked != true) iskljucene.Add("bedzevi");
      if (chkNotifNagrade.IsChecked != true) iskljucene.Add("nagrade");
      if (chkNotifPokloni.IsChecked != true) iskljucene.Add("pokloni");
      if (chkNotifReferral.IsChecked != true) iskljucene.Add("referral");
      if (chkNotifLige.IsChecked != true) iskljucene.Add("klubovi");
      await Businnes.Facade.Facade.Instance.SaveSetting(Common.SettingsEnum.NotifOff, string.Join(",", iskljucene));
    }

    // --- e-mail grupe (server pamti listu isključenih grupa) ---
    private bool ucitavamEmail = true;
    /// <summary>
    /// Same loading-flag pattern as the notification boxes, but the off-list comes from the server.
    /// A null reply is treated as "", which means every group is on.
    /// </summary>
    private async Task UcitajEmailGrupe()
    {
      ucitavamEmail = true;
      var neg = new HashSet<string>((await Businnes.Facade.Facade.Instance.GetEmailGroups() ?? "")
        .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), StringComparer.OrdinalIgnoreCase);
      chkEmailReengage.IsChecked = !neg.Contains("reengage");
      chkEmailTurniri.IsChecked = !neg.Contains("turniri");
      chkEmailPromo.IsChecked = !neg.Contains("promo");
      ucitavamEmail = false;
    }
    private async void chkEmailGrupa_Changed(object sender, RoutedEventArgs e)
    {
      if (ucitavamEmail) return;
      var neg = new List<string>();
      if (chkEmailReengage.IsChecked != true) neg.Add("reengage");
      if (chkEmailTurniri.IsChecked != true) neg.Add("turniri");
      if (chkEmailPromo.IsChecked != true) neg.Add("promo");
      // Sends the complete list of unchecked groups each time, joined by commas.
      await Businnes.Facade.Facade.Instance.SetEmailGroups(string.Join(",", neg));
    }

    // --- ram avatara ---
    // Okvir 0 (bez rama) uvijek prvi, pa oni u posjedu, pa ostali.
    private class RamTileInfo
    {
      /// <summary>
      /// 0 is reserved for "no frame"; other Ids are parsed from the server's string Id.
      /// </summary>
      public int FrameId;
      public bool Owned;
      public string Tip;
      public int Cijena;
      public int Trajanje;
      public DateTime? IsticeUtc;
    }
    /// <summary>
    /// Same active/selected pair as the skin galleries, keyed by numeric frame Id.
    /// </summary>
    private int aktivniFrame, selektovaniFrame;
    private bool selektovaniOwned = true;
    private readonly List<Border> ramTiles = new List<Border>();

    /// <summary>
    /// Rebuilds the frame gallery. The active frame comes from the cached logged-in user, or 0 when
    /// there is none, and the selection is reset to it.
    /// </summary>
    private async Task UcitajRamStranicu()
    {
      wrapRamovi.Children.Clear();
      ramTiles.Clear();
      txtRamStatus.Text = "";
      aktivniFrame = Businnes.GlobalCache.Instance.LoggedUser?.AvatarFrame ?? 0;
      selektovaniFrame = aktivniFrame;
      selektovaniOwned = true;

      // Frame 0 = bez okvira.
      wrapRamovi.Children.Add(NapraviRamTile(new RamTileInfo { FrameId = 0, Owned = true, Tip = "sistem" }, R("SettBezRama")));

      var lista = await Businnes.Facade.Facade.Instance.GetFrames();
      // OrderBy is stable, so owned frames come first and both groups keep the order the server
      // sent.
      foreach (var info in lista.OrderBy(x => x.Owned ? 0 : 1)) // u posjedu naprijed
      {
        // A non-numeric Id leaves id at 0, the same FrameId as the no-frame tile.
        int.TryParse(info.Id, out var id);
        var t = new RamTileInfo { FrameId = id, Owned = info.Owned, Tip = info.Tip, Cijena = info.Cijena, Trajanje = info.Trajanje,
                                   IsticeUtc = info.IsticeUtc?.ToLocalTime() };
        wrapRamovi.Children.Add(NapraviRamTile(t, ""));
      }
      OsvjeziRamTiles();
    }

    private Border NapraviRamTile(RamTileInfo info, string donjaLabela)
    {
      var u = Businnes.GlobalCache.Instance.LoggedUser;
      // Every frame is previewed around the user's current avatar. With no logged-in user, the
      // preview uses kind 0 and reference "1".
      var av = new Controls.AvatarView { Width = 64, Height = 64, AvatarKind = u?.AvatarKind ?? 0, AvatarRef = u?.AvatarRef ?? "1", AvatarFrame = info.FrameId };
      // Frame cards have only three children (active label, avatar, label), and OsvjeziRamTiles
      // reads index 2 as the label.
      var labela = RedUKartici(84, 26, 10, true);
      labela.TextTrimming = TextTrimming.None;
      labela.TextWrapping = TextWrapping.Wrap;
      labela.Text = donjaLabela;
      var stack = new StackPanel();
      stack.Children.Add(NapraviOznakuAktivan());
      stack.Children.Add(av);
      stack.Children.Add(labela);
      var bt = new Border
      {
        Padding = new Thickness(4), Margin = new Thickness(5), BorderThickness = new Thickness(2),
        CornerRadius = new CornerRadius(4), Cursor = Cursors.Hand,
        Child = stack, Tag = info
      };
      // Unlike the avatar tiles, clicks here go through RamTileKlik, which can lead to a purchase.
      bt.MouseLeftButtonUp += async (s, e) => await RamTileKlik(info);
      ramTiles.Add(bt);
      return bt;
    }

    /// <summary>
    /// Chooses each frame's bottom label by priority. The active frame shows its expiry in gold. A
    /// frame that is not owned shows its price and period for token frames, or the event text for
    /// others. Any other owned frame shows its expiry in grey. Frame 0 always uses the "no frame"
    /// text in place of an expiry.
    /// </summary>
    private void OsvjeziRamTiles()
    {
      foreach (var b in ramTiles)
      {
        var info = (RamTileInfo)b.Tag;
        var aktivan = info.FrameId == aktivniFrame;
        var selektovan = info.FrameId == selektovaniFrame;
        b.BorderBrush = selektovan ? Brushes.DodgerBlue : (aktivan ? Brushes.DarkGoldenrod : Brushes.Transparent);
        b.Background = selektovan ? new SolidColorBrush(Color.FromRgb(0xEA, 0xF3, 0xFB)) : Brushes.Transparent;
        var sp = (StackPanel)b.Child;
        ((TextBlock)sp.Children[0]).Text = aktivan ? R("SettAvatarAktivan") : "";
        var labela = (TextBlock)sp.Children[2];
        var istice = info.IsticeUtc.HasValue
          ? string.Format(R("RamIstice") ?? "ističe {0}", AppRes.Datum.Kratki(info.IsticeUtc.Value.ToLocalTime())) : "";
        if (info.FrameId == 0) istice = R("SettBezRama");
        if (aktivan)
        {
          labela.Text = istice;
          labela.Foreground = Brushes.DarkGoldenrod;
        }
        else if (!info.Owned)
        {
          if (info.Tip == "token")
          {
            var cijena = string.Format(R("SkinCijenaTokena") ?? "{0} tokena", info.Cijena);
            var period = info.Trajanje == 0 ? R("SkinTrajno") : string.Format(R("SkinTrajanjeDana") ?? "{0} dana", info.Trajanje);
            labela.Text = cijena + "\n" + period;
          }
          else labela.Text = R("RamEvent");
          labela.Foreground = Brushes.Gray;
        }
        else
        {
          labela.Text = istice;
          labela.Foreground = Brushes.Gray;
        }
      }
      // Mirrors the skin galleries: Save needs a different, owned selection.
      btnSnimiRam.IsEnabled = selektovaniFrame != aktivniFrame && selektovaniOwned;
    }

    private async Task RamTileKlik(RamTileInfo info)
    {
      // The first click selects; later clicks on the selected tile may buy it.
      if (info.FrameId != selektovaniFrame)
      {
        selektovaniFrame = info.FrameId; selektovaniOwned = info.Owned;
        OsvjeziRamTiles(); return;
      }
      if (info.Tip != "token") return;
      // An owned timed token frame passes this check, so clicking it again offers to buy another
      // period.
      if (info.Trajanje == 0 && info.Owned) return; // trajni ram u posjedu nema šta da se produži
      await KupiRam(info);
    }

    private async Task KupiRam(RamTileInfo info)
    {
      // Permanent frames (duration 0) and timed frames use different confirmation texts; the timed
      // text takes duration, then price.
      var pitanje = info.Trajanje == 0
        ? string.Format(R("RamKupiTrajno") ?? "Kupiti trajno za {0} tokena?", info.Cijena)
        : string.Format(R("RamKupiPeriod") ?? "Kupiti na {0} dana za {1} tokena? (može se produžavati)", info.Trajanje, info.Cijena);
      if (MessageBox.Show(pitanje, "Yamb Arena", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
      var r = await Businnes.Facade.Facade.Instance.BuyFrame(info.FrameId.ToString());
      if (r == Businnes.Service.PlayerService.BuyFrameResult.Ok)
      {
        // Kept across the reload, which resets the selection to the active frame, and then
        // re-selected as owned.
        var kupljeni = info.FrameId;
        await UcitajRamStranicu();
        selektovaniFrame = kupljeni; selektovaniOwned = true; OsvjeziRamTiles();
      }
      else MessageBox.Show(r == Businnes.Service.PlayerService.BuyFrameResult.NedovoljnoTokena ? R("RamNemaTokena") : R("RamKupovinaGreska"),
        "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private async void btnSnimiRam_Click(object sender, RoutedEventArgs e)
    {
      // Guards against stale clicks, since the button can still be enabled from an earlier state.
      if (selektovaniFrame == aktivniFrame) return;
      btnSnimiRam.IsEnabled = false;
      var u = Businnes.GlobalCache.Instance.LoggedUser;
      // Saves the user's current avatar kind and reference unchanged, with only the frame
      // replaced.
      if (await Businnes.Facade.Facade.Instance.SaveAvatar(u.AvatarKind, u.AvatarRef, selektovaniFrame))
      {
        aktivniFrame = selektovaniFrame;
        OsvjeziRamTiles();
        mainWindow.PostaviMojAvatar();
        txtRamStatus.Text = R("SettIzmjenaSacuvana");
      }
      else
      {
        txtRamStatus.Text = R("SettAvatarGreska");
        btnSnimiRam.IsEnabled = true;
      }
    }

    // Oznaka aktivnog na vrhu kartice; red postoji uvijek da sve kartice imaju istu visinu.
    private static TextBlock NapraviOznakuAktivan()
    {
      // The text starts empty and is filled in by the repaint methods for the active card only.
      return new TextBlock
      {
        Text = "",
        Height = 14, Margin = new Thickness(0, 0, 0, RazmakUKartici), FontSize = 10, FontWeight = FontWeights.Bold,
        Foreground = Brushes.DarkGoldenrod, HorizontalAlignment = HorizontalAlignment.Center,
        TextAlignment = TextAlignment.Center
      };
    }

    // Jedan red teksta unutar kartice, fiksne širine i visine, skraćen elipsom po znaku.
    private static TextBlock RedUKartici(double sirina, double visina, double fontVelicina, bool bold)
    {
      // Rows have a fixed width and height so that cards in a WrapPanel line up regardless of
      // their text; long single-line text is cut with a trailing ellipsis.
      return new TextBlock
      {
        Width = sirina, Height = visina, Margin = new Thickness(0, RazmakUKartici, 0, 0), FontSize = fontVelicina,
        FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
        TextAlignment = TextAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis
      };
    }

    // --- avatari: dodavanje, vlastiti (kind 2) i ponuđeni (kind 0) ---
    private async Task UcitajAvatarStranicu()
    {
      // Order of the gallery: the "add" tile first, then the user's uploaded avatars as kind 2,
      // then the preset avatars as kind 0. Selection and active state start from the cached user,
      // with defaults kind 0 and reference "1".
      wrapAvatari.Children.Clear();
      avatarTiles.Clear();
      txtAvatarStatus.Text = "";
      aktivniAvatarKind = Businnes.GlobalCache.Instance.LoggedUser?.AvatarKind ?? 0;
      aktivniAvatarRef = Businnes.GlobalCache.Instance.LoggedUser?.AvatarRef ?? "1";
      selektovaniAvatarKind = aktivniAvatarKind;
      selektovaniAvatarRef = aktivniAvatarRef;
      wrapAvatari.Children.Add(NapraviDodajTile());
      foreach (var r in await Businnes.Facade.Facade.Instance.GetMyAvatars())
        wrapAvatari.Children.Add(NapraviAvatarTile(2, r));
      foreach (var r in await Businnes.Facade.Facade.Instance.GetPresetAvatars())
        wrapAvatari.Children.Add(NapraviAvatarTile(0, r));
      OsvjeziAvatarTiles();
    }

    private Border NapraviAvatarTile(int kind, string r)
    {
      // The Tag is "kind|ref", for example "2|abc". The repaint compares these strings, so the
      // same reference under different kinds counts as a different avatar.
      var av = new Controls.AvatarView { Width = 64, Height = 64, AvatarKind = kind, AvatarRef = r };
      var stack = new StackPanel();
      stack.Children.Add(NapraviOznakuAktivan());
      stack.Children.Add(av);
      stack.Children.Add(RedUKartici(64, 14, 10, false));
      var bt = new Border
      {
        Padding = new Thickness(4), Margin = new Thickness(5), BorderThickness = new Thickness(2),
        CornerRadius = new CornerRadius(4), Cursor = Cursors.Hand,
        Child = stack, Tag = kind + "|" + r
      };
      // Selecting an avatar is purely local; nothing is sent until Save is pressed.
      bt.MouseLeftButtonUp += (s, e) =>
      {
        selektovaniAvatarKind = kind;
        selektovaniAvatarRef = r;
        OsvjeziAvatarTiles();
      };
      avatarTiles.Add(bt);
      return bt;
    }

    private Border NapraviDodajTile()
    {
      var plus = new TextBlock
      {
        Text = "+", FontSize = 30, FontWeight = FontWeights.Bold, Foreground = Brushes.Gray,
        HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
      };
      var okvir = new Border
      {
        Width = 64, Height = 64, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(4), Background = new SolidColorBrush(Color.FromRgb(0xF0, 0xF0, 0xF0)),
        Child = plus
      };
      var natpis = RedUKartici(64, 14, 10, false);
      natpis.Text = R("SettDodajAvatar");
      var stack = new StackPanel();
      stack.Children.Add(NapraviOznakuAktivan());
      stack.Children.Add(okvir);
      stack.Children.Add(natpis);
      // The add tile uses a slightly different padding and margin, has no Tag and is not kept in
      // avatarTiles.
      var bt = new Border { Padding = new Thickness(5), Margin = new Thickness(6), Cursor = Cursors.Hand, Child = stack };
      bt.MouseLeftButtonUp += async (s, e) => await OtvoriUploadDijalog();
      return bt;
    }

    private async Task OtvoriUploadDijalog()
    {
      var dlg = new AvatarUploadDialog { Owner = Application.Current.MainWindow };
      // Only a dialog that closed with true and returned a new reference causes a reload.
      if (dlg.ShowDialog() == true && dlg.NoviAvatarRef != null)
      {
        // The reload resets the selection to the active avatar, so the new upload is selected
        // afterwards as a kind 2 avatar, which enables Save.
        await UcitajAvatarStranicu();
        selektovaniAvatarKind = 2;
        selektovaniAvatarRef = dlg.NoviAvatarRef;
        OsvjeziAvatarTiles();
      }
    }

    /// <summary>
    /// Active and selected states are compared as "kind|ref" strings built the same way as the tile
    /// Tags. The Save button depends only on whether the two strings differ.
    /// </summary>
    private void OsvjeziAvatarTiles()
    {
      var sel = selektovaniAvatarKind + "|" + selektovaniAvatarRef;
      var akt = aktivniAvatarKind + "|" + aktivniAvatarRef;
      foreach (var b in avatarTiles)
      {
        var tag = (string)b.Tag;
        var aktivan = tag == akt;
        var selektovan = tag == sel;
        b.BorderBrush = selektovan ? Brushes.DodgerBlue : (aktivan ? Brushes.DarkGoldenrod : Brushes.Transparent);
        b.Background = selektovan ? new SolidColorBrush(Color.FromRgb(0xEA, 0xF3, 0xFB)) : Brushes.Transparent;
        ((TextBlock)((StackPanel)b.Child).Children[0]).Text = aktivan ? R("SettAvatarAktivan") : "";
      }
      btnSnimiAvatar.IsEnabled = sel != akt;
    }

    private async void btnSnimiAvatar_Click(object sender, RoutedEventArgs e)
    {
      var sel = selektovaniAvatarKind + "|" + selektovaniAvatarRef;
      var akt = aktivniAvatarKind + "|" + aktivniAvatarRef;
      // Nothing is saved when there is no selected reference, or when the selection equals the
      // active avatar.
      if (selektovaniAvatarRef == null || sel == akt) return;
      btnSnimiAvatar.IsEnabled = false;
      // Keeps the current frame and changes only the avatar.
      if (await Businnes.Facade.Facade.Instance.SaveAvatar(selektovaniAvatarKind, selektovaniAvatarRef, Businnes.GlobalCache.Instance.LoggedUser?.AvatarFrame ?? 0))
      {
        aktivniAvatarKind = selektovaniAvatarKind;
        aktivniAvatarRef = selektovaniAvatarRef;
        OsvjeziAvatarTiles();
        mainWindow.PostaviMojAvatar();
        txtAvatarStatus.Text = R("SettIzmjenaSacuvana");
      }
      else
      {
        txtAvatarStatus.Text = R("SettAvatarGreska");
        btnSnimiAvatar.IsEnabled = true;
      }
    }

    /// <summary>
    /// Display names used in place of the RegionInfo name, keyed by lower-case ISO code.
    /// </summary>
    private static readonly Dictionary<string, string> ImeZemljeOverride = new Dictionary<string, string>
    {
      { "ba", "Bosna i Hercegovina" } // .NET pise "Bosnia and Herzegovina"
    };

    private void lbNav_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      PrikaziStranicu(lbNav.SelectedItem as SettingsNavItem);
    }

    /// <summary>
    /// Every page is collapsed first, so at most one page is visible afterwards; a null item leaves
    /// all pages hidden. Each case then shows its page and starts the loads that page needs. Async
    /// loads are started with "_ =" and not awaited, so the page appears first and fills in when
    /// the replies arrive.
    /// </summary>
    private void PrikaziStranicu(SettingsNavItem item)
    {
      pgOsnovna.Visibility = Visibility.Collapsed;
      pgJavnaStranica.Visibility = Visibility.Collapsed;
      pgBrisanje.Visibility = Visibility.Collapsed;
      pgUpdate.Visibility = Visibility.Collapsed;
      pgSifra.Visibility = Visibility.Collapsed;
      pgNotifikacije.Visibility = Visibility.Collapsed;
      pgAvatar.Visibility = Visibility.Collapsed;
      pgRam.Visibility = Visibility.Collapsed;
      pgKockice.Visibility = Visibility.Collapsed;
      pgTabela.Visibility = Visibility.Collapsed;
      pgEfekti.Visibility = Visibility.Collapsed;
      pgUskoro.Visibility = Visibility.Collapsed;

      if (item == null) return;

      switch (item.Key)
      {
        case "osnovna":
          pgOsnovna.Visibility = Visibility.Visible;
          // The nickname load is started but not awaited; the flag and e-mail parts fill in
          // synchronously from cached data.
          UcitajNadimakStranicu();
          UcitajZastavuStranicu();
          OsvjeziEmail();
          txtEmailStatus.Text = "";
          txtEMail.Text = "";
          break;

        case "update":
          pgUpdate.Visibility = Visibility.Visible;
          break;
        case "javnaStranica":
          pgJavnaStranica.Visibility = Visibility.Visible;
          UcitajJavnuStranicu();
          break;
        case "brisanje":
          pgBrisanje.Visibility = Visibility.Visible;
          break;

        case "sifra":
          pgSifra.Visibility = Visibility.Visible;
          break;
        case "notifikacije":
          pgNotifikacije.Visibility = Visibility.Visible;
          UcitajNotifPrekidace();
          _ = UcitajEmailGrupe();
          break;
        case "avatar":
          pgAvatar.Visibility = Visibility.Visible;
          UcitajAvatarStranicu();
          break;
        case "ram":
          pgRam.Visibility = Visibility.Visible;
          _ = UcitajRamStranicu();
          break;
        case "skinKockica":
          pgKockice.Visibility = Visibility.Visible;
          _ = UcitajSkinStranicu("kockice");
          break;
        case "skinTabele":
          pgTabela.Visibility = Visibility.Visible;
          _ = UcitajSkinStranicu("tabela");
          break;
        case "efektiKolone":
          pgEfekti.Visibility = Visibility.Visible;
          // The local celebration switch is set synchronously, before the effects gallery starts
          // its server load.
          UcitajProslavuPrekidac();
          _ = UcitajSkinStranicu("efekti");
          break;
        default:
          // Any key without its own case shows the generic placeholder page, titled with the
          // item's text.
          txtUskoroNaslov.Text = item.Title;
          txtUskoroPodnaslov.Text = R("SettUskoro");
          pgUskoro.Visibility = Visibility.Visible;
          break;
      }
    }

    /// <summary>
    /// Clears the input and status, shows the cached nickname, then asks the server for the price
    /// of the next change and any cooldown. When no info comes back, only the price line is cleared
    /// and the button state is left as it was.
    /// </summary>
    private async Task UcitajNadimakStranicu()
    {
      txtNadimakStatus.Text = "";
      txtNadimakNovi.Text = "";
      txtNadimakTrenutni.Text = Businnes.GlobalCache.Instance.LoggedUser?.NickName ?? "";
      var info = await Businnes.Facade.Facade.Instance.NickInfo();
      if (info == null) { txtNadimakCijena.Text = ""; return; }

      txtNadimakCijena.Text = string.Format(R("SettNadimakCijenaFmt") ?? "Cijena: {0} tokena", info.CijenaSljedece);
      // While a cooldown runs, the button is disabled and the remaining time is shown in whole
      // days.
      if (info.CooldownSekundi > 0)
      {
        btnPromijeniNadimak.IsEnabled = false;
        txtNadimakStatus.Foreground = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55));
        txtNadimakStatus.Text = string.Format(R("SettNadimakCooldownFmt") ?? "Sljedeća promjena za {0} dana.", DaniIzSekundi(info.CooldownSekundi));
      }
      else
        btnPromijeniNadimak.IsEnabled = true;
    }

    /// <summary>
    /// Rounds up to whole days: 86400 s gives 1, 90000 s gives 2, and 1 s gives 1.
    /// </summary>
    private static int DaniIzSekundi(int sekundi) => (int)Math.Ceiling(sekundi / 86400.0);

    /// <summary>
    /// Names shorter than 3 characters after trimming are rejected locally. Everything else goes to
    /// the server, whose result is either null (no reply), Ok, or an error code. The status colour
    /// is set to red up front, so any message shown by this handler is red.
    /// </summary>
    private async void btnPromijeniNadimak_Click(object sender, RoutedEventArgs e)
    {
      var novi = (txtNadimakNovi.Text ?? "").Trim();
      txtNadimakStatus.Foreground = new SolidColorBrush(Color.FromRgb(0xB0, 0x00, 0x20));
      if (novi.Length < 3) { txtNadimakStatus.Text = R("MsgNadimakDuzina"); return; }
      btnPromijeniNadimak.IsEnabled = false;
      var rez = await Businnes.Facade.Facade.Instance.ChangeNick(novi);
      // A null result means no usable reply; the button is re-enabled so the user can retry.
      if (rez == null) { txtNadimakStatus.Text = R("MsgGreska") ?? "Greška u komunikaciji sa serverom."; btnPromijeniNadimak.IsEnabled = true; return; }
      if (rez.Ok)
      {
        // The cached user is updated so that other screens show the new nickname without asking
        // the server.
        if (Businnes.GlobalCache.Instance.LoggedUser != null)
          Businnes.GlobalCache.Instance.LoggedUser.NickName = novi;
        MessageBox.Show(R("MsgNadimakPromijenjen") ?? "Nadimak je promijenjen.", "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
        await UcitajNadimakStranicu();
      }
      else
      {
        // Ponovno učitavanje briše status, pa se poruka postavlja i nakon njega.
        txtNadimakStatus.Text = PorukaZaNadimakGresku(rez);
        await UcitajNadimakStranicu();
        txtNadimakStatus.Text = PorukaZaNadimakGresku(rez);
      }
    }

    /// <summary>
    /// Maps the server's error codes to messages. Cooldown errors carry their own remaining
    /// seconds, and unknown codes get the generic error text.
    /// </summary>
    private string PorukaZaNadimakGresku(Businnes.Service.PlayerService.ChangeNickResult r)
    {
      switch (r.Greska)
      {
        case "nick-duzina": return R("MsgNadimakDuzina");
        case "nick-nedozvoljen": return R("MsgNadimakNedozvoljen");
        case "nick-zauzet": return R("MsgNadimakZauzet");
        case "nick-isti": return R("MsgNadimakIsti");
        case "nema-tokena": return R("MsgNadimakNemaTokena");
        case "cooldown": return string.Format(R("SettNadimakCooldownFmt") ?? "Sljedeća promjena za {0} dana.", DaniIzSekundi(r.CooldownSekundi));
        default: return R("MsgGreska") ?? "Greška.";
      }
    }

    // --- javna stranica profila: prekidač + link ---
    private async Task UcitajJavnuStranicu()
    {
      txtJavnaStatus.Text = "";
      var pp = await Businnes.Facade.Facade.Instance.ProfilPodesavanja();
      var javni = pp == null || pp.Javni;
      chkJavnaStranica.IsChecked = javni;
      // The slug is URL-escaped before being appended to the site base; for example, "ana b"
      // becomes "/player/ana%20b".
      mojaJavnaAdresa = (pp != null && !string.IsNullOrEmpty(pp.Slug))
        ? Businnes.GlobalCache.Instance.NaslovnaUrl + "/player/" + Uri.EscapeDataString(pp.Slug)
        : "";
      OsvjeziJavnuAdresu(javni);
    }

    /// <summary>
    /// The address is shown only when the profile is public and an address exists. Hidden, unlike
    /// Collapsed, keeps the row's space, so the layout does not jump when it toggles.
    /// </summary>
    private void OsvjeziJavnuAdresu(bool javni)
    {
      var adresa = javni && mojaJavnaAdresa.Length > 0 ? mojaJavnaAdresa : "";
      txtJavnaAdresa.Text = adresa;
      spJavnaAdresa.Visibility = adresa.Length > 0 ? Visibility.Visible : Visibility.Hidden;
    }
    /// <summary>
    /// The Click event arrives after the box has toggled, so IsChecked already holds the requested
    /// state. The box is locked during the request and switched back to the previous state if the
    /// server call fails.
    /// </summary>
    private async void chkJavnaStranica_Click(object sender, RoutedEventArgs e)
    {
      var javni = chkJavnaStranica.IsChecked == true;
      chkJavnaStranica.IsEnabled = false;
      var ok = await Businnes.Facade.Facade.Instance.PostaviJavniProfil(javni);
      chkJavnaStranica.IsEnabled = true;
      if (!ok) { chkJavnaStranica.IsChecked = !javni; txtJavnaStatus.Text = R("MsgServerNeRadi") ?? "Server trenutno ne odgovara."; return; }
      OsvjeziJavnuAdresu(javni);
      txtJavnaStatus.Text = R("SettIzmjenaSacuvana") ?? "Sačuvano.";
    }
    private void btnOtvoriJavnu_Click(object sender, RoutedEventArgs e)
    {
      if (mojaJavnaAdresa.Length == 0) return;
      // UseShellExecute is set so that the URL opens with the system's default handler, not as an
      // executable.
      try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(mojaJavnaAdresa) { UseShellExecute = true }); }
      catch (Exception ex) { Businnes.Dnevnik.Greska(ex); }
    }

    // --- brisanje naloga ---
    private async void btnObrisiNalog_Click(object sender, RoutedEventArgs e)
    {
      if (MessageBox.Show(R("SettBrisanjePotvrda") ?? "Sigurno želiš obrisati nalog? Biće sakriven 30 dana pa trajno obrisan. Naredno logovanje poništava brisanje.",
            "Yamb Arena", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
      btnObrisiNalog.IsEnabled = false;
      if (await Businnes.Facade.Facade.Instance.DeleteAccount())
      {
        MessageBox.Show(R("SettBrisanjePokrenuto") ?? "Brisanje je pokrenuto. Nalog će biti trajno obrisan za 30 dana; uloguj se prije toga da otkažeš.",
          "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
        try { Businnes.Facade.Facade.Instance.Logout(); }
        catch (Exception ex) { Businnes.Dnevnik.Greska(ex); }
      }
      else
      {
        btnObrisiNalog.IsEnabled = true;
        MessageBox.Show(R("MsgGreska") ?? "Greška.", "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Warning);
      }
    }

    // Sidro u pomoći za trenutno izabranu stranicu podešavanja.
    public string GetHelpAnchor()
    {
      switch ((lbNav.SelectedItem as SettingsNavItem)?.Key)
      {
        case "sifra": return "email-i-lozinka";
        case "notifikacije": return "notifikacije";
        case "update": return "klijenti";
        case "javnaStranica": return "javna-stranica";
        case "brisanje": return "brisanje-naloga";
        case "avatar":
        case "ram":
        case "skinKockica":
        case "skinTabele":
        case "efektiKolone":
          return "izgled";
        default: return "podesavanja";
      }
    }

    // Lijeva navigacija; izabrana stavka se zadržava pri ponovnoj izgradnji (npr. promjena jezika).
    private void BuildNav()
    {
      // The key is remembered before the list is replaced, because rebuilding drops the old item
      // objects.
      var selKey = (lbNav.SelectedItem as SettingsNavItem)?.Key;
      var nalog = R("SettGrupaNalog");
      var izgled = R("SettGrupaIzgled");
      var stavke = new List<SettingsNavItem>
      {
        new SettingsNavItem { Key = "osnovna", Title = R("SettOsnovna"), GrupaNaslov = nalog },
        new SettingsNavItem { Key = "sifra", Title = R("SettSifra"), GrupaNaslov = nalog },
        new SettingsNavItem { Key = "notifikacije", Title = R("SettNotifikacije"), GrupaNaslov = nalog, Placeholder = true },
        new SettingsNavItem { Key = "update", Title = R("SettUpdate"), GrupaNaslov = nalog },
        new SettingsNavItem { Key = "javnaStranica", Title = R("SettJavnaStranica"), GrupaNaslov = nalog },
        new SettingsNavItem { Key = "brisanje", Title = R("SettBrisanjeNaloga"), GrupaNaslov = nalog },
        new SettingsNavItem { Key = "avatar", Title = R("SettAvatar"), GrupaNaslov = izgled, Placeholder = true },
        new SettingsNavItem { Key = "ram", Title = R("SettRamAvatara"), GrupaNaslov = izgled, Placeholder = true },
        new SettingsNavItem { Key = "skinKockica", Title = R("SettSkinKockica"), GrupaNaslov = izgled },
        new SettingsNavItem { Key = "skinTabele", Title = R("SettSkinTabele"), GrupaNaslov = izgled },
        new SettingsNavItem { Key = "efektiKolone", Title = R("SettEfektiKolone"), GrupaNaslov = izgled }
      };
      // A CollectionViewSource grouped on GrupaNaslov provides the group headers for the list
      // view.
      var cvs = new System.Windows.Data.CollectionViewSource { Source = stavke };
      cvs.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("GrupaNaslov"));
      lbNav.ItemsSource = cvs.View;
      // Restores the page by key, or falls back to the first item. Setting SelectedItem raises
      // SelectionChanged, which shows and loads that page.
      lbNav.SelectedItem = stavke.FirstOrDefault(i => i.Key == selKey) ?? stavke[0];
    }

    private void OsvjeziEmail()
    {
      var u = Businnes.GlobalCache.Instance.LoggedUser;
      // Shows "-" when there is no user or the stored address is blank.
      txtEmailTrenutni.Text = u != null && !string.IsNullOrWhiteSpace(u.EMail) ? u.EMail : "-";
    }

    // --- zastava profila: svijet Yamba + države iz .NET CultureInfo ---
    public class CountryItem
    {
      public string Iso { get; set; }
      public string Name { get; set; }
    }

    /// <summary>
    /// Filled by NapraviListuZemalja and searched by ISO code when the current flag is shown.
    /// </summary>
    private List<CountryItem> zemljeCache;

    /// <summary>
    /// The country list is built only once, the first time the combo has no items. The user's
    /// country code is lower-cased, with "yamb" as the default. A code not found in the list shows
    /// an empty name and clears the combo selection.
    /// </summary>
    private void UcitajZastavuStranicu()
    {
      if (cboZemlja.ItemsSource == null) cboZemlja.ItemsSource = NapraviListuZemalja();
      var trenutna = (Businnes.GlobalCache.Instance.LoggedUser?.Country ?? "yamb").ToLowerInvariant();
      imgZastavaTrenutna.Source = (ImageSource)new Converters.CountryToFlag().Convert(
          trenutna, typeof(System.Windows.Media.Imaging.BitmapImage), null, System.Globalization.CultureInfo.CurrentCulture);
      var d = zemljeCache?.FirstOrDefault(z => z.Iso == trenutna);
      txtZastavaTrenutnaIme.Text = d?.Name ?? "";
      cboZemlja.SelectedItem = d;
    }

    /// <summary>
    /// Derives countries from every specific culture. Region codes that are not two letters, or not
    /// all letters, are skipped, and the HashSet keeps one entry per code when several cultures
    /// share a region, such as two languages of one country. Cultures whose RegionInfo throws are
    /// logged and skipped.
    /// </summary>
    private List<CountryItem> NapraviListuZemalja()
    {
      var a = new HashSet<string>();
      var l = new List<CountryItem>();
      foreach (var c in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
      {
        try
        {
          var ri = new RegionInfo(c.Name);
          var iso = ri.TwoLetterISORegionName.ToLowerInvariant();
          if (iso.Length != 2 || !iso.All(char.IsLetter) || !a.Add(iso)) continue;
          var ime = ImeZemljeOverride.TryGetValue(iso, out var o) ? o : ri.DisplayName;
          l.Add(new CountryItem { Iso = iso, Name = ime });
        }
        catch (Exception ex) { Businnes.Dnevnik.Greska(ex); }
      }
      // Sorted by display name in the current culture; the "yamb" entry is inserted afterwards so
      // it always stays first.
      l = l.OrderBy(c => c.Name, StringComparer.CurrentCulture).ToList();
      l.Insert(0, new CountryItem { Iso = "yamb", Name = R("SettZastavaSvijetYamba") ?? "Svijet Yamba" });
      zemljeCache = l;
      return l;
    }

    /// <summary>
    /// Without a selected country nothing is sent. On success the cached user, the flag image and
    /// the name are updated locally, without reloading from the server.
    /// </summary>
    private async void btnSnimiZastavu_Click(object sender, RoutedEventArgs e)
    {
      if (!(cboZemlja.SelectedItem is CountryItem izabrana)) return;
      btnSnimiZastavu.IsEnabled = false;
      var ok = await Businnes.Facade.Facade.Instance.SetCountry(izabrana.Iso);
      btnSnimiZastavu.IsEnabled = true;
      if (ok)
      {
        if (Businnes.GlobalCache.Instance.LoggedUser != null) Businnes.GlobalCache.Instance.LoggedUser.Country = izabrana.Iso;
        imgZastavaTrenutna.Source = (ImageSource)new Converters.CountryToFlag().Convert(
            izabrana.Iso, typeof(System.Windows.Media.Imaging.BitmapImage), null, System.Globalization.CultureInfo.CurrentCulture);
        txtZastavaTrenutnaIme.Text = izabrana.Name;
        MessageBox.Show(R("SettZastavaSacuvana") ?? "Zastava je sačuvana.", "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
      }
      else MessageBox.Show(R("MsgGreska") ?? "Greška.", "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    private void NotifyPropertyChanged(string name)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
    public event PropertyChangedEventHandler PropertyChanged;

    // --- PROMJENA SIFRE ---

    private void ControleReset()
    {
      txtCurentPassword.Password = "";
      password.Password = "";
      passwordPonovo.Password = "";
    }

    private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Passwords are cleared when the panel is hidden, so they are not still filled in when it is
      // shown again.
      if ((bool)e.NewValue == false)
      {
        ControleReset();
      }
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Subscribed on Loaded and removed on Unloaded, so each Loaded/Unloaded pair adds and
      // removes exactly one handler.
      Businnes.GlobalCache.Instance.InternalChanged += Refresh_InternalChanged;
      cboLanguage.ItemsSource = AppRes.Language.LanguageList;
      // Building the navigation selects the first page, which shows and loads it.
      BuildNav();
    }

    /// <summary>
    /// The address is trimmed and checked locally before any request. The button is re-enabled in
    /// finally, so it comes back even if the save throws. A successful save shows the "confirmation
    /// sent" message and refreshes the displayed current address from the cache.
    /// </summary>
    private async void btnEmailSave_Click(object sender, RoutedEventArgs e)
    {
      txtEmailStatus.Text = "";
      var email = (txtEMail.Text ?? "").Trim();

      if (!Businnes.Facade.Facade.Instance.EmailIsCorerct(email))
      { txtEmailStatus.Text = R("EmailNijeKorektan"); return; }
      btnEmailSave.IsEnabled = false;
      try
      {
        if (await Businnes.Facade.Facade.Instance.SaveEmail(email))
        {
          txtEMail.Text = "";
          txtEmailStatus.Text = R("SettEmailPotvrdaPoslana");
          OsvjeziEmail();
        }
        else txtEmailStatus.Text = R("EmailNotSaved");
      }
      finally { btnEmailSave.IsEnabled = true; }
    }

    /// <summary>
    /// Order of checks: the current password is verified with the server first, then the new one
    /// must be 4 to 32 characters long, then both copies must match. A failed check returns and
    /// leaves the boxes filled. Only after a save attempt, successful or not, are the boxes
    /// cleared.
    /// </summary>
    private async void btnNewPassSave_Click(object sender, RoutedEventArgs e)
    {
      //Proveravanje trenutne sifre
      var passChek = await Businnes.Facade.Facade.Instance.IsThatMyPass(
       txtCurentPassword.Password);
      if (!passChek)
      {
        MessageBox.Show("Vazeca sifra nije ispravna!",
       "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
      if (password.Password.Length > 32)
      {
        MessageBox.Show("Duzina sifre moze biti maksimalno 32 znaka!",
       "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
      if (password.Password.Length < 4)
      {
        MessageBox.Show("Duzina sifre je manja od 4 znaka!", 
        "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }

      if (password.Password != passwordPonovo.Password)
      {
        MessageBox.Show("Sifre su razlicite!",
       "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }

      var result = await Businnes.Facade.Facade.Instance.SavePass(
                                                 password.Password);
      if (result)
      {
        MessageBox.Show("Nova sifra je uspjesno snimljena!","Info",
       MessageBoxButton.OK, MessageBoxImage.Information);
      }
      else
      {
        MessageBox.Show("Nova sifra nije snimljena!",
       "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
      }
      ControleReset();
    }
    #region JEZICI

    /// <summary>
    /// Reads and writes the shared language state. The setter acts only when IsLanguageChanged
    /// reports a real change: it invalidates the translator, stores the new key and raises a
    /// LanguageChanged internal event.
    /// </summary>
    public KeyValuePair<string, string> SelectedLanguage
    {
      get { return AppRes.Language.SelectedLanguage; }
      set
      {
        if (AppRes.Language.IsLanguageChanged(value))
        {
          Ixvavia.Translator.Instance.Invalidate();
          Businnes.Facade.Facade.Instance.SaveSetting(
              Common.SettingsEnum.Language, value.Key);
          Businnes.GlobalCache.Instance.InternalgRefresh(
              Common.InternalEventTyp.LanguageChanged, null);
        }
      }
    }
    /// <summary>
    /// Reacts only to LanguageChanged; an exception during the refresh is shown in a message box
    /// and not rethrown.
    /// </summary>
    private void Refresh_InternalChanged(object sender, Common.MyEventArgs e)
    {
      try
      {
        if (e.InternalTyp == Common.InternalEventTyp.LanguageChanged)
        {
          LanguageChanged();
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK,MessageBoxImage.Error);
      }
    }
    /// <summary>
    /// Raises the property notification so the language combo re-reads its binding, then re-applies
    /// all texts and rebuilds the navigation, which keeps the selected page.
    /// </summary>
    private void LanguageChanged()
    {
      NotifyPropertyChanged("SelectedLanguage");
      SetTexts();
      BuildNav();
    }
    #endregion

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
      Businnes.GlobalCache.Instance.InternalChanged -= Refresh_InternalChanged;
    }
  }
}
