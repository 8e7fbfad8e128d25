/*
 * Scoring and throwing rules of Kockice: which dice count for each row, how the straight loses
 * value per throw, and which combinations score 0. They also cover how throws, held dice and a
 * taken-over state behave. Bacene builds a hand without rolling, for these tests and for the bot
 * tests.
 */
using Common;

namespace Tests;

public class KockiceTests
{
    /// <summary>
    /// Needs at least five values, or the indexing throws; a sixth is used when given, and
    /// BrojKockica follows the count.
    /// </summary>
    internal static Kockice Bacene(int bacanja, params int[] kocke)
    {
        var k = new Kockice { BrojKockica = kocke.Length, BrojBacanja = bacanja };
        k.Kocka1 = kocke[0]; k.Kocka2 = kocke[1]; k.Kocka3 = kocke[2]; k.Kocka4 = kocke[3]; k.Kocka5 = kocke[4];
        if (kocke.Length > 5) k.Kocka6 = kocke[5];
        return k;
    }

    [Theory]
    [InlineData(RowTyps.kecevi, 1)]
    [InlineData(RowTyps.dvojke, 2)]
    [InlineData(RowTyps.trojke, 0)]
    [InlineData(RowTyps.cetvorke, 4)]
    [InlineData(RowTyps.petice, 5)]
    [InlineData(RowTyps.sestice, 12)]
    [InlineData(RowTyps.maksimum, 23)]
    [InlineData(RowTyps.minimum, 18)]
    public void BrojeviIZbiroviUzimajuPetKockica(RowTyps red, int ocekivano)
    {
        // Six dice are set, but sums use five: maksimum is 6+6+5+4+2 = 23, leaving out the 1, and
        // minimum is 6+5+4+2+1 = 18, leaving out a 6.
        Assert.Equal(ocekivano, Bacene(1, 6, 6, 5, 4, 2, 1).GetValues(red));
    }

    [Theory]
    [InlineData(1, 66)]
    [InlineData(2, 56)]
    [InlineData(3, 46)]
    public void SkalaGubiDesetPoBacanju(int bacanja, int ocekivano)
    {
        // The same 2 to 6 straight scores 66, 56 and 46 on the first, second and third throw.
        Assert.Equal(ocekivano, Bacene(bacanja, 2, 3, 4, 5, 6).GetValues(RowTyps.skala));
    }

    [Fact]
    public void KombinacijeIPraznaRuka()
    {
        Assert.Equal(35, Bacene(1, 5, 5, 5, 2, 1).GetValues(RowTyps.triling));
        Assert.Equal(49, Bacene(1, 5, 5, 5, 2, 2).GetValues(RowTyps.full));
        // Five fours do not count as a full, and a hand that was never rolled scores 0 for sixes.
        Assert.Equal(0, Bacene(1, 4, 4, 4, 4, 4).GetValues(RowTyps.full));
        Assert.Equal(64, Bacene(1, 6, 6, 6, 6, 1).GetValues(RowTyps.poker));
        Assert.Equal(65, Bacene(1, 3, 3, 3, 3, 3).GetValues(RowTyps.jamb));
        Assert.Equal(0, Bacene(1, 1, 2, 3, 4, 6).GetValues(RowTyps.jamb));
        Assert.Equal(0, new Kockice().GetValues(RowTyps.sestice));
    }

    [Fact]
    public void SestaKockicaSeNeBrojiSaPetKockica()
    {
        var k = Bacene(1, 6, 6, 6, 6, 6, 6);
        k.BrojKockica = 5;
        // Six sixes with BrojKockica set to 5 give 5 × 6 = 30, so the sixth die is ignored.
        Assert.Equal(30, k.GetValues(RowTyps.sestice));
    }

    [Fact]
    public void TriBacanjaIZadrzaneKockice()
    {
        var k = new Kockice { BrojKockica = 5 };
        k.KockaLock1 = true;            // a die never rolled can't be held
        Assert.False(k.KockaLock1);
        k.BaciKockice();
        int prva = k.Kocka1!.Value;
        k.KockaLock1 = true;
        // BaciKockice is called four times in all, yet the count stops at 3 and the held first die
        // keeps its value.
        k.BaciKockice();
        k.BaciKockice();
        k.BaciKockice();
        Assert.Equal(3, k.BrojBacanja);
        Assert.Equal(0, k.PreostalaBacanja);
        Assert.Equal(prva, k.Kocka1);
        Assert.False(k.IsRucnoBacanje);
        Assert.Null(k.Kocka6);

        // a new turn's unrolled dice taken over: the hold goes with the value, so all five roll
        k.PreuzmiStanje(new Kockice { BrojKockica = 5 });
        Assert.False(k.KockaLock1);
        k.BaciKockice();
        Assert.NotNull(k.Kocka1);
    }
}
