/*
 * Appends timestamped lines to a per-process log file under local application data, the same text
 * that Dnevnik prints to the console. Ukljuci must run first: it stores the path under the lock,
 * writes a start line, then prunes old logs; until then Upisi does nothing. Every failure is
 * swallowed, so logging never throws into callers.
 */
using System;
using System.IO;
using System.Linq;

namespace Businnes
{
    // Dnevnik koji preživljava program: ovde se zapisuje ISTI tekst koji ide na konzolu.
    public static class DnevnikFajl
    {
        private static readonly object brava = new object();
        private static string putanja;

        // Zapise stariji od ovog broja dana brišemo pri svakom pokretanju
        private const int DanaCuvanja = 7;

        public static string Fajl
        {
            get { lock (brava) { return putanja; } }
        }

        // Mapa: %LOCALAPPDATA%\YambArena\log
        // Ime: <datum>_<instance>_<pid>.log
        public static void Ukljuci(string imeInstance)
        {
            try
            {
                string mapa = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "YambArena", "log");
                Directory.CreateDirectory(mapa);

                // Splitting on invalid file-name characters and rejoining with underscores
                // replaces each run of them, e.g. "a::b" becomes "a_b"; a null name falls back to
                // "klijent".
                string slogInstance = string.Join("_", (imeInstance ?? "klijent")
                    .Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries));

                string fajl = Path.Combine(mapa,
                    $"{DateTime.Now:yyyy-MM-dd}_{slogInstance}_{Environment.ProcessId}.log");

                lock (brava)
                {
                    putanja = fajl;
                }

                Upisi("--- početak zapisa: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                    $" ({slogInstance}, proces {Environment.ProcessId}) ---");

                // Cleanup runs after the start line, so the new file has a fresh write time and
                // escapes the cutoff.
                OcistiStare(mapa);
            }
            catch (Exception) { }
        }

        public static void Upisi(string red)
        {
            string fajl = Fajl;
            if (string.IsNullOrEmpty(fajl))
            {
                return;
            }
            try
            {
                // Serializes appends from concurrent threads so lines do not interleave.
                lock (brava)
                {
                    File.AppendAllText(fajl, $"{DateTime.Now:HH:mm:ss.fff} {red}{Environment.NewLine}");
                }
            }
            catch (Exception) { }
        }

        private static void OcistiStare(string mapa)
        {
            try
            {
                DateTime granica = DateTime.Now.AddDays(-DanaCuvanja);
                // Age comes from last write time, not the date in the name; one failed delete
                // stops the rest.
                var stari = Directory.GetFiles(mapa, "*.log")
                    .Where(f => File.GetLastWriteTime(f) < granica);
                foreach (var f in stari)
                {
                    File.Delete(f);
                }
            }
            catch (Exception) { }
        }
    }
}
