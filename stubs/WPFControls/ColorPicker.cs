// Stand-in for the outside WPFControls library (not in the repo, not served by a registry):
// only the members the Yamb desktop client calls.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPFControls
{
    /// <summary>
    /// Colour picker: a row of base colours, a brightness slider and the #RRGGBB text. Hex is the
    /// chosen colour as "#RRGGBB", or "" for "no colour" when DozvoliBezBoje allows it.
    /// </summary>
    public class ColorPicker : UserControl
    {
        /// <summary>Label of the brightness slider, shared by every picker.</summary>
        public static string TekstSvjetlina { get; set; } = "Brightness";

        private static readonly string[] Osnovne =
        {
            "#FFFFFF", "#808080", "#000000", "#FF0000", "#FF8C00", "#FFD700", "#32CD32",
            "#008000", "#00CED1", "#1E90FF", "#0000CD", "#8A2BE2", "#FF1493", "#8B4513",
        };

        private readonly WrapPanel pnlBoje = new WrapPanel();
        private readonly Slider sldSvjetlina = new Slider { Minimum = -1, Maximum = 1, Value = 0, Width = 120, VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock lblSvjetlina = new TextBlock { Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBox txtHex = new TextBox { Width = 72, Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly Border brdUzorak = new Border { Width = 22, Height = 22, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };
        private readonly Button btnBezBoje = new Button { Content = "∅", Width = 22, Height = 22, Margin = new Thickness(6, 0, 0, 0) };
        private Color osnovna = Colors.Gray;
        private string hex = "";
        private bool postavljam;

        public event EventHandler HexChanged;

        public ColorPicker()
        {
            foreach (string h in Osnovne)
            {
                Color c = (Color)ColorConverter.ConvertFromString(h);
                Button b = new Button { Width = 18, Height = 18, Margin = new Thickness(1), Background = new SolidColorBrush(c), Tag = c };
                b.Click += (s, e) => { this.osnovna = (Color)((Button)s).Tag; this.sldSvjetlina.Value = 0; this.IzSlidera(); };
                this.pnlBoje.Children.Add(b);
            }
            this.sldSvjetlina.ValueChanged += (s, e) => this.IzSlidera();
            this.txtHex.LostFocus += (s, e) => this.Hex = this.txtHex.Text;
            this.txtHex.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Enter) this.Hex = this.txtHex.Text; };
            this.btnBezBoje.Click += (s, e) => this.Hex = "";
            StackPanel red = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 0) };
            red.Children.Add(this.lblSvjetlina);
            red.Children.Add(this.sldSvjetlina);
            red.Children.Add(this.brdUzorak);
            red.Children.Add(this.txtHex);
            red.Children.Add(this.btnBezBoje);
            StackPanel sve = new StackPanel();
            sve.Children.Add(this.pnlBoje);
            sve.Children.Add(red);
            this.Content = sve;
            this.Loaded += (s, e) => this.lblSvjetlina.Text = TekstSvjetlina;
            this.OsvjeziPrikaz();
        }

        /// <summary>Whether "" (no colour) may be chosen; true by default.</summary>
        public bool DozvoliBezBoje
        {
            get { return this.btnBezBoje.Visibility == Visibility.Visible; }
            set { this.btnBezBoje.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>"#RRGGBB" (upper case); text that is no colour is ignored, "" only when allowed.</summary>
        public string Hex
        {
            get { return this.hex; }
            set
            {
                string h = (value ?? "").Trim();
                if (h.Length == 0)
                {
                    if (!this.DozvoliBezBoje) { this.OsvjeziPrikaz(); return; }
                }
                else
                {
                    if (!h.StartsWith("#")) h = "#" + h;
                    try { this.osnovna = (Color)ColorConverter.ConvertFromString(h); }
                    catch (FormatException) { this.OsvjeziPrikaz(); return; }
                    h = U_Hex(this.osnovna);
                }
                this.postavljam = true;
                this.sldSvjetlina.Value = 0;
                this.postavljam = false;
                this.Postavi(h);
            }
        }

        /// <summary>Brightness below 0 darkens the base colour towards black, above 0 lightens it towards white.</summary>
        private void IzSlidera()
        {
            if (this.postavljam) return;
            double v = this.sldSvjetlina.Value;
            byte K(byte x) => (byte)Math.Round(v < 0 ? x * (1 + v) : x + (255 - x) * v);
            this.Postavi(U_Hex(Color.FromRgb(K(this.osnovna.R), K(this.osnovna.G), K(this.osnovna.B))));
        }

        private void Postavi(string h)
        {
            bool promjena = h != this.hex;
            this.hex = h;
            this.OsvjeziPrikaz();
            if (promjena) this.HexChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OsvjeziPrikaz()
        {
            this.txtHex.Text = this.hex;
            this.brdUzorak.Background = this.hex.Length == 0 ? Brushes.Transparent
                : new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.hex));
        }

        private static string U_Hex(Color c)
        {
            return "#" + c.R.ToString("X2", CultureInfo.InvariantCulture) + c.G.ToString("X2", CultureInfo.InvariantCulture) + c.B.ToString("X2", CultureInfo.InvariantCulture);
        }
    }
}
