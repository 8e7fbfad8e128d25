/*
 * Draws a skinned die face from a DiceSkin, or from DiceSkin.Default() when Skin is null, and
 * redraws fully whenever Skin, Value or Locked changes. Rebuild styles the face border as the
 * number tile does. It then empties the pips canvas and adds one shape per coordinate pair that
 * Pozicije lists for the clamped value. When the die is locked and the skin sets ZKatanac, a small
 * figure in the border colour is drawn on lockLayer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Common.Skinovi;

namespace SkinRender;

public partial class DiceFaceView
{
    public static readonly DependencyProperty SkinProperty =
        DependencyProperty.Register(nameof(Skin), typeof(DiceSkin), typeof(DiceFaceView),
            new PropertyMetadata(null, OnChanged));

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(int), typeof(DiceFaceView),
            new PropertyMetadata(5, OnChanged));

    public static readonly DependencyProperty LockedProperty =
        DependencyProperty.Register(nameof(Locked), typeof(bool), typeof(DiceFaceView),
            new PropertyMetadata(false, OnChanged));

    // pozicije tačaka na 100x100 rešetki
    private static readonly double[][] Pozicije =
    {
        new double[] { },
        new [] { 50d, 50 },
        new [] { 30d, 30, 70, 70 },
        new [] { 30d, 30, 50, 50, 70, 70 },
        new [] { 30d, 30, 70, 30, 30, 70, 70, 70 },
        new [] { 30d, 30, 70, 30, 50, 50, 30, 70, 70, 70 },
        new [] { 30d, 30, 70, 30, 30, 50, 70, 50, 30, 70, 70, 70 },
    };

    public DiceFaceView()
    {
        InitializeComponent();
        Rebuild();
    }

    public DiceSkin? Skin
    {
        get => (DiceSkin?)GetValue(SkinProperty);
        set => SetValue(SkinProperty, value);
    }

    public int Value
    {
        get => (int)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public bool Locked
    {
        get => (bool)GetValue(LockedProperty);
        set => SetValue(LockedProperty, value);
    }

    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((DiceFaceView)d).Rebuild();

    public void Refresh() => Rebuild();

    private void Rebuild()
    {
        if (face == null) return;

        var s = Skin ?? DiceSkin.Default();
        bool zam = Locked;

        string boja = zam ? s.ZBojaLica : s.BojaLica;
        string boja2 = zam ? s.ZBojaLica2 : s.BojaLica2;
        string obruba = zam ? s.ZBojaObruba : s.BojaObruba;
        string bojaTacke = zam ? s.ZBojaTacke : s.BojaTacke;

        face.Background = SkinColors.FaceBrush(boja, boja2, s.Gradijent, s.GradijentCentar);
        face.BorderBrush = SkinColors.Solid(obruba, Colors.Gray);
        face.BorderThickness = new Thickness(s.DebljinaObruba);
        double rx = System.Math.Max(0, System.Math.Min(0.5, s.Zaobljenost)) * 100;
        face.CornerRadius = new CornerRadius(rx);

        // tačke
        pips.Children.Clear();
        // Value is clamped to 1..6, so 0 shows one pip and 9 shows six; the empty first row of
        // Pozicije is never indexed here.
        int v = Value < 1 ? 1 : Value > 6 ? 6 : Value;
        var pos = Pozicije[v];
        // The pip radius is 9 times VelicinaTacke, floored at 0.3, so a scale of 1 gives a radius
        // of 9 and a diameter of 18.
        double rad = 9 * System.Math.Max(0.3, s.VelicinaTacke);
        var br = SkinColors.Solid(bojaTacke, Colors.Black);
        // The loop steps through (x, y) pairs; the i + 1 bound stops it from reading past an
        // odd-length row.
        for (int i = 0; i + 1 < pos.Length; i += 2)
        {
            var tacka = OblikTacke(s.OblikTacke, rad, br);
            // Subtracting the radius centres each shape on its grid point, so the pip at (50, 50)
            // with radius 9 gets left 41 and top 41.
            Canvas.SetLeft(tacka, pos[i] - rad);
            Canvas.SetTop(tacka, pos[i + 1] - rad);
            pips.Children.Add(tacka);
        }

        // katanac
        lockLayer.Children.Clear();
        // Both layers are cleared before redrawing, so unlocking, or turning ZKatanac off, removes
        // the figure.
        if (zam && s.ZKatanac)
        {
            CrtajKatanac(SkinColors.ParseColor(obruba, Colors.DimGray));
        }
    }

    /// <summary>
    /// "kvadrat" gives a square and "romb" gives a square turned 45 degrees; any other string,
    /// including null, falls to the default circle. Every shape is 2*rad wide.
    /// </summary>
    private static Shape OblikTacke(string oblik, double rad, Brush brush)
    {
        double d = rad * 2;
        switch (oblik)
        {
            case "kvadrat":
                return new Rectangle { Width = d, Height = d, Fill = brush };
            case "romb":
                var r = new Rectangle { Width = d, Height = d, Fill = brush };
                // Rotating about the centre keeps the diamond on the same point that the Canvas
                // offsets placed it on.
                r.RenderTransformOrigin = new Point(0.5, 0.5);
                r.RenderTransform = new RotateTransform(45);
                return r;
            default:
                return new Ellipse { Width = d, Height = d, Fill = brush };
        }
    }

    /// <summary>
    /// Draws a 16x12 rounded rectangle at (74, 12), then an arc from (76, 12) to (88, 12) with
    /// radius 6. The 12-unit chord equals the arc's diameter, so the arc is a semicircle centred at
    /// x 82, the rectangle's horizontal centre.
    /// </summary>
    private void CrtajKatanac(Color c)
    {
        // telo katanca
        var telo = new Rectangle
        {
            Width = 16, Height = 12, RadiusX = 2, RadiusY = 2,
            Fill = new SolidColorBrush(c),
        };
        Canvas.SetLeft(telo, 74); Canvas.SetTop(telo, 12);
        lockLayer.Children.Add(telo);
        // spona (polukrug)
        var spona = new Path
        {
            Stroke = new SolidColorBrush(c), StrokeThickness = 2.5,
            Data = Geometry.Parse("M 76,12 A 6,6 0 0 1 88,12"),
        };
        lockLayer.Children.Add(spona);
    }
}
