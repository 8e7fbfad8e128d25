using Businnes.Bot;
using Common;
using Common.Bot;

namespace Tests;

public class BotTests
{
    [Fact]
    public void ArgumentiKomandneLinije()
    {
        var b = BotArgumenti.Procitaj(new[] { "--bot", "--nick", "b1", "--uloga", "Kreator", "--nivo", "2", "--speed", "1.5", "--varijanta", "t3-i2", "--rok" });
        Assert.NotNull(b);
        Assert.Equal("b1", b.Nick);
        Assert.True(b.Kreator);
        Assert.Equal(BotNivo.Jak, b.Nivo);
        Assert.Equal(1.5, b.Brzina);
        Assert.Equal("t3-i2", b.Varijanta);
        Assert.Equal(0, b.Rok);
        Assert.Null(BotArgumenti.Procitaj(new[] { "--nick", "b1" }));
        Assert.Null(BotArgumenti.Procitaj(new[] { "--bot", "--nick", " " }));
        Assert.Equal("x 1", BotArgumenti.IzUpita("?bot=1&nick=x%201&speed=0.5")!.Nick);
    }

    [Fact]
    public void MozakUpisujeYambNaTrecemBacanju()
    {
        var t = new Tiket(new Player(), new List<ColumnTyps> { ColumnTyps.Slobodna }, 1, true);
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
        var drugo = BotMozak.Odluci(t, KockiceTests.Bacene(2, 6, 6, 6, 1, 2), BotNivo.Srednji, new Random(1));
        Assert.Equal(BotAkcija.Bacaj, drugo!.Akcija);
        Assert.Equal(new[] { true, true, true, false, false }, drugo.Zadrzi.Take(5));
        var zadnje = BotMozak.Odluci(t, KockiceTests.Bacene(3, 6, 6, 6, 1, 2), BotNivo.Srednji, new Random(1));
        Assert.Equal(BotAkcija.Upisi, zadnje!.Akcija);
        Assert.Equal(ColumnTyps.Najava, zadnje.Kolona.Typ);
        Assert.Equal(RowTyps.poker, zadnje.Red);
    }
}
