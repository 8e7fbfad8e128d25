/*
 * Builds Tiket instances directly and checks scoring, the move count and the per-move advice.
 */
using Common;

namespace Tests;

public class TiketTests
{
    [Fact]
    public void SumeBonusIKonacanRezultat()
    {
        var t = new Tiket(new Player(), new List<ColumnTyps> { ColumnTyps.Slobodna, ColumnTyps.OdozgoNaDole }, 1, true);
        // The Sume column is appended after the requested columns.
        Assert.Equal(ColumnTyps.Sume, t.columns.Last().Typ);
        Assert.Equal(26, t.MaxBrojPoteza);
        // The first requested column sits at index 1, not 0.
        var s = t.columns[1];
        Assert.Equal(ColumnTyps.Slobodna, s.Typ);
        int[] brojevi = { 3, 6, 9, 12, 15, 18 };
        // Rows 1 to 6 get 3 to 18, which adds up to 63.
        for (int i = 0; i < 6; i++) s.PokusajUpisVrijednosti((RowTyps)(i + 1), brojevi[i], false, false);
        s.PokusajUpisVrijednosti(RowTyps.maksimum, 28, false, false);
        s.PokusajUpisVrijednosti(RowTyps.minimum, 7, false, false);
        s.PokusajUpisVrijednosti(RowTyps.jamb, 80, false, false);
        t.PotezZavrsen(s, RowTyps.jamb);
        // 63 + 30 bonus, (28-7)*3 for max-min, 80 for jamb
        Assert.Equal(93 + 63 + 80, t.KonacanRezultat());
        // Finishing one move counts it, and with 26 moves allowed the game has not ended.
        Assert.Equal(1, t.PotezNo);
        Assert.False(t.IsEnd());
    }

    [Fact]
    public void SavjetKadOstanuSamoNajavaIliRucna()
    {
        var najava = new Tiket(new Player(), new List<ColumnTyps> { ColumnTyps.Najava }, 1, true);
        // With only a Najava column, the advice is "najavi" when Bacene's first argument is 1 and
        // none when it is 2.
        Assert.Equal("najavi", najava.SavjetZaPotez(KockiceTests.Bacene(1, 1, 2, 3, 4, 5)));
        Assert.Null(najava.SavjetZaPotez(KockiceTests.Bacene(2, 1, 2, 3, 4, 5)));
        var rucna = new Tiket(new Player(), new List<ColumnTyps> { ColumnTyps.Rucna }, 1, true);
        var k = KockiceTests.Bacene(1, 1, 2, 3, 4, 5);
        // A ticket with only a Rucna column advises rolling all dice for the same dice.
        Assert.Equal("baci-sve", rucna.SavjetZaPotez(k));
    }
}
