/*
 * Builds the WPF visuals of a Yamb score sheet in code: a column of row labels, one vertical stack
 * per game column, and a player-name caption. Each game column stack holds a header icon, a button
 * per scoring row and display-only sum buttons. GetLabelsColumn and GetColumnGrid first store the
 * given TableSkin in the shared static Skin, and the template, brush and spacing helpers they call
 * all read that field. A table must therefore be finished with one skin before the next call
 * replaces it. Field text comes from one-way bindings to properties of the Column shown, and
 * clicks leave through the caller's RoutedEventHandler or through KlikNaIkonuKolone.
 */
using Common;
using Common.Skinovi;
using SkinRender;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Converters;
using System.Windows.Shapes;
using YambDesktop.Converters;

namespace YambDesktop
{
    /// <summary>
    /// Has no instances; its only state is the static Skin, the template cache and the icon-click
    /// callback, shared by every table this class builds.
    /// </summary>
    public static class DynamicCreateControls
    {
        // aktuelni skin tabele, postavlja se na pocetku GetColumnGrid/GetLabelsColumn pozivanja
        static TableSkin Skin = TableSkin.Default();

        // cache sablona polja po skinu (jedan ControlTemplate za svaki skin koji se koristi)
        static readonly Dictionary<TableSkin, ControlTemplate> poljeTemplates = new Dictionary<TableSkin, ControlTemplate>();

        // polja se prikazuju kao Button sa zaobljenim uglovima: polje gradi ControlTemplate ciji
        // vizualni korijen je Border (sa Zaobljenost kao CornerRadius) koji drzi ContentPresenter.
        // template se gradi programski, po jedan za svaki skin (kesira se) - tako isti Button
        // stil vazi za sva polja i mijenja se samo zaobljenost i boje.
        static ControlTemplate PoljeTemplate()
        {
            // A template is built once per skin key and then reused, so the corner radius read
            // below is fixed at first use. Changing Zaobljenost on a skin object that is already
            // cached does not reach later buttons. The lookup uses the dictionary's default
            // equality for TableSkin.
            if (poljeTemplates.TryGetValue(Skin, out ControlTemplate cached)) return cached;

            var granica = new FrameworkElementFactory(typeof(Border));
            // Negative rounding is clamped to square corners, because Border rejects a negative
            // radius. For example, Zaobljenost -4 gives CornerRadius 0.
            granica.SetValue(Border.CornerRadiusProperty, new CornerRadius(Math.Max(0, Skin.Zaobljenost)));
            // Background, BorderBrush and BorderThickness are bound to the templated Button rather
            // than fixed here, so one cached template still shows each button's own colours. That
            // includes the converter-driven Najava and Dirigovana backgrounds that GetButton binds
            // later.
            granica.SetBinding(Border.BackgroundProperty, new Binding("Background") { RelativeSource = RelativeSource.TemplatedParent });
            granica.SetBinding(Border.BorderBrushProperty, new Binding("BorderBrush") { RelativeSource = RelativeSource.TemplatedParent });
            granica.SetBinding(Border.BorderThicknessProperty, new Binding("BorderThickness") { RelativeSource = RelativeSource.TemplatedParent });

            // The presenter shows the button's Content, which is the bound field or sum value,
            // centred both ways inside the rounded border.
            var sadrzaj = new FrameworkElementFactory(typeof(ContentPresenter));
            sadrzaj.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            sadrzaj.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            granica.AppendChild(sadrzaj);

            // The template targets Button, so it can only be assigned to a Button's Template. It
            // is cached before returning, so later buttons with the same skin skip the build.
            var sablon = new ControlTemplate(typeof(Button)) { VisualTree = granica };
            poljeTemplates[Skin] = sablon;
            return sablon;
        }

        /// <summary>
        /// Hands SkinColors.Solid the skin's hex string together with the colour of the fallback
        /// brush. The cast requires fallback to be a SolidColorBrush; every caller in this class
        /// passes a predefined Brushes value, which is one.
        /// </summary>
        static Brush Kist(string hex, Brush fallback)
            => SkinColors.Solid(hex, ((SolidColorBrush)fallback).Color);

        // skinuje polje/dugme: tema koristi svoj ControlTemplate (zaobljene ivice + boja ivice +
        // debljina), boje pozadine/teksta, velicinu fonta i bold
        static void PrimijeniSkin(Button btn, string bojaPozadine, string bojaTeksta, bool bold, Brush fallbackPozadina)
        {
            // Reads the current static Skin, so this must run after GetLabelsColumn or
            // GetColumnGrid has set the skin for this table.
            btn.Template = PoljeTemplate();
            btn.Background = Kist(bojaPozadine, fallbackPozadina);
            // Text and lines use black as their fallback colour, while the background fallback
            // comes from the caller: LightBlue for fields and SteelBlue for sums.
            btn.Foreground = Kist(bojaTeksta, Brushes.Black);
            btn.BorderBrush = Kist(Skin.LinijaBoja, Brushes.Black);
            // One uniform thickness is used on all four sides; the template's Border picks it up
            // through its binding to BorderThickness.
            btn.BorderThickness = new Thickness(Skin.LinijaDebljina);
            btn.FontSize = Skin.FontVelicina;
            // Bold needs both the caller's request and the skin's SumaBold flag. GetButton passes
            // false, so field cells are never bold; GetSumButton passes true, so sums are bold
            // only when the skin enables it.
            btn.FontWeight = (bold && Skin.SumaBold) ? FontWeights.Bold : FontWeights.Normal;
        }

        /// <summary>
        /// Single public callback for header-icon clicks, raised with the clicked column's type. It
        /// is read at click time with a null check, so icons built before it is assigned still
        /// reach it, and clicks do nothing while it is null.
        /// </summary>
        public static Action<ColumnTyps> KlikNaIkonuKolone;
        public static StackPanel GetLabelsColumn(double dimension, TableSkin tableSkin = null)
        {
            // Sets the shared skin before any label cell is made, because RedOznaka reads
            // PolaRazmaka from it. A null argument falls back to TableSkin.Default().
            Skin = tableSkin ?? TableSkin.Default();
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Vertical;
            // The label column is three cells wide; for example, dimension 30 gives a width of 90.
            panel.Width = dimension * 3;
            panel.HorizontalAlignment = HorizontalAlignment.Left;
            panel.VerticalAlignment = VerticalAlignment.Top;

            // The Sume icon is an empty 17x17 panel that keeps the label rows aligned under the
            // column headers. It still raises KlikNaIkonuKolone with Sume when clicked.
            panel.Children.Add(GetColumnIcon(ColumnTyps.Sume, Colors.Blue));
            // These children mirror GetColumnGrid one for one: icon, six number rows, a sum, Max
            // and Min, a sum, five combination rows and two sums, 18 in all. Adding or reordering
            // a row here without the same change there shifts every label against its fields.
            panel.Children.Add(GetTextBlock(RowTyps.kecevi, dimension));
            panel.Children.Add(GetTextBlock(RowTyps.dvojke, dimension));
            panel.Children.Add(GetTextBlock(RowTyps.trojke, dimension));
            panel.Children.Add(GetTextBlock(RowTyps.cetvorke, dimension));
            panel.Children.Add(GetTextBlock(RowTyps.petice, dimension));
            panel.Children.Add(GetTextBlock(RowTyps.sestice, dimension));
            // Sum rows get their own label cells even when the text is blank, so the row count
            // stays equal to a button column's.
            panel.Children.Add(GetSumTextBlock(SumTyps.Brojeva, dimension));
            panel.Children.Add(GetTextBlock(RowTyps.maksimum, dimension));
            panel.Children.Add(GetTextBlock(RowTyps.minimum, dimension));
            panel.Children.Add(GetSumTextBlock(SumTyps.MaxMin, dimension));
            panel.Children.Add(GetTextBlock(RowTyps.skala, dimension));
            panel.Children.Add(GetTextBlock(RowTyps.triling, dimension));
            panel.Children.Add(GetTextBlock(RowTyps.full, dimension));
            panel.Children.Add(GetTextBlock(RowTyps.poker, dimension));
            panel.Children.Add(GetTextBlock(RowTyps.jamb, dimension));
            panel.Children.Add(GetSumTextBlock(SumTyps.SkalaDoJamb, dimension));
            panel.Children.Add(GetSumTextBlock(SumTyps.UkupnoKolona, dimension));
            return panel;
        }

        // razmak izmedju polja u tabeli, iz skina;
        // polovina se dodaje s obje strane da ukupan razmak izmedju polja bude jednak razmaku skina
        static double PolaRazmaka => Math.Max(0, Skin.Razmak) / 2;

        /// <summary>
        /// Builds one label cell: a Border of field height whose top and bottom margins equal a
        /// button's, so the label covers the same vertical span as the field beside it. The side
        /// margins are zero because the label column's width is set as a whole.
        /// </summary>
        static FrameworkElement RedOznaka(string tekst, double dimesion)
        {
            var celija = new Border
            {
                Height = dimesion,
                Margin = new Thickness(0, PolaRazmaka, 0, PolaRazmaka),
                Background = Brushes.Transparent
            };
            // The font is a fixed black 12 that ignores the skin's font size and colours. The text
            // is right-aligned and ends 5 pixels from the cell's right edge.
            var tb = new TextBlock
            {
                Text = tekst,
                FontSize = 12,
                Foreground = Brushes.Black,
                Background = Brushes.Transparent,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 5, 0)
            };
            celija.Child = tb;
            return celija;
        }

        static FrameworkElement GetTextBlock(RowTyps rowTyp, double dimesion)
        {
            // A row type that is not listed keeps the empty string and yields a blank cell that
            // still has full height.
            string txt = "";
            // Labels are literal text rather than looked up through Lokalizacija, unlike the
            // column tooltips.
            switch (rowTyp)
            {
                case RowTyps.kecevi: txt = "1"; break;
                case RowTyps.dvojke: txt = "2"; break;
                case RowTyps.trojke: txt = "3"; break;
                case RowTyps.cetvorke: txt = "4"; break;
                case RowTyps.petice: txt = "5"; break;
                case RowTyps.sestice: txt = "6"; break;
                case RowTyps.maksimum: txt = "Max"; break;
                case RowTyps.minimum: txt = "Min"; break;
                case RowTyps.skala: txt = "Skala"; break;
                case RowTyps.triling: txt = "Triling"; break;
                case RowTyps.full: txt = "Full"; break;
                case RowTyps.poker: txt = "Poker"; break;
                case RowTyps.jamb: txt = "Yamb"; break;
            }
            return RedOznaka(txt, dimesion);
        }

        static FrameworkElement GetSumTextBlock(SumTyps sumTyp, double dimesion)
        {
            string txt = "";
            // Only the grand total gets a caption; the three section sums get blank cells that
            // keep the rows aligned.
            switch (sumTyp)
            {
                case SumTyps.Brojeva: txt = ""; break;
                case SumTyps.MaxMin: txt = ""; break;
                case SumTyps.SkalaDoJamb: txt = ""; break;
                case SumTyps.UkupnoKolona: txt = "Ukupno"; break;
            }
            return RedOznaka(txt, dimesion);
        }

        /// <summary>
        /// Builds a 17x17 header cell for a column type, drawn from geometry resources or as a
        /// single letter in the given colour. It does not read Skin, so it works the same whichever
        /// skin is current.
        /// </summary>
        public static StackPanel GetColumnIcon(ColumnTyps typ, Color color)
        {
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Vertical;
            panel.Width = 17;
            panel.Height = 17;
            panel.Margin = new Thickness(0, 0, 0, 0);
            // A Transparent rather than null background lets the whole 17x17 area receive mouse
            // clicks and tooltips, not only the drawn glyph.
            panel.Background = Brushes.Transparent;

            // The hand cursor shows for every type, including Sume, whose cell holds nothing but
            // can still be clicked.
            panel.Cursor = Cursors.Hand;
            // The handler is attached for every type, Sume included, and captures typ for the
            // callback.
            panel.MouseLeftButtonUp += (s, e) => KlikNaIkonuKolone?.Invoke(typ);

            // Each branch creates new elements, so no icon element is shared between columns.
            switch (typ)
            {
                case ColumnTyps.OdozgoNaDole:
                    {
                        Path path = new Path();
                        path.Fill = new SolidColorBrush(color);
                        path.Opacity = 1;
                        // Stretch.Fill scales the geometry to exactly 14x14, whatever size it was
                        // drawn at.
                        path.Stretch = Stretch.Fill;
                        path.UseLayoutRounding = false;
                        path.HorizontalAlignment = HorizontalAlignment.Center;
                        path.VerticalAlignment = VerticalAlignment.Center;
                        // FindResource on a Path that is not yet in a tree falls back to
                        // application resources and throws if the key is missing. These geometry
                        // keys must therefore be present there before any icon is built.
                        path.Data = (Geometry)path.FindResource("OdozgoNaDole");
                        path.Height = 14;
                        path.Width = 14;
                        path.Margin = new Thickness(0);
                        panel.Children.Add(path);
                        break;
                    }
                case ColumnTyps.Slobodna:
                    {
                        Path path = new Path();
                        path.Fill = new SolidColorBrush(color);
                        path.Opacity = 1;
                        path.Stretch = Stretch.Fill;
                        path.UseLayoutRounding = false;
                        path.HorizontalAlignment = HorizontalAlignment.Center;
                        path.VerticalAlignment = VerticalAlignment.Center;
                        path.Data = (Geometry)path.FindResource("OdozgoNaDole");
                        path.Data = (Geometry)path.FindResource("Slobodna");
                        path.Height = 14;
                        path.Width = 14;
                        path.Margin = new Thickness(0);
                        panel.Children.Add(path);
                        break;
                    }
                case ColumnTyps.OdozdoNaGore:
                    {
                        Path path = new Path();
                        path.Fill = new SolidColorBrush(color);
                        path.Opacity = 1;
                        path.Stretch = Stretch.Fill;
                        path.UseLayoutRounding = false;
                        path.HorizontalAlignment = HorizontalAlignment.Center;
                        path.VerticalAlignment = VerticalAlignment.Center;
                        path.Data = (Geometry)path.FindResource("OdozgoNaDole");
                        path.Data = (Geometry)path.FindResource("OdozdoNaGore");
                        path.Height = 14;
                        path.Width = 14;
                        path.Margin = new Thickness(0);
                        panel.Children.Add(path);
                        break;
                    }
                // This branch stacks two 8-high arrows, Dole over Gore. The second has a 1-pixel
                // top margin, so 8 + 1 + 8 = 17 fills the panel height exactly.
                case ColumnTyps.OdozgoIodozdo:
                    {
                        Path path = new Path();
                        path.Fill = new SolidColorBrush(color);
                        path.Opacity = 1;
                        path.Stretch = Stretch.Fill;
                        path.UseLayoutRounding = false;
                        path.HorizontalAlignment = HorizontalAlignment.Center;
                        path.VerticalAlignment = VerticalAlignment.Top;
                        path.Data = (Geometry)path.FindResource("Dole");
                        path.Height = 8;
                        path.Width = 14;
                        path.Margin = new Thickness(0);
                        panel.Children.Add(path);

                        path = new Path();
                        path.Fill = new SolidColorBrush(color);
                        path.Opacity = 1;
                        path.Stretch = Stretch.Fill;
                        path.UseLayoutRounding = false;
                        path.HorizontalAlignment = HorizontalAlignment.Center;
                        path.VerticalAlignment = VerticalAlignment.Top;
                        path.Data = (Geometry)path.FindResource("Gore");
                        path.Height = 8;
                        path.Width = 14;
                        path.Margin = new Thickness(0, 1, 0, 0);
                        panel.Children.Add(path);
                        break;
                    }
                // Uses the same two-arrow stack as the previous branch with the order reversed:
                // Gore on top, Dole below.
                case ColumnTyps.IzSredine:
                    {
                        Path path = new Path();
                        path.Fill = new SolidColorBrush(color);
                        path.Opacity = 1;
                        path.Stretch = Stretch.Fill;
                        path.UseLayoutRounding = false;
                        path.HorizontalAlignment = HorizontalAlignment.Center;
                        path.VerticalAlignment = VerticalAlignment.Top;
                        path.Data = (Geometry)path.FindResource("Gore");
                        path.Height = 8;
                        path.Width = 14;
                        path.Margin = new Thickness(0);
                        panel.Children.Add(path);

                        path = new Path();
                        path.Fill = new SolidColorBrush(color);
                        path.Opacity = 1;
                        path.Stretch = Stretch.Fill;
                        path.UseLayoutRounding = false;
                        path.HorizontalAlignment = HorizontalAlignment.Center;
                        path.VerticalAlignment = VerticalAlignment.Top;
                        path.Data = (Geometry)path.FindResource("Dole");
                        path.Height = 8;
                        path.Width = 14;
                        path.Margin = new Thickness(0, 1, 0, 0);
                        panel.Children.Add(path);
                        break;
                    }
                // Letter icons use a bold 16-point glyph. A -3 top margin lifts it so it sits
                // inside the 17-pixel panel.
                case ColumnTyps.Rucna:
                    {
                        TextBlock text = new TextBlock();
                        text.Text = "R";
                        text.Height = 18;
                        text.Width = 17;
                        text.FontSize = 16;
                        text.TextAlignment = TextAlignment.Center;
                        text.VerticalAlignment = VerticalAlignment.Center;
                        text.HorizontalAlignment = HorizontalAlignment.Center;
                        text.Foreground = new SolidColorBrush(color);
                        text.FontWeight = FontWeights.Bold;
                        text.Margin = new Thickness(0, -3, 0, 0);
                        text.Padding = new Thickness(0);
                        panel.Children.Add(text);
                        break;
                    }
                // Najava, Dirigovana and Maksimumi differ from Rucna only in the letter and in a
                // text height of 17.
                case ColumnTyps.Najava:
                    {
                        TextBlock text = new TextBlock();
                        text.Text = "N";
                        text.Height = 17;
                        text.Width = 17;
                        text.FontSize = 16;
                        text.TextAlignment = TextAlignment.Center;
                        text.VerticalAlignment = VerticalAlignment.Center;
                        text.HorizontalAlignment = HorizontalAlignment.Center;
                        text.Foreground = new SolidColorBrush(color);
                        text.FontWeight = FontWeights.Bold;
                        text.Margin = new Thickness(0, -3, 0, 0);
                        text.Padding = new Thickness(0);
                        panel.Children.Add(text);
                        break;
                    }
                case ColumnTyps.Dirigovana:
                    {
                        TextBlock text = new TextBlock();
                        text.Text = "D";
                        text.Height = 17;
                        text.Width = 17;
                        text.FontSize = 16;
                        text.TextAlignment = TextAlignment.Center;
                        text.VerticalAlignment = VerticalAlignment.Center;
                        text.HorizontalAlignment = HorizontalAlignment.Center;
                        text.Foreground = new SolidColorBrush(color);
                        text.FontWeight = FontWeights.Bold;
                        text.Margin = new Thickness(0, -3, 0, 0);
                        text.Padding = new Thickness(0);
                        panel.Children.Add(text);
                        break;
                    }
                case ColumnTyps.Maksimumi:
                    {
                        TextBlock text = new TextBlock();
                        text.Text = "M";
                        text.Height = 17;
                        text.Width = 17;
                        text.FontSize = 16;
                        text.TextAlignment = TextAlignment.Center;
                        text.VerticalAlignment = VerticalAlignment.Center;
                        text.HorizontalAlignment = HorizontalAlignment.Center;
                        text.Foreground = new SolidColorBrush(color);
                        text.FontWeight = FontWeights.Bold;
                        text.Margin = new Thickness(0, -3, 0, 0);
                        text.Padding = new Thickness(0);
                        panel.Children.Add(text);
                        break;
                    }
                case ColumnTyps.Sume:
                    break;
            }

            // The tooltip key is "Column" plus the enum member name, for example
            // "ColumnOdozgoNaDole". Renaming a ColumnTyps member changes the key. Sume gets no
            // tooltip.
            if (typ != ColumnTyps.Sume)
            {
                panel.Background = Brushes.Transparent;
                // The tooltip sits on the panel rather than the glyph, so it appears over the
                // whole header cell.
                panel.ToolTip = Lokalizacija.GetString("Column" + typ.ToString());
            }
            return panel;
        }

        public static StackPanel GetColumnGrid(Column column, double dimension, RoutedEventHandler BtnClickMethod, TableSkin tableSkin = null)
        {
            // Sets the shared skin first, because every button built below reads it through
            // PrimijeniSkin and PolaRazmaka. Null falls back to TableSkin.Default().
            Skin = tableSkin ?? TableSkin.Default();
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Vertical;
            if (column.Typ != ColumnTyps.Sume)
            {
                // Width is the button width plus both side margins. Example: 30 + 2 * 2 = 34.
                // The Sume column uses 1.5x to fit its wider sum buttons.
                panel.Width = dimension + PolaRazmaka * 2;
            }
            else
            {
                // For example, dimension 30 and Razmak 4 give 45 + 2 * 2 = 49. This matches the
                // 1.5x width that GetSumButton gives sum buttons in this column, plus their
                // margins.
                panel.Width = dimension * 1.5 + PolaRazmaka * 2;
            }
            panel.HorizontalAlignment = HorizontalAlignment.Left;
            panel.VerticalAlignment = VerticalAlignment.Top;

            // The header icon here is always blue, whatever the skin.
            panel.Children.Add(GetColumnIcon(column.Typ, Colors.Blue));
            // The row order must stay identical to GetLabelsColumn so that each field sits beside
            // its label.
            panel.Children.Add(GetButton(column, RowTyps.kecevi, dimension, BtnClickMethod));
            panel.Children.Add(GetButton(column, RowTyps.dvojke, dimension, BtnClickMethod));
            panel.Children.Add(GetButton(column, RowTyps.trojke, dimension, BtnClickMethod));
            panel.Children.Add(GetButton(column, RowTyps.cetvorke, dimension, BtnClickMethod));
            panel.Children.Add(GetButton(column, RowTyps.petice, dimension, BtnClickMethod));
            panel.Children.Add(GetButton(column, RowTyps.sestice, dimension, BtnClickMethod));

            // Sum buttons receive no click method, so they never raise BtnClickMethod.
            panel.Children.Add(GetSumButton(column, SumTyps.Brojeva, dimension));
            panel.Children.Add(GetButton(column, RowTyps.maksimum, dimension, BtnClickMethod));
            panel.Children.Add(GetButton(column, RowTyps.minimum, dimension, BtnClickMethod));
            panel.Children.Add(GetSumButton(column, SumTyps.MaxMin, dimension));
            panel.Children.Add(GetButton(column, RowTyps.skala, dimension, BtnClickMethod));
            panel.Children.Add(GetButton(column, RowTyps.triling, dimension, BtnClickMethod));
            panel.Children.Add(GetButton(column, RowTyps.full, dimension, BtnClickMethod));
            panel.Children.Add(GetButton(column, RowTyps.poker, dimension, BtnClickMethod));
            panel.Children.Add(GetButton(column, RowTyps.jamb, dimension, BtnClickMethod));

            panel.Children.Add(GetSumButton(column, SumTyps.SkalaDoJamb, dimension));
            panel.Children.Add(GetSumButton(column, SumTyps.UkupnoKolona, dimension));
            return panel;
        }
        /// <summary>
        /// Builds one square scoring field with side dimesion and a margin of half the skin spacing
        /// on every side. The column stack is therefore dimension plus the full spacing wide.
        /// </summary>
        static Button GetButton(Common.Column column, RowTyps rowTyp, double dimesion, RoutedEventHandler BtnClickMethod)
        {
            Button btn = new Button();
            btn.Margin = new Thickness(PolaRazmaka);
            btn.Width = dimesion;
            btn.Height = dimesion;
            // Sume-column fields are Hidden rather than Collapsed, so they keep their space and
            // every row stays aligned.
            if (column.Typ != ColumnTyps.Sume)
            {
                // Fields are skinned with the cell colours and are never bold.
                PrimijeniSkin(btn, Skin.CelijaBoja, Skin.CelijaTekst, false, Brushes.LightBlue);
                // The Tag pairs the column with the row, so a single click handler shared by every
                // field can tell from the sender's Tag which field was pressed.
                btn.Tag = new object[] { column, rowTyp };
                // Without a handler the field is not clickable, and the Najava and Dirigovana
                // background bindings below are skipped too.
                if (BtnClickMethod != null) btn.Click += BtnClickMethod;
                // bindingName is the Column property shown as the button text, and
                // isDirBindingName is the flag used for the Najava and Dirigovana background. For
                // example, RowTyps.full binds Content to Full and the background to NajavaFull.
                // Both names must match Column's property names exactly, spelling included,
                // because a path that does not resolve leaves the content empty without an
                // exception.
                string bindingName = "", isDirBindingName = "";
                switch (rowTyp)
                {
                    case RowTyps.kecevi: bindingName = "Kecevi"; isDirBindingName = "NajavaKecevi"; break;
                    case RowTyps.dvojke: bindingName = "Dvojke"; isDirBindingName = "NajavaDvojke"; break;
                    case RowTyps.trojke: bindingName = "Trojke"; isDirBindingName = "NajavaTrojke"; break;
                    case RowTyps.cetvorke: bindingName = "Cetvorke"; isDirBindingName = "NajavaCetvorke"; break;
                    case RowTyps.petice: bindingName = "Petice"; isDirBindingName = "NajavaPetice"; break;
                    case RowTyps.sestice: bindingName = "Sestice"; isDirBindingName = "NajavaSestice"; break;
                    case RowTyps.maksimum: bindingName = "Maksimun"; isDirBindingName = "NajavaMaksimun"; break;
                    case RowTyps.minimum: bindingName = "Minimum"; isDirBindingName = "NajavaMinimum"; break;
                    case RowTyps.skala: bindingName = "Skala"; isDirBindingName = "NajavaSkala"; break;
                    case RowTyps.triling: bindingName = "Triling"; isDirBindingName = "NajavaTriling"; break;
                    case RowTyps.full: bindingName = "Full"; isDirBindingName = "NajavaFull"; break;
                    case RowTyps.poker: bindingName = "Poker"; isDirBindingName = "NajavaPoker"; break;
                    case RowTyps.jamb: bindingName = "Jamb"; isDirBindingName = "NajavaJamb"; break;
                }
                Binding bind = new Binding();
                // Binds one-way, so the button never writes back to the column and refreshes only
                // when Column reports a change to that property.
                bind.Source = column;
                bind.Path = new System.Windows.PropertyPath(bindingName);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                BindingOperations.SetBinding(btn, Button.ContentProperty, bind);
                // For Najava and Dirigovana the background follows the announcement flag through a
                // converter. This replaces the skin cell colour set above, and it shows because
                // the template binds to the button's Background.
                if (column.Typ == ColumnTyps.Najava && BtnClickMethod != null)
                {
                    IsNajavaToColor najavaToColor = new IsNajavaToColor();
                    Binding bind1 = new Binding();
                    bind1.Source = column;
                    bind1.Path = new System.Windows.PropertyPath(isDirBindingName);
                    bind1.Mode = BindingMode.OneWay;
                    bind1.Converter = najavaToColor;
                    bind1.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    BindingOperations.SetBinding(btn, Button.BackgroundProperty, bind1);
                }
                else if (column.Typ == ColumnTyps.Dirigovana && BtnClickMethod != null)
                {
                    IsDirigovanaToColor isDirToColor = new IsDirigovanaToColor();
                    Binding bind1 = new Binding();
                    bind1.Source = column;
                    bind1.Path = new System.Windows.PropertyPath(isDirBindingName);
                    bind1.Mode = BindingMode.OneWay;
                    bind1.Converter = isDirToColor;
                    bind1.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    BindingOperations.SetBinding(btn, Button.BackgroundProperty, bind1);
                }
            }
            else
            {
                // Hidden fields get no template, Tag, handler or binding; they only reserve space.
                btn.Visibility = Visibility.Hidden;
            }
            return btn;
        }

        /// <summary>
        /// Sum fields get no click handler and no Tag, so they are display-only. They stay visible
        /// even in the Sume column.
        /// </summary>
        static Button GetSumButton(Common.Column column, SumTyps sumTyp, double dimesion)
        {
            Button btn = new Button();
            btn.Margin = new Thickness(PolaRazmaka);
            // In the Sume column, sum cells are 1.5 times as wide (45 for dimension 30), matching
            // the width GetColumnGrid gives that column.
            if (column.Typ != ColumnTyps.Sume)
            {
                btn.Width = dimesion;
            }
            else
            {
                btn.Width = dimesion * 1.5;
            }
            btn.Height = dimesion;
            // UkupnoKolona uses the skin's total colours, while the three section sums use the sum
            // colours; all four are requested bold.
            bool ukupno = sumTyp == SumTyps.UkupnoKolona;
            PrimijeniSkin(btn,
                ukupno ? Skin.UkupnoBoja : Skin.SumaBoja,
                ukupno ? Skin.UkupnoTekst : Skin.SumaTekst,
                true, Brushes.SteelBlue);
            // Content binds to the column's lower-case suma properties, and these names must match
            // Column's property names exactly.
            string bindingText = "";
            switch (sumTyp)
            {
                case SumTyps.Brojeva: bindingText = "sumaBrojeva"; break;
                case SumTyps.MaxMin: bindingText = "sumaMaxMin"; break;
                case SumTyps.SkalaDoJamb: bindingText = "sumaSkalaDoJamb"; break;
                case SumTyps.UkupnoKolona: bindingText = "sumaUkupno"; break;
            }
            // Like the fields, this is one-way, so a total changes on screen only when Column
            // reports a change to its sum property.
            Binding bind = new Binding();
            bind.Source = column;
            bind.Path = new System.Windows.PropertyPath(bindingText);
            bind.Mode = BindingMode.OneWay;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            BindingOperations.SetBinding(btn, Button.ContentProperty, bind);
            return btn;
        }


        /// <summary>
        /// Builds a bold caption 16 pixels tall with a 3-pixel top margin. The text is centred
        /// across whatever width its container gives it.
        /// </summary>
        public static TextBlock GetUserLabel(string text)
        {
            // Ime igraca iznad tabele
            TextBlock txt = new TextBlock() { Text = text };
            txt.HorizontalAlignment = HorizontalAlignment.Stretch;
            txt.TextAlignment = TextAlignment.Center;
            txt.Margin = new Thickness(0, 3, 0, 0);
            txt.Height = 16;
            txt.FontWeight = FontWeights.Bold;
            return txt;
        }
    }
}
