/*
 * Stores the main window's size, position, maximized state and SirinaIgraca as JSON in a per-user
 * local application data folder, read with Ucitaj and written with Snimi.
 */
using System.IO;
using System.Text.Json;
using Businnes;

namespace YambDesktop
{
    // Pozicija i veličina glavnog prozora — pamti se između sesija.
    public class Postavke
    {
        public double Sirina { get; set; }
        public double Visina { get; set; }
        public double Lijevo { get; set; }
        public double Gore { get; set; }
        public bool Maksimizovan { get; set; }
        public double SirinaIgraca { get; set; }

        private static string Putanja
        {
            get
            {
                string folder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "YambArena");
                // Called on every access; it does nothing if the folder exists, and it ensures
                // Snimi can write on first run.
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, "prozor.json");
            }
        }

        public static Postavke Ucitaj()
        {
            try
            {
                // A missing file, JSON "null", or unreadable or invalid content all end with a
                // fresh Postavke whose values are all zero or false.
                if (File.Exists(Putanja))
                    return JsonSerializer.Deserialize<Postavke>(File.ReadAllText(Putanja)) ?? new Postavke();
            }
            catch (Exception ex)
            {
                Dnevnik.Greska("Postavke.Ucitaj", ex);
            }
            return new Postavke();
        }

        public void Snimi()
        {
            try
            {
                // Serializes every public property; a write error is logged and swallowed, so the
                // settings are simply not saved.
                File.WriteAllText(Putanja, JsonSerializer.Serialize(this));
            }
            catch (Exception ex)
            {
                Dnevnik.Greska("Postavke.Snimi", ex);
            }
        }
    }
}
