/*
 * Checks each ColumnTyps rule through Column.PokusajUpisVrijednosti and the announcement calls.
 * Every test starts from a new, empty Column, writes rows in an order the column should accept or
 * refuse, then checks IsEnd or the shown value. The row orders rely on Enum.GetValues giving the
 * RowTyps values in ascending order.
 */
using Common;

namespace Tests;

public class ColumnTests
{
    /// <summary>
    /// Passes false as isReload, so only the manual-throw flag varies; the result is whether the
    /// column took the value.
    /// </summary>
    static bool Upis(Column c, RowTyps red, int v = 5, bool rucno = false) => c.PokusajUpisVrijednosti(red, v, rucno, false);

    static void PopuniSve(Column c, IEnumerable<RowTyps> redovi)
    {
        // Writes 1 as a manual throw; the message names the column and row, so the refused row
        // shows in a failure.
        foreach (var r in redovi) Assert.True(Upis(c, r, 1, true), $"{c.Typ} {r}");
    }

    static readonly RowTyps[] Redovi = Enum.GetValues<RowTyps>();

    [Fact]
    public void OdozgoNaDoleIdeRedomOdKeceva()
    {
        var c = new Column(ColumnTyps.OdozgoNaDole);
        Assert.False(Upis(c, RowTyps.dvojke));
        Assert.True(Upis(c, RowTyps.kecevi));
        Assert.False(Upis(c, RowTyps.kecevi));
        Assert.True(Upis(c, RowTyps.dvojke));
        Assert.False(c.IsEnd());
        // Skip(2) leaves out kecevi and dvojke, already written, which assumes they are the first
        // two values.
        PopuniSve(c, Redovi.Skip(2));
        Assert.True(c.IsEnd());
    }

    [Fact]
    public void SlobodnaBiloKojimRedomBezPrepisivanja()
    {
        var c = new Column(ColumnTyps.Slobodna);
        Assert.True(Upis(c, RowTyps.poker));
        Assert.False(Upis(c, RowTyps.poker));
        // The remaining rows go in descending order, which a free column must also accept.
        PopuniSve(c, Redovi.Where(r => r != RowTyps.poker).Reverse());
        Assert.True(c.IsEnd());
    }

    [Fact]
    public void OdozdoNaGorePocinjeOdJamba()
    {
        var c = new Column(ColumnTyps.OdozdoNaGore);
        Assert.False(Upis(c, RowTyps.kecevi));
        Assert.True(Upis(c, RowTyps.jamb));
        Assert.True(Upis(c, RowTyps.poker));
        // Reverse().Skip(2) leaves out jamb and poker, already written, which assumes they are the
        // two highest values.
        PopuniSve(c, Redovi.Reverse().Skip(2));
        Assert.True(c.IsEnd());
    }

    [Fact]
    public void OdozgoIOdozdoZavrsavaTekKadSuObjePolovicePune()
    {
        var c = new Column(ColumnTyps.OdozgoIodozdo);
        Assert.False(Upis(c, RowTyps.poker));
        Assert.True(Upis(c, RowTyps.jamb));
        // kecevi is accepted after jamb, so the top half fills from its own end while the bottom
        // half has already begun.
        PopuniSve(c, Redovi.Where(r => r <= RowTyps.minimum));
        Assert.False(c.IsEnd());
        // Descending from below jamb, which is already written; only now are both halves full.
        PopuniSve(c, Redovi.Where(r => r >= RowTyps.skala && r < RowTyps.jamb).Reverse());
        Assert.True(c.IsEnd());
    }

    [Fact]
    public void IzSredineRasteOdMaksimumaIMinimuma()
    {
        var c = new Column(ColumnTyps.IzSredine);
        Assert.False(Upis(c, RowTyps.kecevi));
        Assert.False(Upis(c, RowTyps.jamb));
        // Neither end of the column is accepted first; maksimum is, and after it the rows next to
        // written ones open.
        Assert.True(Upis(c, RowTyps.maksimum));
        Assert.True(Upis(c, RowTyps.sestice));
        Assert.True(Upis(c, RowTyps.minimum));
        Assert.True(Upis(c, RowTyps.skala));
        // Descending from below sestice, then ascending from above skala, so each row written is
        // next to one already filled.
        PopuniSve(c, Redovi.Where(r => r < RowTyps.sestice).Reverse());
        Assert.False(c.IsEnd());
        PopuniSve(c, Redovi.Where(r => r > RowTyps.skala));
        Assert.True(c.IsEnd());
    }

    [Fact]
    public void RucnaSamoURucnomBacanju()
    {
        var c = new Column(ColumnTyps.Rucna);
        Assert.False(Upis(c, RowTyps.full, 40, rucno: false));
        Assert.True(Upis(c, RowTyps.full, 40, rucno: true));
        // isReload lets the write through even though the throw is not manual.
        Assert.True(c.PokusajUpisVrijednosti(RowTyps.kecevi, 3, false, isReload: true));
    }

    [Fact]
    public void NajavaTrazAktivnuNajavuNaPraznomRedu()
    {
        var c = new Column(ColumnTyps.Najava);
        Assert.False(Upis(c, RowTyps.poker));
        Assert.True(c.PokusajIzvrsitiNajavu(RowTyps.poker));
        // A second announcement is refused while the one for poker is active.
        Assert.False(c.PokusajIzvrsitiNajavu(RowTyps.full));
        Assert.True(c.IsNajavaAktivna);
        Assert.False(Upis(c, RowTyps.full));
        Assert.True(Upis(c, RowTyps.poker, 64));
        // Once the announced row is written, it is not written again.
        Assert.False(Upis(c, RowTyps.poker, 20));
        Assert.False(new Column(ColumnTyps.Slobodna).PokusajIzvrsitiNajavu(RowTyps.poker));
    }

    [Fact]
    public void DirigovanaSamoNaZadatiRed()
    {
        var c = new Column(ColumnTyps.Dirigovana);
        // The required row is set from outside before any write, and every other row is refused.
        c.PodesiNajavu_Dirigovanu(true, RowTyps.full);
        Assert.False(Upis(c, RowTyps.poker));
        Assert.True(Upis(c, RowTyps.full));
        Assert.False(Upis(c, RowTyps.full));
    }

    [Theory]
    [InlineData(RowTyps.sestice, 30, 30)]
    [InlineData(RowTyps.sestice, 24, 0)]
    [InlineData(RowTyps.triling, 38, 38)]
    [InlineData(RowTyps.full, 58, 58)]
    [InlineData(RowTyps.minimum, 5, 5)]
    public void MaksimumiCuvaSamoNajvecuVrijednost(RowTyps red, int upis, int ostaje)
    {
        var c = new Column(ColumnTyps.Maksimumi);
        // The write is accepted in every case, yet the shown value can differ: sestice with 30
        // shows 30, but with 24 it shows 0.
        Assert.True(Upis(c, red, upis));
        Assert.Equal(ostaje.ToString(), c.Prikaz(red));
    }
}
