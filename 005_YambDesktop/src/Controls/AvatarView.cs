using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Businnes;
using Common;
using SkinRender;

namespace YambDesktop.Controls;

/// <summary>Avatar kinds as Common's AvatarPutanje and Grb number them.</summary>
public enum AvatarKind
{
    Slika = AvatarPutanje.KindUpload,
    Grb = Common.Grb.Kind
}

/// <summary>
/// Avatar of a player or a club. A coat of arms (kind 3) is the shield of Grb drawn in the tag
/// colour with the symbol in the tag text colour; any other kind is the round image from
/// AvatarPutanje.Slika. A frame above 0 is laid over it.
/// </summary>
public class AvatarView : UserControl
{
    public static readonly DependencyProperty AvatarKindProperty =
        DependencyProperty.Register(nameof(AvatarKind), typeof(int), typeof(AvatarView), new PropertyMetadata(0, Promjena));
    public static readonly DependencyProperty AvatarRefProperty =
        DependencyProperty.Register(nameof(AvatarRef), typeof(string), typeof(AvatarView), new PropertyMetadata(null, Promjena));
    public static readonly DependencyProperty AvatarFrameProperty =
        DependencyProperty.Register(nameof(AvatarFrame), typeof(int), typeof(AvatarView), new PropertyMetadata(0, Promjena));
    public static readonly DependencyProperty ClubIdProperty =
        DependencyProperty.Register(nameof(ClubId), typeof(int), typeof(AvatarView), new PropertyMetadata(0));
    public static readonly DependencyProperty TagColorProperty =
        DependencyProperty.Register(nameof(TagColor), typeof(string), typeof(AvatarView), new PropertyMetadata(null, Promjena));
    public static readonly DependencyProperty TagTextColorProperty =
        DependencyProperty.Register(nameof(TagTextColor), typeof(string), typeof(AvatarView), new PropertyMetadata(null, Promjena));

    /// <summary>Images by URL, shared by every avatar on the UI thread.</summary>
    private static readonly Dictionary<string, BitmapImage> kes = new();

    public int AvatarKind { get => (int)GetValue(AvatarKindProperty); set => SetValue(AvatarKindProperty, value); }
    public string AvatarRef { get => (string)GetValue(AvatarRefProperty); set => SetValue(AvatarRefProperty, value); }
    public int AvatarFrame { get => (int)GetValue(AvatarFrameProperty); set => SetValue(AvatarFrameProperty, value); }
    /// <summary>The club whose avatar this is (0 for a player).</summary>
    public int ClubId { get => (int)GetValue(ClubIdProperty); set => SetValue(ClubIdProperty, value); }
    public string TagColor { get => (string)GetValue(TagColorProperty); set => SetValue(TagColorProperty, value); }
    public string TagTextColor { get => (string)GetValue(TagTextColorProperty); set => SetValue(TagTextColorProperty, value); }

    public AvatarView()
    {
        Crtaj();
    }

    private static void Promjena(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((AvatarView)d).Crtaj();

    private void Crtaj()
    {
        string osnova = GlobalCache.ServerUrl;
        // Everything is drawn on a 100x100 canvas that the Viewbox scales to the control's size.
        Canvas platno = new Canvas { Width = 100, Height = 100 };
        if (AvatarKind == Common.Grb.Kind)
        {
            Common.Grb.Rastavi(AvatarRef, out string stit, out string simbol);
            Common.Grb.Oblik oblik = Common.Grb.NadjiOblik(stit);
            platno.Children.Add(new Path
            {
                Data = Geometry.Parse(oblik.Putanja),
                Fill = SkinColors.Solid(TagColor, Colors.Gray),
                Stroke = Brushes.Black,
                StrokeThickness = 1.5
            });
            BitmapImage znak = Slika(AvatarPutanje.GrbSimbol(osnova, simbol));
            if (znak != null)
            {
                // The symbol image is used as a mask, so it takes the tag text colour.
                Rectangle simb = new Rectangle
                {
                    Width = 100 - 2 * oblik.Strana,
                    Height = 100 - oblik.Gore - oblik.Dole,
                    Fill = SkinColors.Solid(TagTextColor, Colors.White),
                    OpacityMask = new ImageBrush(znak) { Stretch = Stretch.Uniform }
                };
                Canvas.SetLeft(simb, oblik.Strana);
                Canvas.SetTop(simb, oblik.Gore);
                platno.Children.Add(simb);
            }
        }
        else
        {
            BitmapImage slika = Slika(AvatarPutanje.Slika(osnova, AvatarKind, AvatarRef));
            platno.Children.Add(new Ellipse
            {
                Width = 100,
                Height = 100,
                Fill = slika != null ? new ImageBrush(slika) { Stretch = Stretch.UniformToFill } : Brushes.LightGray
            });
        }
        BitmapImage ram = Slika(AvatarPutanje.Ram(osnova, AvatarFrame));
        if (ram != null)
            platno.Children.Add(new Image { Source = ram, Width = 100, Height = 100, Stretch = Stretch.Uniform });
        Content = new Viewbox { Child = platno };
    }

    /// <summary>Null for an empty or malformed URL; a failed download leaves the image empty.</summary>
    private static BitmapImage Slika(string url)
    {
        if (string.IsNullOrEmpty(url)) return null;
        lock (kes)
        {
            if (kes.TryGetValue(url, out BitmapImage b)) return b;
            try
            {
                b = new BitmapImage();
                b.BeginInit();
                b.CacheOption = BitmapCacheOption.OnLoad;
                b.UriSource = new Uri(url, UriKind.Absolute);
                b.EndInit();
                kes[url] = b;
                return b;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return null;
            }
        }
    }
}
