/*
 * Code-behind for the new-account panel. The constructor fills the labels from localized resources
 * and checks the clipboard for an invitation code. An invitation code is resolved through Facade
 * whenever the code box loses focus, and the inviter's nick is shown next to it. Saving runs local
 * checks first, then a remote nick lookup, then Facade.SavePlayer, and maps the returned status
 * string to a message. Cancel and becoming visible clear the input fields, and SetAppMessage
 * switches the panel between online and offline states.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using Businnes.Facade;
using Businnes;
using AppRes;
using Common;

namespace YambDesktop
{
    /// <summary>
    /// Interaction logic for panelPlayer.xaml
    /// </summary>
    public partial class panelPlayer : UserControl
    {
        public MainWindow mainWindow;
        public panelPlayer()
        {
            InitializeComponent();
            // The as cast yields null when the application's main window is not a MainWindow, and
            // SetPanel calls later rely on this field.
            mainWindow = Application.Current.MainWindow as MainWindow;
            SetTexts();
            // Runs after SetTexts, so a copied invitation code opens the invitation panel and
            // starts its lookup before the user does anything.
            ProbajClipboardKod();
        }

        // Ako je korisnik iskopirao kod pozivnice (clipboard = YAMB-REF:kod), predpuni ga.
        private void ProbajClipboardKod()
        {
            try
            {
                // Any failure while reading the clipboard is caught below, logged, and otherwise
                // ignored.
                string? sadrzaj = Clipboard.ContainsText() ? Clipboard.GetText() : null;
                if (!string.IsNullOrWhiteSpace(sadrzaj) &&
                    sadrzaj.Trim().StartsWith("YAMB-REF:", StringComparison.OrdinalIgnoreCase))
                {
                    // The prefix match ignores case and surrounding spaces, so " yamb-ref: AB12 "
                    // yields the code "AB12".
                    string kod = sadrzaj.Trim().Substring("YAMB-REF:".Length).Trim();
                    pnlPozivnica.Visibility = Visibility.Visible;
                    txtRefKod.Text = kod;
                    // The task is discarded, but ProvjeriKod catches its own exceptions, so the
                    // only effect is the inviter label updating later.
                    _ = ProvjeriKod();
                }
            }
            catch (Exception ex) { Dnevnik.Greska(ex); }
        }

        private void lnkImasPozivnicu_Click(object sender, MouseButtonEventArgs e)
        {
            pnlPozivnica.Visibility = Visibility.Visible;
            // Moving focus here means leaving the box later raises LostFocus, which runs the code
            // check.
            txtRefKod.Focus();
        }

        private async void txtRefKod_LostFocus(object sender, RoutedEventArgs e)
        {
            await ProvjeriKod();
        }

        private async System.Threading.Tasks.Task ProvjeriKod()
        {
            string kod = txtRefKod.Text?.Trim();
            // An empty or whitespace-only code clears the inviter label without calling the
            // server.
            if (string.IsNullOrEmpty(kod))
            {
                txtRefPozivac.Text = "";
                return;
            }
            try
            {
                var r = await Facade.Instance.ResolveReferralKod(kod);
                // A null reply or one without Ok shows the red "not recognised" text, while a
                // valid code shows the inviter's nick in green.
                if (r != null && r.Ok)
                {
                    txtRefPozivac.Foreground = Brushes.Green;
                    // The ?? fallback is used only when the resource lookup returns null.
                    txtRefPozivac.Text = string.Format(Resource.GetString("RegPozvaoTe") ?? "Pozvao te je {0}", r.InviterNick);
                }
                else
                {
                    txtRefPozivac.Foreground = Brushes.Firebrick;
                    txtRefPozivac.Text = Resource.GetString("RegKodNevazeci") ?? "Kod nije prepoznat";
                }
            }
            catch (Exception ex) { Dnevnik.Greska(ex); txtRefPozivac.Text = ""; }
        }
        /// <summary>
        /// Nick, password and repeated password get a ":*" suffix, while e-mail gets only ":".
        /// </summary>
        internal void SetTexts()
        {
            txtNaslov.Text = Resource.GetString("PageCreateAccount");
            lblNick.Text = Resource.GetString("Nick") + ":*";
            lblEmail.Text = Resource.GetString("EMail") + ":";
            lblSifra.Text = Resource.GetString("Password") + ":*";
            lblSifraPonoviti.Text = Resource.GetString("SifraPonoviti") + ":*";
            btnSave.Content = Resource.GetString("CmdSaveNewGame");
            btnCancel.Content = Resource.GetString("Cancel");
            txtJunkNapomena.Text = Resource.GetString("RegJunkNapomena");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Each check below shows an error and returns before anything is written. Only the
        /// nick-exists check and the save itself go to the server.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This minimum counts the raw text, spaces included, while the maximum below
                // counts the trimmed text.
                if (txtNick.Text.Length < 4)
                {
                    MessageBox.Show("Duzina Nick imena je manja od 4 znaka!", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                {
                    // The limit comes from the cached club settings, and the same value is used
                    // for the server's "nick-duzina" reply.
                    int maxDuzina = GlobalCache.Instance.Klubovi.MaxDuzinaNadimka;
                    if (txtNick.Text.Trim().Length > maxDuzina)
                    {
                        MessageBox.Show(string.Format(Resource.GetString("RegNickPredugacak") ?? "Nadimak može imati najviše {0} znakova.", maxDuzina), "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                // Together with the next check, this allows passwords of 4 to 32 characters
                // inclusive. Both password boxes must then match exactly.
                if (password.Password.Length > 32)
                {
                    MessageBox.Show("Duzina sifre moze biti maksimalno 32 znaka!", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (password.Password.Length < 4)
                {
                    MessageBox.Show("Duzina sifre je manja od 4 znaka!", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (password.Password != passwordPonovo.Password)
                {
                    MessageBox.Show("Sifre su razlicite!", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (!Facade.Instance.EmailIsCorerct(txtEMail.Text))
                {
                    MessageBox.Show("Email nije korektan", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Even after this lookup passes, the server can still reply "nick" from
                // SavePlayer, which the switch handles.
                if (await Facade.Instance.NickImeVecPostoji(txtNick.Text))
                {
                    MessageBox.Show("Vec postoji igrac sa istim nickom", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // The id is 0, and the nick and e-mail are passed untrimmed.
                Player? p = new Player(0, txtNick.Text, txtEMail.Text);
                // The button is disabled while SavePlayer runs so it cannot be clicked again. It
                // is re-enabled after the reply, or in the catch block.
                btnSave.IsEnabled = false;
                // The code is sent only while the invitation panel is visible. Otherwise it is
                // null even if text was typed.
                string? refKod = (pnlPozivnica.Visibility == Visibility.Visible) ? txtRefKod.Text?.Trim() : null;
                string regRez = await Facade.Instance.SavePlayer(p, password.Password, refKod, AppRes.Resource.culture?.Name);
                btnSave.IsEnabled = true;
                // "ok" and "ok-bezmejla" both show the verification notice and switch to the login
                // panel. The other known codes show a localized error and keep the form open, and
                // any unknown string gets the generic failure message.
                switch (regRez)
                {
                    case "ok":
                    case "ok-bezmejla":
                        MessageBox.Show(AppRes.Resource.GetString("RegVerifikacijaPoslana"), "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
                        mainWindow.SetPanel("pnlLogin");
                        break;
                    case "email":
                        MessageBox.Show(AppRes.Resource.GetString("RegEmailOdbijen"), "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case "nick":
                        MessageBox.Show(AppRes.Resource.GetString("RegNickZauzet"), "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case "email-zauzet":
                        MessageBox.Show(AppRes.Resource.GetString("RegEmailZauzet"), "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case "previse":
                        MessageBox.Show(AppRes.Resource.GetString("RegPreviseRegistracija"), "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case "nick-duzina":
                        MessageBox.Show(string.Format(AppRes.Resource.GetString("RegNickPredugacak") ?? "Nadimak može imati najviše {0} znakova.", Businnes.GlobalCache.Instance.Klubovi.MaxDuzinaNadimka), "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case "nick-nedozvoljen":
                        MessageBox.Show(AppRes.Resource.GetString("RegNickNedozvoljen"), "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    default:
                        MessageBox.Show("Novi igrac nije snimljen!", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                }
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                btnSave.IsEnabled = true;
                MessageBox.Show("Novi igrac nije snimljen!", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                // Runs after the button was re-enabled, so after an exception the button ends up
                // disabled with "Off line" shown until SetAppMessage("0") is called.
                SetAppMessage("1");
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The invitation code and the invitation panel's visibility are left as they are.
            txtNick.Text = "";
            txtEMail.Text = "";
            password.Password = "";
            passwordPonovo.Password = "";
            mainWindow.SetPanel("pnlLogin");
        }

        /// <summary>
        /// Clears the nick and both passwords, but keeps the e-mail and the invitation code.
        /// </summary>
        private void ResetDialog()
        {
            txtNick.Text = string.Empty;
            password.Password = string.Empty;
            passwordPonovo.Password = string.Empty;

        }
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Resets only when the control becomes visible, not when it is hidden.
            if ((bool)e.NewValue == true)
            {
                ResetDialog();
            }
        }
        /// <summary>
        /// "0" clears the message and enables saving, and "1" shows "Off line" and disables saving.
        /// Any other string is shown as is, and the button state stays unchanged.
        /// </summary>
        public void SetAppMessage(string msg)
        {
            switch (msg)
            {
                case "0":
                    {
                        txtAppMessage.Text = "";
                        btnSave.IsEnabled = true;
                        break;
                    }
                case "1":
                    {
                        txtAppMessage.Text = "Off line";
                        btnSave.IsEnabled = false;
                        break;
                    }
                default:
                    {
                        txtAppMessage.Text =msg;
                        break;
                    }
            }
        }

    }
}
