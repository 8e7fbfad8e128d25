using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common.Skinovi;

namespace SkinRender;

/// <summary>
/// Small preview of a table skin: a row of written fields (one proposed, one still undoable),
/// the column sums and the total, drawn the way the game board draws its fields.
/// </summary>
public partial class TableView
{
    public static readonly DependencyProperty SkinProperty =
        DependencyProperty.Register(nameof(Skin), typeof(TableSkin), typeof(TableView),
            new PropertyMetadata(null, OnChanged));

    // Field size in the preview's own units, about a board field; the Viewbox scales it to the
    // control.
    private const double Polje = 30;

    public TableView()
    {
        InitializeComponent();
        Rebuild();
    }

    public TableSkin? Skin
    {
        get => (TableSkin?)GetValue(SkinProperty);
        set => SetValue(SkinProperty, value);
    }

    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((TableView)d).Rebuild();

    private void Rebuild()
    {
        if (rows == null) return;
        var s = Skin ?? TableSkin.Default();
        rows.Children.Clear();

        // upisana polja: prijedlog i potez koji se još može poništiti
        rows.Children.Add(Red(
            Celija(s, "3", s.CelijaBoja, s.CelijaTekst, Colors.LightBlue, false, Polje),
            Celija(s, "8", s.CelijaBoja, s.CelijaTekst, Colors.LightBlue, false, Polje),
            Celija(s, "15", s.PrijedlogBoja, s.PrijedlogTekst, Colors.MediumPurple, false, Polje),
            Celija(s, "16", s.CelijaBoja, s.CelijaTekst, Colors.LightBlue, false, Polje),
            Celija(s, "25", s.PonistavanjeBoja, s.PonistavanjeTekst, Colors.Orange, false, Polje)));

        // sume kolona
        rows.Children.Add(Red(new[] { "63", "48", "71", "55", "60" }
            .Select(t => Celija(s, t, s.SumaBoja, s.SumaTekst, Colors.SteelBlue, true, Polje)).ToArray()));

        // Each field has half the spacing on every side, so the total spans the five fields and
        // the four gaps between them.
        double razmak = System.Math.Max(0, s.Razmak);
        rows.Children.Add(Red(
            Celija(s, "297", s.UkupnoBoja, s.UkupnoTekst, Colors.SteelBlue, true, 5 * Polje + 4 * razmak)));
    }

    private static StackPanel Red(params Border[] celije)
    {
        var red = new StackPanel { Orientation = Orientation.Horizontal };
        foreach (var c in celije) red.Children.Add(c);
        return red;
    }

    // Same look as a skinned board field: line colour and width, rounding, font size, and bold
    // only for sums when the skin asks for it.
    private static Border Celija(TableSkin s, string tekst, string boja, string bojaTeksta, Color fallback, bool suma, double sirina)
    {
        return new Border
        {
            Width = sirina,
            Height = Polje,
            Margin = new Thickness(System.Math.Max(0, s.Razmak) / 2),
            Background = SkinColors.Solid(boja, fallback),
            BorderBrush = SkinColors.Solid(s.LinijaBoja, Colors.Black),
            BorderThickness = new Thickness(s.LinijaDebljina),
            CornerRadius = new CornerRadius(System.Math.Max(0, s.Zaobljenost)),
            Child = new TextBlock
            {
                Text = tekst,
                Foreground = SkinColors.Solid(bojaTeksta, Colors.Black),
                FontSize = s.FontVelicina,
                FontWeight = suma && s.SumaBold ? FontWeights.Bold : FontWeights.Normal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            },
        };
    }
}
