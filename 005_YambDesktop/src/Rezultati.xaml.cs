/*
 * Sets the results window's localized title, description label and close-button caption, and
 * closes the window when that button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using AppRes;
using Businnes;
using Common;
namespace YambDesktop
{
    public partial class Rezultati : Window
    {
        public Rezultati()
        {
            InitializeComponent();
            Title = Resource.GetString("Rezultati");
            btn_zatvoriRezultate.Content = Resource.GetString("CmdZatvori");
            label.Content = Resource.GetString("RezultatiOpis");
        }

        private void btn_zatvoriRezultate_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
