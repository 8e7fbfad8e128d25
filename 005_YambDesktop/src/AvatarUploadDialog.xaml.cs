/*
 * The player picks a PNG or JPEG file, whose bytes are read once, decoded into a preview and kept
 * for the upload. The upload sends those same bytes and file name through Facade.Instance. Only an
 * Ok reply with a non-empty reference closes the dialog; any other reply keeps it open with a
 * message.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using AppRes;
using Businnes;
using Businnes.Facade;
using Businnes.Service;
using Microsoft.Win32;

namespace YambDesktop
{
    /// <summary>
    /// Picks an image file and uploads it as the player's own avatar. On success NoviAvatarRef
    /// is the server's reference of the image and the dialog returns true.
    /// </summary>
    public partial class AvatarUploadDialog : Window
    {
        /// <summary>
        /// Null until a chosen file decodes; while null, the upload click does nothing.
        /// </summary>
        private byte[] podaci;
        private string imeFajla;

        public string NoviAvatarRef { get; private set; }

        public AvatarUploadDialog()
        {
            InitializeComponent();
            Title = Resource.GetString("SettDodajAvatar") ?? "Dodaj avatar";
            btnIzaberi.Content = Resource.GetString("AvatarIzaberiSliku") ?? "Izaberi sliku...";
            btnOk.Content = Resource.GetString("SettDodajAvatar") ?? "Dodaj avatar";
            btnCancel.Content = Resource.GetString("CmdZatvori");
        }

        private void BtnIzaberi_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog { Filter = "Slike (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg" };
            if (dlg.ShowDialog(this) != true) return;
            try
            {
                podaci = File.ReadAllBytes(dlg.FileName);
                imeFajla = Path.GetFileName(dlg.FileName);
                BitmapImage b = new BitmapImage();
                b.BeginInit();
                // OnLoad decodes the whole stream inside EndInit, so a bad file throws within this
                // try, and the preview no longer needs the stream afterwards.
                b.CacheOption = BitmapCacheOption.OnLoad;
                b.StreamSource = new MemoryStream(podaci);
                b.EndInit();
                imgPregled.Source = b;
                txtNapomena.Text = imeFajla;
                btnOk.IsEnabled = true;
            }
            catch (Exception greska)
            {
                // A file that is not an image is refused here, before anything is sent.
                Dnevnik.Greska(greska);
                // This also drops an earlier good pick, so a failed second choice cannot upload
                // the first file.
                podaci = null;
                imgPregled.Source = null;
                txtNapomena.Text = Resource.GetString("SettAvatarGreska");
                btnOk.IsEnabled = false;
            }
        }

        private async void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (podaci == null) return;
            // Disabled while the paid upload runs, so it cannot be sent twice.
            btnOk.IsEnabled = false;
            // The finally block turns the button back on after a failed reply or an exception, but
            // not after success, because the dialog is then closing.
            try
            {
                var r = await Facade.Instance.UploadAvatar(podaci, imeFajla);
                // An Ok result without a reference counts as a failure and shows the general error
                // text.
                if (r.r == PlayerService.UploadAvatarResult.Ok && !string.IsNullOrEmpty(r.detalj))
                {
                    NoviAvatarRef = r.detalj;
                    DialogResult = true;
                    return;
                }
                txtNapomena.Text = r.r == PlayerService.UploadAvatarResult.NedovoljnoTokena
                    ? Resource.GetString("AvatarNemaTokena") ?? "Nemaš dovoljno tokena za otpremanje avatara."
                    : Resource.GetString("SettAvatarGreska");
            }
            finally { if (NoviAvatarRef == null) btnOk.IsEnabled = true; }
        }
    }
}
