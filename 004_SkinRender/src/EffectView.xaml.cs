using System;
using System.Windows;
using System.Windows.Threading;
using Common.Skinovi;

namespace SkinRender;

/// <summary>
/// Preview of an effect skin: its celebration plays over a table drawn with PodlogaTabela, then
/// plays again after the skin's pause, while the control is loaded.
/// </summary>
public partial class EffectView
{
    public static readonly DependencyProperty SkinProperty =
        DependencyProperty.Register(nameof(Skin), typeof(EffectSkin), typeof(EffectView),
            new PropertyMetadata(null, OnChanged));

    public static readonly DependencyProperty PodlogaTabelaProperty =
        DependencyProperty.Register(nameof(PodlogaTabela), typeof(TableSkin), typeof(EffectView),
            new PropertyMetadata(null, OnChanged));

    private readonly DispatcherTimer timer = new();
    private bool prikazan;

    public EffectView()
    {
        InitializeComponent();
        timer.Tick += (_, _) => Pusti();
        // The loop runs only while the control is shown, so a gallery tile that is dropped stops
        // its timer.
        Loaded += (_, _) => { prikazan = true; Rebuild(); };
        Unloaded += (_, _) => { prikazan = false; timer.Stop(); };
        Rebuild();
    }

    public EffectSkin? Skin
    {
        get => (EffectSkin?)GetValue(SkinProperty);
        set => SetValue(SkinProperty, value);
    }

    public TableSkin? PodlogaTabela
    {
        get => (TableSkin?)GetValue(PodlogaTabelaProperty);
        set => SetValue(PodlogaTabelaProperty, value);
    }

    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((EffectView)d).Rebuild();

    private void Rebuild()
    {
        if (backdrop == null) return;
        backdrop.Skin = PodlogaTabela;
        timer.Stop();
        var s = Skin ?? EffectSkin.Default();
        // "nema" has no duration, so only the table shows.
        int trajanje = EfekatPravila.TrajanjePretpregleda(s);
        if (trajanje <= 0 || !prikazan) return;
        // One round is the effect and then the pause; a negative pause counts as none.
        timer.Interval = TimeSpan.FromMilliseconds(trajanje + Math.Max(0, s.PauzaMs));
        Pusti();
        timer.Start();
    }

    private void Pusti()
    {
        var s = Skin ?? EffectSkin.Default();
        EffectPlayer.PustiProslavu(layer, s, new Rect(0, 0, layer.Width, layer.Height),
            EfekatPravila.TrajanjePretpregleda(s));
    }
}
