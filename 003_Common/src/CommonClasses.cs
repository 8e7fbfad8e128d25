using Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection.Emit;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using static Common.Lokalizacija;

namespace Common
{
    /// <summary>
    /// Jedan bedž iz serverskog kataloga. Vizuelna stavka (Grupa + ImageRef) je zajednička svima; ostala polja su
    /// "lično" postignuće igrača.
    /// </summary>
    public class PlayerBadgeDto
    {
        /// <summary>
        /// Grupa serije. Svi nivoi iste serije dijele ovu vrijednost, pa je ključ za sabijanje.
        /// </summary>
        public string Grupa { get; set; }

        /// <summary>Slika bedža; klijent je razrješava prema datom putu.</summary>
        public string ImageRef { get; set; }

        /// <summary>Koliko je puta igrač osvojio ovaj bedž. 0 = nije osvojen.</summary>
        public int Broj { get; set; }

        /// <summary>Mjesto igrača na rang-listi ovog bedža.</summary>
        public int Mjesto { get; set; }

        /// <summary>Broj pobjeda koliko mu nedostaje do sljedećeg ranga.</summary>
        public int JosDoSljedeceg { get; set; }

        public int NagradaSljedeciNivo { get; set; }
    }

    public class ClubBrief
    {
        public int ClubId { get; set; }
        public string Name { get; set; }
        public string Tag { get; set; }
        public string Slug { get; set; }
        /// <summary>#AARRGGBB pozadine tag-chip-a. Podrazumijevano siva.</summary>
        public string TagColor { get; set; } = "#FF808080";
        /// <summary>#AARRGGBB boje teksta tag-chip-a. Podrazumijevano bijela.</summary>
        public string TagTextColor { get; set; } = "#FFFFFFFF";
    }

    public class RangiranoRedStats
    {
        public int Kombinacija { get; set; }   // GameKombinacija: Pokeri/Yamb/YambSa21
        public int BrojKolona  { get; set; }
        public int BrojIgraca  { get; set; }   // 2/4/6
        public int Partije     { get; set; }
        public int Pobjede     { get; set; }
        public int Porazi      { get; set; }
    }

    /// Slobodne partije — solo/parovi/broj igrača/kocke.
    public class SlobodnoStats
    {
        public int Partije { get; set; }
        public int Pobjede { get; set; }
        public int Porazi { get; set; }
        public int SoloPartije { get; set; }
        public int ParoviPartije { get; set; }
        /// <summary>broj kockica → partija</summary>
        public Dictionary<int, int> PoBrojuKockica { get; set; } = new();
        /// <summary>broj igrača → partija</summary>
        public Dictionary<int, int> PoBrojuIgraca { get; set; } = new();
        /// <summary>kolona → partija</summary>
        public Dictionary<int, int> PoKoloni { get; set; } = new();
    }

    public class PramionPaket : INotifyPropertyChanged
    {


        /// <summary>
        /// Labels are read from Lokalizacija on every access, so PaketName follows the active
        /// language. The result looks like "30 &lt;label&gt;* - 100 &lt;label&gt;*".
        /// </summary>
        public static string labelDana { get => Lokalizacija.GetString("LabelDana") + "*"; }
        public static string labelTokena { get => Lokalizacija.GetString("LabelTokena") + "*"; }

        public int brojDana { get; set; }
        public int kostaTokena { get; set; }
        public bool isDostupan;

        public PramionPaket(int brojdana, int kostatokena)
        {
            brojDana = brojdana;
            kostaTokena = kostatokena;
        }

        public bool IsDostupan
        {
            get
            {
                return isDostupan;
            }
            set
            {
                isDostupan = value;
                NotifyPropertyChanged("IsDostupan");
            }
        }

        public string PaketName
        {
            get
            {
                return $"{brojDana} {labelDana} - {kostaTokena} {labelTokena}";

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }

    /// <summary>
    /// Pravila koja definišu kakva kombinacija postavki partije važi. Čista logika, bez I/O-a.
    /// </summary>
    public static class PravilaPartije
    {
        /// <summary>
        /// Da li je dati tip partije dozvoljen uz ovu rangiranost i kolone.
        /// "Svako za sebe" i "U različitim vremenima" važe samo za slobodnu partiju bez dirigovane kolone;
        /// istovremeni potez ne važi za parove ni uz dirigovanu kolonu; standardni potez važi uvijek.
        /// </summary>
        public static bool TipDozvoljen(GameTypes typ, VrstaRangiranosti rangiranost, bool imaDirigovanu)
        {
            bool jeParovi = JeParovi(rangiranost);
            bool jeSlobodna = rangiranost == VrstaRangiranosti.Slobodna;

            // Any GameTypes value not listed here is rejected. StandardniPotez is the only type
            // allowed under every combination, which is why RezervniTip falls back to it.
            return typ switch
            {
                GameTypes.StandardniPotez => true,
                GameTypes.IstovremenoPotez => !jeParovi && !imaDirigovanu,
                GameTypes.SvakoZaSebe or GameTypes.URazlicitimVremenima => jeSlobodna && !imaDirigovanu,
                _ => false
            };
        }

        /// <summary>
        /// Uz prilagođene kolone dozvoljene su samo slobodne rangiranosti.
        /// </summary>
        public static bool RangiranostDozvoljena(VrstaRangiranosti rangiranost, bool customKolone)
            => !customKolone || rangiranost == VrstaRangiranosti.Slobodna
                             || rangiranost == VrstaRangiranosti.ParoviSlobodna;

        /// <summary>
        /// Da li je tip partije simultani.
        /// </summary>
        public static bool JeSimultani(GameTypes typ)
            => typ == GameTypes.StandardniPotez || typ == GameTypes.IstovremenoPotez
               || typ == GameTypes.URazlicitimVremenima;

        /// <summary>
        /// Tip na koji se prelazi kada izabrani tip nije dozvoljen.
        /// </summary>
        public static GameTypes RezervniTip() => GameTypes.StandardniPotez;

        /// <summary>
        /// Rangiranost na koju se prelazi kada tekuća nije dozvoljena: parovi na "Parovi slobodna",
        /// sve ostalo na "Slobodna".
        /// </summary>
        public static VrstaRangiranosti RezervnaRangiranost(VrstaRangiranosti tekuca)
            => JeParovi(tekuca) ? VrstaRangiranosti.ParoviSlobodna : VrstaRangiranosti.Slobodna;

        /// <summary>
        /// Da li je rangiranost u parovima — "Parovi rangirana" ili "Parovi slobodna".
        /// </summary>
        public static bool JeParovi(VrstaRangiranosti rangiranost)
            => rangiranost == VrstaRangiranosti.ParoviRangirana ||
               rangiranost == VrstaRangiranosti.ParoviSlobodna;

        /// <summary>
        /// Da li dati broj igrača važi za datu rangiranost: "Rangirana" samo sa 2 (jedan protiv jednog),
        /// obje "Parovi" sa tačno 4 (dva tima po dva), "Slobodna" bilo koji od 1 nadalje.
        /// </summary>
        public static bool BrojIgracaDozvoljen(VrstaRangiranosti rangiranost, int brojIgraca)
        {
            // Rangirana is checked before the pairs check. Every remaining non-pair rangiranost,
            // including Slobodna, accepts any count from 1 upward, so 0 and negative counts are
            // always rejected.
            if (rangiranost == VrstaRangiranosti.Rangirana)
                return brojIgraca == 2;

            if (JeParovi(rangiranost))
                return brojIgraca == 4;

            return brojIgraca >= 1;
        }

        /// <summary>Da li bilo koja od datih kolona predstavlja "Dirigovana kocka".</summary>
        public static bool ImaDirigovanu(IEnumerable<ColumnTypClass> kolone)
            => kolone is not null && kolone.Any(k => k.columnTyps == ColumnTyps.Dirigovana && k.IsChecked);

        /// <summary>
        /// Dirigovana kolona je dozvoljena samo uz kolonu Najava.
        /// </summary>
        public static bool DirigovanaDozvoljena(bool imaDirigovanu, bool imaNajavu)
            => !imaDirigovanu || imaNajavu;

        /// <summary>
        /// A null column list counts as having no Dirigovana, so it is allowed. Only checked
        /// columns count for both Dirigovana and Najava.
        /// </summary>
        public static bool DirigovanaDozvoljena(IEnumerable<ColumnTypClass> kolone)
            => DirigovanaDozvoljena(ImaDirigovanu(kolone),
                kolone is not null && kolone.Any(k => k.columnTyps == ColumnTyps.Najava && k.IsChecked));
    }

    public class PremiumEntry
    {
        public int premiumEntryId;
        public int playerId;
        public DateTime timeStamp;
        /// <summary>Trajanje u danima.</summary>
        public int duration;
        public int amount;
        public PremiumStatus premiuStatus;
    }

    /// <summary>
    /// Pravila za prikaz statistike na profilu: izbor rekorda, redoslijed tabele i procenti.
    /// </summary>
    public static class ProfilPravila
    {
        public const int PragZaIndeks = 5;
        public const int BrojRekorda = 3;

        /// <summary>
        /// Najigranije vrste igre (bez solo i bez nepoznate kombinacije) sa ostvarenim rezultatom,
        /// osim one čiji je najbolji rezultat već istaknuta partija.
        /// </summary>
        public static List<VrstaIgreStats> IzaberiRekorde(IEnumerable<VrstaIgreStats> sve, int istaknutaGameId = 0, int koliko = BrojRekorda)
        {
            if (sve is null)
                return new List<VrstaIgreStats>();

            // Null input gives an empty list. Solo entries, Kombinacija 0 and entries without a
            // positive Najbolji are excluded. An istaknutaGameId of 0 disables the featured-game
            // filter. Ties on Partije are broken by the higher Najbolji.
            return sve
                .Where(v => v != null && !v.JeSolo && v.Kombinacija != 0 && v.Najbolji > 0)
                .Where(v => istaknutaGameId == 0 || v.NajboljiGameId != istaknutaGameId)
                .OrderByDescending(v => v.Partije)
                .ThenByDescending(v => v.Najbolji)
                .Take(koliko)
                .ToList();
        }

        /// <summary>Redoslijed za tabelu: po grupi, pa po broju partija i najboljem rezultatu.</summary>
        public static List<VrstaIgreStats> PoredajZaTabelu(IEnumerable<VrstaIgreStats> sve)
        {
            if (sve is null)
                return new List<VrstaIgreStats>();

            // Known combinations come first, then entries without a combination, then solo (see
            // Grupa). Within each group, entries are sorted by Partije and then Najbolji, both
            // descending.
            return sve
                .Where(v => v != null)
                .OrderBy(v => Grupa(v))
                .ThenByDescending(v => v.Partije)
                .ThenByDescending(v => v.Najbolji)
                .ToList();
        }

        // 0 = poznata kombinacija, 1 = bez kombinacije, 2 = solo
        static int Grupa(VrstaIgreStats v)
        {
            if (v.JeSolo) return 2;
            return v.Kombinacija == 0 ? 1 : 0;
        }

        /// <summary>
        /// Never negative, even when napustanja exceeds porazi.
        /// </summary>
        public static int PoraziBezNapustanja(int porazi, int napustanja)
            => Math.Max(0, porazi - napustanja);

        /// <summary>
        /// Math.Round uses round-half-to-even by default. For example, 1 win in 8 games (12.5)
        /// gives 12, while 3 in 8 (37.5) gives 38. Zero or negative partije gives 0 instead of
        /// dividing by zero.
        /// </summary>
        public static int ProcenatPobjeda(int pobjede, int partije)
            => partije <= 0 ? 0 : (int)Math.Round(100.0 * pobjede / partije);

        /// <summary>
        /// The order of checks matters: exact 100 and 0 are caught before the range checks. Values
        /// of 80–99 give Uglavnom, 21–79 give Procenat and 1–20 give Rijetko. Anything above 100
        /// counts as Uvijek, and anything below 0 as Nikad.
        /// </summary>
        public static Ucestalost Klasifikuj(int procenat)
        {
            if (procenat >= 100) return Ucestalost.Uvijek;
            if (procenat <= 0) return Ucestalost.Nikad;
            if (procenat >= 80) return Ucestalost.Uglavnom;
            if (procenat > 20) return Ucestalost.Procenat;
            return Ucestalost.Rijetko;
        }

        /// <summary>Da li su dva pozitivna broja podjednaka — razlika manja od petine većeg.</summary>
        public static bool Podjednako(int prva, int druga)
        {
            if (prva <= 0 || druga <= 0) return false;

            int veci = Math.Max(prva, druga);
            // Multiplying the difference by 5 avoids integer division by 5. For example, 10 and 12
            // gives 2*5=10, which is less than 12, so true. 10 and 13 gives 15, which is not less
            // than 13, so false.
            return Math.Abs(prva - druga) * 5 < veci;
        }
    }

    public class VrstaIgreStats
    {
        public int    Kombinacija  { get; set; }   // GameKombinacija vrijednost (kao int)
        public int    BrojKockica  { get; set; }
        public bool   JeParovi     { get; set; }
        public bool   JeSolo       { get; set; }
        public int    Partije      { get; set; }  // sve odigrane
        public int    Rangirano    { get; set; }
        public int    Pobjede      { get; set; }
        public int    Najbolji     { get; set; }
        public int    Prosjek      { get; set; }  // zaokružen prosjek
        public int    NajboljiGameId { get; set; }  // partija u kojoj je "Najbolji" ostvaren (0 ako nema)
        public DateTime? NajboljiUtc { get; set; }  // kad je taj Najbolji postignut
    }

    public class NavikeStats
    {
        public int NajcescaKombinacija { get; set; } = -1;   // GameKombinacija vrijednost; -1 kad nema podataka
        public int DrugaKombinacija { get; set; } = -1;      // odmah iza najčešće, takođe po partijama
        public int UdioRangiranoPct { get; set; }            // 0..100: rangirane u ukupnim partijama
        public int NajcesciBrojIgraca { get; set; }          // najčešći broj igrača u partijama
        public bool IgraParove { get; set; }                 // igra li uopšte parove
        public int UdioSestKockicaPct { get; set; }          // 0..100: partije sa 6 kockica u ukupnim partijama
        public int SporoIgranjePartije { get; set; }
        public int ProsjekMinuta { get; set; }               // prosječno trajanje partije; 0 ako nema dovoljno podataka
    }

    /// <summary>Udjeli za „mjere“; -1 = nema podataka.</summary>
    public class MjereStats
    {
        public int BonusPct { get; set; } = -1;
        public int YambPct { get; set; } = -1;
        public int PokerPct { get; set; } = -1;
        public double PrecrtanoPoPartiji { get; set; } = -1; // prosječan broj precrtanih polja po partiji
    }

    /// <summary>Postavke javnog profila igrača.</summary>
    public class ProfilPodesavanjaResponse
    {
        public string Slug { get; set; }
        public string Opis { get; set; }
        public int IstaknutaPartijaId { get; set; }
        public string IstaknutiKomentar { get; set; }
        /// <summary>true = javan profil.</summary>
        public bool Javni { get; set; }
    }

    public class IstaknutaPartija
    {
        public int GameId { get; set; }
        public int Kombinacija { get; set; }
        public int BrojKockica { get; set; }
        public bool JeParovi { get; set; }
        public int Rezultat { get; set; }
        public DateTime? Utc { get; set; }
        public string Komentar { get; set; }
    }

    /// <summary>
    /// Ponuda za dopunu tokena; cijene su u centima.
    /// </summary>
    public class PromoAkcija
    {
        public string Id { get; set; }
        public int Tokena { get; set; }
        public int CijenaCenti { get; set; }
        public int StaraCijenaCenti { get; set; }
        public string Opis { get; set; }
        /// <summary>Valuta cijene kao tekst za prikaz.</summary>
        public string Valuta { get; set; } = "EUR";

        /// <summary>Cijena formatirana za prikaz, npr. "5,00 EUR".</summary>
        [JsonIgnore]
        public string CijenaTekst => $"{CijenaCenti / 100.0:0.00} {Valuta}";

        /// <summary>
        /// Empty when StaraCijenaCenti is zero or negative, matching ImaStaruCijenu. Both price
        /// texts divide cents by 100.0 and format with the current culture. For example, 500 cents
        /// shows as "5,00" or "5.00" depending on that culture.
        /// </summary>
        [JsonIgnore]
        public string StaraCijenaTekst => StaraCijenaCenti > 0 ? $"{StaraCijenaCenti / 100.0:0.00} {Valuta}" : "";

        [JsonIgnore]
        public bool ImaStaruCijenu => StaraCijenaCenti > 0;

        /// <summary>Prevedeni prikaz opisa (prema aktivnom jeziku) uz fallback na originalni opis.</summary>
        [JsonIgnore]
        public string OpisPrikaz => TekstIzConfiga.Prevedi("PromoAkcijaOpis_", Id, Opis, Tokena);
    }

    /// <summary>
    /// Promotivni paket tokena sa tekstom za prikaz.
    /// </summary>
    public class PromoPaket
    {
        public string Id { get; set; }
        public int Tokena { get; set; }
        public string Tekst { get; set; }

        [JsonIgnore]
        public string TekstPrikaz => TekstIzConfiga.Prevedi("PromoTekst_", Id, Tekst, Tokena);
    }

    /// <summary>
    /// Dnevni/nedeljni zadatak kao red u pregledu zadataka.
    /// </summary>
    public class QuestDto
    {
        public string QuestId { get; set; }
        public int Grupa { get; set; }
        public string OpisKljuc { get; set; }
        public int Napredak { get; set; }
        public int Cilj { get; set; }
        public int Nagrada { get; set; }
        public bool Zavrsen { get; set; }
        public bool Preuzet { get; set; }
        /// <summary>True kada zadatak traži članstvo u klubu, a igrač nije ni u jednom klubu.</summary>
        public bool TraziKlub { get; set; }
    }

    /// <summary>Odgovor sa zadacima — dnevni/nedeljni uz nagradni bonus.</summary>
    public class QuestsResponse
    {
        public List<QuestDto> Zadaci { get; set; } = new();
        public string Period { get; set; }
        public DateTime KrajUtc { get; set; }
        public QuestDto Bonus { get; set; }
        public int BrojNepreuzetih { get; set; }
    }

    /// <summary>
    /// Jedan prag klupskog bonusa.
    /// </summary>
    public class ClubQuestTier
    {
        public int Procenat { get; set; }
        public int Prag { get; set; }
        public int Nagrada { get; set; }
        public bool Dodijeljen { get; set; }
    }

    /// <summary>
    /// Napredak klupskog bonusa po pragovima.
    /// </summary>
    public class ClubQuestProgress
    {
        public int BrojClanova { get; set; }
        public int Rijeseno { get; set; }
        public int Ukupno { get; set; }
        public bool Kvalifikovan { get; set; }
        public List<ClubQuestTier> Pragovi { get; set; } = new();
    }

    /// <summary>
    /// Period (ISO nedelja) zadatka.
    /// </summary>
    public static class QuestPeriod
    {
        /// <summary>ISO 8601 "YYYY-Www" (npr. "2026-W20") za dati UTC datum.</summary>
        public static string IsoWeekKey(System.DateTime utc)
        {
            int nedelja = System.Globalization.ISOWeek.GetWeekOfYear(utc);
            // The year comes from ISOWeek rather than utc.Year. The last days of December can
            // belong to week 1 of the next year, and the first days of January to the last week of
            // the previous year.
            int godina = System.Globalization.ISOWeek.GetYear(utc);
            return $"{godina}-W{nedelja:D2}";
        }

        /// <summary>Ponedjeljak (UTC) ISO nedelje za dati "YYYY-Www" kljuc.</summary>
        public static DateTime IsoWeekStart(string key)
        {
            // Expects exactly "YYYY-Www". A key without "-W" throws IndexOutOfRangeException, and
            // non-numeric parts throw FormatException from int.Parse.
            var dijelovi = key.Split("-W");
            int godina = int.Parse(dijelovi[0], System.Globalization.CultureInfo.InvariantCulture);
            int nedelja = int.Parse(dijelovi[1], System.Globalization.CultureInfo.InvariantCulture);
            var d = System.Globalization.ISOWeek.ToDateTime(godina, nedelja, System.DayOfWeek.Monday);
            // ISOWeek.ToDateTime returns an unspecified kind. Marking it as UTC keeps comparisons
            // with other UTC values consistent. Going back one day from this Monday lands in the
            // previous ISO week, even across a year boundary.
            return System.DateTime.SpecifyKind(d, System.DateTimeKind.Utc);
        }

        /// <summary>"YYYY-Www" za nedjelju koja je prethodila datoj.</summary>
        public static string PrethodniIsoWeek(string key) => IsoWeekKey(IsoWeekStart(key).AddDays(-1));
    }

    /// <summary>
    /// Stavka izbora rangiranosti: vrsta, naziv za prikaz i da li je dostupna.
    /// </summary>
    public class Rangiranost : INotifyPropertyChanged
    {
        public VrstaRangiranosti Vrsta { get; set; }
        private string vrstaName;
        public string VrstaName
        {
            get { return vrstaName; }
            set
            {
                vrstaName = value;
                NotifyPropertyChanged("VrstaName");
            }
        }

        private bool isEnabled = true;

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }

    /// <summary>
    /// Jedna postavka igrača: šifra iz enum-a <see cref="SettingsEnum"/> + vrijednost.
    /// </summary>
    public class Setting
    {
        public int SettingId { get; set; }

        public int PlayerId { get; set; }
        public SettingsEnum SettingKey { get; set; }

        /// <summary>
        /// Vrijednost kao tekst — bool-ovi i brojevi se pretvaraju na mjestu čitanja.
        /// </summary>
        public string Value { get; set; } = string.Empty;

        public bool ValueTooBoolOrDefault(bool defaultValue = true)
        {
            // bool.TryParse accepts "true"/"false" in any letter case, but not "1" or "0".
            // Anything unparsable, including the empty default, gives defaultValue, which is true
            // unless stated.
            return !bool.TryParse(Value, out var result) ? defaultValue : result;
        }

        public int ValueTooIntOrDefault(int defaultValue = 0)
        {
            // Empty, non-numeric or out-of-range text gives defaultValue.
            return !int.TryParse(Value, out var result) ? defaultValue : result;
        }
    }

    /// <summary>
    /// "Slug" za javni URL profila — čitljiv, jedinstven, i za ćirilicu i za latinicu.
    /// </summary>
    public static class Slug
    {
        public const int MaxDuzina = 60;

        // Ćirilica prvo: složena slova (nj, lj, dž, dj) se mijenjaju kao cjelina.
        static readonly (string sa, string na)[] Cirilica =
        {
            ("њ","nj"), ("љ","lj"), ("џ","dz"), ("ђ","dj"), ("ћ","c"), ("ж","z"), ("ч","c"), ("ш","s"),
            ("а","a"), ("б","b"), ("в","v"), ("г","g"), ("д","d"), ("е","e"), ("з","z"), ("и","i"),
            ("ј","j"), ("к","k"), ("л","l"), ("м","m"), ("н","n"), ("о","o"), ("п","p"), ("р","r"),
            ("с","s"), ("т","t"), ("у","u"), ("ф","f"), ("х","h"), ("ц","c"), ("ѓ","gj"), ("ќ","kj"),
            ("ѕ","dz"), ("й","j"), ("ы","y"), ("э","e"), ("ю","ju"), ("я","ja"), ("щ","sht"),
            ("ъ",""), ("ь",""), ("ё","e"),
        };

        /// <summary>
        /// Builds the readable part of a profile address from a name. Output contains only a–z, 0–9
        /// and single hyphens, never starts or ends with a hyphen, and is at most MaxDuzina
        /// characters. For example, "Đorđe Šćekić" becomes "djordje-scekic" and "Љиљана" becomes
        /// "ljiljana". When nothing usable is left, rezerva is returned exactly as given, without
        /// this cleanup.
        /// </summary>
        public static string Napravi(string ime, string rezerva)
        {
            // Lowercase first, because the Cyrillic table and the "đ"/"ß" replacements list
            // lowercase letters only. Uppercase letters would otherwise slip through and be
            // dropped as non-ASCII.
            var s = (ime ?? string.Empty).ToLowerInvariant();

            foreach (var (sa, na) in Cirilica)
                s = s.Replace(sa, na, StringComparison.Ordinal);

            // These letters are replaced by hand before the FormD step below, which only strips
            // marks from decomposable letters. Without this step "đ" would become a hyphen instead
            // of "dj".
            s = s.Replace("đ", "dj", StringComparison.Ordinal)
                 .Replace("ß", "ss", StringComparison.Ordinal);

            var sb = new System.Text.StringBuilder();
            // FormD splits letters such as "š" or "ć" into a base letter plus a combining mark.
            // The mark is then skipped, so only the ASCII base letter remains.
            foreach (char ch in s.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark) continue;

                // Every run of other characters (spaces, punctuation, leftover non-Latin letters)
                // collapses into one hyphen. No hyphen is added while the builder is still empty,
                // so the result never starts with one.
                if (IsAsciiSlovoIliCifra(ch))
                    sb.Append(ch);
                else if (sb.Length > 0 && sb[^1] != '-')
                    sb.Append('-');
            }

            // Only a trailing hyphen can remain here, left by a run at the end of the name.
            var osnova = sb.ToString().Trim('-');

            // Cutting at MaxDuzina can end on a hyphen, so the result is trimmed again. The result
            // can then be shorter than 60 characters.
            if (osnova.Length > MaxDuzina)
                osnova = osnova[..MaxDuzina].Trim('-');

            return osnova.Length == 0 ? rezerva : osnova;
        }

        static bool IsAsciiSlovoIliCifra(char c) => (c is >= 'a' and <= 'z') || (c is >= '0' and <= '9');

        /// <summary>
        /// Pravi slobodan slug: osnova, pa "-2", "-3"… dok ne nađe slobodan.
        /// </summary>
        public static async Task<string> Slobodan(string ime, string rezerva, Func<string, Task<bool>> slobodan)
        {
            var osnova = Napravi(ime, rezerva);

            if (await slobodan(osnova)) return osnova;

            // Tries "osnova-2" up to "osnova-999", awaiting each check one after another. This can
            // mean up to 999 calls to slobodan. These suffixed candidates are not cut, so a
            // 60-character base gives candidates of up to 64 characters.
            for (int i = 2; i < 1000; i++)
            {
                var kandidat = $"{osnova}-{i}";
                if (await slobodan(kandidat)) return kandidat;
            }

            // bez realne šanse — ali da nikad ne ostane bez rješenja
            var guid = $"{osnova}-{Guid.NewGuid():N}";
            // The "N" format gives 32 hex digits without hyphens. With a base longer than 27
            // characters, the cut to MaxDuzina removes part of the Guid. This candidate is
            // returned without being passed to slobodan.
            return guid.Length > MaxDuzina ? guid[..MaxDuzina] : guid;
        }
    }

    /// <summary>
    /// Stanje stola partije: rokovi igrača i ko je na potezu.
    /// </summary>
    public class StanjeStola
    {
        /// <summary>GameId partije čije je stanje ovo.</summary>
        public int GameId { get; set; }

        /// <summary>
        /// ImaSta counts Rokovi only when it holds at least one entry. By contrast, NaPotezu counts
        /// as soon as it is non-null, even as an empty list.
        /// </summary>
        public List<RokPromjena> Rokovi { get; set; } = new();

        /// <summary>PlayerId-jevi igrača koji su na potezu.</summary>
        public List<int> NaPotezu { get; set; }

        /// <summary>
        /// Da li ovo stanje sadrži ikakvu informaciju — rok ili igrače na potezu.
        /// </summary>
        public bool ImaSta => (Rokovi is { Count: > 0 }) || NaPotezu != null;

        public StanjeStola() { }
        public StanjeStola(int gameId) { GameId = gameId; }
    }

    /// <summary>
    /// Rok jednog igrača za stolom.
    /// </summary>
    public class RokPromjena
    {
        public int PlayerId { get; set; }

        /// <summary>Apsolutni rok (UTC); null = bez roka.</summary>
        public DateTime? Rok { get; set; }

        public RokPromjena() { }
        public RokPromjena(int playerId, DateTime? rok) { PlayerId = playerId; Rok = rok; }
    }

    /// <summary>
    /// Šema nagrade za preporuku: broj sedmica i iznos po sedmici.
    /// </summary>
    public class ReferralShema
    {
        public ReferralShema() { }
        public ReferralShema(int sedmica, int iznos) { Sedmica = sedmica; Iznos = iznos; }

        public int Sedmica { get; set; }
        public int Iznos { get; set; }
        /// <summary>
        /// For example, Sedmica 4 and Iznos 50 give Sifra "4x50" and Plafon 200, the most the
        /// scheme can pay in total.
        /// </summary>
        public string Sifra => $"{Sedmica}x{Iznos}";
        public int Plafon => Sedmica * Iznos;
    }

    /// <summary>
    /// Jedan pozvani igrač u listi preporuka, sa šemom i zaradom po sedmicama.
    /// </summary>
    public class ReferralRed
    {
        public ReferralRed() { }
        public int ReferralId { get; set; }
        public string InvitedNick { get; set; }
        public int Status { get; set; }
        public string Shema { get; set; }
        public int WeeksCounted { get; set; }
        public int WeeksTotal { get; set; }
        public int PerWeek { get; set; }
        public int TotalEarned { get; set; }
        public int Plafon { get; set; }
        /// <summary>Rok (UTC) za izbor šeme.</summary>
        public DateTime? ChoiceDeadlineUtc { get; set; }
        /// <summary>Da li je igrao u tekućoj ISO nedelji.</summary>
        public bool OdigraoOveSedmice { get; set; }
        public System.DateTime? ZadnjiAktivanUtc { get; set; }
    }

    /// <summary>
    /// Odgovor na provjeru koda preporuke.
    /// </summary>
    public class ReferralResolveResponse
    {
        public ReferralResolveResponse() { }

        /// <summary>Da li kod pripada dostupnom regruteru.</summary>
        public bool Ok { get; set; }

        public string InviterNick { get; set; }
    }

    /// <summary>
    /// Pregled preporuka: moj kod, ponuđene šeme, pozvani igrači i broj novih.
    /// </summary>
    public class ReferralResponse
    {
        public string MojKod { get; set; }

        public List<ReferralShema> Seme { get; set; } = new();
        public List<ReferralRed> Redovi { get; set; } = new();
        public int RegruterBroj { get; set; }
        public int BrojNovih { get; set; }

        public ReferralResponse() { }
    }

    /// <summary>
    /// Prevodi tekstove iz konfiguracije: ključ je prefiks + id, a bez prevoda ostaje zadani tekst.
    /// </summary>
    public static class TekstIzConfiga
    {
        public static string Prevedi(string prefiks, string id, string zadano, object argument = null)
        {
            // If there is no usable translation, zadano is used. A blank result from either source
            // becomes "".
            var tekst = Prevod(prefiks, id) ?? zadano;

            if (string.IsNullOrWhiteSpace(tekst)) return "";
            if (argument is null) return tekst;

            try
            {
                // A translation can carry a "{0}" placeholder for the argument, such as a token
                // count. Text that does not fit the format is returned unformatted instead of
                // throwing. This covers stray braces or an index above 0.
                return string.Format(tekst, argument);
            }
            catch (FormatException)
            {
                return tekst;
            }
        }

        static string Prevod(string prefiks, string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;

            // Hyphens in the id become underscores. For example, prefix "PromoTekst_" with id
            // "paket-5" gives the key "PromoTekst_paket_5".
            var kljuc = prefiks + id.Replace('-', '_');
            var prevod = Lokalizacija.GetString(kljuc);

            // A lookup that returns the key itself is treated as a missing translation, the same
            // as a blank one.
            return !string.IsNullOrWhiteSpace(prevod) && prevod != kljuc ? prevod : null;
        }
    }
}
