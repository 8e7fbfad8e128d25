/*
 * Shows a modal prompt with a single text box. It can require a whole number of at least a given
 * minimum, or non-empty text unless empty input is allowed. OK only closes the dialog when the
 * input passes these checks. The caller reads Tekst or Broj after a true DialogResult.
 */
using System.Windows;

namespace YambDesktop
{
    public partial class InputDialog : Window
    {
        private readonly bool samoBroj;
        private readonly int minVrijednost;
        private readonly bool dozvoliPrazno;

        public string Tekst => txtUnos.Text.Trim();
        /// <summary>
        /// Text that does not parse as an integer counts as 0.
        /// </summary>
        public int Broj => int.TryParse(txtUnos.Text.Trim(), out int v) ? v : 0;

        // samoBroj: unos se prihvaća samo kao broj ne manji od minVrijednost
        public InputDialog(string naslov, string pitanje, string napomena,
            string pocetnaVrijednost = "", bool samoBroj = false, int minVrijednost = 0,
            bool dozvoliPrazno = false)
        {
            InitializeComponent();
            this.samoBroj = samoBroj;
            this.minVrijednost = minVrijednost;
            this.dozvoliPrazno = dozvoliPrazno;
            Title = naslov;
            txtPitanje.Text = pitanje;
            txtNapomena.Text = napomena ?? "";
            txtUnos.Text = pocetnaVrijednost;
            btnOk.Content = AppRes.Resource.GetString("CmdPotvrdi") ?? "U redu";
            btnCancel.Content = AppRes.Resource.GetString("CmdZatvori");
            // The initial value is selected so that typing replaces it.
            Loaded += (s, e) => { txtUnos.Focus(); txtUnos.SelectAll(); };
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // For example, with minVrijednost 5, the input "abc" gives Broj 0, so the dialog stays
            // open without any message.
            if (samoBroj && Broj < minVrijednost) return;
            if (!samoBroj && !dozvoliPrazno && Tekst.Length == 0) return;
            DialogResult = true;
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
