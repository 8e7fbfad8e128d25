/*
 * Drives the login panel: it fills labels and buttons from localized resources, checks that nick
 * and password have at least four characters, and awaits Facade.Instance.Login. ExceptionJamb
 * errors show their own message, other exceptions are logged through Dnevnik and reported as a
 * connection failure, and an unverified email leads to an offer to resend verification. The other
 * buttons close the main window, switch to the pnlPlayer panel or open a modal password reset
 * window. Each time the panel becomes visible its texts are reloaded and the password and message
 * fields cleared.
 */
using AppRes;
using Businnes;
using Businnes.Facade;
using Common;
using Common.Exceptions;
using System;
using System.Windows;
using System.Windows.Controls;

namespace YambDesktop
{
    /// <summary>
    /// Interaction logic for panelLogin.xaml
    /// </summary>
    public partial class panelLogin : UserControl
    {
        /// <summary>
        /// Taken from Application.Current.MainWindow in the constructor; Cancel and New player act
        /// through it.
        /// </summary>
        public MainWindow mainWindow;
        public panelLogin()
        {
            InitializeComponent();
            mainWindow = Application.Current.MainWindow as MainWindow;
            // Texts are set here and again whenever the panel becomes visible, so a language
            // change shows the next time the panel appears.
            SetTexts();
        }
        internal void SetTexts()
        {
            lblNickName.Content = Resource.GetString("UserName") + ":";
            lblPassword.Content = Resource.GetString("Password") + ":";
            btnLogin.Content = Resource.GetString("Login");
            btnCancel.Content = Resource.GetString("Cancel");
            btnNewPlayer.Content = Resource.GetString("CreateAccount");
            btnPasswordForgot.Content = Resource.GetString("ForgotPassword");
        }
        /// <summary>
        /// As an async void handler, an exception escaping it would reach no caller, so every
        /// failure is caught and shown in a message box.
        /// </summary>
        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both checks count the raw text against a minimum of 4; e.g., nick "abc" (length
                // 3) shows the NickKraciOdMinimuma text formatted with 4 and stops before any
                // server call.
                if (txtNickName.Text.Length < 4)
                {
                    MessageBox.Show(
                    string.Format(Resource.GetString("NickKraciOdMinimuma"), 4),
                    Resource.GetString("LoginTitle"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                    password.Password = "";
                    return;
                }
                if (password.Password.Length < 4)
                {
                    MessageBox.Show(
                    string.Format(Resource.GetString("PassKraciOdMinimuma"), 4),
                    Resource.GetString("LoginTitle"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                    password.Password = "";
                    return;
                }
                // On success this handler does nothing further except clear the fields after the
                // try.
                await Facade.Instance.Login(txtNickName.Text, password.Password);
            }
            catch (EmailNijeVerifikovanException ex)
            {
                // The exception carries the nick in ex.Nick, used to resend the verification mail
                // when the user answers Yes.
                var odgovor = MessageBox.Show(
                    Resource.GetString("LoginEmailNijeVerifikovan"),
                    "Yamb Arena",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information);
                if (odgovor == MessageBoxResult.Yes)
                {
                    try
                    {
                        await Facade.Instance.ResendVerification(ex.Nick);
                        MessageBox.Show(Resource.GetString("RegVerifikacijaPoslana"), "Yamb Arena", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (ExceptionJamb resendEx) { MessageBox.Show(resendEx.Message, "Greska", MessageBoxButton.OK, MessageBoxImage.Error); }
                    catch (Exception resendEx)
                    {
                        Dnevnik.Greska(resendEx);
                        // The ?? supplies a built-in text when the resource lookup returns null.
                        MessageBox.Show(Resource.GetString("MsgNemaVeze") ?? "Nema veze sa serverom. Pokušaj ponovo.", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                password.Password = "";
            }
            catch (ExceptionJamb ex) { MessageBox.Show(ex.Message, "Greska", MessageBoxButton.OK, MessageBoxImage.Error); password.Password = ""; }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                MessageBox.Show(Resource.GetString("MsgNemaVeze") ?? "Nema veze sa serverom. Pokušaj ponovo.", "Greska", MessageBoxButton.OK, MessageBoxImage.Error);
                password.Password = "";
            }
            // Runs after every path, success included, so the password never stays in the box
            // after an attempt.
            txtAppMessage.Text = "";
            password.Password = "";
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try { mainWindow.Close(); }
            catch (ExceptionJamb ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnNewPlayer_Click(object sender, RoutedEventArgs e)
        {
            try { mainWindow.SetPanel("pnlPlayer"); }
            catch (ExceptionJamb ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void btnPasswordForgot_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PasswordReset window = new PasswordReset();
                window.Owner = Window.GetWindow(this); // vlasnik je glavni prozor
                window.ShowDialog();                    // modalno otvaranje
                // ShowDialog blocks until the reset window closes, so its message field is read
                // only after the user is done there.
                txtAppMessage.Text = window.message;
            }
            catch (ExceptionJamb ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // NewValue is true when the panel turns visible; hiding it changes nothing.
                if ((bool)e.NewValue)
                {
                    SetTexts();
                    password.Password = string.Empty;
                    txtAppMessage.Text = "";
                }
            }
            catch (ExceptionJamb ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
    }
}
