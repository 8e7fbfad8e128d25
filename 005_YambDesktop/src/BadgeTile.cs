/*
 * Holds the display data for one badge tile as plain settable properties, with the chip's
 * visibility worked out from Broj and default brushes for the chip and the number.
 */
using System.Windows;
using System.Windows.Media;

namespace YambDesktop
{
    public class BadgeTile
    {
        public ImageSource? Slika { get; set; }
        public string? Broj { get; set; }              // vrijednost (npr. 150)
        public string? Naziv { get; set; }
        public int Znacaj { get; set; }
        public string? Grupa { get; set; }
        public string? ImageRef { get; set; }
        public int Kolicina { get; set; }
        public int JosDoSljedeceg { get; set; }
        public int NagradaSljedeci { get; set; }
        /// <summary>
        /// Computed on every read, so the chip is collapsed while Broj is null or empty and visible
        /// as soon as it has any text.
        /// </summary>
        public Visibility ChipVidljiv =>
            string.IsNullOrEmpty(Broj) ? Visibility.Collapsed : Visibility.Visible;

        public Brush ChipBoja { get; set; } = new SolidColorBrush(Color.FromRgb(0x15, 0x15, 0x18));
        public Brush BrojBoja { get; set; } = Brushes.White;
    }
}
