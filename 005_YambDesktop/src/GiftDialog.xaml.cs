/*
 * Shows a modal dialog for choosing an amount of tokens to give to a named recipient. The amount
 * comes from a slider and is exposed as Iznos. The caller reads Iznos only after the dialog
 * reports a true DialogResult.
 */
using System.Windows;

namespace YambDesktop
{
    public partial class GiftDialog : Window
    {
        public int Iznos { get; private set; }

        public GiftDialog(string nickPrimaoca)
        {
            InitializeComponent();
            Title = AppRes.Resource.GetString("CmdPokloniTokene");
            txtNaslov.Text = AppRes.Resource.GetString("CmdPokloniTokene")
                + ": " + nickPrimaoca;
            txtInfo.Text = AppRes.Resource.GetString("PokloniLimitInfo");
            btnOk.Content = AppRes.Resource.GetString("CmdPokloniTokene");
            btnCancel.Content = AppRes.Resource.GetString("CmdZatvori");

            sldIznos.ValueChanged += (s, e) =>
            {
                // The cast truncates the slider's double value, so 7.9 becomes 7. Iznos stays 0
                // until the slider value first changes, and OK is enabled only for a positive
                // amount.
                Iznos = (int)sldIznos.Value;
                txtIznos.Text = Iznos.ToString();
                btnOk.IsEnabled = Iznos > 0;
            };
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e) => DialogResult = true;
        private void BtnCancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
