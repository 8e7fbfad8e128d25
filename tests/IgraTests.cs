/*
 * Game-flow checks on a two-seat game built in memory, without a server. They cover the turn order
 * after a finished move and when the game counts as ended. They also check how a finished
 * announcement points the opponent's directed column at the same row, and how the static table
 * state StoStanje merges partial updates.
 */
using Businnes.Sto;
using Common;

namespace Tests;

/// <summary>
/// The rules play rests on beside a sheet's own: whose turn it is, where an announcement directs the
/// next player and when a game ends (Common.Game), and the table state the client keeps (StoStanje).
/// </summary>
public class IgraTests
{
    static Game Partija(params ColumnTyps[] kolone)
    {
        // Seat 1 is player 1, whose sheet is MyTiket; seat 2 is player 2, the one opponent. Each
        // sheet gets its own list of the given columns.
        var g = new Game { GameId = 7, Typ = GameTypes.StandardniPotez, Status = GameStatuses.UToku,
            MetaDateListaProtivnika = new() { new() { PlayerId = 1, PoReduIgrac = 1 }, new() { PlayerId = 2, PoReduIgrac = 2 } } };
        g.MyTiket = new Tiket(new Player(1, "a") { LocalStatus = GameLocalStatuses.Igra }, kolone.ToList(), 1, true);
        g.TiketiOdProtivnika.Add(new Tiket(new Player(2, "b") { LocalStatus = GameLocalStatuses.Igra }, kolone.ToList(), 2, false));
        return g;
    }

    [Fact]
    public void RedIdePoSjedistima_KrajNeCekaOnogaKoJeOtisao()
    {
        var g = Partija(ColumnTyps.Slobodna);
        Assert.Equal(new[] { 1 }, g.SviNaPotezu());
        var moja = g.MyTiket.columns[0];
        // Writing 0 into jamb is still a finished move, enough to pass the turn to seat 2.
        Assert.True(moja.PokusajUpisVrijednosti(RowTyps.jamb, 0, false, false));
        g.PotezZavrsen(g.MyTiket, moja, RowTyps.jamb);
        Assert.Equal(new[] { 2 }, g.SviNaPotezu());

        // The remaining rows are filled with 1 without checking each result; the jamb field
        // written above is already taken.
        foreach (var red in Enum.GetValues<RowTyps>().SkipLast(1)) moja.PokusajUpisVrijednosti(red, 1, false, false);
        Assert.True(g.MyTiket.IsEnd());
        // The own sheet is full, yet the game runs on while the opponent still plays; once that
        // player is marked as having left, the game ends and the turn list holds only seat 1.
        Assert.False(g.IsEnd);
        g.TiketiOdProtivnika[0].Igrac.LocalStatus = GameLocalStatuses.Napustio;
        Assert.True(g.IsEnd);
        Assert.Equal(new[] { 1 }, g.SviNaPotezu());
    }

    [Fact]
    public void NajavaUsmjeravaSljedecegIgracaNaIstiRed()
    {
        var g = Partija(ColumnTyps.Najava, ColumnTyps.Dirigovana);
        var najava = g.MyTiket.columns[0];
        Assert.True(najava.PokusajIzvrsitiNajavu(RowTyps.full));
        Assert.True(najava.PokusajUpisVrijednosti(RowTyps.full, 49, false, false));
        g.PotezZavrsen(g.MyTiket, najava, RowTyps.full);
        // Finishing the announced move clears the announcement on the own sheet, and opens the
        // opponent's second column, the directed one, on the full row.
        Assert.False(g.MyTiket.IsNajavaAktivna);
        Assert.False(g.MyTiket.IsDirigovanaAktivna);
        var dirigovana = g.TiketiOdProtivnika[0].columns[1];
        Assert.True(dirigovana.IsDirigovanaAktivna);
        Assert.Equal(RowTyps.full, dirigovana.RowNajava);
    }

    [Fact]
    public void StoStanjeSpajaRokove_NoviRedOtkljucavaBacanje()
    {
        var rok = DateTime.UtcNow.AddSeconds(30);
        // StoStanje is used through the type, so its state outlives this test; Zaboravi at the end
        // drops table -7.
        StoStanje.Primijeni(new StanjeStola(-7) { NaPotezu = new() { 5 }, Rokovi = new() { new(5, rok), new(6, null) } });
        StoStanje.ZakljucajKockice(-7);
        // An update that carries only deadlines adds seat 6's deadline and leaves the turn list,
        // seat 5's deadline and the dice lock as they were.
        StoStanje.Primijeni(new StanjeStola(-7) { Rokovi = new() { new(6, rok) } });
        Assert.True(StoStanje.JeSamoIzbor(-7));
        Assert.True(StoStanje.JeNaPotezu(-7, 5));
        Assert.Equal((rok, rok), (StoStanje.Rok(-7, 5), StoStanje.Rok(-7, 6)));
        // A new turn list releases the lock, and seat 6 becomes the first on turn.
        StoStanje.Primijeni(new StanjeStola(-7) { NaPotezu = new() { 6 } });
        Assert.False(StoStanje.JeSamoIzbor(-7));
        Assert.Equal(6, StoStanje.PrviNaPotezu(-7));
        StoStanje.Zaboravi(-7);
    }
}
