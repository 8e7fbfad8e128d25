/*
 * Unit checks of the bot's parts, with no server involved. They cover the command-line and
 * query-string arguments (BotArgumenti), the move chooser (BotMozak) on fixed dice with a seeded
 * Random, and the variant keys (Varijante) that describe a game setup. Dice come from
 * KockiceTests.Bacene, whose first argument is the throw number.
 */
using Businnes.Bot;
using Common;
using Common.Bot;

namespace Tests;

public class BotTests
{
    [Fact]
    public void ArgumentiKomandneLinije()
    {
        // Each flag takes the value after it, except the trailing --rok, which stands alone and
        // still yields Rok 0; "--nivo 2" reads as BotNivo.Jak.
        var b = BotArgumenti.Procitaj(new[] { "--bot", "--nick", "b1", "--uloga", "Kreator", "--nivo", "2", "--speed", "1.5", "--varijanta", "t3-i2", "--rok" });
        Assert.NotNull(b);
        Assert.Equal("b1", b.Nick);
        Assert.True(b.Kreator);
        Assert.Equal(BotNivo.Jak, b.Nivo);
        Assert.Equal(1.5, b.Brzina);
        Assert.Equal("t3-i2", b.Varijanta);
        Assert.Equal(0, b.Rok);
        // Null is the refusal: it comes back without --bot, or with a nick that is only blank.
        Assert.Null(BotArgumenti.Procitaj(new[] { "--nick", "b1" }));
        Assert.Null(BotArgumenti.Procitaj(new[] { "--bot", "--nick", " " }));
        // The query form percent-decodes its values, so nick=x%201 gives the nick "x 1".
        Assert.Equal("x 1", BotArgumenti.IzUpita("?bot=1&nick=x%201&speed=0.5")!.Nick);
    }

    [Fact]
    public void MozakUpisujeYambNaTrecemBacanju()
    {
        var t = new Tiket(new Player(), new List<ColumnTyps> { ColumnTyps.Slobodna }, 1, true);
        // Five sixes on the third throw, with a single free column, must be written into the jamb
        // row for 80.
        var odluka = BotMozak.Odluci(t, KockiceTests.Bacene(3, 6, 6, 6, 6, 6), BotNivo.Jak, new Random(1));
        Assert.Equal(BotAkcija.Upisi, odluka!.Akcija);
        Assert.Equal(RowTyps.jamb, odluka.Red);
        Assert.Equal(80, odluka.Vrijednost);
    }

    [Fact]
    public void MozakUNajaviMoraUpisatiNajavljeniRed()
    {
        var t = new Tiket(new Player(), new List<ColumnTyps> { ColumnTyps.Najava, ColumnTyps.Slobodna }, 1, true);
        Assert.True(t.columns.First(c => c.Typ == ColumnTyps.Najava).PokusajIzvrsitiNajavu(RowTyps.poker));
        // Poker is announced, so on the second throw with 6,6,6,1,2 the bot keeps the three sixes
        // and rolls again; only the first five hold flags of Zadrzi are compared.
        var drugo = BotMozak.Odluci(t, KockiceTests.Bacene(2, 6, 6, 6, 1, 2), BotNivo.Srednji, new Random(1));
        Assert.Equal(BotAkcija.Bacaj, drugo!.Akcija);
        Assert.Equal(new[] { true, true, true, false, false }, drugo.Zadrzi.Take(5));
        // On the last throw it must write into the announced poker field of the Najava column,
        // even though the free column is open.
        var zadnje = BotMozak.Odluci(t, KockiceTests.Bacene(3, 6, 6, 6, 1, 2), BotNivo.Srednji, new Random(1));
        Assert.Equal(BotAkcija.Upisi, zadnje!.Akcija);
        Assert.Equal(ColumnTyps.Najava, zadnje.Kolona.Typ);
        Assert.Equal(RowTyps.poker, zadnje.Red);
    }

    [Fact]
    public void VarijanteKljucIProvjera()
    {
        // Every variant Napravi makes is feasible, and its key (--varijanta) reads back to the same variant.
        var sve = Varijante.Napravi(new BotParametri());
        Assert.Contains(sve, v => v.BrojIgraca == 1);
        foreach (var v in sve)
        {
            var iz = Varijante.IzKljuca(v.Kljuc);
            Assert.Equal((v.Tip, v.BrojIgraca, v.Kombinacija, v.Rangiranost, v.VrijemePoPotezu, v.BrojKockica, v.Prekid, v.BrojKolona, v.TraziPremium),
                (iz.Tip, iz.BrojIgraca, iz.Kombinacija, iz.Rangiranost, iz.VrijemePoPotezu, iz.BrojKockica, iz.Prekid, iz.BrojKolona, iz.TraziPremium));
            Assert.Null(Varijante.Provjeri(iz));
        }
        // A malformed key reads as null. A well-formed but impossible key reads fine and fails
        // only in Provjeri, which returns the reason as text.
        Assert.Null(Varijante.IzKljuca("t1-ix"));
        Assert.Equal("2v2 traži tačno 4 igrača", Varijante.Provjeri(Varijante.IzKljuca("t3-i2-k1-r3-v30-b5-p0")));
        Assert.Equal("istek roka postoji samo u korespondentnoj partiji", Varijante.Provjeri(Varijante.IzKljuca("t3-i2-k1-r1-v30-b5-p4")));
    }
}
