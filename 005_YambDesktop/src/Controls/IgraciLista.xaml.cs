/*
 * A WPF user control that shows a list of players, raises an event with the chosen player on
 * double-click, and drives a right-click menu for each row. The menu is read from the control's
 * resources. Its item headers are localized from each item's Tag resource key whenever the control
 * loads. Item visibility is recomputed on every opening from the logged-in user, the favorites and
 * the managed clubs in GlobalCache. Click handlers recover the player from the clicked row and
 * forward the action to the main window's master panel, and they do nothing when either the player
 * or the panel is missing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Businnes;
using Common;
using static AppRes.Resource;

namespace YambDesktop.Controls;

public partial class IgraciLista : UserControl
{
    public IgraciLista()
    {
        InitializeComponent();
        // Headers are reapplied on every Loaded event, not once in the constructor.
        Loaded += (s, e) => Lokalizuj();
    }

    /// <summary>Poziva se na dvostruki klik reda.</summary>
    public event Action<Player>? IgracOtvoren;

    /// <summary>ItemsSource liste igrača prosleđen iz spoljašnjeg prikaza.</summary>
    public System.Collections.IEnumerable? ItemsSource
    {
        // Passes straight through to the inner list, so the outer view owns the collection.
        get => lista.ItemsSource;
        set => lista.ItemsSource = value;
    }

    /// <summary>
    /// Null both when nothing is selected and when the selected item is not a Player.
    /// </summary>
    public Player? SelectedPlayer => lista.SelectedItem as Player;

    public void OcistiIzbor() => lista.SelectedItem = null;

    public void Lokalizuj()
    {
        // Without a ContextMenu under this key, no header is localized.
        if (Resources["MeniIgraca"] is not ContextMenu meni) return;
        foreach (var stavka in meni.Items)
        {
            if (stavka is MenuItem mi && mi.Tag is string resKey)
            {
                var txt = GetString(resKey);
                // A null or empty lookup keeps the header already set in XAML.
                if (!string.IsNullOrEmpty(txt))
                    mi.Header = txt;
            }
        }
    }

    private void Lista_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var p = SelectedPlayer;
        // A double-click with no row selected raises nothing.
        if (p == null) return;
        IgracOtvoren?.Invoke(p);
    }

    // ───────────────────────── kontekstni meni ─────────────────────────

    private panelMaster? Master
        => (Application.Current.MainWindow as MainWindow)?.pnlMaster;

    /// <summary>
    /// Follows MenuItem to its parent ContextMenu, then to the row element the menu opened on, and
    /// takes that row's DataContext. A missing link anywhere gives null.
    /// </summary>
    private static Player? IzMenija(object sender)
        => ((sender as MenuItem)?.Parent as ContextMenu)?
           .PlacementTarget is FrameworkElement fe
           ? fe.DataContext as Player : null;

    // Pre otvaranja osvežava vidljivost stavki prema igraču i trenutnom stanju
    private void Meni_Opened(object sender, RoutedEventArgs e)
    {
        if (sender is not ContextMenu meni) return;
        var igrac = (meni.PlacementTarget as FrameworkElement)?.DataContext as Player;
        // With no logged-in user, mojId is 0, so jaSam holds only for a player whose id is 0.
        int mojId = GlobalCache.Instance.LoggedUser?.PlayerId ?? 0;
        bool jaSam = igrac != null && igrac.PlayerId == mojId;
        bool vecFavorit = igrac != null
                          && GlobalCache.Instance.FavoriteIds.Contains(igrac.PlayerId);

        foreach (var stavka in meni.Items)
        {
            if (stavka is not MenuItem mi) continue;

            // Items whose Tag matches no case keep their current visibility.
            switch (mi.Tag as string)
            {
                // stavke koje nemaju smisla na sebi
                case "CmdPozoviUPartiju":
                // These actions are hidden only when the row is the logged-in user.
                case "CmdPokloniPremium":
                case "CmdH2H":
                case "CmdPokloniTokene":
                case "CmdPrijaviIgraca":
                case "CmdAddChat":
                    mi.Visibility = jaSam ? Visibility.Collapsed : Visibility.Visible;
                    break;

                // pozovi u klub — samo ako upravljam nekim klubom, nikad na sebi, niti na već članu
                case "CmdPozoviUKlub":
                    // Managing a club means holding a role other than Clan in at least one club. A
                    // null role does not count.
                    bool upravljamKlubom = GlobalCache.Instance.MojiKlubovi
                        .Any(c => c.MojaUloga != null && c.MojaUloga != ClubRole.Clan);
                    bool uMomIliMojemKlubu = igrac != null
                        && GlobalCache.Instance.ClanoviMojihUpravaKlubova.Contains(igrac.PlayerId);
                    // Example: the user manages a club and the row is another player who is not in
                    // the members set, so the item is visible. If that player is in the set, the
                    // item is hidden.
                    mi.Visibility = !jaSam && upravljamKlubom && !uMomIliMojemKlubu
                        ? Visibility.Visible : Visibility.Collapsed;
                    break;

                // dodaj favorit: nikad na sebi, niti na igraču koji je već favorit
                case "CmdDodajFavorit":
                    mi.Visibility = !jaSam && !vecFavorit
                        ? Visibility.Visible : Visibility.Collapsed;
                    break;

                // ukloni favorit: nikad na sebi, i samo za igrače koji jesu favoriti
                case "CmdUkloniFavorit":
                    mi.Visibility = !jaSam && vecFavorit
                        ? Visibility.Visible : Visibility.Collapsed;
                    break;
            }
        }

        // Runs after every visibility change, so it sees the final state of the items.
        Separatori.Sredi(meni);
    }

    private async void MeniDodajFavorit_Click(object sender, RoutedEventArgs e)
    {
        var p = IzMenija(sender);
        if (p == null || Master is not { } m) return;
        // The flag is set before the await, so the row changes before DodajFavorit completes.
        p.IsFavorite = true;                          // odmah vizuelno
        await m.DodajFavorit(p.PlayerId, p.NickName);
    }

    private async void MeniUkloniFavorit_Click(object sender, RoutedEventArgs e)
    {
        var p = IzMenija(sender);
        if (p == null || Master is not { } m) return;
        // The flag is cleared before UkloniFavorit is awaited, in the same way as when adding.
        p.IsFavorite = false;
        await m.UkloniFavorit(p.PlayerId);
    }

    private async void MeniPozoviUPartiju_Click(object sender, RoutedEventArgs e)
    {
        var p = IzMenija(sender);
        if (p == null || Master is not { } m) return;
        await m.PozoviUPartiju(p.PlayerId, p.NickName);
    }

    private async void MeniPozoviUKlub_Click(object sender, RoutedEventArgs e)
    {
        var p = IzMenija(sender);
        if (p == null || Master is not { } m) return;
        await m.PozoviUKlub(p.PlayerId, p.NickName);
    }

    private void MeniChat_Click(object sender, RoutedEventArgs e)
    {
        var p = IzMenija(sender);
        if (p == null || Master is not { } m) return;
        // This handler is synchronous, so the master call is not awaited.
        m.OtvoriPrivatniChat(p.PlayerId, p.NickName);
    }

    private void MeniStatistika_Click(object sender, RoutedEventArgs e)
    {
        var p = IzMenija(sender);
        if (p == null || Master is not { } m) return;
        m.OtvoriStatistikuIgraca(p.PlayerId);
    }

    private void MeniH2H_Click(object sender, RoutedEventArgs e)
    {
        var p = IzMenija(sender);
        if (p == null || Master is not { } m) return;
        m.OtvoriH2H(p.PlayerId, p.NickName);
    }

    private async void MeniPokloniTokene_Click(object sender, RoutedEventArgs e)
    {
        var p = IzMenija(sender);
        if (p == null || Master is not { } m) return;
        await m.PokloniTokene(p.PlayerId, p.NickName);
    }

    private async void MeniPokloniPremium_Click(object sender, RoutedEventArgs e)
    {
        var p = IzMenija(sender);
        if (p == null || Master is not { } m) return;
        await m.PokloniPremium(p.PlayerId, p.NickName);
    }

    private async void MeniPrijavi_Click(object sender, RoutedEventArgs e)
    {
        var p = IzMenija(sender);
        if (p == null || Master is not { } m) return;
        await m.PrijaviIgraca(p.PlayerId, p.NickName);
    }
}
