using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Businnes
{
    public static class Dnevnik
    {
        public const string Prefiks = "YAMB-GRESKA";

        private const int BrojKoraka = 60;

        // Opis trenutnog stanja koji se dodaje uz svaki zapis o grešci.
        public static Func<string> Kontekst;

        // Dijagnostika: kad je uključena, Dij zapisuje tok na konzolu i u fajl.
        public static bool DijUkljucen = false;

        /// <summary>
        /// Shared across threads, so every access goes through bravaKoraka.
        /// </summary>
        private static readonly Queue<string> koraci = new Queue<string>();
        private static readonly object bravaKoraka = new object();

        public static void Greska(Exception ex,
            [System.Runtime.CompilerServices.CallerMemberName] string metod = "",
            [System.Runtime.CompilerServices.CallerFilePath] string fajl = "")
        {
            // For example, a call from Naslov in Brojaci.cs is labelled "Brojaci.Naslov".
            string gdje = Path.GetFileNameWithoutExtension(fajl ?? "") + "." + metod;
            Zapisi(gdje, ex, null);
        }

        // Za blokove u koje ulaze vanjski pozivi (hub, zahtjevi): greška ne smije
        // da se proguta neispričana.
        public static void Greska(string gdje, Exception ex)
        {
            Zapisi(gdje, ex, null);
        }

        // Zapis kad nešto nije u redu, a NEMA izuzetka.
        public static void Poruka(string gdje, string poruka)
        {
            Zapisi(gdje, null, poruka);
        }

        // Istorijat posljednjih koraka; prilaže se uz svaki zapis o grešci.
        public static void Trag(string gdje, string poruka = null)
        {
            // Failures are swallowed so that recording a step never breaks the caller.
            try
            {
                string red = $"{DateTime.Now:HH:mm:ss.fff} {gdje}" +
                    (string.IsNullOrEmpty(poruka) ? "" : " " + poruka);
                lock (bravaKoraka)
                {
                    koraci.Enqueue(red);
                    // Only the latest 60 steps are kept, and the oldest are dropped first.
                    while (koraci.Count > BrojKoraka)
                    {
                        koraci.Dequeue();
                    }
                }
            }
            catch (Exception) { }
        }

        // Svaki dio zasebno: ako ni stanje ni istorijat ne mogu da se prikupe, greška
        // se ipak zapisuje.
        private static string Koraci()
        {
            try
            {
                lock (bravaKoraka)
                {
                    return koraci.Count == 0
                        ? ""
                        : "\n  posljednji koraci:\n    " + string.Join("\n    ", koraci);
                }
            }
            catch (Exception) { return ""; }
        }

        private static string OpisKonteksta()
        {
            try
            {
                string stanje = Kontekst?.Invoke();
                return string.IsNullOrEmpty(stanje) ? "" : "\n  stanje: " + stanje;
            }
            catch (Exception e)
            {
                // If the state callback throws, its message is logged in place of the state, so
                // the entry is still written.
                return "\n  stanje: (opis stanja je i sam pukao: " + e.Message + ")";
            }
        }

        // Zapisuje grešku zadatka koji je pukao.
        public static void Prati(Task posao, string gdje)
        {
            if (posao == null)
            {
                return;
            }

            // These flags leave only the faulted case, so this runs just when the task threw, and
            // t.Exception carries the inner errors.
            posao.ContinueWith(t => Greska(gdje, t.Exception),
                TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
        }

        public static void Dij(string gdje, string poruka)
        {
            // Returns before building the line, so disabled diagnostics cost only this check.
            if (!DijUkljucen)
            {
                return;
            }
            try
            {
                string linija = "YAMB-DIJ [" + gdje + "] " + poruka;
                System.Console.WriteLine(linija);
                DnevnikFajl.Upisi(linija);
            }
            catch (Exception) { }
        }

        private static void Zapisi(string gdje, Exception ex, string poruka = null)
        {
            // Logging must never throw back into the caller, so every failure here is swallowed.
            try
            {
                // ex.ToString() appends the stack trace after the one-line summary.
                string glava = ex != null
                    ? $"{Prefiks} [{gdje}] {ex.GetType().Name}: {ex.Message}\n{ex}"
                    : $"{Prefiks} [{gdje}] {(poruka ?? "(bez izuzetka)")}";

                string puna = glava + OpisKonteksta() + Koraci();

                System.Console.WriteLine(puna);

                // Trajno: program često radi bez konzole
                DnevnikFajl.Upisi(puna);
            }
            catch (Exception) { }
        }
    }
}
