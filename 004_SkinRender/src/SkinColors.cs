using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace SkinRender;

/// <summary>Boje i kistovi iz stringova skina ("#RRGGBB", "#AARRGGBB" ili ime boje).</summary>
public static class SkinColors
{
    /// <summary>
    /// A blank or unreadable string gives the fallback, so a bad skin file never stops a view.
    /// </summary>
    public static Color ParseColor(string boja, Color fallback)
    {
        if (string.IsNullOrWhiteSpace(boja)) return fallback;
        try
        {
            return ColorConverter.ConvertFromString(boja.Trim()) is Color c ? c : fallback;
        }
        catch (Exception)
        {
            return fallback;
        }
    }

    /// <summary>
    /// The brush is frozen; a caller that animates the colour makes its own from ParseColor.
    /// </summary>
    public static SolidColorBrush Solid(string boja, Color fallback)
    {
        var b = new SolidColorBrush(ParseColor(boja, fallback));
        b.Freeze();
        return b;
    }

    /// <summary>
    /// Face fill: solid when the gradient is "none" or the second colour is blank, radial for
    /// "radial" (centred at centar, centar), otherwise diagonal linear with the blend moved by
    /// centar (0.5 spreads it over the whole face).
    /// </summary>
    public static Brush FaceBrush(string boja1, string boja2, string gradijent, double centar)
    {
        if (gradijent == "none" || string.IsNullOrWhiteSpace(boja2)) return Solid(boja1, Colors.White);
        var c1 = ParseColor(boja1, Colors.White);
        var c2 = ParseColor(boja2, c1);
        double c = Math.Max(0, Math.Min(1, centar));
        GradientBrush b;
        if (gradijent == "radial")
        {
            b = new RadialGradientBrush(c1, c2) { Center = new Point(c, c), GradientOrigin = new Point(c, c) };
        }
        else
        {
            b = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 1) };
            b.GradientStops.Add(new GradientStop(c1, Math.Max(0, c - 0.5)));
            b.GradientStops.Add(new GradientStop(c2, Math.Min(1, c + 0.5)));
        }
        b.Freeze();
        return b;
    }

    /// <summary>
    /// Glow around text: jacina is the opacity (capped at 1), velicina the blur radius. Null, so
    /// no effect, when either is 0 or less.
    /// </summary>
    public static Effect? Glow(double jacina, double velicina, Color boja)
    {
        if (jacina <= 0 || velicina <= 0) return null;
        var e = new DropShadowEffect { Color = boja, ShadowDepth = 0, BlurRadius = velicina, Opacity = Math.Min(1, jacina) };
        e.Freeze();
        return e;
    }
}
