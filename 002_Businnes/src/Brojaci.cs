using System;
using System.Linq;
using Common;

namespace Businnes
{
    // Živi brojevi za nazive menija i kartica za igru:
    //  - igrice u toku (prazan slot za novu partiju)
    //  - igrači online (svi)
    //  - favoriti online
    //
    // Sve se čita iz GlobalCache-a, pa ovde ne gađamo nikakav zahtjev.
    //
    // Format naslova: "Naziv (N)" kad ima stavki, inače samo "Naziv".
    public static class Brojaci
    {
        public const string IkonaNagrade = "🎁";

        public static int OtvorenePartije()
        {
            // Only games not yet started count, since those still have a free slot to join.
            return GlobalCache.Instance.Games.Count(g => g.Status == GameStatuses.Waiting);
        }

        public static int OnlineIgraci()
        {
            return GlobalCache.Instance.Players.Count;
        }

        public static int OnlineFavoriti()
        {
            return GlobalCache.Instance.Favorites.Count(f => f.IsOnline);
        }

        public static string Naslov(string osnova, int broj)
        {
            // Zero or a negative count gives the bare name: Naslov("Igre", 3) is "Igre (3)",
            // Naslov("Igre", 0) is "Igre".
            if (broj <= 0)
            {
                return osnova;
            }

            return $"{osnova} ({broj})";
        }

        // Nepreuzete nagrade: završeni zadaci koji čekaju poklon + dnevni bonus.
        public static int NepreuzetihNagrada()
        {
            var zad = GlobalCache.Instance.Zadaci;
            if (zad == null || zad.Zadaci == null)
            {
                return 0;
            }

            int n = zad.Zadaci.Count(z => z.Zavrsen && !z.Preuzet);
            // The daily bonus adds one more unclaimed reward on top of the tasks.
            if (zad.Bonus != null && zad.Bonus.Zavrsen && !zad.Bonus.Preuzet)
            {
                n++;
            }

            return n;
        }

        // Naslov u obliku "Zadaci (završeni/ukupno)", uz ikonu kad ima nepreuzetih nagrada.
        public static string NaslovZadataka(string osnova)
        {
            var zad = GlobalCache.Instance.Zadaci;
            // With no tasks only the base name is shown, and a pending bonus does not add the
            // icon.
            if (zad == null || zad.Zadaci == null || zad.Zadaci.Count == 0)
            {
                return osnova;
            }

            int n = zad.Zadaci.Count(z => z.Zavrsen);
            // For example, 2 of 5 tasks done with one unclaimed gives "Zadaci (2/5) 🎁".
            string red = $"{osnova} ({n}/{zad.Zadaci.Count})";

            return NepreuzetihNagrada() > 0
                ? $"{red} {Brojaci.IkonaNagrade}"
                : red;
        }
    }
}
