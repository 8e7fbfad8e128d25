/*
 * Splits a string into plain text Runs and inline emoji images for a WPF Paragraph. Popuni walks
 * the text, asking NadjiSliku at each position for the longest code point sequence whose PNG is
 * embedded in the assembly; matches become InlineUIContainers built by NapraviSliku, and the text
 * between them is buffered into Runs. The set of available image names is read lazily from the
 * assembly's .g.resources, and decoded bitmaps are cached per name; both are guarded by one lock,
 * so callers on several threads share the same set and bitmaps.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Businnes;

namespace YambDesktop.Converters
{
    // Emoji za koji postoji slika u resursima (Resources/Emoji/<kodne tačke>.png) crta se kao
    // slika, a sav ostali tekst ide kroz uobičajeni Run.
    public static class EmojiText
    {
        // najveći broj uzastopnih kodnih tačaka koji još čini jedan emoji
        private const int MaxKodnihTacaka = 10;

        /// <summary>
        /// Null until the first Imena call; after that it is never rebuilt, even if reading the
        /// resources failed partway.
        /// </summary>
        private static HashSet<string> imenaSlika;
        /// <summary>
        /// Keyed by file name without extension, e.g. "1f600"; entries are frozen bitmaps.
        /// </summary>
        private static readonly Dictionary<string, BitmapImage> kes = new();
        private static readonly object brava = new();

        // Dodaje u Paragraph pasus tekst pomiješan sa emojijima — tekst uvijek u Runovima,
        // emoji kao InlineUIContainer sa slikom
        public static void Popuni(Paragraph pasus, string tekst, double velicina)
        {
            if (pasus == null) return;
            // Text with no char at or above 0x2000 is added as a single Run, without loading the
            // name set.
            if (string.IsNullOrEmpty(tekst) || !MozdaImaEmoji(tekst))
            {
                // Null text becomes an empty Run, so the paragraph still gains one inline.
                pasus.Inlines.Add(new Run(tekst ?? ""));
                return;
            }

            var dostupne = Imena();
            var obicno = new StringBuilder();
            int i = 0;
            while (i < tekst.Length)
            {
                int duzina;
                // With no match, one UTF-16 char is buffered; the two halves of an unmatched
                // surrogate pair are appended in consecutive steps, so they stay together in the
                // Run.
                string ime = NadjiSliku(tekst, i, dostupne, out duzina);
                if (ime == null)
                {
                    obicno.Append(tekst[i]);
                    i++;
                    continue;
                }
                // Pending text is flushed before the image so inline order matches the source
                // text.
                if (obicno.Length > 0)
                {
                    pasus.Inlines.Add(new Run(obicno.ToString()));
                    obicno.Clear();
                }
                pasus.Inlines.Add(NapraviSliku(ime, velicina));
                // Advances by the UTF-16 length of the matched sequence, which can be more than
                // its code point count.
                i += duzina;
            }
            if (obicno.Length > 0) pasus.Inlines.Add(new Run(obicno.ToString()));
        }

        // jeftina provjera prije skupljeg prolaska kroz cijeli tekst
        private static bool MozdaImaEmoji(string tekst)
        {
            foreach (char c in tekst)
            {
                // Surrogate chars are above this threshold, so any character outside the Basic
                // Multilingual Plane passes the check.
                if (c >= 0x2000) return true;
            }
            return false;
        }

        // Traži najduži dostupan emoji koji počinje na poziciji: skuplja kodne tačke pa skraćuje
        // niz od kraja. Ako ključ nije nađen, proba se još i isti ključ bez VS16 (fe0f).
        private static string NadjiSliku(string tekst, int pocetak, HashSet<string> dostupne, out int duzina)
        {
            duzina = 0;
            var ime = new List<string>();
            var velicine = new List<int>();
            // Collects up to MaxKodnihTacaka code points from the start position, including
            // ordinary ones after the first; the matching loop below trims them away.
            for (int i = pocetak; i < tekst.Length && ime.Count < MaxKodnihTacaka;)
            {
                // A lone surrogate ends collection, since ConvertToUtf32 would throw on it.
                if (char.IsSurrogate(tekst[i]) && !char.IsSurrogatePair(tekst, i)) break;
                int cp = char.ConvertToUtf32(tekst, i);
                int vel = char.IsHighSurrogate(tekst[i]) ? 2 : 1;
                // Only the first code point must be at or above 0x2000; below that, no emoji can
                // start here.
                if (ime.Count == 0 && cp < 0x2000) return null;
                // Lowercase hex without padding: U+1F44D becomes "1f44d", and keys join with
                // dashes, e.g. "1f44d-1f3fd".
                ime.Add(cp.ToString("x", CultureInfo.InvariantCulture));
                velicine.Add(vel);
                i += vel;
            }

            // Longest prefix first. For "👍🏽!" it tries "1f44d-1f3fd-21", then "1f44d-1f3fd"; if
            // that image exists, duzina is 2+2 = 4 and the "!" stays text.
            for (int broj = ime.Count; broj >= 1; broj--)
            {
                var kljuc = string.Join("-", ime.GetRange(0, broj));
                if (dostupne.Contains(kljuc))
                {
                    duzina = Zbir(velicine, broj);
                    return kljuc;
                }
                // Removes every "-fe0f", e.g. "2764-fe0f" to "2764"; the consumed length still
                // includes the removed characters.
                var podredni = kljuc.Replace("-fe0f", "");
                if (podredni != kljuc && dostupne.Contains(podredni))
                {
                    duzina = Zbir(velicine, broj);
                    return podredni;
                }
            }
            return null;
        }

        /// <summary>
        /// Sums the UTF-16 lengths of the first broj collected code points.
        /// </summary>
        private static int Zbir(List<int> duzine, int broj)
        {
            int zbir = 0;
            for (int i = 0; i < broj; i++) zbir += duzine[i];
            return zbir;
        }

        /// <summary>
        /// Wraps a square image of the given size so it flows inside text; the negative bottom
        /// margin and centered baseline line it up with the surrounding glyphs.
        /// </summary>
        private static InlineUIContainer NapraviSliku(string ime, double velicina)
        {
            var slika = new System.Windows.Controls.Image
            {
                Source = Bitmapa(ime),
                Width = velicina,
                Height = velicina,
                Stretch = Stretch.Uniform,
                Margin = new Thickness(0, 0, 0, -2)
            };
            // Scales the bitmap without smoothing.
            RenderOptions.SetBitmapScalingMode(slika, BitmapScalingMode.NearestNeighbor);

            var kontejner = new InlineUIContainer(slika);
            kontejner.BaselineAlignment = BaselineAlignment.Center;
            return kontejner;
        }

        /// <summary>
        /// Returns the cached bitmap for a name, or loads it from the embedded resource, freezes it
        /// and caches it.
        /// </summary>
        private static BitmapImage Bitmapa(string ime)
        {
            lock (brava)
            {
                if (kes.TryGetValue(ime, out var postojeca)) return postojeca;
                var bi = new BitmapImage();
                bi.BeginInit();
                // The name comes from the Imena set, so it refers to a resource found at startup
                // under Resources/Emoji.
                bi.UriSource = new Uri("pack://application:,,,/Resources/Emoji/" + ime + ".png", UriKind.Absolute);
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.EndInit();
                // Freezing makes the bitmap immutable, so the one cached instance can be shared
                // across threads.
                bi.Freeze();
                kes[ime] = bi;
                return bi;
            }
        }

        private static HashSet<string> Imena()
        {
            lock (brava)
            {
                if (imenaSlika != null) return imenaSlika;
                imenaSlika = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    // Nabraja imena emoji slika iz .g.resources resursa assemblija
                    var asm = typeof(EmojiText).Assembly;
                    // WPF builds Resource items into "<AssemblyName>.g.resources", with keys as
                    // lowercase relative paths.
                    string resursi = asm.GetName().Name + ".g.resources";
                    using (var tok = asm.GetManifestResourceStream(resursi))
                    {
                        if (tok != null)
                        {
                            using (var rdr = new ResourceReader(tok))
                            {
                                foreach (System.Collections.DictionaryEntry unos in rdr)
                                {
                                    string putanja = unos.Key as string;
                                    // Keeps only PNGs under resources/emoji/ and stores the middle
                                    // part: "resources/emoji/1f600.png" becomes "1f600".
                                    if (putanja != null && putanja.StartsWith("resources/emoji/", StringComparison.OrdinalIgnoreCase) && putanja.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                        imenaSlika.Add(putanja.Substring("resources/emoji/".Length, putanja.Length - "resources/emoji/".Length - 4));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After an error the set keeps whatever was added so far and is not read
                    // again.
                    Dnevnik.Greska(ex);
                }
                return imenaSlika;
            }
        }
    }
}
