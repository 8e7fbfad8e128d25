/*
 * Runs the real bot loop, BotJezgro, against the test server, with Okruzenje as both its
 * environment and its table. Okruzenje records the protocol lines and exit code and plays on the
 * game held in GlobalCache. One test plays a full solo game as a bot account listed under Botovi
 * in the configuration. The other checks three refusals, each ending with exit code 3 and one
 * error line: an unlisted account, a malformed key and an impossible variant.
 */
using Businnes;
using Businnes.Bot;
using Businnes.Facade;
using Businnes.Sto;
using Common;

namespace Tests.Server;

/// <summary>Bot mode: BotJezgro as BotVozac runs it, with a table of the test's own in panelGame's place.</summary>
[Collection("Server")]
public class BotModeTests
{
    readonly ServerFixture f;

    public BotModeTests(ServerFixture f) => this.f = f;

    /// <summary>
    /// BotVozac's part: the protocol lines, the exit code, and the table over the game in GlobalCache.
    /// The table writes a field at once (no undo window to wait out) as panelGame.BtnClick and
    /// CommitPendingMove do, and keeps its dice as panelGame.DiceRolled does.
    /// </summary>
    sealed class Okruzenje : IBotOkruzenje, IBotSto
    {
        public readonly List<string> Linije = new();
        /// <summary>
        /// The exit code. RunContinuationsAsynchronously keeps code that awaits it from running
        /// inside Ugasi, and TrySetResult keeps only the first code set.
        /// </summary>
        public readonly TaskCompletionSource<int> Kod = new(TaskCreationOptions.RunContinuationsAsynchronously);
        Kockice k = new();
        Game igra;

        public void Ispisi(string linija) { lock (Linije) Linije.Add(linija); }
        public void Ugasi(int kod)
        {
            // Stops listening for rolls, so a finished bot's table no longer reacts to GlobalCache
            // events.
            GlobalCache.Instance.SomethingChanged -= Bacene;
            Kod.TrySetResult(kod);
        }

        public Task<IBotSto> OtvoriSto(int gameId)
        {
            igra = GlobalCache.Instance.SnimakPartija().First(g => g.GameId == gameId);
            // A process-wide setting on GlobalCache; the solo test saves it first and puts it back
            // in finally.
            GlobalCache.Instance.MoveUndoSeconds = 0;
            GlobalCache.Instance.SomethingChanged += Bacene;
            return Task.FromResult<IBotSto>(this);
        }

        void Bacene(object o, MyEventArgs e)
        {
            // Only rolls for the signed-in player are kept. The payload is an array holding the
            // player at index 1, the dice values at 2, the hold flags at 3 and the throw number at
            // 4.
            if (e.EventTyp != RefreshEventTyp.DiceRolled || o is not object[] d || (int)d[1] != Ja) return;
            var nove = KockiceTests.Bacene((int)d[4], ((int[])d[2])[..5]);
            // Set true only when no hold flag is set.
            nove.IsRucnoBacanje = !((bool[])d[3]).Any(l => l);
            k = nove;
        }

        static int Ja => GlobalCache.Instance.LoggedUser.PlayerId;
        public Kockice Kockice => k;
        public Tiket Tiket() => igra.MyTiket;
        /// <summary>
        /// Rolling is allowed only on this player's turn, before the third throw, and while
        /// StoStanje has not locked the dice for the choice.
        /// </summary>
        public bool MozeBacati => StoStanje.JeNaPotezu(igra.GameId, Ja) && k.BrojBacanja < 3 && !StoStanje.JeSamoIzbor(igra.GameId);
        public bool CekaNajavu => false;
        /// <summary>
        /// Not awaited: the new dice arrive through the DiceRolled event that Bacene handles.
        /// </summary>
        public void Baci() => _ = Facade.Instance.Baci(igra.GameId, new[] { k.KockaLock1, k.KockaLock2, k.KockaLock3, k.KockaLock4, k.KockaLock5, k.KockaLock6 });

        public bool KlikNaPolje(Column kolona, RowTyps red)
        {
            if (!kolona.PokusajUpisVrijednosti(red, k.GetValues(red), k.IsRucnoBacanje, false)) return false;
            igra.PotezZavrsen(igra.MyTiket, kolona, red);
            var potez = new Move { GameId = igra.GameId, PlayerId = Ja, MoveNo = igra.MyTiket.PotezNo, ColumnTyp = kolona.Typ, RowTyp = red };
            // Fresh dice, so MozeBacati counts the next turn's throws from zero.
            k = new Kockice();
            // Sent without waiting; Posalji reports the choice before it sends the move itself.
            _ = Posalji(potez);
            return true;
        }

        static async Task Posalji(Move potez)
        {
            await Facade.Instance.SendOdabranPotez(potez.GameId, true);
            await Facade.Instance.AddMove(potez);
        }

        public Task<T> NaUiNiti<T>(Func<T> posao) => Task.FromResult(posao());
    }

    static async Task<Okruzenje> Pokreni(params string[] args)
    {
        var o = new Okruzenje();
        // Vrti runs the bot to its end, and the exit code must already be set by the time it
        // returns.
        await new BotJezgro(BotArgumenti.Procitaj(args), o).Vrti();
        Assert.True(o.Kod.Task.IsCompleted);
        return o;
    }

    [Fact]
    public async Task BotSeRegistrujeIOdigraSoloPartijuDoKraja()
    {
        int undo = GlobalCache.Instance.MoveUndoSeconds;
        // Lists the nick as a bot account for this test only; finally clears it again.
        f.App.Configuration["Botovi:0"] = "bot-solo";
        try
        {
            var o = await Pokreni("--bot", "--nick", "bot-solo", "--pass", "lozinka1", "--varijanta", "t4-i1-k1-r1-v0-b5-p0",
                "--uloga", "kreator", "--speed", "50");
            Assert.Equal(0, await o.Kod.Task);
            Assert.StartsWith("GAME|", o.Linije[0]);
            // The last protocol line sums up the run: 39 moves for this one-player variant.
            Assert.Equal("SUMMARY|nick=bot-solo;moves=39", o.Linije.Last());
            // The first line carries the game id after "GAME|", read from index 5.
            var igra = f.Store.FindGame(int.Parse(o.Linije[0][5..]));
            Assert.Equal(GameStatuses.Zavrseno, igra.Status);
            Assert.Equal(GameLocalStatuses.Pobijedio, igra.MetaDateListaProtivnika.Single().LocalStatus);
        }
        finally
        {
            f.App.Configuration["Botovi:0"] = null;
            GlobalCache.Instance.MoveUndoSeconds = undo;
        }
    }

    [Fact]
    public async Task BotOdbijen_NijeSistemskiNalog_NeispravnaIliNemogucaVarijanta()
    {
        await f.NewAccount("bot-nije", "sifra1");
        var o = await Pokreni("--bot", "--nick", "bot-nije", "--pass", "sifra1", "--varijanta", "t4-i1-k1-r1-v0-b5-p0");
        Assert.Equal(3, await o.Kod.Task);
        Assert.StartsWith("ERROR|bot|", Assert.Single(o.Linije));
        await f.SignOut();

        f.App.Configuration["Botovi:0"] = "bot-var";
        try
        {
            // Each refused run is followed by SignOut, so the next run starts signed out.
            o = await Pokreni("--bot", "--nick", "bot-var", "--varijanta", "t4-ix");
            Assert.Equal(3, await o.Kod.Task);
            Assert.Equal("ERROR|bot|Neispravan ključ varijante: t4-ix", Assert.Single(o.Linije));
            await f.SignOut();

            o = await Pokreni("--bot", "--nick", "bot-var", "--varijanta", "t3-i2-k1-r0-v0-b5-p0");
            Assert.Equal(3, await o.Kod.Task);
            Assert.Equal("ERROR|varijanta-zastarjela|t3-i2-k1-r0-v0-b5-p0|rangirana partija traži vrijeme po potezu", Assert.Single(o.Linije));
            await f.SignOut();
        }
        finally { f.App.Configuration["Botovi:0"] = null; }
    }
}
