using System;
using System.Windows;

namespace YambDesktop
{
    /// <summary>
    /// Anti-bot check during a game: the player types the code shown. The answer is the token
    /// sent to the server; closing the window leaves it null.
    /// </summary>
    public partial class BotCheckWindow : Window
    {
        private const string Znakovi = "ABCDEFGHJKLMNPRSTUVWXYZ23456789";

        public string Token { get; private set; }

        public BotCheckWindow()
        {
            InitializeComponent();
            Title = "Yamb Arena";
            txtPitanje.Text = AppRes.Resource.GetString("BotCheckPitanje") ?? "Prepiši kod sa slike da nastaviš partiju.";
            btnOk.Content = AppRes.Resource.GetString("CmdPotvrdi") ?? "U redu";
            btnCancel.Content = AppRes.Resource.GetString("CmdZatvori");
            NoviKod();
            Loaded += (s, e) => txtUnos.Focus();
        }

        private void NoviKod()
        {
            char[] kod = new char[5];
            for (int i = 0; i < kod.Length; i++)
                kod[i] = Znakovi[Random.Shared.Next(Znakovi.Length)];
            txtKod.Text = new string(kod);
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            string odgovor = txtUnos.Text.Trim();
            // A wrong answer gets a new code and the window stays open.
            if (!string.Equals(odgovor, txtKod.Text, StringComparison.OrdinalIgnoreCase))
            {
                txtUnos.Clear();
                NoviKod();
                return;
            }
            Token = odgovor;
            DialogResult = true;
        }
    }
}
