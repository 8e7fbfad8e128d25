/*
 * Localizes the report dialog's texts, fills the reason list from five resource keys, and on
 * confirmation exposes the chosen reason as a 1-based number together with the trimmed comment.
 */
using AppRes;
using System.Windows;

namespace YambDesktop
{
    // MODERACIJA: dijalog za prijavu poruke. Korisnik bira razlog (indeks iz padajuće liste)
    // i može ostaviti komentar. Rezultat: Razlog i Komentar.
    public partial class ReportDialog : Window
    {
        /// <summary>
        /// Keeps 1 and an empty comment when the dialog is cancelled, so callers should check
        /// DialogResult first.
        /// </summary>
        public int Razlog { get; private set; } = 1;
        public string Komentar { get; private set; } = "";

        public ReportDialog(string opisMete)
        {
            InitializeComponent();
            Title = Resource.GetString("PrijavaNaslov");
            txtNaslov.Text = Resource.GetString("PrijavaNaslov") + ": " + opisMete;
            txtRazlogLabela.Text = Resource.GetString("PrijavaRazlog");
            txtKomentarLabela.Text = Resource.GetString("PrijavaKomentar");
            btnOk.Content = Resource.GetString("PrijavaPosalji");
            btnCancel.Content = Resource.GetString("CmdZatvori");

            // This order fixes the numbers: PrijavaRazlogUvreda becomes 1 and PrijavaRazlogDrugo
            // becomes 5.
            foreach (var kljuc in new[] { "PrijavaRazlogUvreda", "PrijavaRazlogSeksualno", "PrijavaRazlogSpam", "PrijavaRazlogPrevara", "PrijavaRazlogDrugo" })
            {
                cboRazlog.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = Resource.GetString(kljuc) });
            }
            cboRazlog.SelectedIndex = 0;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex 0 maps to 1; with nothing selected, -1 would map to 0.
            Razlog = cboRazlog.SelectedIndex + 1;
            Komentar = txtKomentar.Text?.Trim() ?? "";
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with a false result, leaving Razlog and Komentar at their
            // defaults.
            DialogResult = false;
        }
    }
}
