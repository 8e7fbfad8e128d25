/*
 * Describes club crests as a shield shape plus a symbol, stored together as one "shield/symbol"
 * text. Rastavi splits such text and Sastavi builds it. Both route each part through Ocisti, which
 * trims, lowercases and checks it with KljucJeIspravan, falling back to the defaults heater and
 * kockica. A fixed list pairs each shape key with SVG path data and three numbers, and NadjiOblik
 * turns a shield key into one of those shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    public static class Grb
    {
        public const int Kind = 3;
        public const string PodrazumijevaniStit = "heater";
        public const string PodrazumijevaniSimbol = "kockica";
        public const string FolderSimbola = "club-symbols";

        /// <summary>
        /// Order matters: NadjiOblik returns index 0 for unknown keys, and that entry's key equals
        /// PodrazumijevaniStit.
        /// </summary>
        private static readonly List<Oblik> oblici = new List<Oblik>
        {
            new Oblik("heater", "M50 5 L88 17 V49 C88 73 71 88 50 95 C29 88 12 73 12 49 V17 Z", 15.4, 13.7, 19.2),
            new Oblik("obli", "M50 6 C68 6 82 9 88 13 C88 38 87 64 76 78 C68 88 57 93 50 95 C43 93 32 88 24 78 C13 64 12 38 12 13 C18 9 32 6 50 6 Z", 14.8, 13.7, 18.1),
            new Oblik("barjak", "M14 8 H86 V76 L50 94 L14 76 Z", 12.6, 13.7, 22.5),
            new Oblik("hex", "M50 5 L89 27 V73 L50 95 L11 73 V27 Z", 17, 15.9, 17),
            new Oblik("krug", "M50 8 A42 42 0 1 0 50.01 8 Z", 15.9, 15.9, 15.9),
            new Oblik("romb", "M50 4 L96 50 L50 96 L4 50 Z", 23.6, 23.6, 23.6),
            new Oblik("plocica", "M26 8 H74 A18 18 0 0 1 92 26 V74 A18 18 0 0 1 74 92 H26 A18 18 0 0 1 8 74 V26 A18 18 0 0 1 26 8 Z", 12.6, 12.6, 12.6)
        };

        public static IReadOnlyList<Oblik> Oblici => oblici;

        /// <summary>
        /// Matching ignores case. A null or unmatched key yields the first shape, including a
        /// well-formed key that Rastavi accepted but no shape uses.
        /// </summary>
        public static Oblik NadjiOblik(string kljuc)
        {
            return oblici.FirstOrDefault(o => string.Equals(o.Kljuc, kljuc, StringComparison.OrdinalIgnoreCase))
                ?? oblici[0];
        }

        public static bool OblikPostoji(string kljuc)
        {
            return oblici.Any(o => string.Equals(o.Kljuc, kljuc, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Never throws on bad input: each output starts at its default and is replaced only by a
        /// part that passes Ocisti.
        /// </summary>
        public static void Rastavi(string avatarRef, out string stit, out string simbol)
        {
            stit = PodrazumijevaniStit;
            simbol = PodrazumijevaniSimbol;

            if (string.IsNullOrWhiteSpace(avatarRef))
            {
                return;
            }

            var dijelovi = avatarRef.Split('/');
            // Example: "Lav " yields heater and lav.
            if (dijelovi.Length == 1)
            {
                // Stari format je ostavio samo ime simbola; novi grbovi nose i oblik.
                simbol = Ocisti(dijelovi[0], simbol);
                return;
            }

            // Three or more parts, such as "a/b/c", leave both defaults untouched.
            if (dijelovi.Length > 2)
            {
                return;
            }

            // Prazno polje znači "ne mijenjaj", pa podrazumijevani oblik ostaje važeći.
            stit = Ocisti(dijelovi[0], stit);
            // Example: " Krug /?" yields krug and kockica, because '?' fails the character check.
            simbol = Ocisti(dijelovi[1], simbol);
        }

        public static string Sastavi(string stit, string simbol)
        {
            return Ocisti(stit, PodrazumijevaniStit) + "/" + Ocisti(simbol, PodrazumijevaniSimbol);
        }

        /// <summary>
        /// Accepts 1 to 40 characters, each a lowercase ASCII letter, digit or hyphen. Uppercase
        /// fails here, but Ocisti lowercases before calling it.
        /// </summary>
        public static bool KljucJeIspravan(string kljuc)
        {
            return !string.IsNullOrWhiteSpace(kljuc)
                && kljuc.Length <= 40
                && kljuc.All(c => (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-');
        }

        /// <summary>
        /// The result is either a valid key or the given fallback.
        /// </summary>
        private static string Ocisti(string vrijednost, string rezerva)
        {
            if (string.IsNullOrWhiteSpace(vrijednost))
            {
                return rezerva;
            }

            var tekst = vrijednost.Trim().ToLowerInvariant();
            return KljucJeIspravan(tekst) ? tekst : rezerva;
        }

        /// <summary>
        /// Kljuc is the key matched by NadjiOblik and OblikPostoji; Putanja holds SVG path
        /// commands.
        /// </summary>
        public class Oblik
        {
            public Oblik()
            {
            }

            public Oblik(string kljuc, string putanja, double gore, double strana, double dole)
            {
                Kljuc = kljuc;
                Putanja = putanja;
                Gore = gore;
                Strana = strana;
                Dole = dole;
            }

            public string Kljuc { get; set; }
            public string Putanja { get; set; }
            public double Gore { get; set; }
            public double Strana { get; set; }
            public double Dole { get; set; }
        }
    }
}
