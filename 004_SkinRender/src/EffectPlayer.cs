/*
 * Plays short animated win effects on a WPF Canvas. A static entry point checks the skin, builds a
 * player and starts a DispatcherTimer, and each 33 ms tick runs one frame. Depending on the skin
 * type, frames burst or stream particles, fade a flash rectangle over the field, sweep a gradient
 * band across it, or pulse a supplied ScaleTransform. Particles live in a shared list moved by
 * simple gravity physics. The timer stops and the overlay rectangles are removed only after the
 * duration has passed and every particle has expired or fallen off; celebration mode only streams
 * falling particles.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Common.Skinovi;

namespace SkinRender;

public class EffectPlayer
{
    private readonly DispatcherTimer timer = new();
    private readonly List<Cestica> cestice = new();
    private readonly Canvas sloj;
    private readonly EffectSkin skin;
    private readonly Rect polje;
    private readonly int trajanjeMs;
    private readonly ScaleTransform? skala;
    private readonly System.Random rnd = new();
    private readonly bool proslava;
    private readonly Rectangle bljesak;
    private readonly Rectangle val;
    /// <summary>
    /// Elapsed time, advanced by a fixed 33 ms per tick rather than read from a clock.
    /// </summary>
    private double fazaMs;
    private Color bojaBljeska = Colors.Gold;
    private Color valSredina = Colors.Gold;
    private Color valIvica = Colors.OrangeRed;
    /// <summary>
    /// Set once the duration is reached; after that, ticks only keep updating the particles that
    /// remain.
    /// </summary>
    private bool zavrseno;

    private EffectPlayer(Canvas sloj, EffectSkin skin, Rect polje, int trajanjeMs, ScaleTransform? skala, bool proslava = false)
    {
        this.sloj = sloj;
        this.skin = skin;
        this.polje = polje;
        // Durations below 200 ms are raised to 200, so a value of 50 plays for 200 ms and the
        // progress division never uses zero.
        this.trajanjeMs = Math.Max(200, trajanjeMs);
        this.skala = skala;
        this.proslava = proslava;
        bljesak = new Rectangle { Width = polje.Width, Height = polje.Height, Opacity = 0, IsHitTestVisible = false };
        Canvas.SetLeft(bljesak, polje.X);
        Canvas.SetTop(bljesak, polje.Y);
        // The band is 35% of the field width but at least 8 px, and reaches 4 px above and below
        // the field.
        val = new Rectangle { Width = Math.Max(8, polje.Width * 0.35), Height = polje.Height + 8, Opacity = 0, IsHitTestVisible = false };
        Canvas.SetTop(val, polje.Y - 4);
    }

    public static bool Pusti(Canvas sloj, EffectSkin skin, EfekatDobitak dobitak, int vrijednost, Rect polje, ScaleTransform? skala = null)
    {
        // Returns false without touching the canvas for a missing layer or skin, the type "nema",
        // or a zero-width field.
        if (sloj == null || skin == null || skin.Tip == "nema" || polje.Width <= 0) return false;
        if (!Prikazi(skin, dobitak) || !VrijednostSlavi(skin, dobitak, vrijednost)) return false;
        var e = new EffectPlayer(sloj, skin, polje, Trajanje(skin, dobitak), skala);
        e.Start();
        return true;
    }

    public static bool PustiProslavu(Canvas sloj, EffectSkin skin, Rect okvir, int trajanjeMs = 2800)
    {
        if (sloj == null || skin == null || skin.Tip == "nema" || okvir.Width <= 0) return false;
        var e = new EffectPlayer(sloj, skin, okvir, trajanjeMs, null, proslava: true);
        e.Start();
        return true;
    }

    private static bool Prikazi(EffectSkin s, EfekatDobitak d) => EfekatPravila.Prikazi(s, d);
    private static int Trajanje(EffectSkin s, EfekatDobitak d) => EfekatPravila.Trajanje(s, d);
    private static bool VrijednostSlavi(EffectSkin s, EfekatDobitak d, int v) => EfekatPravila.VrijednostSlavi(s, d, v);

    private void Start()
    {
        if (!proslava)
        {
            sloj.Children.Add(bljesak);
            sloj.Children.Add(val);
            if (skin.Tip == "prskanje" || skin.Tip == "zvjezdice")
            {
                var stred = new Point(polje.X + polje.Width / 2, polje.Y + polje.Height / 2);
                // The burst starts every particle at the field centre with a random direction and
                // a speed of 40 to 110, scaled by Brzina.
                for (int i = 0; i < skin.BrojCestica; i++)
                {
                    double kut = rnd.NextDouble() * Math.PI * 2;
                    double brz = (40 + rnd.NextDouble() * 70) * skin.Brzina;
                    Dodaj(stred.X, stred.Y, Math.Cos(kut) * brz, Math.Sin(kut) * brz,
                        skin.Tip == "zvjezdice" ? "romb" : "krug");
                }
            }
        }
        timer.Interval = TimeSpan.FromMilliseconds(33);
        timer.Tick += (_, _) => Frame();
        timer.Start();
    }

    private void Frame()
    {
        fazaMs += 33;
        if (!zavrseno)
        {
            if (proslava)
            {
                // Celebration particles are added only in the first 60% of the duration; with 2800
                // ms, adding stops after 1680 ms and the rest simply fall out.
                if (fazaMs < trajanjeMs * 0.6) StreamProslava();
            }
            else
            {
                if (skin.Tip == "konfete") Stream();
                // Progress runs from 0 toward 1 and can pass 1 on the last tick, because time
                // moves in 33 ms steps.
                double napredak = fazaMs / trajanjeMs;
                Bljesak(napredak);
                Val(napredak);
                Puls(fazaMs);
            }
            if (fazaMs >= trajanjeMs)
            {
                zavrseno = true;
                if (!proslava)
                {
                    // Hides the overlays and resets the scale to 1, so a pulse never leaves the
                    // target enlarged.
                    bljesak.Opacity = 0; val.Opacity = 0;
                    if (skala != null) skala.ScaleX = skala.ScaleY = 1;
                }
            }
        }
        // The 0.033 s step matches the timer interval, so particle speeds are in pixels per
        // second.
        Azuriraj(0.033);
        if (zavrseno && cestice.Count == 0)
        {
            timer.Stop();
            if (!proslava)
            {
                sloj.Children.Remove(bljesak);
                sloj.Children.Remove(val);
            }
        }
    }

    private void Stream()
    {
        // sitan proljev konfeta na vrh polja (laganije od jednokratnog prskanja)
        int n = Math.Max(1, skin.BrojCestica / 12);
        // Adds BrojCestica/12 particles per tick, at least one; 60 gives 5 each frame.
        for (int i = 0; i < n; i++)
        {
            double x = polje.X + 2 + rnd.NextDouble() * Math.Max(1, polje.Width - 4);
            Dodaj(x, polje.Y, (rnd.NextDouble() - 0.5) * 30 * skin.Brzina,
                (10 + rnd.NextDouble() * 25) * skin.Brzina, "kvadrat");
        }
    }

    private void StreamProslava()
    {
        // Adds BrojCestica/6 per tick, at least two, starting 6 to 26 px above the frame.
        int n = Math.Max(2, skin.BrojCestica / 6);
        string tip = skin.Tip == "zvjezdice" ? "romb" : "kvadrat";
        for (int i = 0; i < n; i++)
        {
            double x = polje.X + rnd.NextDouble() * polje.Width;
            double y = polje.Y - 6 - rnd.NextDouble() * 20;
            Dodaj(x, y, (rnd.NextDouble() - 0.5) * 40 * skin.Brzina,
                (25 + rnd.NextDouble() * 45) * skin.Brzina, tip);
        }
    }

    private void Dodaj(double x, double y, double vx, double vy, string oblik)
    {
        // Base size is 5 px times VelicinaCestice, with the factor floored at 0.3, so the smallest
        // particle is 1.5 px.
        double vel = 5 * Math.Max(0.3, skin.VelicinaCestice);
        var boja = NasumicnaBoja();
        FrameworkElement el;
        if (oblik == "krug")
            el = new Ellipse { Width = vel, Height = vel, Fill = new SolidColorBrush(boja) };
        else
            el = new Rectangle
            {
                Width = vel,
                Height = oblik == "romb" ? vel : vel * 0.6,
                Fill = new SolidColorBrush(boja)
            };
        el.IsHitTestVisible = false;
        el.RenderTransformOrigin = new Point(0.5, 0.5);
        // A "romb" is a square turned 45 degrees. Every particle gets a RotateTransform so
        // Azuriraj can spin it.
        el.RenderTransform = new RotateTransform(oblik == "romb" ? 45 : 0);
        // Lifetime is 0.8 to 1.7 s; celebration particles live 2.2 s longer so they can fall the
        // whole frame.
        double zivot = 0.8 + rnd.NextDouble() * 0.9 + (proslava ? 2.2 : 0);
        sloj.Children.Add(el);
        cestice.Add(new Cestica
        {
            El = el,
            X = x,
            Y = y,
            VX = vx,
            VY = vy,
            Life = zivot,
            MaxLife = zivot,
            Rot = rnd.NextDouble() * 360,
            RotV = skin.Rotacija ? (rnd.NextDouble() - 0.5) * 400 : 0
        });
    }

    private Color NasumicnaBoja()
    {
        var lista = skin.Boje;
        // With no configured colours, Gold is used; Gold is also the fallback passed to
        // ParseColor.
        if (lista == null || lista.Count == 0) return Colors.Gold;
        return SkinColors.ParseColor(lista[rnd.Next(lista.Count)], Colors.Gold);
    }

    private void Azuriraj(double dt)
    {
        // Particles below this line are dropped: canvas height plus 10, or field top plus 400
        // before the canvas has been laid out.
        double visina = sloj.ActualHeight > 0 ? sloj.ActualHeight + 10 : polje.Y + 400;
        // The loop walks backwards so RemoveAt does not skip the next particle.
        for (int i = cestice.Count - 1; i >= 0; i--)
        {
            var c = cestice[i];
            // Velocity is updated before position, and speed grows by 60 × Gravitacija px/s every
            // second.
            c.VY += 60 * skin.Gravitacija * dt;
            c.X += c.VX * dt;
            c.Y += c.VY * dt;
            c.Life -= dt;
            if (c.Life <= 0 || c.Y > visina)
            {
                sloj.Children.Remove(c.El);
                cestice.RemoveAt(i);
                continue;
            }
            // With Fade on, opacity follows the fraction of life left; half the life left gives
            // 0.5.
            c.El.Opacity = skin.Fade ? Math.Max(0, c.Life / c.MaxLife) : 1;
            // Rotation is skipped when RotV is zero, which happens when the skin has Rotacija off.
            if (c.RotV != 0 && c.El.RenderTransform is RotateTransform rt)
            {
                c.Rot += c.RotV * dt;
                rt.Angle = c.Rot;
            }
            Canvas.SetLeft(c.El, c.X);
            Canvas.SetTop(c.El, c.Y);
        }
    }

    private void Bljesak(double napredak)
    {
        if (skin.Tip != "bljesak") return;
        // A null Fill marks the first call, so the flash colour is picked only once.
        if (bljesak.Fill == null)
        {
            bojaBljeska = NasumicnaBoja();
            bljesak.Fill = new SolidColorBrush(bojaBljeska);
        }
        // Opacity falls linearly from 0.65; at progress 0.5 it is 0.325, and it is clamped to 0
        // past the end.
        bljesak.Opacity = Math.Max(0, 0.65 * (1 - napredak));
    }

    private void Val(double napredak)
    {
        if (skin.Tip != "val") return;
        if (val.Fill == null)
        {
            valSredina = string.IsNullOrWhiteSpace(skin.ValBojaSredina)
                ? NasumicnaBoja()
                : SkinColors.ParseColor(skin.ValBojaSredina, Colors.Gold);
            valIvica = string.IsNullOrWhiteSpace(skin.ValBojaIvica)
                ? NasumicnaBoja()
                : SkinColors.ParseColor(skin.ValBojaIvica, Colors.OrangeRed);

            var sre = valSredina;
            var iv = valIvica;
            // The solid centre width is clamped to 0–0.8. For 0.4: centre 0.3–0.7, edge-colour
            // stops at 0.1 and 0.9, and transparent at 0 and 1.
            double sirSre = Math.Max(0.0, Math.Min(0.8, skin.ValSirinaSredine));
            double lijevo = 0.5 - sirSre / 2;
            double desno = 0.5 + sirSre / 2;
            double l1 = Math.Max(0.02, lijevo - 0.2);
            double d2 = Math.Min(0.98, desno + 0.2);

            var brush = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(0, iv.R, iv.G, iv.B), 0.0));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(200, iv.R, iv.G, iv.B), l1));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(235, sre.R, sre.G, sre.B), lijevo));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(235, sre.R, sre.G, sre.B), desno));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(200, iv.R, iv.G, iv.B), d2));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(0, iv.R, iv.G, iv.B), 1.0));
            val.Fill = brush;
        }
        // The position wraps modulo 1, so with Brzina 2 the band sweeps twice; at progress 0.75,
        // 1.5 wraps to 0.5. Brzina is floored at 0.2.
        double vsr = napredak * Math.Max(0.2, skin.Brzina) % 1.0;
        // The sweep starts with the band fully left of the field and ends at the field's right
        // edge.
        double od = polje.X - val.Width, dok = polje.X + polje.Width;
        Canvas.SetLeft(val, od + vsr * (dok - od));
        val.Opacity = 1;
    }

    private void Puls(double ms)
    {
        if (skin.Tip != "puls" || skala == null) return;
        // Scale swings between 1 and 1.12 with |sin|, one cycle every π·140/Brzina ms, about 440
        // ms at Brzina 1.
        skala.ScaleX = skala.ScaleY = 1 + 0.12 * Math.Abs(Math.Sin(ms / (140.0 / Math.Max(0.2, skin.Brzina))));
    }

    /// <summary>
    /// Mutable per-particle state: canvas position, velocity in px/s, life in seconds, and angle
    /// and spin in degrees.
    /// </summary>
    private class Cestica
    {
        public FrameworkElement El = null!;
        public double X, Y, VX, VY, Life, MaxLife, Rot, RotV;
    }
}
