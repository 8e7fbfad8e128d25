/*
 * Renders a number tile whose look comes from an ApotekaSkin, or from ApotekaSkin.Default() when
 * Skin is null. Changes to Skin, Broj or Locked all go through OnChanged into Rebuild, which
 * restyles the face border and the numberText block from scratch each time. Locked switches every
 * colour to the skin's Z-prefixed set. Because the change callback fires only when a property
 * value changes, Refresh lets callers rerun Rebuild after editing fields of the same skin object.
 */
using System.Windows;
using Common.Skinovi;

namespace SkinRender;

public partial class ApotekaView
{
    public static readonly DependencyProperty SkinProperty =
        DependencyProperty.Register(nameof(Skin), typeof(ApotekaSkin), typeof(ApotekaView),
            new PropertyMetadata(null, OnChanged));

    public static readonly DependencyProperty BrojProperty =
        DependencyProperty.Register(nameof(Broj), typeof(string), typeof(ApotekaView),
            new PropertyMetadata("0", OnChanged));

    public static readonly DependencyProperty LockedProperty =
        DependencyProperty.Register(nameof(Locked), typeof(bool), typeof(ApotekaView),
            new PropertyMetadata(false, OnChanged));

    public ApotekaView()
    {
        InitializeComponent();
        Rebuild();
    }

    public ApotekaSkin? Skin { get => (ApotekaSkin?)GetValue(SkinProperty); set => SetValue(SkinProperty, value); }
    public string Broj { get => (string)GetValue(BrojProperty); set => SetValue(BrojProperty, value); }
    public bool Locked { get => (bool)GetValue(LockedProperty); set => SetValue(LockedProperty, value); }

    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((ApotekaView)d).Rebuild();

    public void Refresh() => Rebuild();

    private void Rebuild()
    {
        // Property callbacks can arrive before InitializeComponent has set face; the guard skips
        // them, and the constructor's own Rebuild call draws the first state.
        if (face == null) return;
        var s = Skin ?? ApotekaSkin.Default();
        bool zam = Locked;

        string boja = zam ? s.ZBojaLica : s.BojaLica;
        string boja2 = zam ? s.ZBojaLica2 : s.BojaLica2;
        string obruba = zam ? s.ZBojaObruba : s.BojaObruba;

        face.Background = SkinColors.FaceBrush(boja, boja2, s.Gradijent, s.GradijentCentar);
        face.BorderBrush = SkinColors.Solid(obruba, System.Windows.Media.Colors.Gray);
        face.BorderThickness = new Thickness(s.DebljinaObruba);
        // Zaobljenost is clamped to 0..0.5 and then scaled, so 0.2 gives a radius of 20 and 0.8 is
        // capped at 50.
        double rx = System.Math.Max(0, System.Math.Min(0.5, s.Zaobljenost)) * 100;
        face.CornerRadius = new CornerRadius(rx);

        string raw = string.IsNullOrWhiteSpace(Broj) ? "0" : Broj!;
        int n = int.TryParse(raw, out var parsed) ? parsed : 0;
        // On the Atari skin type, anything above nine is capped, so "12" becomes n 9 and shows
        // "9".
        if (n > 9 && s.Tip == ApotekaSkin.Atari) { n = 9; raw = "9"; }
        // Text that does not parse as an int, or parses to zero, shows "0"; otherwise the text is
        // shown as typed, so "07" stays "07" (an Atari value above nine shows "9").
        numberText.Text = n == 0 ? "0" : raw;

        // boja broja
        string bojaB = zam ? s.ZBojaBroja : s.BojaBroja;
        numberText.Foreground = SkinColors.Solid(bojaB, System.Windows.Media.Colors.Red);

        // The glow uses the same colour string as the foreground, parsed to a Color with the same
        // red fallback.
        numberText.Effect = SkinColors.Glow(s.JacinaOreola, s.VelicinaOreola,
            SkinColors.ParseColor(bojaB, System.Windows.Media.Colors.Red));

        // veličina fonta u odnosu na skin i dužinu
        double osnov = 58 * System.Math.Max(0.4, s.VelicinaFonta);
        // The base size is 58 times VelicinaFonta, floored at 0.4, so a scale of 1 gives 58 and
        // 0.2 gives 23.2. Text longer than two characters shrinks proportionally, so "123" gets
        // 58*2/3 ≈ 38.7.
        numberText.FontSize = raw.Length > 2 ? osnov * 2 / raw.Length : osnov;
    }
}
