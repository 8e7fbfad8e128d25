namespace Common.Bot;

/// <summary>
/// Mozak bota: odlučuje šta bot radi na svom potezu.
///
/// Načelo: bot igra na MATEMATIČKU VRIJEDNOST polja, a ne na to
/// šta je tip polja "jači". Svaki red ima referentnu vrijednost:
///  - minimum:        bolje = MANJE   → dobit = referenca − vrijednost
///  - ostali redovi:  bolje = VIŠE    → dobit = vrijednost − referenca
/// Pozitivna dobit = povoljno polje, negativna = štetno.
/// </summary>
public static class BotMozak
{
    /// <summary>Relativni prag (0–1) ispod kojeg se red smatra "loše padlo".</summary>
    private const double LosePadloPrag = 0.42;

    /// <summary>Relativni prag iznad kojeg smije da obori (ručnu): odlučno dobar red.</summary>
    private const double DobroZaRucnuPrag = 0.62;
    /// <summary>
    /// Glavni ulaz: odlučuje šta bot radi, na osnovu stanja tiketa, kockica i broja bacanja.
    /// </summary>
    public static BotOdluka? Odluci(Tiket tiket, Kockice kockice, BotNivo nivo, Random rnd)
    {
        if (tiket is null || kockice is null)
            return null;
        // Guards against a null Random despite the non-nullable parameter.
        rnd ??= new Random();

        int bacanje = kockice.BrojBacanja;

        // (1) PRISILNA kolona — bot je u kolu i mora da zove/upiše ovu kolonu.
        Column? prisilna = PrisilnaKolona(tiket);
        // The forced column comes first because the game rules bind the turn to its announced row.
        if (prisilna is not null)
            return OdlukaZaPrisilnu(prisilna, kockice, bacanje, nivo, rnd);

        // (2) Najava kolona — na prvom bacanju bot može da najavi red.
        if (bacanje == 1)
        {
            // Announcing is only possible on the first throw.
            BotOdluka? najava = MozdaNajavi(tiket, kockice, nivo, rnd);
            if (najava is not null)
                return najava;
        }

        // (3) Najbolja matematička dobit na tiketu.
        Kandidat? najbolji = NajboljiKandidat(tiket, kockice);

        // bacanje 3 (i dalje): uvijek upiši najbolje — nema više bacanja.
        if (bacanje >= 3)
            return najbolji is not null
                ? new BotOdluka { Akcija = BotAkcija.Upisi, Kolona = najbolji.Kolona, Red = najbolji.Red, Vrijednost = najbolji.Vrijednost }
                : null;

        // inače — ide bacanje, uz zadržane kocke za najizgledniji cilj.
        return new BotOdluka { Akcija = BotAkcija.Bacaj, Zadrzi = KockeZaZadrzati(tiket, kockice, nivo, rnd) };
    }

    /// <summary>
    /// Samo određivanje najboljeg upisa za trenutne okolnosti (bez bacanja i bez najave).
    /// </summary>
    public static BotOdluka? NajboljiUpis(Tiket tiket, Kockice kockice)
    {
        if (tiket is null || kockice is null)
            return null;
        Column? prisilna = PrisilnaKolona(tiket);
        if (prisilna is not null)
            return new BotOdluka { Akcija = BotAkcija.Upisi, Kolona = prisilna, Red = prisilna.RowNajava, Vrijednost = kockice.GetValues(prisilna.RowNajava) };
        Kandidat? najbolji = NajboljiKandidat(tiket, kockice);
        return najbolji is null
            ? null
            : new BotOdluka { Akcija = BotAkcija.Upisi, Kolona = najbolji.Kolona, Red = najbolji.Red, Vrijednost = najbolji.Vrijednost };
    }

    /// <summary>
    /// Odluka nad PRIJEDLOGOM partnera: prijedlog (<paramref name="kolonaPrijedloga"/>
    /// / <paramref name="redPrijedloga"/> / <paramref name="vrijednostPrijedloga"/>) se prihvata
    /// ako njegova ocjena nije manja od najboljeg kandidata na tiketu; inače se bira najbolji kandidat.
    /// </summary>
    public static BotOdluka? OdlukaNadPrijedlogom(Tiket timski, Kockice kockice, ColumnTyps kolonaPrijedloga, RowTyps redPrijedloga, int vrijednostPrijedloga)
    {
        if (timski is null || kockice is null)
            return null;

        Column? kolona = timski.columns.FirstOrDefault(c => c.Typ == kolonaPrijedloga);
        // Returns null if the sheet has no column of the suggested type.
        if (kolona is null)
            return null;
        var prijedlog = new BotOdluka { Akcija = BotAkcija.Upisi, Kolona = kolona, Red = redPrijedloga, Vrijednost = vrijednostPrijedloga };

        // Prisilna kolona (najava/dirigovana): mora da se poštuje pravilo igre.
        if (PrisilnaKolona(timski) is not null)
            return prijedlog;

        // Both sides are scored by OcjenaPolja, so they are comparable. Because the comparison
        // uses >=, a tie keeps the partner's suggestion.
        Kandidat? najbolji = NajboljiKandidat(timski, kockice);
        if (najbolji is null)
            return prijedlog;   // tiket pun — nema šta birati, ostaje prijedlog

        // Bira se polje koje ima VEĆU ocjenu.
        return OcjenaPolja(kolona.Typ, redPrijedloga, vrijednostPrijedloga) >= najbolji.Ocjena
            ? prijedlog
            : new BotOdluka { Akcija = BotAkcija.Upisi, Kolona = najbolji.Kolona, Red = najbolji.Red, Vrijednost = najbolji.Vrijednost };
    }

    // ---------- Prisilna kolona ----------

    private static Column? PrisilnaKolona(Tiket tiket)
    {
        // Najava takes precedence if both are active. If the active column is missing from the
        // sheet, null comes back and the turn is treated as unforced.
        if (tiket.IsNajavaAktivna)
            return tiket.columns.FirstOrDefault(c => c.Typ == ColumnTyps.Najava);
        if (tiket.IsDirigovanaAktivna)
            return tiket.columns.FirstOrDefault(c => c.Typ == ColumnTyps.Dirigovana);
        return null;
    }

    private static BotOdluka OdlukaZaPrisilnu(Column kolona, Kockice kockice, int bacanje, BotNivo nivo, Random rnd)
    {
        RowTyps red = kolona.RowNajava;
        // Read now but only used on the final throw.
        int vrijednost = kockice.GetValues(red);

        // još ima bacanja — najprije pokuša da dovede red do uvjerljive vrijednosti.
        if (bacanje < 3)
            return new BotOdluka { Akcija = BotAkcija.Bacaj, Zadrzi = ZadrziZaCilj(kockice, red) };

        // zadnje bacanje — red mora biti ispunjen, koja god vrijednost pala.
        return new BotOdluka { Akcija = BotAkcija.Upisi, Kolona = kolona, Red = red, Vrijednost = vrijednost };
    }

    // ---------- Najava kolona ----------

    /// <summary>
    /// Bot najavljuje red iz svoje Najava kolone. Kada su sve ostale kolone završene,
    /// najava ide uvijek. Inače bot najavljuje sa vjerovatnoćom koja zavisi od broja
    /// kolona, a za dobar red (zavisno od nivoa) je veća.
    /// </summary>
    private static BotOdluka? MozdaNajavi(Tiket tiket, Kockice kockice, BotNivo nivo, Random rnd)
    {
        Column? najava = tiket.columns.FirstOrDefault(c => c.Typ == ColumnTyps.Najava);
        if (najava is null || najava.IsEnd())
            return null;

        // sve normalne kolone (osim same Najave) su završene.
        bool ostaleZavrsene = tiket.columns
            .Where(c => c.Typ != ColumnTyps.Sume && c.Typ != ColumnTyps.Najava)
            .All(c => c.IsEnd());

        // najbolji slobodan red u najavi po matematičkoj ocjeni i potencijalu.
        RowTyps? kandidat = NajboljiRedZaNajavu(najava, kockice);
        if (kandidat is null)
            return null;
        int baziranaVr = kockice.GetValues(kandidat.Value);
        double kvalitet = Kvalitet(kandidat.Value, baziranaVr);

        // Chance in percent to announce: 100 / number of columns × 1.5. With 6 columns that is 25.
        // With no columns it falls back to 15.
        int brojKolona = tiket.columns.Count(c => c.Typ != ColumnTyps.Sume);
        int sansa = brojKolona > 0 ? (int)Math.Round(100d / brojKolona * 1.5) : 15;
        if (kvalitet >= 0.55)
            sansa = Math.Max(sansa, nivo == BotNivo.Slab ? 45 : 75);

        // rnd.Next(100) yields 0–99, so a chance of 100 or more always announces. When every other
        // column is finished the roll is skipped entirely.
        if (!ostaleZavrsene && rnd.Next(100) >= sansa)
            return null;

        return new BotOdluka { Akcija = BotAkcija.Najavi, Kolona = najava, Red = kandidat.Value };
    }

    /// <summary>
    /// Najbolji slobodni red za najavu: između svih redova koji su
    /// u najavi slobodni, bira se onaj sa najboljom ocjenom i potencijalom.
    /// </summary>
    private static RowTyps? NajboljiRedZaNajavu(Column najava, Kockice kockice)
    {
        RowTyps? najbolji = null;
        double najboljeBlizu = double.MinValue;
        foreach (RowTyps red in Enum.GetValues<RowTyps>())
        {
            if (!najava.JePrazno(red))
                continue;
            int bazna = kockice.GetValues(red);
            // Potencijal counts half as much as the current quality when choosing the row to
            // announce.
            double blizu = Kvalitet(red, bazna) + Potencijal(red, kockice) * 0.5;
            if (blizu > najboljeBlizu)
            {
                najboljeBlizu = blizu;
                najbolji = red;
            }
        }
        return najbolji;
    }

    // ---------- Najbolji kandidat ----------

    private static Kandidat? NajboljiKandidat(Tiket tiket, Kockice kockice)
    {
        Kandidat? najbolji = null;
        foreach (Column col in tiket.columns)
        {
            if (col.Typ == ColumnTyps.Sume || col.Typ == ColumnTyps.Najava || col.Typ == ColumnTyps.Dirigovana)
                continue;
            if (col.IsEnd())
                continue;

            foreach (RowTyps red in Enum.GetValues<RowTyps>())
            {
                int bazna = kockice.GetValues(red);
                if (!MozeUpisati(col, red, bazna, kockice.IsRucnoBacanje))
                    continue;

                int vrijednost = Column.VrijednostZaUpis(col.Typ, red, bazna);
                double ocjena = OcjenaPolja(col.Typ, red, vrijednost);

                // Strict > keeps the first candidate on ties, meaning the earlier column, then the
                // earlier row in enum order.
                if (najbolji is null || ocjena > najbolji.Ocjena)
                    najbolji = new Kandidat
                    {
                        Kolona = col,
                        Red = red,
                        Vrijednost = vrijednost,
                        Ocjena = ocjena,
                    };
            }
        }
        return najbolji;
    }

    /// <summary>
    /// Ocjena polja: matematička dobit reda, uz bonus za vezane kolone
    /// i dodatak za ručnu kolonu kada je red slabiji.
    /// </summary>
    private static double OcjenaPolja(ColumnTyps kolona, RowTyps red, int vrijednost)
    {
        double ocjena = Dobit(red, vrijednost);
        if (JeVezanaKolona(kolona))
            ocjena += 2d;
        // The weaker the row, the bigger the bonus for writing it in Rucna. At quality 0.2 the
        // bonus is 5 × 0.8 = 4; at quality 1 it is nothing.
        if (kolona == ColumnTyps.Rucna)
            ocjena += 5d * (1d - Kvalitet(red, vrijednost));
        return ocjena;
    }

    /// <summary>
    /// Da li je polje upisivo: probni upis vrijednosti koji se odmah poništava.
    /// </summary>
    private static bool MozeUpisati(Column col, RowTyps red, int vrijednost, bool rucnoBacanje)
    {
        if (col.Typ == ColumnTyps.Najava || col.Typ == ColumnTyps.Dirigovana)
            return false;
        if (!col.JePrazno(red))
            return false;
        // The trial write really fills the field, so PonistiUpis must run right after it succeeds.
        // Without it, probing would leave the real sheet filled. The JePrazno check above ensures
        // the undo only clears what the trial wrote.
        if (!col.PokusajUpisVrijednosti(red, vrijednost, rucnoBacanje, false))
            return false;
        col.PonistiUpis(red);
        return true;
    }

    /// <summary>Kolone koje se popunjavaju propisanim redoslijedom.</summary>
    private static bool JeVezanaKolona(ColumnTyps typ)
    {
        return typ == ColumnTyps.OdozgoNaDole
            || typ == ColumnTyps.OdozdoNaGore
            || typ == ColumnTyps.OdozgoIodozdo
            || typ == ColumnTyps.IzSredine;
    }

    private static bool[] KockeZaZadrzati(Tiket tiket, Kockice kockice, BotNivo nivo, Random rnd)
    {
        // Sume and finished columns are excluded. If nothing is left open, All is true on the
        // empty list and no die is kept.
        var normalne = tiket.columns.Where(c => c.Typ != ColumnTyps.Sume && !c.IsEnd()).ToList();
        // ostala je samo ručna kolona — ništa se ne zadržava
        if (normalne.All(c => c.Typ == ColumnTyps.Rucna))
            return new bool[] { false, false, false, false, false, false };

        // nizak nivo ponekad baca sve kocke
        if (nivo == BotNivo.Slab && rnd.Next(100) < 35)
            return new bool[] { false, false, false, false, false, false };

        // The target is picked before the Rucna check, but it is only used if neither of the
        // reroll-all branches below fires.
        RowTyps cilj = NajizgledniijiCilj(tiket, kockice);

        if (SlobodanPotezZaRucnu(tiket, kockice, normalne))
            return new bool[] { false, false, false, false, false, false };

        // From the second throw on, with Rucna still open, a target no other column accepts gets
        // no kept dice.
        if (kockice.BrojBacanja >= 2 && normalne.Any(c => c.Typ == ColumnTyps.Rucna))
        {
            // cilj ne prima nijedna druga kolona — ne vrijedi mu držati kocke
            if (!RedPrimaDrugaKolona(tiket, cilj, kockice))
                return new bool[] { false, false, false, false, false, false };
        }

        return ZadrziZaCilj(kockice, cilj);
    }

    /// <summary>
    /// Da li se baca sve za ručnu kolonu: ili je ručna kolona odlučno dobra i bar
    /// jednako dobra kao ostale, ili je sve loše palo.
    /// </summary>
    private static bool SlobodanPotezZaRucnu(Tiket tiket, Kockice kockice, List<Column> otvorene)
    {
        Column? rucna = otvorene.FirstOrDefault(c => c.Typ == ColumnTyps.Rucna);
        if (rucna is null)
            return false;

        // Both bests start at 0. With no free row, a side stays at 0 and counts as below the "fell
        // badly" threshold.
        double najboljaRucna = 0;
        foreach (RowTyps red in Enum.GetValues<RowTyps>())
        {
            if (!rucna.JePrazno(red))
                continue;
            // Rucna is judged on the raw dice value, while the other columns below use
            // VrijednostZaUpis.
            double kval = Kvalitet(red, kockice.GetValues(red));
            if (kval > najboljaRucna) najboljaRucna = kval;
        }

        double najboljaOstala = 0;
        foreach (Column col in otvorene)
        {
            if (col.Typ == ColumnTyps.Rucna) continue;
            foreach (RowTyps red in Enum.GetValues<RowTyps>())
            {
                int baz = kockice.GetValues(red);
                if (!MozeUpisati(col, red, baz, kockice.IsRucnoBacanje))
                    continue;
                double kval = Kvalitet(red, Column.VrijednostZaUpis(col.Typ, red, baz));
                if (kval > najboljaOstala) najboljaOstala = kval;
            }
        }

        // Reroll everything when Rucna is decisively good (≥ 0.62) and at least as good as
        // anything else. Also reroll when every side is below 0.42.
        if (najboljaRucna >= DobroZaRucnuPrag && najboljaRucna >= najboljaOstala)
            return true;
        return najboljaRucna < LosePadloPrag && najboljaOstala < LosePadloPrag;
    }

    /// <summary>
    /// Najizgledniji cilj bacanja: upisiv red sa najvećim potencijalom iz trenutnih kockica.
    /// </summary>
    private static RowTyps NajizgledniijiCilj(Tiket tiket, Kockice kockice)
    {
        // sestice is returned when no row is writable. On ties the earliest row in enum order
        // wins.
        RowTyps najbolji = RowTyps.sestice;
        double najveca = double.MinValue;
        foreach (RowTyps red in Enum.GetValues<RowTyps>())
        {
            if (!RedJeUpisiv(tiket, red, kockice))
                continue;
            double ugl = Potencijal(red, kockice) + Kvalitet(red, Referenca.TryGetValue(red, out var r) ? r : 10) * 0.2;
            if (ugl > najveca)
            {
                najveca = ugl;
                najbolji = red;
            }
        }
        return najbolji;
    }

    /// <summary>
    /// Da li red ima bar jednu drugu (ne ručnu) kolonu koja može da ga upiše.
    /// Ako nema, red je potrošen na ručnu kolonu pa ne vrijedi zadržavati mu kocku.
    /// </summary>
    private static bool RedPrimaDrugaKolona(Tiket tiket, RowTyps red, Kockice kockice)
    {
        int bazna = kockice.GetValues(red);
        foreach (Column col in tiket.columns)
        {
            // MozeUpisati already rejects Najava and Dirigovana, so only the remaining normal
            // columns can count here.
            if (col.Typ == ColumnTyps.Sume || col.Typ == ColumnTyps.Rucna)
                continue;
            if (MozeUpisati(col, red, bazna, kockice.IsRucnoBacanje))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Da li je red uopšte upisiv kroz neku od kolona bota.
    /// </summary>
    private static bool RedJeUpisiv(Tiket tiket, RowTyps red, Kockice kockice)
    {
        int bazna = kockice.GetValues(red);
        foreach (Column col in tiket.columns)
        {
            if (col.Typ == ColumnTyps.Sume)
                continue;
            if (MozeUpisati(col, red, bazna, kockice.IsRucnoBacanje))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Zadrži sve kockice koje doprinose cilju, i propoju sve ostale.
    /// </summary>
    private static bool[] ZadrziZaCilj(Kockice kockice, RowTyps cilj)
    {
        var vr = Kocke(kockice);
        // Always six slots, even with five dice. The sixth then stays false.
        var zadrzi = new bool[6];
        switch (cilj)
        {
            case RowTyps.kecevi:
            case RowTyps.dvojke:
            case RowTyps.trojke:
            case RowTyps.cetvorke:
            case RowTyps.petice:
            case RowTyps.sestice:
                // Relies on kecevi..sestice having enum values equal to the die faces 1..6. The
                // same holds in Potencijal.
                int lice = (int)cilj;
                for (int i = 0; i < vr.Length; i++)
                    zadrzi[i] = vr[i] == lice;
                break;
            case RowTyps.maksimum:
                for (int i = 0; i < vr.Length; i++)
                    zadrzi[i] = vr[i] >= 5;            // 5 i 6 držimo
                break;
            case RowTyps.minimum:
                for (int i = 0; i < vr.Length; i++)
                    zadrzi[i] = vr[i] > 0 && vr[i] <= 2;  // 1 i 2 držimo
                break;
            case RowTyps.skala:
                // Indexed by face 1–6. Only the first die of each face is kept, so duplicates get
                // rerolled.
                var zauzeto = new bool[7];
                for (int i = 0; i < vr.Length; i++)
                {
                    if (vr[i] != 0 && !zauzeto[vr[i]])
                    {
                        zauzeto[vr[i]] = true;
                        zadrzi[i] = true;
                    }
                }
                break;
            default:
                // triling / full / poker / jamb:
                // uzmi najčešću vrijednost i sve što joj odgovara.
                int najboljaVr = NajcescaVrijednost(vr);
                for (int i = 0; i < vr.Length; i++)
                    zadrzi[i] = vr[i] == najboljaVr;
                if (cilj == RowTyps.full)
                {
                    // za full drži i najbolji PAR ako postoji.
                    int par = NajboljiPar(vr, najboljaVr);
                    // NajboljiPar returns 0 when there is no other pair. That is not a face, hence
                    // the > 0 check.
                    if (par > 0)
                        for (int i = 0; i < vr.Length; i++)
                            if (vr[i] == par)
                                zadrzi[i] = true;
                }
                break;
        }
        return zadrzi;
    }

    // ---------- Matematička dobit ----------

    /// <summary>
    /// Matematička dobit reda u odnosu na referencu: minimum ide obrnuto (manja vrijednost = bolja).
    /// </summary>
    private static double Dobit(RowTyps red, int vrijednost)
    {
        // Rows without a reference fall back to 10.
        int referenca = Referenca.TryGetValue(red, out var r) ? r : 10;
        // For minimum the sign is reversed, so 6 against reference 9 is a gain of +3.
        if (red == RowTyps.minimum)
            return referenca - vrijednost;      // dobro je MANJE od reference
        return vrijednost - referenca;           // dobro je VIŠE od reference
    }

    /// <summary>
    /// Relativni kvalitet reda (0–1): dobit svedena na raspon oko reference.
    /// </summary>
    private static double Kvalitet(RowTyps red, int vrijednost)
    {
        double dobit = Dobit(red, vrijednost);
        double max = red == RowTyps.minimum ? 5.0 : 15.0;
        // Maps the gain onto 0–1 around the reference, clamped at both ends. For trojke 15 against
        // 9: gain 6, 0.5 + 6/30 = 0.7. For minimum 6 against 9: gain 3, 0.5 + 3/10 = 0.8.
        double k = 0.5 + dobit / (2.0 * max);
        if (k < 0) return 0;
        if (k > 1) return 1;
        return k;
    }

    // ---------- Potencijal bacanja ----------

    /// <summary>
    /// Potencijal ostvarenja reda iz trenutnog bacanja.
    /// </summary>
    private static double Potencijal(RowTyps red, Kockice kockice)
    {
        var k = Kocke(kockice);
        var brojac = new int[7];
        foreach (int v in k)
            if (v >= 1 && v <= 6) brojac[v]++;

        switch (red)
        {
            case RowTyps.kecevi:
            case RowTyps.dvojke:
            case RowTyps.trojke:
            case RowTyps.cetvorke:
            case RowTyps.petice:
            case RowTyps.sestice:
                // broj kockica sa tim licem, ponderisan rangom reda.
                int lice = (int)red;
                // Weight grows with the face: sixes × 1.0, aces × 0.583. For example, three fives
                // give 3 × (0.5 + 5/12) = 2.75.
                return brojac[lice] * (0.5 + (int)red / 12.0);
            case RowTyps.maksimum:
                return (brojac[5] + brojac[6]) * 0.8;
            case RowTyps.minimum:
                return (brojac[1] + brojac[2]) * 0.8;
            case RowTyps.skala:
                // broj različitih lica na kockicama.
                int dostupno = 0;
                for (int v = 1; v <= 6; v++) if (brojac[v] > 0) dostupno++;
                // Fewer than 4 distinct faces weigh little: 3 faces give 0.9, while 4 give 3.6.
                if (dostupno < 4)
                    return dostupno * 0.3;
                return dostupno * 0.9;
            case RowTyps.triling:
                return NajveciBroj(brojac) >= 2 ? 3.0 : 1.0;
            case RowTyps.full:
                return NajveciBroj(brojac) >= 3 ? 3.2 : 1.2;
            case RowTyps.poker:
                return NajveciBroj(brojac) >= 3 ? 4.0 : 0.8;
            case RowTyps.jamb:
                return NajveciBroj(brojac) >= 4 ? 5.0 : 0.5;
            default:
                return 0;
        }
    }

    // ---------- Pomoćne metode ----------

    /// <summary>Vrijednosti kockica; nepostavljena kockica daje 0.</summary>
    private static int[] Kocke(Kockice kockice)
    {
        // Five dice unless BrojKockica is at least 6; an unset die becomes 0.
        int n = kockice.BrojKockica >= 6 ? 6 : 5;
        var vr = new int[n];
        vr[0] = kockice.Kocka1 ?? 0;
        vr[1] = kockice.Kocka2 ?? 0;
        vr[2] = kockice.Kocka3 ?? 0;
        vr[3] = kockice.Kocka4 ?? 0;
        vr[4] = kockice.Kocka5 ?? 0;
        if (n == 6) vr[5] = kockice.Kocka6 ?? 0;
        return vr;
    }

    /// <summary>Najčešća vrijednost na kockicama (kod jednakog broja — veća).</summary>
    private static int NajcescaVrijednost(int[] k)
    {
        var brojac = new int[7];
        foreach (int v in k)
            if (v >= 1 && v <= 6) brojac[v]++;
        // The scan runs from 6 down with strict >, so ties go to the higher face. With no set
        // dice, 6 comes back.
        int najbolja = 6;
        int najvece = -1;
        for (int v = 6; v >= 1; v--)
            if (brojac[v] > najvece) { najvece = brojac[v]; najbolja = v; }
        return najbolja;
    }

    /// <summary>Najbolji par (vrijednost sa 2+ istih), osim date vrijednosti.</summary>
    private static int NajboljiPar(int[] k, int osim)
    {
        var brojac = new int[7];
        foreach (int v in k)
            if (v >= 1 && v <= 6) brojac[v]++;
        for (int v = 6; v >= 1; v--)
            if (v != osim && brojac[v] >= 2)
                return v;
        return 0;
    }

    /// <summary>Referentna vrijednost svakog reda.</summary>
    private static readonly Dictionary<RowTyps, int> Referenca = new()
    {
        [RowTyps.kecevi] = 3,
        [RowTyps.dvojke] = 6,
        [RowTyps.trojke] = 9,
        [RowTyps.cetvorke] = 12,
        [RowTyps.petice] = 15,
        [RowTyps.sestice] = 18,
        [RowTyps.maksimum] = 21,
        [RowTyps.minimum] = 9,
        [RowTyps.skala] = 25,
        [RowTyps.triling] = 28,
        [RowTyps.full] = 33,
        [RowTyps.poker] = 25,
        [RowTyps.jamb] = 10,
    };

    private static int NajveciBroj(int[] brojac)
    {
        int naj = 0;
        for (int v = 1; v <= 6; v++)
            if (brojac[v] > naj) naj = brojac[v];
        return naj;
    }

    /// <summary>Interni kandidat bota: kolona + red + vrijednost + ocjena.</summary>
    private class Kandidat
    {
        public Column Kolona = null!;
        public RowTyps Red;
        public int Vrijednost;
        /// <summary>
        /// Holds the full OcjenaPolja score, including the bonuses for linked and Rucna columns.
        /// </summary>
        public double Ocjena;
    }
}
