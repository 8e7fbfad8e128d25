/*
 * Runs one scripted player from start to finish. It logs in or registers, checks that the account
 * may run as a bot, and resolves and validates the variant. It then either creates a game and
 * starts it once full, or joins a waiting game by its owner's nick. Play loops on the opened table
 * and takes a turn whenever StoStanje says it is this player's move; each move is up to six roll,
 * announce or write steps decided by BotMozak. Table actions run through IBotSto.NaUiNiti, and the
 * code polls shared counters and statuses to see their effect. Results go to the host as
 * pipe-separated GAME, SUMMARY and ERROR lines, and every path through Vrti ends with Ugasi: 3 for
 * setup failures or exceptions, 0 once play is over.
 */
using Businnes.Sto;
using Common;
using Common.Bot;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Businnes.Bot
{
    /// <summary>
    /// Each instance holds one bot's arguments, host and move counter, while BotRezim is static and
    /// shared by all instances.
    /// </summary>
    public class BotJezgro
    {
        private readonly BotArgumenti arg;
        private readonly IBotOkruzenje okruzenje;
        /// <summary>
        /// Shared by the thinking delay and BotMozak.Odluci, so the bot's pauses and its random
        /// choices come from one sequence.
        /// </summary>
        private readonly Random rnd = new Random();
        /// <summary>
        /// Counts successful writes only. It drives the interrupt threshold in Odigraj and the
        /// moves value in the SUMMARY line.
        /// </summary>
        private int odigranoPoteza;
        /// <summary>
        /// Throttle state for DijStanje; MinValue makes the first diagnostic print at once.
        /// </summary>
        private DateTime dijZadnji = DateTime.MinValue;
        private string dijZadnjiRazlog = "";
     
        /// <summary>
        /// Static, so setting it affects every instance in the process; within this class only
        /// UkljuciBotRezim sets it.
        /// </summary>
        public static bool BotRezim { get; private set; }

        public BotJezgro(BotArgumenti argumenti, IBotOkruzenje okruzenje)
        {
            this.arg = argumenti;
            this.okruzenje = okruzenje;
        }

        /// <summary>
        /// Uključuje bot režim i dijagnostički dnevnik.
        /// </summary>
        public static void UkljuciBotRezim()
        {
            BotRezim = true;
            Dnevnik.DijUkljucen = true;
        }

        /// <summary>
        /// Prijava, kreiranje ili ulazak u partiju, pokretanje i igranje do kraja partije,
        /// prekida ili isteka roka. Na kraju gasi okruženje s kodom izlaza.
        /// </summary>
        public async Task Vrti()
        {
            try
            {
                // PrijaviSe already prints its own ERROR line on failure, so only the exit code is
                // set here.
                if (!await PrijaviSe())
                {
                    okruzenje.Ugasi(3);
                    return;
                }

                // With no logged user the id becomes 0, which is passed to BotDozvoljen as is.
                int playerId = GlobalCache.Instance.LoggedUser?.PlayerId ?? 0;
                if (!await Facade.Facade.Instance.BotDozvoljen(playerId))
                {
                    okruzenje.Ispisi("ERROR|bot|Bot režim nije dozvoljen za ovaj nalog (nije sistemski).");
                    okruzenje.Ugasi(3);
                    return;
                }

                // A null result for an unknown key ends the run before any game is touched.
                var varijanta = Varijante.IzKljuca(arg.Varijanta);
                if (varijanta == null)
                {
                    okruzenje.Ispisi($"ERROR|bot|Neispravan ključ varijante: {arg.Varijanta}");
                    okruzenje.Ugasi(3);
                    return;
                }

                // A positive Rok from the arguments overrides the variant's deadline, while zero
                // or negative keeps it. It is applied before Provjeri so the check sees the final
                // value.
                if (arg.Rok > 0) varijanta.Rok = arg.Rok;

                // Provjeri returns null when the variant is consistent; otherwise it returns a
                // text, which is printed with the variant key.
                string proturječje = Varijante.Provjeri(varijanta);
                if (proturječje != null)
                {
                    okruzenje.Ispisi($"ERROR|varijanta-zastarjela|{varijanta.Kljuc}|{proturječje}");
                    okruzenje.Ugasi(3);
                    return;
                }

                // Buying premium never stops the run, because KupiPremium only logs its errors.
                if (varijanta.TraziPremium)
                {
                    await KupiPremium();
                }

                // Kreator decides the role: the creator builds the game from the variant, and
                // others poll for a waiting game owned by arg.Vlasnik.
                Game partija = arg.Kreator
                    ? await KreirajPartiju(varijanta)
                    : await UdjiUPartiju(varijanta);
                if (partija == null)
                {
                    okruzenje.Ispisi("ERROR|bot|Nema partije (kreiranje/ulazak nije uspio).");
                    okruzenje.Ugasi(3);
                    return;
                }

                // The GAME line is printed before play so the host learns the id even if the run
                // fails later.
                okruzenje.Ispisi($"GAME|{partija.GameId}");

                // pokretanje cim se sva mjesta u partiji zauzmu, vlasnik je tu vec od kreiranja
                if (arg.Kreator && !await StartujKadSeNapuni(partija))
                {
                    okruzenje.Ispisi("ERROR|bot|Partija se nije popunila.");
                    okruzenje.Ugasi(3);
                    return;
                }

                // Odigraj reports its problems as ERROR lines but returns normally, so the run
                // still ends with SUMMARY and exit code 0.
                await Odigraj(partija, varijanta);

                okruzenje.Ispisi($"SUMMARY|nick={arg.Nick};moves={odigranoPoteza}");
                okruzenje.Ugasi(0);
            }
            catch (Exception e)
            {
                // Any exception, including one from Odigraj, is logged and reduced to its base
                // message for the host, with exit code 3.
                Dnevnik.Greska(e);
                okruzenje.Ispisi("ERROR|bot|" + e.GetBaseException().Message);
                okruzenje.Ugasi(3);
            }
        }

        /// <summary>
        /// Returns true only after a successful login with a non-null LoggedUser and AfterLogin. A
        /// nick that does not exist yet is registered first.
        /// </summary>
        private async Task<bool> PrijaviSe()
        {
            // The hub proxy is set before any other facade call.
            await Facade.Facade.Instance.SetHubProxy();

            if (!await Facade.Facade.Instance.NickImeVecPostoji(arg.Nick))
            {
                // The e-mail suffix comes from arg.EmailSufiks, then the YAMB_TEST_EMAIL_SUFFIX
                // environment variable, then loadtest.local.
                var p = new Player { NickName = arg.Nick, EMail = $"{arg.Nick}@{arg.EmailSufiks ?? Environment.GetEnvironmentVariable("YAMB_TEST_EMAIL_SUFFIX") ?? "loadtest.local"}" };
                string rez = await Facade.Facade.Instance.SavePlayer(p, arg.Lozinka, null, null);
                // Both ok and ok-bezmejla count as a successful registration; any other text is
                // printed and no login is attempted.
                if (rez != "ok" && rez != "ok-bezmejla")
                {
                    okruzenje.Ispisi($"ERROR|prijava|registracija nije prošla: {rez}");
                    return false;
                }
                await Task.Delay(800);
            }

            // Up to three attempts with pauses of 1, 2 and 3 seconds, and exceptions count as
            // failed attempts. The pause also follows the last attempt, so a total failure waits
            // about 6 seconds besides the calls.
            for (int pokusaj = 1; pokusaj <= 3; pokusaj++)
            {
                try
                {
                    if (await Facade.Facade.Instance.Login(arg.Nick, arg.Lozinka) && GlobalCache.Instance.LoggedUser != null)
                    {
                        await Facade.Facade.Instance.AfterLogin();
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Dnevnik.Greska(e);
                }
                await Task.Delay(1000 * pokusaj);
            }
            okruzenje.Ispisi("ERROR|prijava|neuspjela prijava");
            return false;
        }

        /// <summary>
        /// Kupuje tokene pa premium paket; greška se samo bilježi.
        /// </summary>
        private async Task KupiPremium()
        {
            try
            {
                // Buys tokens, then a PramionPaket(1, 60) entry, with a 700 ms pause after each.
                Facade.Facade.Instance.BayTokens(2000);
                await Task.Delay(700);
                await Facade.Facade.Instance.AddPremiumEntry(new PramionPaket(1, 60));
                await Task.Delay(700);
            }
            catch (Exception e)
            {
                Dnevnik.Greska(e);
            }
        }

        /// <summary>
        /// Builds the game from the variant, with the logged user as owner holding ticket 1, and
        /// saves it. Returns the game found in the cache, or null if none is found.
        /// </summary>
        private async Task<Game> KreirajPartiju(Varijanta v)
        {
            var p = new Game();
            // Variant numbers are cast straight to the game's enums, so they must match the enum
            // values.
            p.SetTyp((GameTypes)v.Tip);
            p.PlayerCount = v.BrojIgraca;
         
            p.Owner= GlobalCache.Instance.LoggedUser; ;
            p.OwnerId = GlobalCache.Instance.LoggedUser.PlayerId;
            p.Status = GameStatuses.Waiting;
            p.AddMyTiket(GlobalCache.Instance.LoggedUser, 1);
          
            p.SetSelektovanaKombinacija((KombinacijaName)v.Kombinacija);
            p.BrojKockica = v.BrojKockica;
            p.VrijemePoPotezu = v.VrijemePoPotezu;
            p.Rangiranost = (VrstaRangiranosti)v.Rangiranost;
          
            if (v.Rok > 0) p.RokZavrsetkaSati = v.Rok;
          

            await Facade.Facade.Instance.SaveGame(p);

            // Polls up to 60 times at 300 ms, about 18 seconds, for GameId to become positive.
            // After that it goes on regardless and relies on the fallback lookup below.
            for (int j = 0; j < 60 && p.GameId <= 0; j++)
                await Task.Delay(300);

            await Facade.Facade.Instance.RefreshGames();

            // ako partija nije nađena po GameId, uzima se najnovija partija ovog vlasnika
            // koja još čeka postavku
            var game = GlobalCache.Instance.SnimakPartija().FirstOrDefault(g => g.GameId == p.GameId)
                    ?? GlobalCache.Instance.SnimakPartija()
                        .Where(g => g.OwnerId == GlobalCache.Instance.LoggedUser.PlayerId && g.Status == GameStatuses.Waiting)
                        .OrderByDescending(g => g.GameId).FirstOrDefault();
            // The returned object comes from the cache snapshot, not p, and its local status is
            // set to Waiting first.
            if (game != null) await Facade.Facade.Instance.SetGameLocalStatus(GameLocalStatuses.Waiting, game.GameId);
            return game;
        }

        /// <summary>
        /// Tries 80 rounds. Each round refreshes the list, takes the first waiting game whose owner
        /// nick matches arg.Vlasnik ignoring case, joins it, and waits up to 40 × 250 ms = 10
        /// seconds for MyTiket. A round without a ticket pauses 700 ms, so the search can last
        /// about 14 minutes; null means no join gave a ticket.
        /// </summary>
        private async Task<Game> UdjiUPartiju(Varijanta v)
        {
            for (int i = 0; i < 80; i++)
            {
                await Facade.Facade.Instance.RefreshGames();

                // partija se traži po nadimku vlasnika
                var game = GlobalCache.Instance.SnimakPartija().FirstOrDefault(g =>
                    g.Status == GameStatuses.Waiting &&
                    string.Equals(g.Owner?.NickName, arg.Vlasnik, StringComparison.OrdinalIgnoreCase));

                if (game != null)
                {
                    await Facade.Facade.Instance.AddPlayerInGame(game.GameId);

                    for (int j = 0; j < 40 && game.MyTiket == null; j++)
                        await Task.Delay(250);

                    if (game.MyTiket != null)
                    {
                        await Facade.Facade.Instance.SetGameLocalStatus(GameLocalStatuses.Waiting, game.GameId);
                        return game;
                    }
                }
                await Task.Delay(700);
            }
            return null;
        }

        private async Task<bool> StartujKadSeNapuni(Game partija)
        {
            // Waits up to 120 × 500 ms, 60 seconds, for IsReday; a false result leaves the game
            // unstarted.
            for (int j = 0; j < 120 && !partija.IsReday; j++)
                await Task.Delay(500);
            if (!partija.IsReday)
                return false;

            await Task.Delay(800);
            await Facade.Facade.Instance.StartGame(partija.GameId);
            return true;
        }

        private async Task Odigraj(Game partija, Varijanta v)
        {
            IBotSto sto = await okruzenje.OtvoriSto(partija.GameId);
            if (sto == null) { okruzenje.Ispisi("ERROR|bot|Sto se nije otvorio."); return; }

            var pocetak = DateTime.UtcNow;
            // Zero means no planned interrupt (see OdrediPrekid).
            int prekidNa = OdrediPrekid(v);

            // Expected own writes are 13 per column, at least 13: 4 columns give 52, and 0 columns
            // count as one and give 13.
            int mojihPoteza = Math.Max(13, (v.BrojKolona > 0 ? v.BrojKolona : 1) * 13);
            // The time limit is the larger of four stuck timeouts and 8 seconds per expected write
            // scaled by FaktorTrajanja. With 52 writes, factor 1 and StuckTimeoutSek 60, that is
            // max(240, 416) = 416 seconds.
            double rokSekundi = Math.Max(arg.StuckTimeoutSek * 4, mojihPoteza * 8 * Varijante.FaktorTrajanja(v));

            while ((DateTime.UtcNow - pocetak).TotalSeconds < rokSekundi)
            {
                // A finished, an interrupted or a deleted game ends play without an error
                // line.
                if (partija.Status == GameStatuses.Zavrseno || partija.Status == GameStatuses.Prekinuta
                    || partija.Status == GameStatuses.Obisana)
                    return;

                // Without a ticket the bot cannot play, so it prints an error and stops.
                if (partija.MyTiket == null) { okruzenje.Ispisi($"ERROR|bot|Nemam listić u partiji {partija.GameId} (odigrano {odigranoPoteza})."); return; }

                // The table's ticket is preferred, with the game's ticket as fallback. Once the
                // ticket is full, the bot only waits for the game to close.
                if ((sto.Tiket() ?? partija.MyTiket).IsEnd())
                {
                    await SacekajKrajPartije(partija);
                    return;
                }



                // The interrupt is checked before the turn check, so it fires as soon as enough
                // writes are done, whether or not it is this bot's turn.
                if (prekidNa > 0 && odigranoPoteza >= prekidNa)
                {
                    await IzvediPrekid(partija, (Prekid)v.Prekid);
                    return;
                }

              
                // Turn ownership comes from StoStanje and is polled every 250 ms while waiting. A
                // missing logged user gives id 0.
                if (!StoStanje.JeNaPotezu(partija.GameId, GlobalCache.Instance.LoggedUser?.PlayerId ?? 0))
                {
                    DijStanje(partija, sto, "cekam red");
                    await Task.Delay(250);
                    continue;
                }

                // A random pause before each move (see Razmisli).
                await Razmisli();

                // A failed move is retried on a later loop pass after 400 ms, as long as the time
                // limit allows.
                if (!await OdigrajJedanPotez(sto, partija))
                {
                    DijStanje(partija, sto, "potez nije prosao");
                    await Task.Delay(400);
                }
            }
            // Reached only when the time limit runs out. The line reports writes made, writes
            // expected, the limit and the status.
            okruzenje.Ispisi($"ERROR|bot|Istekao rok za igranje partije {partija.GameId} " +
                             $"(odigrano {odigranoPoteza} od {mojihPoteza} za {rokSekundi:0}s, status {partija.Status}).");
        }

        /// <summary>
        /// Stanje na obratu petlje: u kom je potezu lokalni ID, šta bot vidi od
        /// svog listića, mogu li se kockice baciti. Ispis samo na novi razlog ili poslije
        /// 3 sekunde.
        /// </summary>
        private void DijStanje(Game partija, IBotSto sto, string razlog)
        {
            // Does nothing unless diagnostics are on, which UkljuciBotRezim does.
            if (!Dnevnik.DijUkljucen) return;
            // A message prints when the reason changes or after at least 3 seconds. For example,
            // cekam red repeating every 250 ms prints about once every 3 seconds.
            bool drugiRazlog = razlog != dijZadnjiRazlog, prosloDovoljno = (DateTime.UtcNow - dijZadnji).TotalSeconds >= 3;
            if (!drugiRazlog && !prosloDovoljno) return;
            dijZadnji = DateTime.UtcNow;
            dijZadnjiRazlog = razlog;

            // Logging errors are caught and logged, so diagnostics cannot end play.
            try
            {
                // da li su partija, keš i listić isti objekti i koje statuse vide
                var mojTiket = partija.MyTiket;
                StringBuilder oni = new StringBuilder();
                if (partija.TiketiOdProtivnika != null)
                    foreach (var t in partija.TiketiOdProtivnika)
                        oni.Append($" [{t.Igrac?.NickName}: potez={t.PotezNo} status={t.Igrac?.LocalStatus}]");
                // The game is looked up again in the cache to compare object identity with the
                // game play uses.
                var izKesa = GlobalCache.Instance.SnimakPartija().FirstOrDefault(g => g.GameId == partija.GameId);
                Dnevnik.Dij("Bot." + arg.Nick,
                    $"identitet |" +
                    $" mojaPartija==izKesa: {ReferenceEquals(partija, izKesa)}" +
                    $" | mojaPartija==MyGame: {ReferenceEquals(partija, GlobalCache.Instance.MyGame)}" +
                    $" | tiket.Igrac==LoggedUser: {ReferenceEquals(mojTiket?.Igrac, GlobalCache.Instance.LoggedUser)}" +
                    $" | LoggedUser.status={GlobalCache.Instance.LoggedUser?.LocalStatus}" +
                    $" | izKesa.MyTiket.status={izKesa?.MyTiket?.Igrac?.LocalStatus}" +
                    $" | MyGame.MyTiket.status={GlobalCache.Instance.MyGame?.MyTiket?.Igrac?.LocalStatus}");


                Dnevnik.Dij("Bot." + arg.Nick,
                    $"{razlog}" +
                    $" | partija={partija.GameId} status={partija.Status} verzija={partija.Verzija} neprimijenjenih={partija.NeprimijenjeniPotezi?.Count ?? 0}" +
                    $" | ja: potez={mojTiket?.PotezNo} status={mojTiket?.Igrac?.LocalStatus} kraj={mojTiket?.IsEnd()}"+
                    $" | naPotezu=[{string.Join(",", StoStanje.NaPotezu(partija.GameId))}]" +
                    $" | kockice: bacanja={sto?.Kockice?.BrojBacanja} preostalo={sto?.Kockice?.PreostalaBacanja} mozeBacati={sto?.MozeBacati}" +
                    $" | odigrano={odigranoPoteza} | protivnici:{oni}");
            }
            catch (Exception e)
            {
                Dnevnik.Greska("BotJezgro.DijStanje", e);
            }
        }

        /// <summary>
        /// Polls 30 × 500 ms, 15 seconds, until the status is Zavrseno, Prekinuta or Obisana.
        /// Mostly it reads the local status, but on every sixth pass (j = 5, 11, 17, 23, 29) it
        /// fetches the status from GameService and writes it into partija.Status. Fetch errors are
        /// logged and polling goes on.
        /// </summary>
        private async Task SacekajKrajPartije(Game partija)
        {
            for (int j = 0; j < 30; j++)
            {
                if (partija.Status == GameStatuses.Zavrseno
                    || partija.Status == GameStatuses.Prekinuta
                    || partija.Status == GameStatuses.Obisana)
                    return;
                await Task.Delay(500);

                if (j % 6 == 5)
                {
                    try { partija.Status = await Service.GameService.StatusPartije(partija.GameId); }
                    catch (Exception e) { Dnevnik.Greska("BotJezgro.SacekajKrajPartije", e); }
                }
            }
            // This is not an exception: the caller returns normally after this line.
            okruzenje.Ispisi($"ERROR|kraj|Partija {partija.GameId} nije zakljucena (status {partija.Status}).");
        }

        /// <summary>
        /// Bacanje se izvodi na UI niti, pa se potvrda čeka ovdje: do 15 sekundi
        /// da se brojač mojih bacanja promijeni.
        /// </summary>

        private static async Task<bool> SacekajBacanje(int brojacPrije)
        {
            // Makes 600 polls 25 ms apart, and any change in StoStanje.BrojacMojihBacanja counts
            // as the roll arriving. The caller must read the counter before starting the roll.
            for (int s = 0; s < 15000; s += 25)
            {
                if (StoStanje.BrojacMojihBacanja != brojacPrije) return true;
                await Task.Delay(25);
            }
            return false;
        }

        /// <summary>
        /// Čeka najviše zadani broj sekundi da uslov postane tačan.
        /// </summary>
        private static async Task<bool> Cekaj(Func<bool> uslov, int sekundi)
        {
            int cekano = 0;
            // The condition is checked first, so a condition that is already true returns at once.
            // With sekundi 15 there are up to 600 checks.
            while (cekano < sekundi * 1000)
            {
                if (uslov()) return true;
                await Task.Delay(25);
                cekano += 25;
            }
            return false;
        }

        /// <summary>
        /// Čeka najviše 10 sekundi da sto dozvoli bacanje.
        /// </summary>
        private static async Task<bool> SacekajDaMozeBacati(IBotSto sto)
        {
            for (int s = 0; s < 10000; s += 25)
            {
                // Each check runs through NaUiNiti, 400 checks in all.
                if (await sto.NaUiNiti(() => sto.MozeBacati)) return true;
                await Task.Delay(25);
            }
            return false;
        }

        /// <summary>
        /// Jedan korak igre: zadrzi pa baci, ili upis. Vraca false ako korak nije prosao.
        /// </summary>
        private async Task<bool> OdigrajJedanPotez(IBotSto sto, Game partija)
        {
            // The server rolls nothing by itself: with no roll yet, the bot makes the turn's first
            // roll as soon as the table lets it, and waits for the counter to change.
            int prijePrvog = StoStanje.BrojacMojihBacanja;
            // Rolling is checked and Baci called in one UI call, so nothing can change between the
            // check and the roll. If the table refuses, NaUiNiti returns false and no wait
            // follows. If a roll was already made this turn, this part is skipped.
            if (sto.Kockice.BrojBacanja == 0
                && (!await sto.NaUiNiti(() => { bool moze = sto.MozeBacati; if (moze) sto.Baci(); return moze; })
                    || !await SacekajBacanje(prijePrvog)))
            {
                Dnevnik.Dij("Bot." + arg.Nick, "prvo bacanje nije stiglo");
                return false;
            }

            // najviše šest koraka: zadržavanje i bacanje, najava ili upis
            for (int korak = 1; korak <= 6; korak++)
            {
                // Read before the decision, since a roll made inside this step must change it.
                int brojacPrije = StoStanje.BrojacMojihBacanja;
                // Set inside the UI lambda when an announcement is made, and read after it to
                // verify the announcement.
                Column najavljenaKolona = null;
                RowTyps najavljeniRed = default;

                var ishod = await sto.NaUiNiti(() =>
                {
                    // The decision is made on the UI thread from the table's current ticket and
                    // dice.
                    var odluka = BotMozak.Odluci(sto.Tiket(), sto.Kockice, arg.Nivo, rnd);

                    // u igri parova prijedlog partnera može promijeniti odluku
                    odluka = MozdaOdlukaNadPrijedlogom(sto, partija, odluka, korak);

                    if (odluka == null)
                    {
                        Dnevnik.Dij("Bot." + arg.Nick, $"korak {korak}: mozak nema odluku (bacanja={sto.Kockice.BrojBacanja})");
                        return KorakIshod.NijeMoglo;
                    }
                    Dnevnik.Dij("Bot." + arg.Nick, $"korak {korak}: bacanja={sto.Kockice.BrojBacanja} odluka={odluka.Akcija} {odluka.Kolona?.Typ}/{odluka.Red}");

                    // For a roll the holds are set first. If the table then refuses to roll, the
                    // step falls back to the best legal write, which the partner's proposal may
                    // still change.
                    if (odluka.Akcija == BotAkcija.Bacaj)
                    {
                        PostaviZadrzane(sto, odluka.Zadrzi);
                        if (!sto.MozeBacati)
                        {
                            // bacanje nije dozvoljeno, pa se upisuje najbolje legalno polje
                            var upis = BotMozak.NajboljiUpis(sto.Tiket(), sto.Kockice);
                            upis = MozdaOdlukaNadPrijedlogom(sto, partija, upis, korak);
                            if (upis == null)
                            {
                                Dnevnik.Poruka("BotJezgro", $"korak {korak}: bacanje odbijeno i nema legalnog polja" +
                                    $" (preostalo={sto.Kockice.PreostalaBacanja})");
                                return KorakIshod.NijeMoglo;
                            }
                            Dnevnik.Poruka("BotJezgro", $"korak {korak}: bacanje odbijeno - upisujem" +
                                $" {upis.Kolona.Typ}/{upis.Red}");
                            odluka = upis;
                        }
                        else
                        {
                            sto.Baci();
                            return KorakIshod.Bacaj;
                        }
                    }

                    // Announcements and writes both go through a field click, and a false result
                    // fails the whole move.
                    if (!sto.KlikNaPolje(odluka.Kolona, odluka.Red))
                    {
                        Dnevnik.Poruka("BotJezgro", $"nema polja za {odluka.Kolona.Typ}/{odluka.Red}");
                        return KorakIshod.NijeMoglo;
                    }

                    // An announcement is not a write, so the step returns and the outer code waits
                    // for the server before the next step.
                    if (odluka.Akcija == BotAkcija.Najavi)
                    {
                        najavljenaKolona = odluka.Kolona; najavljeniRed = odluka.Red;
                        return KorakIshod.Najavljeno;
                    }

                    // ako je polje ostalo prazno, upis nije prošao
                    if (odluka.Kolona.JePrazno(odluka.Red))
                    {
                        Dnevnik.Poruka("BotJezgro", $"korak {korak}: upis {odluka.Kolona.Typ}/{odluka.Red}" +
                            $" nije prošao (polje ostalo prazno, bacanja={sto.Kockice.BrojBacanja})");
                        return KorakIshod.NijeMoglo;
                    }
                    Dnevnik.Dij("Bot." + arg.Nick,
                        $"korak {korak}: upis {odluka.Kolona.Typ}/{odluka.Red} -> prikaz={odluka.Kolona.Prikaz(odluka.Red)}");

                    return KorakIshod.Upisano;
                });

                // NijeMoglo fails the move, and Odigraj retries after its pause.
                if (ishod == KorakIshod.NijeMoglo) return false;

                if (ishod == KorakIshod.Najavljeno)
                {
                    // čeka se odgovor servera na najavu
                    if (!await Cekaj(() => !sto.CekaNajavu, 15))
                    {
                        Dnevnik.Poruka("BotJezgro", $"korak {korak}: odgovor na najavu nije stigao");
                        return false;
                    }
                    // pa provjera da je najava aktivna i da se može bacati
                    if (!await sto.NaUiNiti(() => najavljenaKolona != null && najavljenaKolona.IsNajavaAktivna && najavljenaKolona.RowNajava == najavljeniRed))
                    {
                        Dnevnik.Poruka("BotJezgro", $"najava {najavljeniRed} odbijena (bacanja={sto.Kockice.BrojBacanja}, kolona={najavljenaKolona?.Typ})");
                        return false;
                    }
                    // After an accepted announcement the bot waits up to 10 seconds until it may
                    // roll, then goes on to the next step.
                    if (!await SacekajDaMozeBacati(sto))
                    {
                        Dnevnik.Dij("Bot." + arg.Nick, $"korak {korak}: potvrda najave nije stigla");
                        return false;
                    }
                }
              
                if (ishod == KorakIshod.Bacaj)
                {
                    if (!await SacekajBacanje(brojacPrije))
                    {
                        Dnevnik.Dij("Bot." + arg.Nick, $"korak {korak}: bacanje nije stiglo");
                        return false;
                    }
                }

                // Only a write ends the move successfully.
                if (ishod == KorakIshod.Upisano)
                {
                    odigranoPoteza++;
                    // The pause is the longer of 400 ms and the undo window plus 300 ms:
                    // MoveUndoSeconds 3 gives 3300 ms, and 0 gives 400 ms.
                    await Task.Delay(Math.Max(400, GlobalCache.Instance.MoveUndoSeconds * 1000 + 300));
                    return true;
                }
            }

            // Six steps without a write: the remaining open columns are logged, excluding
            // Sume, and the move fails.
            await sto.NaUiNiti(() =>
            {
                // dijagnostika: koje su kolone još otvorene
                var t = sto.Tiket();
                string otvorene = t == null ? "?" : string.Join(",",
                    t.columns.Where(c => c.Typ != ColumnTyps.Sume && !c.IsEnd())
                             .Select(c => c.Typ.ToString()));
                Dnevnik.Poruka("BotJezgro", $"nema legalnog polja: bacanja={sto.Kockice.BrojBacanja}" +
                    $" rucno={sto.Kockice.IsRucnoBacanje} otvorene=[{otvorene}]");
                return true;
            });
            return false;
        }

        /// <summary>
        /// U igri parova provjerava prijedlog partnera; ako mozak da odluku nad prijedlogom,
        /// ona zamjenjuje polaznu odluku.
        /// </summary>
        private BotOdluka MozdaOdlukaNadPrijedlogom(IBotSto sto, Game partija, BotOdluka odluka, int korak)
        {
            // Rolls, null decisions and games that are not pairs pass through unchanged.
            if (partija == null || !partija.JeParovi || odluka == null || odluka.Akcija == BotAkcija.Bacaj) return odluka;
            var tiket = sto.Tiket();
            // The proposal is looked up by the ticket owner's PlayerId. With no ticket, no owner
            // or no proposal, the decision is kept.
            var prijedlog = tiket?.Igrac == null ? null : partija.Prijedlog(tiket.Igrac.PlayerId);
            if (prijedlog == null) return odluka;
            var potvrda = BotMozak.OdlukaNadPrijedlogom(tiket, sto.Kockice, prijedlog.ColumnTyp, prijedlog.RowTyp, prijedlog.Value);
            if (potvrda == null) return odluka;
            // isti only selects the log text; the confirmed decision replaces the original in both
            // cases.
            bool isti = potvrda.Kolona.Typ == prijedlog.ColumnTyp && potvrda.Red == prijedlog.RowTyp;
            Dnevnik.Dij("Bot." + arg.Nick, $"korak {korak}: prijedlog {prijedlog.ColumnTyp}/{prijedlog.RowTyp}={prijedlog.Value}" +
                $" -> {(isti ? "potvrda" : "preusmjeravam u " + potvrda.Kolona.Typ + "/" + potvrda.Red)}");
            return potvrda;
        }

        /// <summary>
        /// Sets five hold flags from zadrzi, and the sixth only when there are at least six dice.
        /// So zadrzi needs at least five entries, or six with six dice. Null holds or dice leave
        /// the previous locks as they are.
        /// </summary>
        private static void PostaviZadrzane(IBotSto sto, bool[] zadrzi)
        {
            var kockice = sto.Kockice;
            if (zadrzi == null || kockice == null) return;
            kockice.KockaLock1 = zadrzi[0]; kockice.KockaLock2 = zadrzi[1];
            kockice.KockaLock3 = zadrzi[2]; kockice.KockaLock4 = zadrzi[3];
            kockice.KockaLock5 = zadrzi[4];
            if (kockice.BrojKockica >= 6) kockice.KockaLock6 = zadrzi[5];
        }

        /// <summary>
        /// Returns 0, no planned interrupt, for Nema, GlaveStepen, SilaCinjenicna or a non-creator.
        /// Otherwise the interrupt comes after max(2, BrojKolona) writes: 1 column gives 2 and 4
        /// columns give 4.
        /// </summary>
        private int OdrediPrekid(Varijanta v)
        {
            var p = (Prekid)v.Prekid;
            if (p == Prekid.Nema || p == Prekid.GlaveStepen || p == Prekid.SilaCinjenicna || !arg.Kreator) return 0;
            return Math.Max(2, v.BrojKolona);
        }

        /// <summary>
        /// Predaja resigns and waits 1.5 seconds, and Nestanak shuts the host with code 0 without
        /// resigning. Any other value does nothing, and Odigraj returns either way.
        /// </summary>
        private async Task IzvediPrekid(Game partija, Prekid prekid)
        {
            switch (prekid)
            {
                case Prekid.Predaja:
                    await Facade.Facade.Instance.GameResign(partija.GameId);
                    await Task.Delay(1500);
                    break;
                case Prekid.Nestanak:
                    // bot prekida rad bez predaje
                    okruzenje.Ugasi(0);
                    break;
            }
        }

        private async Task Razmisli()
        {
            // A base delay of 400 to 1599 ms is divided by Brzina, clamped to at least 0.1, with a
            // 20 ms floor. For example, 1000 ms at speed 2 gives 500 ms, and speed 0 makes the
            // delay ten times longer.
            int ms = 400 + rnd.Next(1200);
            await Task.Delay(Math.Max(20, (int)(ms / Math.Max(0.1, arg.Brzina))));
        }

        /// <summary>
        /// Result of one step's UI work, read by the outer loop in OdigrajJedanPotez.
        /// </summary>
        private enum KorakIshod { NijeMoglo, Bacaj, Najavljeno, Upisano }
    }
}
