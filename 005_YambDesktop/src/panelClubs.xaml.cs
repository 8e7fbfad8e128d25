/*
 * Drives the clubs tab: a navigator with a fixed set of entries on the left, and four pages (all
 * clubs, one club, invitations, empty slot), of which only one is visible at a time. Osvjezi is
 * the central refresh: it reloads my clubs and invitations through Facade, rebuilds the navigator
 * and picks the entry to select, and selecting an entry makes lbNav_SelectionChanged show and load
 * the matching page. UcitajKlub fills the club page and works out member, management and admin
 * flags from the logged user's row, and these flags decide which buttons and tabs appear. Every
 * action calls Facade, shows a localized error on failure and then reloads either the club page or
 * the whole panel. Shared state is the shown club (prikazani), the ordered own clubs, the
 * navigator list, a re-entrancy flag and the club last reported to the server as being viewed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using AppRes;
using Businnes;
using Businnes.Facade;
using Businnes.Service;
using Common;
using Microsoft.Win32;
using YambDesktop.Controls;

namespace YambDesktop;

/// <summary>
/// Klubovi: tag, avatar, članovi, zahtjevi za ulazak, donacije iz kase, promjene u kasi.
/// Hijerarhija: Admin ⊃ Zamjenik ⊃ Član, uvijek u kontekstu jednog kluba.
/// </summary>
public partial class panelClubs : System.Windows.Controls.UserControl
{
    /// <summary>
    /// Fixed number of own-club slots in the navigator, filled or not; a club at index three or
    /// higher in mojiKlubovi gets no slot and can only be opened directly.
    /// </summary>
    private const int BrojMjesta = 3;

    /// <summary>
    /// lbNav_SelectionChanged switches on this kind to decide which page to show and what to load.
    /// </summary>
    private enum NavTip { Spisak, Klub, Pozivnice, PraznoMjesto }

    /// <summary>
    /// One navigator row. The CollectionViewSource groups rows by the Grupa text. ClubId is set
    /// only for Klub rows; Dostupno false together with Objasnjenje marks a locked empty slot;
    /// MozeGore is false for the first club so it cannot move up.
    /// </summary>
    private class NavStavka
    {
        public string Title { get; set; }
        public string Grupa { get; set; }
        public NavTip Tip { get; set; }
        public int ClubId { get; set; }
        public string Objasnjenje { get; set; }
        public bool Dostupno { get; set; } = true;
        public bool ImaKlub { get; set; }
        public int AvatarKind { get; set; }
        public string AvatarRef { get; set; }
        public bool MozeGore { get; set; }
    }

    /// <summary>
    /// Refilled in place by NapuniNavigator; every lookup by Tip or ClubId (selection, reorder,
    /// PrikaziKlub) searches this list.
    /// </summary>
    private readonly List<NavStavka> nav = new();
    /// <summary>
    /// Server order of my clubs; slot i shows element i, and NavGore_Click reorders this sequence.
    /// </summary>
    private List<Club> mojiKlubovi = new();
    /// <summary>
    /// Club currently loaded on the club page; set by UcitajKlub, cleared after a delete, and every
    /// club button handler returns early while it is null.
    /// </summary>
    private Club prikazani;
    /// <summary>
    /// Re-entrancy flag: a call to Osvjezi that arrives while another is still awaiting is dropped,
    /// not queued.
    /// </summary>
    private bool ucitavanje;
    private int gledaniKlub;   // KlubId za koji je javljeno "gledam"; 0 = nijedan

    public panelClubs()
    {
        // The accept and reject labels are placed in the control's own Resources under resPrihvati
        // and resOdbij, for XAML that looks them up by those keys.
        InitializeComponent();
        Resources["resPrihvati"] = Resource.GetString(key: "CmdPrihvati");
        Resources["resOdbij"] = Resource.GetString(key: "CmdOdbij");
    }

    private async void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Refreshes each time the control becomes visible while a user is logged in; svjezOtvor
        // true makes the default selection prefer the first own club.
        if (IsVisible && GlobalCache.Instance.LoggedUser != null)
            await Osvjezi(otvoriClubId: 0, svjezOtvor: true);
    }

    // Pri svakom ulasku u tab (svjezOtvor) otvara se prvi moj klub; kad se osvježava klub koji je
    // korisnik otvorio, ostaje na njemu. Navigator se gradi jednom za svih pet slotova.
    public async Task Osvjezi(int otvoriClubId = 0, bool svjezOtvor = false)
    {
        // From a non-UI thread the whole call is re-run on the dispatcher; Unwrap makes the await
        // finish when the inner async refresh completes, not when it only starts.
        if (!Dispatcher.CheckAccess())
        {
            await Dispatcher.InvokeAsync(async () => await Osvjezi(otvoriClubId, svjezOtvor)).Task.Unwrap();
            return;
        }

        // The flag is only read and written on the UI thread after the dispatcher check, so no
        // lock is needed.
        if (ucitavanje)
            return;

        ucitavanje = true;
        try
        {
            // Labels are re-read from resources on every refresh.
            SetTexts();
            // Remembers which kind of entry was selected before the rebuild, so that an open
            // invitations page can stay open.
            var stariTip = (lbNav.SelectedItem as NavStavka)?.Tip ?? NavTip.Spisak;
            // Klub koji je trenutno otvoren (0 ako nije prikazana stranica kluba).
            var otvoreno = pgKlub.Visibility == Visibility.Visible ? prikazani?.ClubId ?? 0 : 0;
            // The fresh list is also stored in GlobalCache and handed to ViewModel.SyncKlubTabove,
            // so other parts of the app work from the same list.
            mojiKlubovi = await Facade.Instance.MojiKlubovi();
            GlobalCache.Instance.MojiKlubovi = mojiKlubovi;
            ViewModel.SyncKlubTabove(mojiKlubovi);
            // Invitations are fetched once here: their count goes into the navigator title, and
            // the list fills the invitations page even while that page is hidden.
            var poz = await Facade.Instance.MojePozivnice();
            NapuniNavigator(poz.Count);
            PopuniPozivnice(poz);

            // Koji slot postaje otvoren: traženi klub → do sada otvoreni → pozivnice → podrazumijevano.
            var cilj = otvoriClubId > 0 ? otvoriClubId : otvoreno;
            // Example: otvoriClubId 0 while club 7 is on screen gives cilj 7; if club 7 has a
            // slot, that row is selected and the user stays on the club.
            var stavka = cilj > 0
                ? nav.FirstOrDefault(s => s.Tip == NavTip.Klub && s.ClubId == cilj)
                : null;
            // The invitations page is restored only when no explicit club was requested.
            if (stavka == null && otvoriClubId == 0 && stariTip == NavTip.Pozivnice)
                stavka = nav.FirstOrDefault(s => s.Tip == NavTip.Pozivnice);

            // The target is not among the slots, for example a club opened from the list of all
            // clubs; the navigator selection is cleared and the club is loaded directly. The
            // return still runs the finally block.
            if (stavka == null && cilj > 0)
            {
                // A null selection raises SelectionChanged, which ignores it, so no other page
                // gets loaded.
                lbNav.SelectedItem = null;   // klub nije u navigatoru → otvara se direktno
                await UcitajKlub(cilj);
                return;
            }
            // Setting SelectedItem raises lbNav_SelectionChanged, which loads the page. That
            // handler is async void and is not awaited, so ucitavanje is reset before its loading
            // finishes.
            lbNav.SelectedItem = stavka ?? OdaberiPodrazumijevano(svjezOtvor);
        }
        finally
        { ucitavanje = false; }
    }

    // Kruta lista: 3 moja slota (klub ili prazno mjesto) → Svi klubovi → Pozivnice.
    // Mjesta iznad dozvoljenog broja klubova prikazuju se zaključana.
    private void NapuniNavigator(int brojPozivnica)
    {
        // Rebuilt from scratch each time; a new view is bound at the end, so the old ItemsSource
        // is replaced instead of edited.
        nav.Clear();
        var grupaP = Resource.GetString(key: "KlubGrupaPregled");
        var grupaM = Resource.GetString(key: "KlubGrupaMoji");
        // The limit comes from cached config, depending on the premium flag.
        var max = MaxKlubova();
        // Example with one club and max 2: slot 0 holds the club, slot 1 is an open empty slot,
        // and slot 2 is a locked empty slot showing the premium explanation.
        for (var i = 0; i < BrojMjesta; i++)
        {
            if (i < mojiKlubovi.Count)
            {
                var klub = mojiKlubovi[i];
                nav.Add(new NavStavka
                {
                    Title = "[" + klub.Tag + "] " + klub.Name, Grupa = grupaM, Tip = NavTip.Klub,
                    ClubId = klub.ClubId, ImaKlub = true,
                    AvatarKind = klub.AvatarKind, AvatarRef = klub.AvatarRef,
                    MozeGore = i > 0 // prvi klub ne može više gore
                });
            }
            else
            {
                // Only empty slots below the allowed club count are usable; the rest are shown
                // locked.
                var dostupno = i < max;
                nav.Add(new NavStavka
                {
                    Title = Resource.GetString(key: "KlubMjestoPrazno"), Grupa = grupaM, Tip = NavTip.PraznoMjesto,
                    Dostupno = dostupno,
                    Objasnjenje = dostupno ? null : Resource.GetString(key: "KlubMjestoPremium")
                });
            }
        }
        // The two overview entries always come after the slots, so the list always has BrojMjesta
        // + 2 rows.
        nav.Add(new NavStavka { Title = Resource.GetString(key: "KlubSviKlubovi"), Grupa = grupaP, Tip = NavTip.Spisak });
        // The built-in pattern is used only when the resource key is missing; {0} is the
        // invitation count.
        nav.Add(new NavStavka { Title = string.Format(Resource.GetString(key: "KlubPozivnice") ?? "Pozivnice ({0})", brojPozivnica), Grupa = grupaP, Tip = NavTip.Pozivnice });

        // Groups by the Grupa property name, so rows with the same group text share one header in
        // lbNav.
        var view = new System.Windows.Data.CollectionViewSource { Source = nav };
        view.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("Grupa"));
        lbNav.ItemsSource = view.View;
    }

    // Pri svježem ulasku otvara se prvi moj klub; inače (ili bez kluba) spisak svih klubova.
    private NavStavka OdaberiPodrazumijevano(bool svjezOtvor)
    {
        if (svjezOtvor)
        {
            // On a fresh entry into the tab, the first filled slot (the first club in server
            // order) wins.
            var prviKlub = nav.FirstOrDefault(s => s.Tip == NavTip.Klub);
            if (prviKlub != null)
                return prviKlub;
        }
        // Otherwise, or when the user has no club, the all-clubs list is selected.
        return nav.FirstOrDefault(s => s.Tip == NavTip.Spisak) ?? nav[0];
    }

    private static int MaxKlubova()
    {
        var info = GlobalCache.Instance.Klubovi;
        // Without a logged user the comparison is false and the ordinary limit applies.
        return GlobalCache.Instance.LoggedUser?.IsPramion == true ? info.MaxKlubovaPremium : info.MaxKlubovaObican;
    }

    // Otvara klub u tabu (isti put kao i klik u navigatoru).
    public async Task PrikaziKlub(int clubId)
    {
        // A club with a slot is opened by selecting it, so the navigator highlight and the page
        // match; any other club is loaded directly and the current selection stays as it is.
        var stavka = nav.FirstOrDefault(s => s.Tip == NavTip.Klub && s.ClubId == clubId);
        if (stavka != null)
            lbNav.SelectedItem = stavka;
        else
            await UcitajKlub(clubId);
    }

    /// <summary>
    /// Every visible label and header is set from resource keys; tabKlubZadaci has a built-in
    /// fallback for a missing key.
    /// </summary>
    private void SetTexts()
    {
        btnPretraga.Content = Resource.GetString(key: "CmdTrazi");
        txtPretraga.ToolTip = Resource.GetString(key: "KlubPretragaOpis");
        txtPozivniceNaslov.Text = Resource.GetString(key: "KlubPozivniceNaslov");
        txtKasaNaslov.Text = Resource.GetString(key: "KlubKasa");
        txtDonatoriNaslov.Text = Resource.GetString(key: "KlubDonatori");
        txtPromjeneNaslov.Text = Resource.GetString(key: "KlubPromjene");
        btnUdji.Content = Resource.GetString(key: "KlubPridruziSe");
        btnPovuciZahtjev.Content = Resource.GetString(key: "KlubPovuciZahtjev");
        btnNapusti.Content = Resource.GetString(key: "KlubNapusti");
        btnUredi.Content = Resource.GetString(key: "KlubUredi");
        btnPromijeniIme.Content = Resource.GetString(key: "KlubPromijeniIme");
        btnDoniraj.Content = Resource.GetString(key: "KlubDoniraj");
        btnNivo.Content = Resource.GetString(key: "KlubPodigniNivo");
        btnObrisiKlub.Content = Resource.GetString(key: "KlubObrisi");
        btnPrijaviKlub.Content = Resource.GetString(key: "KlubPrijavi");
        btnPorukaAdminu.Content = Resource.GetString(key: "KlubPorukaAdminu");
        tabClanovi.Header = Resource.GetString(key: "KlubClanovi");
        tabDonacije.Header = Resource.GetString(key: "KlubTabDonacije");
        tabDogadjaji.Header = Resource.GetString(key: "KlubTabDogadjaji");
        tabKlubZadaci.Header = Resource.GetString(key: "KlubZadaciNaslov") ?? "Klupski zadaci";
        txtPraznoNaslov.Text = Resource.GetString(key: "KlubPraznoNaslov");
        txtPraznoOpis.Text = Resource.GetString(key: "KlubPraznoOpis");
        btnPraznoTrazi.Content = Resource.GetString(key: "KlubPotrazi");
        btnPraznoNovi.Content = Resource.GetString(key: "KlubNovi");
    }

    private async void lbNav_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // Ignores a null selection, such as the one Osvjezi sets before opening a club directly.
        if (lbNav.SelectedItem is not NavStavka stavka)
            return;

        switch (stavka.Tip)
        {
            case NavTip.Spisak:
                Prikazi(pgSpisak);
                await UcitajSpisak();
                break;

            // The invitations list is fetched again from the server each time this entry is
            // selected, even though Osvjezi just filled it.
            case NavTip.Pozivnice:
                Prikazi(pgPozivnice);
                PopuniPozivnice(await Facade.Instance.MojePozivnice());
                break;

            // Club rows carry their ClubId; UcitajKlub switches to the club page itself.
            case NavTip.Klub:
                await UcitajKlub(stavka.ClubId);
                break;

            // An empty slot only switches page; nothing is fetched.
            case NavTip.PraznoMjesto:
                PrikaziPraznoMjesto();
                break;
        }
    }

    // Stranica za prazno mjesto.
    private void PrikaziPraznoMjesto()
    {
        // Shows the empty-slot page and enables creating a club only when the user administers
        // none of their clubs.
        Prikazi(pgPrazno);
        // Admin može voditi samo jedan klub — novi klub ne može kreirati, samo javljamo zašto.
        var vecAdminuje = mojiKlubovi.Any(c => c.MojaUloga == ClubRole.Admin);
        // The button stays visible but disabled, and the tooltip explains why.
        btnPraznoNovi.IsEnabled = !vecAdminuje;
        btnPraznoNovi.ToolTip = vecAdminuje ? Resource.GetString(key: "KlubAdminSamoJedan") : null;
    }

    /// <summary>
    /// Makes exactly one of the four pages visible, then reports the viewed club.
    /// </summary>
    private void Prikazi(UIElement stranica)
    {
        pgSpisak.Visibility = stranica == pgSpisak ? Visibility.Visible : Visibility.Collapsed;
        pgKlub.Visibility = stranica == pgKlub ? Visibility.Visible : Visibility.Collapsed;
        pgPozivnice.Visibility = stranica == pgPozivnice ? Visibility.Visible : Visibility.Collapsed;
        pgPrazno.Visibility = stranica == pgPrazno ? Visibility.Visible : Visibility.Collapsed;
        // Only the club page with a loaded club counts as viewing; every other page reports 0.
        PrijaviGledanjeKluba(stranica == pgKlub && prikazani != null ? prikazani.ClubId : 0);
    }

    // Javlja serveru koji klub korisnik trenutno gleda; KlubId 0 = nijedan klub.
    // Šalje se samo promjena: prethodni klub se odjavljuje, novi prijavljuje.
    private void PrijaviGledanjeKluba(int clubId)
    {
        // Sends only changes. Example: going from 5 to 8 sends (5, false) then (8, true); going
        // from 8 to 0 sends only (8, false). Both calls are fire-and-forget.
        if (gledaniKlub == clubId)
            return;
        if (gledaniKlub > 0)
            _ = Facade.Instance.KlubPrisustvo(gledaniKlub, false);
        // Stored before the new report is sent, so the next call compares against the new club.
        gledaniKlub = clubId;
        if (clubId > 0)
            _ = Facade.Instance.KlubPrisustvo(clubId, true);
    }

    // Strelica u navigatoru pomjera klub jedno mjesto gore; novi redoslijed se šalje serveru.
    private async void NavGore_Click(object sender, RoutedEventArgs e)
    {
        // The arrow's DataContext is its navigator row; rows without a club are ignored.
        if ((sender as System.Windows.Controls.Button)?.DataContext is not NavStavka stavka || !stavka.ImaKlub)
            return;

        // Redoslijed mojih klubova, isti kao u navigatoru.
        var redoslijed = mojiKlubovi.Select(c => c.ClubId).ToList();
        // Example: order [4, 9, 2] and a click on 9 gives i 1 and novi 0, so the order becomes [9,
        // 4, 2]; the first club gives novi -1 and nothing is sent.
        var i = redoslijed.IndexOf(stavka.ClubId);
        var novi = i - 1;
        if (i < 0 || novi < 0)
            return;

        redoslijed.RemoveAt(i);
        redoslijed.Insert(novi, stavka.ClubId);

        // The server is updated first, then a full refresh rebuilds the slots and keeps the moved
        // club open.
        await Facade.Instance.PromijeniRedoslijedKlubova(redoslijed);
        await Osvjezi(otvoriClubId: stavka.ClubId);
    }

    private async System.Threading.Tasks.Task UcitajSpisak()
    {
        // The search box text, trimmed, goes to the server as the filter.
        var lista = await Facade.Instance.KluboviSpisak(txtPretraga.Text.Trim());

        // The column layout is rebuilt on every load; the columns bind to the Club properties Tag,
        // Name, BrojClanova and Level, and the first column uses the tmplKlubAvatar template.
        var grid = new System.Windows.Controls.GridView();
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = "", Width = 46, CellTemplate = (System.Windows.DataTemplate)FindResource("tmplKlubAvatar") });
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "KlubTag"), Width = 60, DisplayMemberBinding = new System.Windows.Data.Binding("Tag") });
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "KlubIme"), Width = 240, DisplayMemberBinding = new System.Windows.Data.Binding("Name") });
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "KlubClanovi"), Width = 90, DisplayMemberBinding = new System.Windows.Data.Binding("BrojClanova") });
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "KlubNivo"), Width = 60, DisplayMemberBinding = new System.Windows.Data.Binding("Level") });
        lvKlubovi.View = grid;
        lvKlubovi.ItemsSource = lista;
    }

    /// <summary>
    /// Both the search button and Enter in the search box reload the list with the current text.
    /// </summary>
    private async void btnPretraga_Click(object sender, RoutedEventArgs e) => await UcitajSpisak();

    private async void txtPretraga_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Enter)
            await UcitajSpisak();
    }

    private async void lvKlubovi_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Opens the double-clicked club directly; the navigator selection stays on the all-clubs
        // entry.
        if (lvKlubovi.SelectedItem is Club klub)
            await UcitajKlub(klub.ClubId);
    }

    // Slobodan slot vodi na spisak klubova (tu se pridruživanje radi) — isti put kao i navigator.
    private void btnPraznoTrazi_Click(object sender, RoutedEventArgs e)
    {
        // Goes through the navigator, so the all-clubs entry is highlighted and loads its page.
        lbNav.SelectedItem = nav.FirstOrDefault(s => s.Tip == NavTip.Spisak);
    }

    private async Task UcitajKlub(int clubId)
    {
        // If the server returns no details, nothing changes and the previous page stays visible.
        var detalji = await Facade.Instance.KlubDetalji(clubId);
        if (detalji == null)
            return;

        // prikazani must be set before Prikazi, because Prikazi reports prikazani.ClubId as the
        // viewed club.
        prikazani = detalji;
        Prikazi(pgKlub);

        txtImeKluba.Text = detalji.Name;
        txtTag.Text = "[" + detalji.Tag + "]";
        // Cetka turns an unparseable colour into gray instead of throwing.
        brdTag.Background = Cetka(detalji.TagColor);
        txtOpisKluba.Text = detalji.Description ?? "";

        // Avatar kluba u zaglavlju.
        avKlub.AvatarKind = detalji.AvatarKind;
        // The header avatar gets the same image fields as the club's tag colours.
        avKlub.AvatarRef = detalji.AvatarRef;
        avKlub.ClubId = detalji.ClubId;
        avKlub.TagColor = detalji.TagColor;
        avKlub.TagTextColor = detalji.TagTextColor;

        // Fallback pattern used only when the resource key is missing: level, members, capacity
        // and founding date, shown in local time.
        txtInfoKluba.Text = string.Format(
            Resource.GetString(key: "KlubInfoFmt") ?? "Nivo {0} · {1}/{2} članova · osnovan {3}",
            detalji.Level, detalji.BrojClanova, detalji.Kapacitet,
            AppRes.Datum.Kratki(detalji.CreatedUtc.ToLocalTime()));

        // My own row is found by PlayerId; without a logged user nothing matches and the page is
        // shown as to a non-member.
        var ja = detalji.Clanovi.FirstOrDefault(c => c.PlayerId == GlobalCache.Instance.LoggedUser?.PlayerId);
        var clan = ja != null;
        // Management means any role other than Clan, so both Admin and Zamjenik; admin is the
        // narrower case.
        var uprava = clan && ja.Role != ClubRole.Clan;
        var admin = clan && ja.Role == ClubRole.Admin;
        // Adds the resting-status note only for a member whose status is Mirujuci.
        txtStatusClanstva.Text = clan && ja.Status == ClubStatus.Mirujuci ? Resource.GetString(key: "KlubMirovanjeInfo") : "";

        // For a non-member, join and withdraw are mutually exclusive, decided by whether a request
        // is pending.
        btnUdji.Visibility = !clan && !detalji.ImamZahtjevNaCekanju ? Visibility.Visible : Visibility.Collapsed;
        // The join label depends on the club's join policy: send a request, or join directly.
        btnUdji.Content = Resource.GetString(key: detalji.JoinPolicy == ClubJoinPolicy.NaZahtjev ? "KlubPosaljiZahtjev" : "KlubPridruziSe");
        btnPovuciZahtjev.Visibility = !clan && detalji.ImamZahtjevNaCekanju ? Visibility.Visible : Visibility.Collapsed;
        btnNapusti.Visibility = clan ? Visibility.Visible : Visibility.Collapsed;
        btnUredi.Visibility = admin ? Visibility.Visible : Visibility.Collapsed;
        btnPromijeniIme.Visibility = admin ? Visibility.Visible : Visibility.Collapsed;
        btnDoniraj.Visibility = clan ? Visibility.Visible : Visibility.Collapsed;
        btnNivo.Visibility = uprava ? Visibility.Visible : Visibility.Collapsed;
        btnPrijaviKlub.Visibility = clan ? Visibility.Collapsed : Visibility.Visible; // klub prijavljuje samo nečlan
        // Deleting is offered only to the admin, and only while the member count is at most 1.
        btnObrisiKlub.Visibility = admin && detalji.BrojClanova <= 1 ? Visibility.Visible : Visibility.Collapsed;
        // Offered to everyone who is not the admin, non-members included, as long as the club has
        // an admin.
        btnPorukaAdminu.Visibility = !admin && NadjiAdmina(detalji) != null ? Visibility.Visible : Visibility.Collapsed;

        // The members list is filled for everyone, members and non-members alike.
        PopuniClanove(detalji);

        // Kasa, događaji, zahtjevi i zadaci vide se samo članovima; za ostale su skriveni.
        tabDonacije.Visibility = clan ? Visibility.Visible : Visibility.Collapsed;
        tabDogadjaji.Visibility = clan ? Visibility.Visible : Visibility.Collapsed;
        tabZahtjevi.Visibility = clan ? Visibility.Visible : Visibility.Collapsed;
        tabKlubZadaci.Visibility = clan ? Visibility.Visible : Visibility.Collapsed;
        pnlKasa.Visibility = clan ? Visibility.Visible : Visibility.Collapsed;
        // Every club load starts on the members tab.
        tcKlub.SelectedItem = tabClanovi;

        // Member-only data is fetched one call after another; for non-members these lists are not
        // cleared, only hidden.
        if (clan)
        {
            await PopuniKasu(clubId, uprava);
            PopuniDogadjaje(await Facade.Instance.KlubDogadjaji(clubId));
            PopuniZahtjeve(await Facade.Instance.KlubZahtjevi(clubId), uprava);
            await PopuniKlubZadatak(clubId);
        }
    }

    private async Task PopuniKlubZadatak(int clubId)
    {
        // Hidden first, so it stays hidden when the fetch throws or returns null.
        pnlKlubZadaci.Visibility = Visibility.Collapsed;
        ClubQuestProgress p;
        // Any exception while fetching the quest progress silently leaves the panel hidden.
        try { p = await Facade.Instance.GetClubQuestProgress(clubId); }
        catch { return; }
        if (p == null) return;

        // Passes solved, total and member count; the built-in pattern uses only the first two.
        txtKlubZadaciNapredak.Text = string.Format(
            Resource.GetString(key: "KlubZadaciNapredakFmt") ?? "Riješeno {0} / {1} zadataka.",
            p.Rijeseno, p.Ukupno, p.BrojClanova);

        var stavke = new List<string>();
        var dodijeljen = Resource.GetString(key: "KlubZadaciPragDodijeljen") ?? "✓ dodijeljeno";
        // Example: threshold 75 with 60 solved and not yet awarded gets the "still 15" suffix;
        // once awarded it gets the granted mark; when reached but not yet granted it gets no
        // suffix.
        foreach (var t in p.Pragovi)
        {
            var red = string.Format(
                Resource.GetString(key: "KlubZadaciPragFmt") ?? "{0}%: prag {1} zadataka → {2} tokena u kasu",
                t.Procenat, t.Prag, t.Nagrada);
            if (t.Dodijeljen)
                red += "   " + dodijeljen;
            else if (p.Rijeseno < t.Prag)
                red += "   " + string.Format(Resource.GetString(key: "KlubZadaciPragCeka") ?? "(još {0})", t.Prag - p.Rijeseno);
            stavke.Add(red);
        }
        // Adds an explanation row when the club does not qualify for rewards.
        if (!p.Kvalifikovan)
            stavke.Add(Resource.GetString(key: "KlubZadaciNekvalifikovan") ?? "Klub mora imati najmanje 10 članova da bi dobijao nagradu.");

        icKlubPragovi.ItemsSource = stavke;
        // The rules text comes from resources, with a built-in fallback for a missing key.
        txtKlubZadaciPravila.Text = Resource.GetString(key: "KlubZadatakPravila")
            ?? "Klub dobija nagradu u kasu na dva praga (svaki član ima 5 sedmičnih zadataka; broji se broj članova na početku sedmice; klub mora imati najmanje 10 članova):\n\n• 50% riješeno → 3 tokena po članu (10-19 → 3, 20-29 → 4, 30-39 → 5 ...)\n• 80% riješeno → 10 tokena po članu (10-19 → 10, 20-29 → 12, 30-39 → 14 ...)\n\nPragovi se isplaćuju odvojeno i svaki jednom. Primjer: klub od 30 članova (150 zadataka) na 50% (75 riješenih) dobija 150 tokena, a kad stigne do 80% (120 riješenih) dobija još 420 tokena.";

        // Shown only after every field has been filled.
        pnlKlubZadaci.Visibility = Visibility.Visible;
    }

    private void btnKlubZadaciInfo_Click(object sender, RoutedEventArgs e) => popKlubZadaci.IsOpen = true;

    /// <summary>
    /// First member with the Admin role, or null if there is none.
    /// </summary>
    private static global::Common.ClubMember NadjiAdmina(Club club) =>
        club.Clanovi.FirstOrDefault(c => c.Role == ClubRole.Admin);

    private void lvClanovi_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // The row is taken from the element under the mouse, not from SelectedItem, so a
        // double-click outside any row does nothing.
        var red = ClanIspod(e.OriginalSource as DependencyObject);
        // Needs the hosting MainWindow to reach pnlMaster; in any other host nothing happens.
        if (red != null && Window.GetWindow(this) is MainWindow prozor)
            prozor.pnlMaster.OtvoriStatistikuIgraca(red.PlayerId);
    }

    // Meni nad članom: statistika za svakog, akcije prema drugom igraču, pa upravljanje članom za upravu.
    private void lvClanovi_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
    {
        var red = ClanIspod(e.OriginalSource as DependencyObject);
        var meni = lvClanovi.ContextMenu;
        // Handled true stops the menu from opening when there is no club, no row under the mouse
        // or no menu.
        if (prikazani == null || red == null || meni == null)
        {
            e.Handled = true;
            return;
        }
        // Selects the row under the mouse so the highlight matches the row the menu acts on.
        lvClanovi.SelectedItem = red;
        // The menu is rebuilt on each opening; the lambdas capture this row and window.
        meni.Items.Clear();

        var mojId = GlobalCache.Instance.LoggedUser?.PlayerId ?? 0;
        var jaSam = red.PlayerId == mojId;
        var prozor = Window.GetWindow(this) as MainWindow;
        // Statistics are offered for every row, my own included.
        Dodaj(meni, "MenuStatistika", () => { prozor?.pnlMaster.OtvoriStatistikuIgraca(red.PlayerId); return Task.CompletedTask; });
        // Actions toward another player need a different row and a MainWindow host.
        if (!jaSam && prozor != null)
        {
            Dodaj(meni, "CmdH2H", () => { prozor.pnlMaster.OtvoriH2H(red.PlayerId, red.NickName); return Task.CompletedTask; });
            Dodaj(meni, "CmdAddChat", () => { prozor.pnlMaster.OtvoriPrivatniChat(red.PlayerId, red.NickName); return Task.CompletedTask; });
            Dodaj(meni, "CmdPozoviUPartiju", () => prozor.pnlMaster.PozoviUPartiju(red.PlayerId, red.NickName));
            // The favourite state is read when the menu opens, so the label and the action match
            // that moment.
            var favorit = GlobalCache.Instance.FavoriteIds.Contains(red.PlayerId);
            Dodaj(meni, favorit ? "CmdUkloniFavorit" : "CmdDodajFavorit", () =>
                favorit ? prozor.pnlMaster.UkloniFavorit(red.PlayerId) : prozor.pnlMaster.DodajFavorit(red.PlayerId, red.NickName));
            Dodaj(meni, "CmdPokloniTokene", () => prozor.pnlMaster.PokloniTokene(red.PlayerId, red.NickName));
            Dodaj(meni, "CmdPokloniPremium", () => prozor.pnlMaster.PokloniPremium(red.PlayerId, red.NickName));
            Dodaj(meni, "CmdPrijaviIgraca", () => prozor.pnlMaster.PrijaviIgraca(red.PlayerId, red.NickName));
        }
        // Management items come after the player actions, behind a separator.
        DodajUpravljanje(meni, red, jaSam);
        if (meni.Items.Count == 0)
            e.Handled = true;
    }

    private void DodajUpravljanje(System.Windows.Controls.ContextMenu meni, ClanRed red, bool jaSam)
    {
        // My role is worked out again from prikazani, the same way UcitajKlub does.
        var ja = prikazani.Clanovi.FirstOrDefault(c => c.PlayerId == GlobalCache.Instance.LoggedUser?.PlayerId);
        var jaAdmin = ja != null && ja.Role == ClubRole.Admin;
        var uprava = ja != null && ja.Role != ClubRole.Clan;
        // Never for my own row, and never for plain members.
        if (jaSam || !uprava)
            return;

        // Zamjenik upravlja samo običnim članovima. Prenošenje i imenovanje zamjenika su samo za Admina.
        if (!jaAdmin && red.Role != ClubRole.Clan)
            return;

        // A separator is added only when items already sit above it.
        if (meni.Items.Count > 0)
            meni.Items.Add(new System.Windows.Controls.Separator());
        if (jaAdmin)
        {
            // Toggles the deputy role: a Zamjenik goes back to Clan, anyone else becomes Zamjenik.
            Dodaj(meni, red.Role == ClubRole.Zamjenik ? "KlubSkiniZamjenika" : "KlubPostaviZamjenika", async () =>
            {
                await PoslijeAkcije(await Facade.Instance.PromijeniUloguUKlubu(prikazani.ClubId, red.PlayerId, red.Role == ClubRole.Zamjenik ? ClubRole.Clan : ClubRole.Zamjenik));
            });
            // Admin transfer asks for confirmation first; declining sends nothing.
            Dodaj(meni, "KlubPrenesiAdmina", async () =>
            {
                if (!Potvrdi("KlubPrenesiAdminaPotvrda")) return;
                await PoslijeAkcije(await Facade.Instance.PromijeniUloguUKlubu(prikazani.ClubId, red.PlayerId, ClubRole.Admin));
            });
        }
        // Kicking is available to both the admin and a deputy (a deputy only reaches here for
        // plain members), after confirmation.
        Dodaj(meni, "KlubIzbaci", async () =>
        {
            if (!Potvrdi("KlubIzbaciPotvrda")) return;
            await PoslijeAkcije(await Facade.Instance.IzbaciIzKluba(prikazani.ClubId, red.PlayerId));
        });
    }

    /// <summary>
    /// Walks up from the element that was hit until it reaches a ListViewItem. Visual parents are
    /// used for Visual and Visual3D elements, and logical parents for others such as text runs,
    /// which have no visual parent.
    /// </summary>
    private static ClanRed ClanIspod(DependencyObject izvor)
    {
        while (izvor != null && izvor is not System.Windows.Controls.ListViewItem)
            izvor = izvor is System.Windows.Media.Visual || izvor is System.Windows.Media.Media3D.Visual3D
                ? System.Windows.Media.VisualTreeHelper.GetParent(izvor) : LogicalTreeHelper.GetParent(izvor);
        // Returns the ClanRed behind that row, or null when the walk reaches the top without one.
        return (izvor as System.Windows.Controls.ListViewItem)?.DataContext as ClanRed;
    }

    private void Dodaj(System.Windows.Controls.ContextMenu meni, string kljuc, Func<Task> akcija)
    {
        // The header text comes from the resource key passed in.
        var stavka = new System.Windows.Controls.MenuItem { Header = Resource.GetString(key: kljuc) };
        // The click awaits the action inside an async void handler.
        stavka.Click += async (s, e) => await akcija();
        meni.Items.Add(stavka);
    }

    private void PopuniClanove(Club club)
    {
        var grid = new System.Windows.Controls.GridView();
        // Avatar and flag columns use templates from resources; the remaining columns bind to
        // ClanRed properties.
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = "", Width = 46, CellTemplate = (System.Windows.DataTemplate)FindResource("tmplClanAvatar") });
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = "", Width = 26, CellTemplate = (System.Windows.DataTemplate)FindResource("tmplClanFlag") });
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "RangIgrac"), Width = 190, DisplayMemberBinding = new System.Windows.Data.Binding("NickName") });
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "KlubUloga"), Width = 110, DisplayMemberBinding = new System.Windows.Data.Binding("UlogaOpis") });
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "KlubStatus"), Width = 140, DisplayMemberBinding = new System.Windows.Data.Binding("StatusOpis") });

        // Score ima objašnjenje u tooltipu zaglavlja.
        var score = new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "KlubScore"), Width = 80, DisplayMemberBinding = new System.Windows.Data.Binding("Score") };
        // The Score column header gets its own style whose only setter is the explanation tooltip.
        var zaglavlje = new Style(typeof(System.Windows.Controls.GridViewColumnHeader));
        zaglavlje.Setters.Add(new Setter(System.Windows.Controls.ToolTipService.ToolTipProperty, Resource.GetString(key: "KlubScoreObjasnjenje")));
        score.HeaderContainerStyle = zaglavlje;
        grid.Columns.Add(score);

        // Kolona sa zadacima članova prikazuje se samo članovima kluba.
        if (club.MojaUloga.HasValue)
            grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "KlubZadaci") ?? "Zadaci", Width = 70, DisplayMemberBinding = new System.Windows.Data.Binding("ZadaciTekst") });

        // Layout and rows are replaced on every load.
        lvClanovi.View = grid;
        // Redovi s gotovim tekstovima za prikaz.
        lvClanovi.ItemsSource = club.Clanovi.Select(c => new ClanRed(c)).ToList();
    }

    private void PopuniZahtjeve(List<ClubRequest> zahtjevi, bool uprava)
    {
        // The tab header shows the pending request count; the built-in pattern is used when the
        // key is missing.
        tabZahtjevi.Header = string.Format(Resource.GetString(key: "KlubTabZahtjevi") ?? "Zahtjevi na čekanju ({0})", zahtjevi.Count);

        var grid = new System.Windows.Controls.GridView();
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "RangIgrac"), Width = 160, DisplayMemberBinding = new System.Windows.Data.Binding("NickName") });
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "KlubPoruka"), Width = 230, DisplayMemberBinding = new System.Windows.Data.Binding("Poruka") });
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "KlubZahtjevOd"), Width = 120, DisplayMemberBinding = new System.Windows.Data.Binding("Datum") });
        // The last column uses the tmplZahtjevAkcije template, whose buttons are handled by
        // ZahtjevAkcija_Click.
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = "", Width = 190, CellTemplate = (System.Windows.DataTemplate)FindResource("tmplZahtjevAkcije") });
        lvZahtjevi.View = grid;
        // SmijeOdlucivati is copied onto every row from the viewer's management flag.
        lvZahtjevi.ItemsSource = zahtjevi.Select(z => new ZahtjevRed
        {
            ClubId = z.ClubId,
            PlayerId = z.PlayerId,
            NickName = z.NickName,
            Poruka = z.Poruka ?? "",
            Datum = AppRes.Datum.SaVremenom(z.CreatedUtc.ToLocalTime()),
            SmijeOdlucivati = uprava
        }).ToList();
    }

    /// <summary>
    /// Row for one join request; ClubId and PlayerId are what accept and reject send to the server.
    /// </summary>
    private class ZahtjevRed
    {
        public int ClubId { get; set; }
        public int PlayerId { get; set; }
        public string NickName { get; set; }
        public string Poruka { get; set; }
        public string Datum { get; set; }
        public bool SmijeOdlucivati { get; set; }
    }

    private async void ZahtjevAkcija_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as System.Windows.Controls.Button)?.DataContext is not ZahtjevRed red)
            return;

        // A button Tag of "ok" accepts; any other Tag rejects.
        var rezultat = (sender as System.Windows.Controls.Button)?.Tag as string == "ok"
            ? await Facade.Instance.PrihvatiZahtjev(red.ClubId, red.PlayerId)
            : await Facade.Instance.OdbijZahtjev(red.ClubId, red.PlayerId);
        // Either result goes through PoslijeAkcije, which reloads the club on success.
        await PoslijeAkcije(rezultat);
    }

    private void PopuniDogadjaje(List<ClubEvent> dogadjaji)
    {
        var grid = new System.Windows.Controls.GridView();
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "RangDatum"), Width = 130, DisplayMemberBinding = new System.Windows.Data.Binding("Datum") });
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "KlubStavka"), Width = 470, DisplayMemberBinding = new System.Windows.Data.Binding("Opis") });
        lvDogadjaji.View = grid;
        // Each event becomes a display row with a ready-made date and sentence.
        lvDogadjaji.ItemsSource = dogadjaji.Select(d => new DogadjajRed(d)).ToList();
    }

    /// <summary>
    /// Display row for one club event.
    /// </summary>
    private class DogadjajRed
    {
        public DogadjajRed(ClubEvent dogadjaj)
        {
            Datum = AppRes.Datum.SaVremenom(dogadjaj.TimeStamp.ToLocalTime());
            // A missing detail becomes an empty string so that formatting still works.
            var detalj = dogadjaj.Detalj ?? "";
            // Promjena uloge donosi ulogu kao broj; u kartici ide svoj tekst, kao ostali detalji.
            if (dogadjaj.Typ == ClubEventTyp.Uloga && int.TryParse(detalj, out var uloga))
                detalj = Resource.GetString(key: "KlubUloga" + (ClubRole)uloga) ?? detalj;

            // The template key is "KlubDog" plus the numeric event type; {0} is the actor, {1} the
            // target and {2} the detail. Without a template only the actor's nickname is shown.
            var sablon = Resource.GetString(key: "KlubDog" + (int)dogadjaj.Typ) ?? "{0}";
            // Arguments that the template does not use are ignored by string.Format.
            Opis = string.Format(sablon, dogadjaj.NickName, dogadjaj.TargetNickName, detalj);
        }

        public string Datum { get; }
        public string Opis { get; }
    }

    private void PopuniPozivnice(List<ClubRequest> pozivnice)
    {
        var grid = new System.Windows.Controls.GridView();
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "KlubIme"), Width = 260, DisplayMemberBinding = new System.Windows.Data.Binding("Opis") });
        grid.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = "", Width = 190, CellTemplate = (System.Windows.DataTemplate)FindResource("tmplPozivnicaAkcije") });
        lvPozivnice.View = grid;
        // Each invitation is shown as "[tag] name" and keeps only its ClubId for the action
        // buttons.
        lvPozivnice.ItemsSource = pozivnice.Select(p => new PozivnicaRed { ClubId = p.ClubId, Opis = "[" + p.ClubTag + "] " + p.ClubName }).ToList();
    }

    /// <summary>
    /// Row for one invitation; ClubId is all that accept and decline need.
    /// </summary>
    private class PozivnicaRed
    {
        public int ClubId { get; set; }
        public string Opis { get; set; }
    }

    private async void PozivnicaAkcija_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as System.Windows.Controls.Button)?.DataContext is not PozivnicaRed red)
            return;

        // A button Tag of "ok" accepts; any other Tag declines.
        var prihvatio = (sender as System.Windows.Controls.Button)?.Tag as string == "ok";
        if (!prihvatio)
        {
            await Facade.Instance.OdbijPozivUKlub(red.ClubId);
            // After declining, a plain refresh rebuilds the invitation count and the list.
            await Osvjezi(0);
            return;
        }

        var rezultat = await Facade.Instance.PrihvatiPozivUKlub(red.ClubId);
        if (!rezultat.Ok)
        {
            // A failed accept shows the error and leaves everything as it is.
            PorukaGreske(rezultat.Greska);
            return;
        }

        // Prihvaćena pozivnica postaje pravi član — otvara se njegov klub, kao i nakon "Pridruži se".
        await Osvjezi(red.ClubId);
    }

    private async System.Threading.Tasks.Task PopuniKasu(int clubId, bool uprava)
    {
        var kasa = await Facade.Instance.KlubKasa(clubId);
        // Without cash data the whole cash panel is hidden.
        if (kasa == null)
        {
            pnlKasa.Visibility = Visibility.Collapsed;
            return;
        }

        // A next-level price of 0 or less means the top level is reached, and the max-level text
        // is shown.
        var sljedeci = kasa.CijenaSljedecegNivoa > 0
            ? string.Format(Resource.GetString(key: "KlubSljedeciNivoFmt") ?? "sljedeći nivo: {0}", kasa.CijenaSljedecegNivoa)
            : Resource.GetString(key: "KlubMaxNivo");
        txtKasaStanje.Text = string.Format(Resource.GetString(key: "KlubKasaStanjeFmt") ?? "Stanje: {0} · {1}", kasa.Stanje, sljedeci);

        // Example: balance 500 with price 400 enables raising the level for management; balance
        // 300 disables it; plain members never get it.
        btnNivo.IsEnabled = uprava && kasa.CijenaSljedecegNivoa > 0 && kasa.Stanje >= kasa.CijenaSljedecegNivoa;

        var gdonatori = new System.Windows.Controls.GridView();
        gdonatori.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "RangIgrac"), Width = 150, DisplayMemberBinding = new System.Windows.Data.Binding("NickName") });
        gdonatori.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "KlubUkupno"), Width = 80, DisplayMemberBinding = new System.Windows.Data.Binding("Amount") });
        lvDonatori.View = gdonatori;
        // Donors bind directly to the server objects through NickName and Amount.
        lvDonatori.ItemsSource = kasa.Donatori;

        var gpromjene = new System.Windows.Controls.GridView();
        gpromjene.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "RangDatum"), Width = 110, DisplayMemberBinding = new System.Windows.Data.Binding("Datum") });
        gpromjene.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "KlubStavka"), Width = 130, DisplayMemberBinding = new System.Windows.Data.Binding("Opis") });
        gpromjene.Columns.Add(new System.Windows.Controls.GridViewColumn { Header = Resource.GetString(key: "KlubIznos"), Width = 70, DisplayMemberBinding = new System.Windows.Data.Binding("Iznos") });
        lvPromjene.View = gpromjene;
        // Cash changes are mapped to PromjenaRed, which formats the date, the description and the
        // signed amount.
        lvPromjene.ItemsSource = kasa.Promjene.Select(p => new PromjenaRed(p)).ToList();
    }

    /// <summary>
    /// Display row for one cash change.
    /// </summary>
    private class PromjenaRed
    {
        public PromjenaRed(ClubKasaRed red)
        {
            Datum = AppRes.Datum.SaVremenom(red.TimeStamp.ToLocalTime());
            // The description key is "KlubStavka" plus the change type; a nickname, when present,
            // is added in parentheses.
            Opis = Resource.GetString(key: "KlubStavka" + red.Typ);
            if (!string.IsNullOrEmpty(red.NickName))
                Opis += " (" + red.NickName + ")";
            // Positive amounts get a plus sign: 50 shows "+50", -20 shows "-20" and 0 shows "0".
            Iznos = (red.Amount > 0 ? "+" : "") + red.Amount;
        }

        public string Datum { get; }
        public string Opis { get; }
        public string Iznos { get; }
    }

    private async void btnNoviKlub_Click(object sender, RoutedEventArgs e)
    {
        // A null club puts the dialog into create mode.
        var dijalog = new ClubEditDialog(null) { Owner = Application.Current.MainWindow };
        if (dijalog.ShowDialog() != true)
            return;

        var rezultat = await Facade.Instance.KreirajKlub(dijalog.Ime, dijalog.Tag, dijalog.Boja, dijalog.BojaTeksta, dijalog.Opis, dijalog.Ulazak);
        if (!rezultat.Ok)
        {
            PorukaGreske(rezultat.Greska);
            return;
        }

        // Refreshes with the new club's id so that it opens right away.
        await Osvjezi(rezultat.ClubId);
    }

    private async void btnUdji_Click(object sender, RoutedEventArgs e)
    {
        if (prikazani == null)
            return;

        string poruka = null;
        // Clubs that join by request ask for an optional message; cancelling the dialog aborts the
        // join.
        if (prikazani.JoinPolicy == ClubJoinPolicy.NaZahtjev)
        {
            var unos = new InputDialog(Resource.GetString(key: "KlubPosaljiZahtjev"),
                Resource.GetString(key: "KlubZahtjevPorukaPitanje"),
                Resource.GetString(key: "KlubZahtjevPorukaNapomena"), "", false, 0, true) { Owner = Application.Current.MainWindow };
            if (unos.ShowDialog() != true)
                return;
            poruka = unos.Tekst;
        }

        var rezultat = await Facade.Instance.UdjiUKlub(prikazani.ClubId, poruka);
        if (!rezultat.Ok)
        {
            PorukaGreske(rezultat.Greska);
            return;
        }

        // The message depends on whether the server only recorded a request or let the user in
        // directly.
        MessageBox.Show(Resource.GetString(key: rezultat.PoslatZahtjev ? "KlubZahtjevPoslan" : "KlubUsaoUKlub"),
            "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
        // After a request the refresh has no target, but since the club page is still visible
        // Osvjezi reopens this club, now showing the withdraw button.
        await Osvjezi(otvoriClubId: rezultat.PoslatZahtjev ? 0 : prikazani.ClubId);
    }

    private async void btnPovuciZahtjev_Click(object sender, RoutedEventArgs e)
    {
        if (prikazani == null)
            return;

        // Only the club page is reloaded; the navigator stays the same.
        await Facade.Instance.PovuciZahtjevZaKlub(prikazani.ClubId);
        await UcitajKlub(prikazani.ClubId);
    }

    private void btnPorukaAdminu_Click(object sender, RoutedEventArgs e)
    {
        // The first Admin member receives the message; with no club shown or no admin, nothing
        // happens.
        var admin = prikazani == null ? null : NadjiAdmina(prikazani);
        if (admin == null)
            return;

        // Admin kluba ne mora biti na listi poznanika — chat se otvara po Id-u i nadimku.
        if (Window.GetWindow(this) is MainWindow prozor)
            prozor.pnlMaster.OtvoriPrivatniChat(admin.PlayerId, admin.NickName);
    }

    private async void btnNapusti_Click(object sender, RoutedEventArgs e)
    {
        // Asks for confirmation before leaving; declining does nothing.
        if (prikazani == null || !Potvrdi(kljucPitanja: "KlubNapustiPotvrda"))
            return;

        var rezultat = await Facade.Instance.NapustiKlub(prikazani.ClubId);
        if (!rezultat.Ok)
        {
            PorukaGreske(rezultat.Greska);
            return;
        }

        // The club page is still visible, so Osvjezi reopens this club by id; now that it has no
        // slot, it is loaded directly and shown as to a non-member.
        await Osvjezi(otvoriClubId: 0);
    }

    private async void btnUredi_Click(object sender, RoutedEventArgs e)
    {
        if (prikazani == null)
            return;

        // Passing the shown club puts the dialog into edit mode.
        var dijalog = new ClubEditDialog(prikazani) { Owner = Application.Current.MainWindow };
        if (dijalog.ShowDialog() != true)
            return;

        // The name is not sent here; renaming is a separate paid action.
        var rezultat = await Facade.Instance.UrediKlub(prikazani.ClubId, dijalog.Tag, dijalog.Boja, dijalog.BojaTeksta, dijalog.Opis, dijalog.Ulazak);
        if (!rezultat.Ok)
        {
            PorukaGreske(rezultat.Greska);
            return;
        }

        await Osvjezi(prikazani.ClubId);
    }

    private async void btnPromijeniIme_Click(object sender, RoutedEventArgs e)
    {
        if (prikazani == null)
            return;

        // Fetches the cash first so the dialog can show the rename price and the current balance,
        // both 0 if no cash data comes back.
        var kasa = await Facade.Instance.KlubKasa(prikazani.ClubId);
        var unos = new InputDialog(Resource.GetString(key: "KlubPromijeniIme"),
            Resource.GetString(key: "KlubNovoIme"),
            string.Format(Resource.GetString(key: "KlubCijenaImenaFmt") ?? "Cijena: {0} iz kase (stanje {1}).", kasa?.CijenaPromjeneImena ?? 0, kasa?.Stanje ?? 0),
            prikazani.Name, false, 0, false) { Owner = Application.Current.MainWindow };
        if (unos.ShowDialog() != true)
            return;

        // The dialog text is sent as the new name; the server decides whether the cash covers it.
        var rezultat = await Facade.Instance.PromijeniImeKluba(prikazani.ClubId, unos.Tekst);
        if (!rezultat.Ok)
        {
            PorukaGreske(rezultat.Greska);
            return;
        }

        await Osvjezi(prikazani.ClubId);
    }

    private async void btnDoniraj_Click(object sender, RoutedEventArgs e)
    {
        if (prikazani == null)
            return;

        // The minimum donation comes from cached config; it is the dialog's preset value and its
        // lower limit.
        var min = GlobalCache.Instance.Klubovi.MinDonacija;
        var unos = new InputDialog(Resource.GetString(key: "KlubDoniraj"),
            Resource.GetString(key: "KlubDonacijaPitanje"),
            string.Format(Resource.GetString(key: "KlubDonacijaNapomena") ?? "Najmanje {0}. Donirani tokeni se ne vraćaju.", min),
            min.ToString(), true, min, false) { Owner = Application.Current.MainWindow };
        if (unos.ShowDialog() != true)
            return;

        var rezultat = await Facade.Instance.DonirajKlubu(prikazani.ClubId, unos.Broj);
        if (!rezultat.Ok)
        {
            PorukaGreske(rezultat.Greska);
            return;
        }

        // Only the club page is reloaded so that the balance, donors and changes are refreshed.
        await UcitajKlub(prikazani.ClubId);
    }

    private async void btnNivo_Click(object sender, RoutedEventArgs e)
    {
        if (prikazani == null || !Potvrdi(kljucPitanja: "KlubNivoPotvrda"))
            return;

        var rezultat = await Facade.Instance.PodigniNivoKluba(prikazani.ClubId);
        if (!rezultat.Ok)
        {
            PorukaGreske(rezultat.Greska);
            return;
        }

        // Reloads the club page to show the new level and the reduced balance.
        await UcitajKlub(prikazani.ClubId);
    }

    private async void btnObrisiKlub_Click(object sender, RoutedEventArgs e)
    {
        if (prikazani == null || !Potvrdi(kljucPitanja: "KlubObrisiPotvrda"))
            return;

        var rezultat = await Facade.Instance.ObrisiKlub(prikazani.ClubId);
        if (!rezultat.Ok)
        {
            PorukaGreske(rezultat.Greska);
            return;
        }

        // Cleared before refreshing; otherwise Osvjezi would see the deleted club as still open
        // and try to reopen it.
        prikazani = null;
        await Osvjezi(otvoriClubId: 0);
    }

    private async void btnPrijaviKlub_Click(object sender, RoutedEventArgs e)
    {
        if (prikazani == null)
            return;

        // The dialog shows the club as "[tag] name".
        var dijalog = new ReportDialog("[" + prikazani.Tag + "] " + prikazani.Name) { Owner = Application.Current.MainWindow };
        if (dijalog.ShowDialog() != true)
            return;

        var rezultat = await Facade.Instance.Prijavi(Businnes.Service.ReportService.Meta.Klub,
            prikazani.ClubId, dijalog.Razlog, dijalog.Komentar);
        // Every report outcome not listed maps to the generic error text.
        var poruka = rezultat switch
        {
            Businnes.Service.ReportService.Rezultat.Poslano => "PrijavaPoslana",
            Businnes.Service.ReportService.Rezultat.VecPrijavljeno => "PrijavaVecPoslana",
            Businnes.Service.ReportService.Rezultat.PrekoracenDnevniLimit => "PrijavaLimit",
            _ => "PrijavaGreska"
        };
        MessageBox.Show(Resource.GetString(key: poruka), "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    // Zajednička obrada rezultata akcije; nakon uspjeha klub se ponovo učitava.
    private async Task PoslijeAkcije(ClubActionResult rezultat)
    {
        // Failed actions show the server's error code text and reload nothing.
        if (!rezultat.Ok)
        {
            PorukaGreske(rezultat.Greska);
            return;
        }

        // On success the club on screen is reloaded so roles, members and requests are current.
        if (prikazani != null)
            await UcitajKlub(prikazani.ClubId);
    }

    /// <summary>
    /// True only when the user answers Yes.
    /// </summary>
    private static bool Potvrdi(string kljucPitanja) =>
        MessageBox.Show(Resource.GetString(key: kljucPitanja), "Yamb Arena", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

    /// <summary>
    /// The message key is "KlubGreska" plus the error code; a null code gives "KlubGreskaGreska",
    /// which is also used when the code has no text of its own.
    /// </summary>
    private static void PorukaGreske(string sifra) =>
        MessageBox.Show(Resource.GetString(key: "KlubGreska" + (sifra ?? "Greska")) ?? Resource.GetString(key: "KlubGreskaGreska"),
            "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Warning);

    private static System.Windows.Media.Brush Cetka(string hex)
    {
        // Any parse failure, for example an empty or invalid colour string, is logged and falls
        // back to gray.
        try { return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex)); }
        catch (Exception ex) { Dnevnik.Greska(ex); return System.Windows.Media.Brushes.Gray; }
    }

    /// <summary>
    /// Priority: resting status, then online, then offline with the time since last seen.
    /// </summary>
    private static string StatusTekst(ClubMember clan)
    {
        if (clan.Status == ClubStatus.Mirujuci)
            return Resource.GetString(key: "KlubStatusMirujuci");
        if (clan.IsOnline)
            return Resource.GetString(key: "KlubOnline");

        var offline = Resource.GetString(key: "KlubOffline");
        // Offline without a last-seen time shows no duration.
        if (clan.LastSeenUtc == null)
            return offline;

        var prosao = DateTime.UtcNow - clan.LastSeenUtc.Value;
        // Example: 30 seconds shows 1 min because of Math.Max, 90 minutes shows 1 h, and 50 hours
        // shows 2 d; every value is truncated.
        var koliko = prosao.TotalMinutes < 60
            ? string.Format(Resource.GetString(key: "KlubVrijemeMin") ?? "{0} min", Math.Max(1, (int)prosao.TotalMinutes))
            : prosao.TotalHours < 24
                ? string.Format(Resource.GetString(key: "KlubVrijemeSati") ?? "{0} h", (int)prosao.TotalHours)
                : string.Format(Resource.GetString(key: "KlubVrijemeDana") ?? "{0} d", (int)prosao.TotalDays);
        return offline + " " + koliko;
    }

    /// <summary>
    /// Immutable display row for one member, with texts prepared once for the list.
    /// </summary>
    private class ClanRed
    {
        public ClanRed(Common.ClubMember clan)
        {
            PlayerId = clan.PlayerId;
            NickName = clan.NickName;
            Role = clan.Role;
            // The role label key is "KlubUloga" plus the role's enum name.
            UlogaOpis = Resource.GetString(key: "KlubUloga" + clan.Role);
            StatusOpis = panelClubs.StatusTekst(clan);
            Score = clan.Score;
            // Completed quests are shown out of a fixed 5.
            ZadaciTekst = clan.QuestZavrseno + "/5";
            Country = clan.Country;
            AvatarKind = clan.AvatarKind;
            AvatarRef = clan.AvatarRef;
            AvatarFrame = clan.AvatarFrame;
        }

        public int PlayerId { get; }
        public string NickName { get; }
        /// <summary>
        /// Role is kept as the enum because the context-menu rules compare against it.
        /// </summary>
        public ClubRole Role { get; }
        public string UlogaOpis { get; }
        public string StatusOpis { get; }
        public int Score { get; }
        public string ZadaciTekst { get; }
        public string Country { get; }
        public int AvatarKind { get; }
        public string AvatarRef { get; }
        public int AvatarFrame { get; }
    }
}
