/*
 * Runs a password reset request from a small window. The user enters a login or email, the input
 * is checked locally and then against the server through Facade, and on success the reset is
 * requested and a confirmation text is stored in message before the window closes. A failed check
 * shows an error and leaves the window open so the input can be corrected.
 */
using System.Windows;
using System.Windows.Controls;
using AppRes;
using Businnes.Facade;

namespace YambDesktop
{
    public partial class PasswordReset : Window
    {
       /// <summary>
       /// Stays empty while the window is open after a failed check; it is set only on success or
       /// on an exception, just before Close.
       /// </summary>
       public string message = "";
        public PasswordReset()
        {
            InitializeComponent();
            Title = Resource.GetString("PaswordReset");
            lblUputa.Text = Resource.GetString("LoginOrEmail") + "*";
            brtReset.Content = Resource.GetString("PaswordReset");
            txtResetJunk.Text = Resource.GetString("ResetJunkNapomena");
        }

        private async void brtReset_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Input shorter than four characters is rejected without any server call.
                if (txtResetData.Text.Length < 4)
                {
                    MessageBox.Show("Duzina podatka je manja od 4 znaka!", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                bool isCorrect = await Facade.Instance.IsResetDataCorrect(txtResetData.Text);
                if (isCorrect == false)
                {
                    MessageBox.Show("Ne postoji igrac sa unesenim podatkom", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }     
                // Input without "@" is treated as a login, so that account must also have an email
                // on file; input containing "@" skips this call.
                if (txtResetData.Text.Contains("@") == false)
                {
                    bool hasEmail = await Facade.Instance.IsHaveEmail(txtResetData.Text);
                    if (hasEmail == false)
                    {
                        MessageBox.Show(txtResetData.Text + " nema unesen email", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                await Facade.Instance.PasswordReset(txtResetData.Text);
                // Falls back to built-in text when the resource lookup returns null.
                message = Resource.GetString("ResetLinkPoslat")
                    ?? "Poslali smo ti link za reset lozinke na email. Napomena: email može stići u Junk / Spam folder.";


            }
            catch (Exception err)
            {
                // Any exception from the server calls is logged, the failure text goes into
                // message, and execution continues to Close.
                Businnes.Dnevnik.Greska(err);
                message = "Resetovanje sifre nije uspjelo!";
                MessageBox.Show("Resetovanje sifre nije uspjelo!", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);

            }
            // Reached only after a successful reset or a caught exception; the validation paths
            // return earlier.
            this.Close();
            return;
        }
    }
}
