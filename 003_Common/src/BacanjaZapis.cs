using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Common
{
    //
    // ===== Serijalizacija svih bacanja partije =====
    //
    // Format: bacaji razdvojeni ';', svaki je "XXXXXX-YYYYYY":
    //   • 6 cifara 0–9 = stanje kockica tog bacaja (vrijednost van 0–9 se piše kao 0),
    //   • 6 cifara 0/1 = lock svake kockice NAKON tog bacaja
    //     (1 = zaključana).
    //

    /// <summary>Čitac/pisac niza svih bacanja jedne partije.</summary>
    public static class BacanjaZapis
    {
        /// <summary>
        /// Both the value and lock parts of every throw are written with this many digits.
        /// </summary>
        private const int BrojKockica = 6;

        /// <summary>Dodaje bacaj na postojeći zapis.</summary>
        public static string Dodaj(string zapis, int[] vrijednosti, bool[] zakljucane)
        {
            // A missing value array leaves the record unchanged, even if locks were given.
            if (vrijednosti == null) return zapis;

            var sb = new StringBuilder();
            for (int i = 0; i < BrojKockica; i++)
            {
                // A short array is padded with 0 and values outside 0-9 are written as 0, so each
                // part always has six characters.
                int v = i < vrijednosti.Length ? vrijednosti[i] : 0;
                sb.Append(v >= 0 && v <= 9 ? v : 0);
            }
            sb.Append('-');
            for (int i = 0; i < BrojKockica; i++)
                sb.Append(zakljucane != null && i < zakljucane.Length && zakljucane[i] ? '1' : '0');

            // The first throw has no leading ';'.
            return string.IsNullOrEmpty(zapis) ? sb.ToString() : zapis + ";" + sb;
        }

        /// <summary>Čita sve bacaje zapisa; prazan zapis vraća praznu listu, neispravni bacaji se preskaču.</summary>
        public static List<Bacanje> Procitaj(string zapis)
        {
            var rez = new List<Bacanje>();
            if (string.IsNullOrWhiteSpace(zapis)) return rez;

            foreach (string dio in zapis.Split(';'))
            {
                string[] par = dio.Split('-');
                // A short lock part is accepted; missing positions read as unlocked.
                if (par.Length != 2 || par[0].Length < BrojKockica) continue;
                var b = new Bacanje();
                for (int i = 0; i < BrojKockica; i++)
                {
                    // Characters are not checked to be digits, so a non-digit yields a value
                    // outside 0-9.
                    b.Vrijednosti[i] = par[0][i] - '0';
                    b.Zakljucane[i] = i < par[1].Length && par[1][i] == '1';
                }
                rez.Add(b);
            }
            return rez;
        }
    }

    /// <summary>Jedan bacaj: stanje kockica i lockovi NAKON njega.</summary>
    public class Bacanje
    {
        /// <summary>
        /// Length six matches BrojKockica in BacanjaZapis.
        /// </summary>
        public int[] Vrijednosti { get; set; } = new int[6];
        public bool[] Zakljucane { get; set; } = new bool[6];
    }
}
