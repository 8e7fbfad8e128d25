/*
 * Builds a shared list of column combinations for the game sheet once, on first use, and turns
 * those combinations into localized text for tooltips. The first read of MVVMKombinacije calls
 * SetKombinacijeKolona. That method fills a local list under a lock and publishes it in one
 * assignment, so readers see either null or the finished list. Index 0 holds the freely
 * configurable combination, followed by seven named ones. Kolone, PunSpisak, Opis and Detalj look
 * combinations up by name and pass column types through Lokalizacija.GetString, so their text is
 * translated only after the application has replaced that delegate.
 */
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    public class KombinacijeKolona
    {
        /// <summary>
        /// Stays null until SetKombinacijeKolona assigns the finished list; this class never
        /// reassigns it afterwards, so edits to the list or its items last for the whole process.
        /// </summary>
        private static List<Kombinacija> kombinacije = null;

        private static readonly object initLock = new object();

        public static List<Kombinacija> MVVMKombinacije
        {
            get
            {
                // The unlocked null check is the fast path. Concurrent first readers may both call
                // SetKombinacijeKolona, where the lock and a second check let only one of them
                // build the list.
                if (kombinacije == null)
                {
                    SetKombinacijeKolona();
                }
                return kombinacije;
            }
        }

        public static Kombinacija CustomKombinacija
        {
            // Index 0 is the entry named Null, which starts with every column type unchecked; the
            // setter replaces that slot, so that entry has to stay first in the list.
            get => MVVMKombinacije[0];
            set => MVVMKombinacije[0] = value;
        }

        public static void SetKombinacijeKolona()
        {
            lock (initLock)
            {
                // A caller that waited on the lock while another thread built the list returns
                // here without building it again.
                if (kombinacije != null) return;

                var kombinacijeLocal = new List<Kombinacija>();
                var kombinacija0 = new Kombinacija();
                var kombinacija1 = new Kombinacija();
                var kombinacija2 = new Kombinacija();
                var kombinacija3 = new Kombinacija();
                var kombinacija4 = new Kombinacija();
                var kombinacija5 = new Kombinacija();
                var kombinacija6 = new Kombinacija();
                var kombinacija7 = new Kombinacija();

                // Slobodna kombinacija ima sve vrste kolona (uključuje i napredne) za ručno konfigurisanje.
                kombinacija0.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozgoNaDole, IsChecked = false });
                kombinacija0.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Slobodna, IsChecked = false });
                kombinacija0.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozdoNaGore, IsChecked = false });
                kombinacija0.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozgoIodozdo, IsChecked = false });
                kombinacija0.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.IzSredine, IsChecked = false });
                kombinacija0.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Najava, IsChecked = false });
                kombinacija0.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Dirigovana, IsChecked = false });
                kombinacija0.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Rucna, IsChecked = false });
                kombinacija0.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Maksimumi, IsChecked = false });

                // Each named combination starts with the three basic columns and adds advanced
                // ones; unlike the free combination, these entries leave IsChecked unset.
                kombinacija1.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozgoNaDole });
                kombinacija1.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Slobodna });
                kombinacija1.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozdoNaGore });

                kombinacija2.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozgoNaDole });
                kombinacija2.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Slobodna });
                kombinacija2.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozdoNaGore });
                kombinacija2.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Najava });

                kombinacija3.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozgoNaDole });
                kombinacija3.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Slobodna });
                kombinacija3.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozdoNaGore });
                kombinacija3.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Najava });
                kombinacija3.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Rucna });

                kombinacija4.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozgoNaDole });
                kombinacija4.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Slobodna });
                kombinacija4.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozdoNaGore });
                kombinacija4.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozgoIodozdo });
                kombinacija4.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.IzSredine });
                kombinacija4.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Najava });

                kombinacija5.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozgoNaDole });
                kombinacija5.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Slobodna });
                kombinacija5.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozdoNaGore });
                kombinacija5.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Najava });
                kombinacija5.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Dirigovana });
                kombinacija5.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Rucna });

                kombinacija6.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozgoNaDole });
                kombinacija6.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Slobodna });
                kombinacija6.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozdoNaGore });
                kombinacija6.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozgoIodozdo });
                kombinacija6.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.IzSredine });
                kombinacija6.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Najava });
                kombinacija6.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Dirigovana });
                kombinacija6.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Rucna });

                // The seventh named combination holds the same nine column types as the free one,
                // in the same order.
                kombinacija7.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozgoNaDole });
                kombinacija7.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Slobodna });
                kombinacija7.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozdoNaGore });
                kombinacija7.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.OdozgoIodozdo });
                kombinacija7.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.IzSredine });
                kombinacija7.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Najava });
                kombinacija7.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Dirigovana });
                kombinacija7.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Rucna });
                kombinacija7.ListKolona.Add(new ColumnTypClass { columnTyps = ColumnTyps.Maksimumi });

                // The list order decides the index.
                kombinacija0.Name = KombinacijaName.Null;
                // CustomKombinacija reads and writes index 0, so the Null entry must be added
                // first.
                kombinacijeLocal.Add(kombinacija0);
                kombinacija1.Name = KombinacijaName.Kombinacija_1;
                kombinacijeLocal.Add(kombinacija1);
                kombinacija2.Name = KombinacijaName.Kombinacija_2;
                kombinacijeLocal.Add(kombinacija2);
                kombinacija3.Name = KombinacijaName.Kombinacija_3;
                kombinacijeLocal.Add(kombinacija3);
                kombinacija4.Name = KombinacijaName.Kombinacija_4;
                kombinacijeLocal.Add(kombinacija4);
                kombinacija5.Name = KombinacijaName.Kombinacija_5;
                kombinacijeLocal.Add(kombinacija5);
                kombinacija6.Name = KombinacijaName.Kombinacija_6;
                kombinacijeLocal.Add(kombinacija6);
                kombinacija7.Name = KombinacijaName.Kombinacija_7;
                kombinacijeLocal.Add(kombinacija7);

                // The field is assigned only after the list is complete, which keeps the unlocked
                // check in MVVMKombinacije from handing out a partly filled list.
                kombinacije = kombinacijeLocal;
            }
        }

        // ===== Lokalizovani nazivi i spisak kolona (korisni za tooltip) =====

        private static readonly ColumnTyps[] Osnovne =
            { ColumnTyps.OdozgoNaDole, ColumnTyps.Slobodna, ColumnTyps.OdozdoNaGore };

        /// <summary>Lokalizovan naziv jedne kolone.</summary>
        public static string ImeKolone(ColumnTyps tip)
        {
            // Builds the resource key from the enum name, e.g. ColumnTyps.Najava looks up
            // "ColumnNajava"; with the default Lokalizacija delegate, that key itself is returned.
            return Lokalizacija.GetString("Column" + tip);
        }

        /// <summary>Kolone jedne kombinacije prema imenu (prazno za nepoznatu).</summary>
        public static List<ColumnTyps> Kolone(KombinacijaName ime)
        {
            // Looks the combination up by Name, so list order does not matter here; the first
            // match wins, and a name with no entry gives a new empty list rather than null.
            var k = MVVMKombinacije.FirstOrDefault(x => x.Name == ime);
            return k != null ? k.ListKolona.Select(c => c.columnTyps).ToList() : new List<ColumnTyps>();
        }

        /// <summary>Sve kolone kombinacije lokalizovanim imenima, razdvojene zarezom.</summary>
        public static string PunSpisak(KombinacijaName ime)
        {
            // Keeps the order of the combination's ListKolona; e.g. the first named combination
            // yields its three basic column names joined by ", ".
            return string.Join(", ", Kolone(ime).Select(ImeKolone));
        }

        /// <summary>
        /// Kratak opis za tooltip: redni broj kombinacije i broj kolona, uz detalj o naprednim
        /// kolonama kad ih kombinacija ima. Za kombinaciju bez kolona vraća lokalizovan "KombinacijaCustom".
        /// </summary>
        public static string Opis(KombinacijaName ime)
        {
            var moje = Kolone(ime);
            // Only a name with no entry in the list reaches this branch; the Null entry itself has
            // nine columns and goes on to the normal format.
            if (moje.Count == 0) return Lokalizacija.GetString("KombinacijaCustom");

            var detalj = Detalj(ime, moje);
            // Passes the column count through the grammatical-form chooser, e.g. 4 columns take
            // the "KolonaBrojMalo" form and 6 take "KolonaBrojVise".
            var broj = BrojKolonaTekst(moje.Count);
            // The first placeholder receives the enum's numeric value, not the list position; the
            // detail variant adds the Detalj text as a third argument.
            return string.IsNullOrEmpty(detalj)
                ? string.Format(Lokalizacija.GetString("KombinacijaFmt"), (int)ime, broj)
                : string.Format(Lokalizacija.GetString("KombinacijaFmtDetalj"), (int)ime, broj, detalj);
        }

        /// <summary>Broj kolona kao tekst, uz hrvatsko/srpsko/crnogorsko sklanjanje (2–4 osim 12–14 koriste drugi oblik).</summary>
        public static string BrojKolonaTekst(int broj)
        {
            int d = broj % 10, dd = broj % 100;
            // Worked cases: 3 gives d=3 and dd=3, so the "few" form. 12 gives d=2 but dd=12, so
            // the "many" form. 22 gives d=2 and dd=22, so the "few" form. 1, 5 and 0 all fall to
            // the "many" form.
            bool malo = d >= 2 && d <= 4 && (dd < 12 || dd > 14);
            return string.Format(Lokalizacija.GetString(malo ? "KolonaBrojMalo" : "KolonaBrojVise"), broj);
        }

        /// <summary>Detalj opisa kombinacije: sve kolone, jedna izostavljena kolona ili
        /// istaknuta napredna kolona. Prazno ako nema naprednih.</summary>
        private static string Detalj(KombinacijaName ime, List<ColumnTyps> moje)
        {
            // Any column outside Osnovne, the three basic types, counts as advanced; a combination
            // made only of basic columns gets no detail text.
            var napredne = moje.Where(t => !Osnovne.Contains(t)).ToList();
            if (napredne.Count == 0) return "";

            var sve = SveKolone();
            // The checks compare counts, not sets, so the "all columns" and "all but one" cases
            // rely on a combination holding no duplicate types.
            if (moje.Count == sve.Count) return Lokalizacija.GetString("KombinacijaSve");
            if (moje.Count == sve.Count - 1)
            {
                // Picks the first type, in SveKolone order, that this combination lacks; with
                // exactly one missing, that is the only one.
                var izostavljena = sve.First(t => !moje.Contains(t));
                return string.Format(Lokalizacija.GetString("KombinacijaBezFmt"), ImeKolone(izostavljena));
            }

            // Napredne kolone koje imaju i druge kombinacije istog broja kolona se ne ističu.
            var takmac = MVVMKombinacije
                .Where(k => k.Name != ime && k.Name != KombinacijaName.Null && k.ListKolona.Count == moje.Count)
                .SelectMany(k => k.ListKolona.Select(c => c.columnTyps)).ToList();
            // Drops advanced columns that a rival combination of the same size also has. Example:
            // combinations 4 and 5 both have six columns, and 5 contains Najava, so for
            // combination 4 the candidates are OdozgoIodozdo and IzSredine.
            var kandidati = takmac.Count > 0 ? napredne.Where(t => !takmac.Contains(t)).ToList() : napredne;
            // If a rival shares every advanced column, the code falls back to all of them so the
            // detail still names a column.
            if (kandidati.Count == 0) kandidati = napredne;

            // Prikazuje se napredna kolona koju uvodi najmanje kombinacija (kod jednakih, posljednja u kombinaciji).
            var uvodi = kandidati
                .OrderBy(t => MVVMKombinacije.Count(k =>
                    k.Name != KombinacijaName.Null && k.ListKolona.Any(c => c.columnTyps == t)))
                .ThenByDescending(t => napredne.IndexOf(t))
                .First();
            // Continuing the combination 4 example: OdozgoIodozdo and IzSredine each appear in
            // three named combinations, and the tie goes to IzSredine as the later one. "..."
            // follows because there are three advanced columns. For combination 3, no other
            // combination has five columns, so Rucna (in four combinations) beats Najava (in six).
            return ImeKolone(uvodi) + (napredne.Count > 1 ? "..." : "");
        }

        private static List<ColumnTyps> SveKolone()
        {
            // Enum.GetValues returns members sorted by underlying value, and every member except
            // Sume counts as a sheet column here, so adding an enum member changes the "all" and
            // "all but one" checks.
            return System.Enum.GetValues(typeof(ColumnTyps)).Cast<ColumnTyps>()
                .Where(t => t != ColumnTyps.Sume).ToList();
        }
    }
}
