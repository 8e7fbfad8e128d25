// Part of the YambServer stand-in (see Program.cs): the weekly quests. The quests of a
// week (ISO week, UTC: Common.QuestPeriod) come from the setting "Zadaci" (Sedmicni: the week's
// quests, Bonus: one more; each Id, Grupa = QuestGroup, Cilj, Nagrada in tokens). Progress is read
// from the games the player finished this week (status Zavrseno, a seat he did not leave), as the
// client's texts ZadatakOpis<Grupa> say: Angazman every game, Socijalno a game with other players,
// Vjestina a game with other players he won (Pobijedio), Sirina the kinds of game (Game.Typ), Klub
// a game he sat in as a club member. A finished quest's reward is credited once (Store.Dodaj).
using Common;

namespace YambServer;

public partial class Store
{
    /// <summary>One quest of the settings.</summary>
    public class ZadatakInfo
    {
        public string Id { get; set; }
        public QuestGroup Grupa { get; set; }
        public int Cilj { get; set; }
        public int Nagrada { get; set; }
    }

    // playerId -> the ids of the quests claimed ("week:id")
    readonly Dictionary<int, HashSet<string>> preuzetiZadaci = new();

    /// <summary>The games the player finished since the given time, each with his seat (not the seats of those who left).</summary>
    List<(Game Game, GameHasPlayer Ja)> ZavrseneOd(int playerId, DateTime od) =>
        Games().Where(g => g.Status == GameStatuses.Zavrseno && g.EndTime >= od)
            .Select(g => (g, g.MetaDateListaProtivnika.FirstOrDefault(m => m.PlayerId == playerId && m.LocalStatus != GameLocalStatuses.Napustio)))
            .Where(x => x.Item2 != null).ToList();

    static int Napredak(QuestGroup grupa, List<(Game Game, GameHasPlayer Ja)> partije) => grupa switch
    {
        QuestGroup.Angazman => partije.Count,
        QuestGroup.Socijalno => partije.Count(x => x.Game.MetaDateListaProtivnika.Count > 1),
        QuestGroup.Vjestina => partije.Count(x => x.Game.MetaDateListaProtivnika.Count > 1 && x.Ja.LocalStatus == GameLocalStatuses.Pobijedio),
        QuestGroup.Sirina => partije.Select(x => x.Game.Typ).Distinct().Count(),
        QuestGroup.Klub => partije.Count(x => x.Ja.ClubId > 0),
        _ => 0,
    };

    /// <summary>The player's quests of this week with their progress.</summary>
    public QuestsResponse Quests(int playerId)
    {
        string sedmica = QuestPeriod.IsoWeekKey(DateTime.UtcNow);
        var pocetak = QuestPeriod.IsoWeekStart(sedmica);
        var partije = ZavrseneOd(playerId, pocetak);
        bool bezKluba;
        HashSet<string> preuzeti;
        lock (gate)
        {
            bezKluba = accounts[playerId].Player.ClubId == 0;
            preuzeti = preuzetiZadaci.TryGetValue(playerId, out var p) ? p.ToHashSet() : new();
        }
        QuestDto Dto(ZadatakInfo z)
        {
            string id = sedmica + ":" + z.Id;
            int napredak = Napredak(z.Grupa, partije);
            return new QuestDto
            {
                QuestId = id, Grupa = (int)z.Grupa, OpisKljuc = "ZadatakOpis" + z.Grupa, Napredak = Math.Min(napredak, z.Cilj), Cilj = z.Cilj,
                Nagrada = z.Nagrada, Zavrsen = napredak >= z.Cilj, Preuzet = preuzeti.Contains(id), TraziKlub = z.Grupa == QuestGroup.Klub && bezKluba,
            };
        }
        var r = new QuestsResponse
        {
            Period = sedmica, KrajUtc = pocetak.AddDays(7),
            Zadaci = (config.GetSection("Zadaci:Sedmicni").Get<List<ZadatakInfo>>() ?? new()).Select(Dto).ToList(),
            Bonus = config.GetSection("Zadaci:Bonus").Get<ZadatakInfo>() is { } b ? Dto(b) : null,
        };
        r.BrojNepreuzetih = r.Zadaci.Append(r.Bonus).Count(z => z is { Zavrsen: true, Preuzet: false });
        return r;
    }

    /// <summary>
    /// Credits a finished quest of this week that is not yet claimed; the tokens credited, 0 for
    /// one that is unknown, of another week, unfinished or claimed.
    /// </summary>
    public async Task<int> ClaimQuest(int playerId, string questId)
    {
        var z = Quests(playerId) is var r ? r.Zadaci.Append(r.Bonus).FirstOrDefault(q => q != null && q.QuestId == questId) : null;
        if (z is not { Zavrsen: true, Preuzet: false }) return 0;
        lock (gate)
        {
            if (!preuzetiZadaci.TryGetValue(playerId, out var p)) preuzetiZadaci[playerId] = p = new();
            if (!p.Add(questId)) return 0;
        }
        await Dodaj(playerId, z.Nagrada);
        return z.Nagrada;
    }

    /// <summary>How many of the week's quests (the bonus aside) the player has finished: what a club's quest bonus counts.</summary>
    public int ZavrsenihZadataka(int playerId) => Quests(playerId).Zadaci.Count(z => z.Zavrsen);
}
