// Part of the YambServer stand-in (see Program.cs): the rank lists, read from the finished
// games' results (each seat's final Score, Store.Play.cs). A list counts the ranked games finished
// in its period (global, this UTC month, this ISO week): "2" the one-on-one ones (Rangirana), "2v2"
// those of pairs (ParoviRangirana, one row a team, the anchor's score). For one column set:
// Najbolji ranks each player (or pair) by his best result, TopN by the sum of his best
// Config:RangTopNPartija. The main table (kombinacija -1) ranks each player by the sum of his best
// results over the column sets; the clubs' list each club by the sum of its members' main-table
// scores; "favorites" keeps the caller and his favourites. Each list shows its first
// Config:RangTopXIgraca rows and the caller's own row; its rewards are those Config:RangNagrade
// names for it (Period, BrojIgraca, Kombinacija, Metrika Najbolji or TopN).
using Common;

namespace YambServer;

public partial class Store
{
    public const int KombinacijaKompozit = -1;

    public class RangListaDto
    {
        public string Period { get; set; }
        public List<RangRed> Najbolji { get; set; } = new();
        public List<RangRed> TopN { get; set; } = new();
        public RangRed MojNajbolji { get; set; }
        public RangRed MojTopN { get; set; }
        public List<int> NagradaNajbolji { get; set; } = new();
        public List<int> NagradaTopN { get; set; } = new();
    }

    /// <summary>A row as the client's RangRedDto reads it.</summary>
    public class RangRed
    {
        public int Rang { get; set; }
        public string Igrac { get; set; }
        public string AvatarRef { get; set; } = "1";
        public string Country { get; set; } = "yamb";
        public int PlayerId1 { get; set; }
        public int PlayerId2 { get; set; }
        public int Rezultat { get; set; }
        public DateTime? Datum { get; set; }
        public int GameId { get; set; }
        public bool JeKlub { get; set; }
        public int AvatarKind { get; set; }
        public int AvatarFrame { get; set; }
    }

    /// <summary>One result: a player (or a pair, PlayerId2) in one finished game.</summary>
    record Rezultat(int PlayerId1, int PlayerId2, int Bodovi, DateTime Datum, int GameId, KombinacijaName Kombinacija);

    static string RangPeriod(string period, DateTime sad, out DateTime od)
    {
        od = DateTime.MinValue;
        if (period == "mjesec") od = new DateTime(sad.Year, sad.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        if (period == "sedmica") od = PocetakSedmice(sad);
        return period switch { "mjesec" => $"{sad:yyyy-MM}", "sedmica" => QuestPeriod.IsoWeekKey(sad), _ => "global" };
    }

    List<Rezultat> Rezultati(bool parovi, DateTime od)
    {
        var vrsta = parovi ? VrstaRangiranosti.ParoviRangirana : VrstaRangiranosti.Rangirana;
        var r = new List<Rezultat>();
        foreach (var g in Games().Where(g => g.Status == GameStatuses.Zavrseno && g.Rangiranost == vrsta && g.EndTime >= od))
        {
            var ostali = g.MetaDateListaProtivnika.Where(m => m.LocalStatus != GameLocalStatuses.Napustio).ToList();
            if (!parovi)
                r.AddRange(ostali.Select(m => new Rezultat(m.PlayerId, 0, m.Score, g.EndTime.Value, g.GameId, g.SelektovanaKombinacija)));
            else
                foreach (var tim in ostali.GroupBy(m => Game.TimZaPoRedu(m.PoReduIgrac)))
                {
                    var sidro = tim.OrderBy(m => m.PoReduIgrac).First();
                    int partner = tim.FirstOrDefault(m => m != sidro)?.PlayerId ?? 0;
                    r.Add(new Rezultat(sidro.PlayerId, partner, tim.Max(m => m.Score), g.EndTime.Value, g.GameId, g.SelektovanaKombinacija));
                }
        }
        return r;
    }

    /// <summary>Scope svi, favorites or club. The caller's own rows only for a signed-in caller (playerId above 0).</summary>
    public RangListaDto RangLista(int playerId, string brojIgraca, int kombinacija, string period, string scope)
    {
        var lista = new RangListaDto { Period = RangPeriod(period, DateTime.UtcNow, out var od) };
        bool parovi = brojIgraca == "2v2" && kombinacija != KombinacijaKompozit && scope != "club";
        var rezultati = Rezultati(parovi, od);
        int topN = config.GetValue("Config:RangTopNPartija", 5), topX = config.GetValue("Config:RangTopXIgraca", 50);
        List<RangRed> najbolji, zbirovi = new();
        lock (gate)
        {
            if (scope == "favorites")
            {
                var moji = FavoriteIds(playerId).Append(playerId).ToHashSet();
                rezultati = rezultati.Where(x => moji.Contains(x.PlayerId1) || moji.Contains(x.PlayerId2)).ToList();
            }
            // Each player's (pair's) results, his best result first, the earlier one first among equal ones.
            var poIgracu = rezultati.GroupBy(x => (Math.Min(x.PlayerId1, x.PlayerId2 == 0 ? x.PlayerId1 : x.PlayerId2), Math.Max(x.PlayerId1, x.PlayerId2)))
                .Select(x => x.OrderByDescending(y => y.Bodovi).ThenBy(y => y.Datum).ToList()).ToList();
            if (kombinacija == KombinacijaKompozit || scope == "club")
            {
                // The main table: the sum of each player's best result in each column set.
                var glavna = poIgracu.Select(x => (x[0], x.GroupBy(y => y.Kombinacija).Sum(k => k.Max(y => y.Bodovi)))).ToList();
                najbolji = scope == "club" ? Klubovi(glavna) : glavna.Select(x => Red(x.Item1, x.Item2, null, 0)).ToList();
            }
            else
            {
                poIgracu = poIgracu.Select(x => x.Where(y => (int)y.Kombinacija == kombinacija).ToList()).Where(x => x.Count > 0).ToList();
                najbolji = poIgracu.Select(x => Red(x[0], x[0].Bodovi, x[0].Datum, x[0].GameId)).ToList();
                zbirovi = poIgracu.Select(x => Red(x[0], x.Take(topN).Sum(y => y.Bodovi), null, 0)).ToList();
            }
            int mojKlub = accounts.GetValueOrDefault(playerId)?.Player.ClubId ?? 0;
            (lista.Najbolji, lista.MojNajbolji) = Poredaj(najbolji, topX, scope == "club" ? r => r.PlayerId1 == mojKlub && mojKlub > 0 : r => r.PlayerId1 == playerId || r.PlayerId2 == playerId);
            (lista.TopN, lista.MojTopN) = Poredaj(zbirovi, topX, r => r.PlayerId1 == playerId || r.PlayerId2 == playerId);
        }
        lista.NagradaNajbolji = Nagrade(period, brojIgraca, kombinacija, "Najbolji");
        lista.NagradaTopN = Nagrade(period, brojIgraca, kombinacija, "TopN");
        return lista;
    }

    /// <summary>The highest first, the earlier date first among equal ones; ranks from 1; the first topX and the caller's row.</summary>
    static (List<RangRed>, RangRed) Poredaj(List<RangRed> redovi, int topX, Func<RangRed, bool> moj)
    {
        redovi = redovi.OrderByDescending(r => r.Rezultat).ThenBy(r => r.Datum ?? DateTime.MaxValue).ThenBy(r => r.Igrac).ToList();
        for (int i = 0; i < redovi.Count; i++) redovi[i].Rang = i + 1;
        return (redovi.Take(topX).ToList(), redovi.FirstOrDefault(moj));
    }

    RangRed Red(Rezultat x, int bodovi, DateTime? datum, int gameId)
    {
        var p = accounts[x.PlayerId1].Player;
        return new RangRed
        {
            Igrac = x.PlayerId2 == 0 ? p.NickName : p.NickName + " & " + accounts[x.PlayerId2].Player.NickName, PlayerId1 = x.PlayerId1, PlayerId2 = x.PlayerId2,
            Rezultat = bodovi, Datum = datum, GameId = gameId, AvatarRef = p.AvatarRef, AvatarKind = p.AvatarKind, AvatarFrame = p.AvatarFrame, Country = p.Country,
        };
    }

    /// <summary>The clubs' list: each club with a member on the main table, by the sum of its members' scores there.</summary>
    List<RangRed> Klubovi(List<(Rezultat Igrac, int Bodovi)> glavna) =>
        Clubs().Select(k => (k, glavna.Where(x => k.Clanovi.Any(c => c.PlayerId == x.Igrac.PlayerId1)).ToList())).Where(x => x.Item2.Count > 0)
            .Select(x => new RangRed { Igrac = x.k.Name, PlayerId1 = x.k.ClubId, JeKlub = true, Rezultat = x.Item2.Sum(y => y.Bodovi), AvatarKind = x.k.AvatarKind, AvatarRef = x.k.AvatarRef, Country = null })
            .ToList();

    List<int> Nagrade(string period, string brojIgraca, int kombinacija, string metrika) =>
        config.GetSection("Config:RangNagrade").GetChildren().FirstOrDefault(n => n["Period"] == period && n["BrojIgraca"] == brojIgraca
            && n.GetValue<int>("Kombinacija") == kombinacija && string.Equals(n["Metrika"], metrika, StringComparison.OrdinalIgnoreCase))
            ?.GetSection("Nagrada").Get<List<int>>() ?? new();
}
