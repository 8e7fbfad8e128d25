// Part of the YambServer stand-in (see Program.cs): the token shop. This stand-in takes
// no money: no checkout is opened and a token purchase is credited only for a payment marked made,
// which only a test's own call does (OznaciUplatu). Premium and gifts are paid in tokens.
// What it offers comes from the settings: Config:TokenPaketi / Config:PremiumPaketi (the price
// lists api/config sends) and Shop (the offers, the gift limit, the return bonus, the promo packs).
// - Return bonus ("bonus za povratak"): a player who comes online after Shop:BonusZaPovratak:NakonDana
//   days away has Shop:BonusZaPovratak:Tokena tokens waiting, until claimed.
// - Promo packs ("nagrada za kontinuitet"): free tokens for Shop:PromoPaketi[].DanaZaredom days
//   in a row online, up to today; each pack once per player.
namespace YambServer;

public partial class Store
{
    public record PremiumPaket(int Dana, int Tokena);
    public record Promo(string Id, int Tokena, string Tekst, int DanaZaredom);
    public record Poklon(bool Ok, int Preostalo, bool NemaDovoljno);

    // payments marked made and not yet credited; tokens given as gifts per (giver, day); the
    // waiting return bonus; the days each player was online; the promo packs each one claimed
    readonly List<(int PlayerId, int Tokena)> uplate = new();
    readonly Dictionary<(int, DateOnly), int> poklonjeno = new();
    readonly Dictionary<int, int> bonusi = new();
    readonly Dictionary<int, HashSet<DateOnly>> daniOnline = new();
    readonly HashSet<(int, string)> preuzetiPromo = new();

    static DateOnly Danas => DateOnly.FromDateTime(DateTime.UtcNow);

    /// <summary>
    /// The payment provider's word that the player paid for this many tokens. No client can say
    /// so: only a test calls this.
    /// </summary>
    public void OznaciUplatu(int playerId, int tokena)
    {
        lock (gate) uplate.Add((playerId, tokena));
    }

    /// <summary>Credits the tokens of a payment marked made; false, and nothing credited, without one.</summary>
    public async Task<bool> KupiTokene(int playerId, int tokena)
    {
        lock (gate)
            if (!uplate.Remove((playerId, tokena))) return false;
        await Dodaj(playerId, tokena);
        return true;
    }

    /// <summary>Premium from now, or from the end of the Premium already held; the player hears the new end.</summary>
    public Task ProduziPremium(int playerId, int dana)
    {
        DateTime? sada;
        lock (gate) sada = accounts[playerId].PremiumTo;
        return SetPremium(playerId, (sada > DateTime.UtcNow ? sada.Value : DateTime.UtcNow).AddDays(dana));
    }

    /// <summary>200, 400 for a package not on the price list, 402 for too few tokens.</summary>
    public async Task<int> KupiPremium(int playerId, int dana, int tokena)
    {
        var paketi = config.GetSection("Config:PremiumPaketi").Get<List<PremiumPaket>>() ?? new();
        if (!paketi.Contains(new PremiumPaket(dana, tokena))) return 400;
        if (!await Potrosi(playerId, tokena)) return 402;
        await ProduziPremium(playerId, dana);
        return 200;
    }

    /// <summary>Preostalo is what the giver may still give today.</summary>
    public async Task<Poklon> PokloniTokene(int od, int kome, int iznos)
    {
        int preostalo;
        var kljuc = (od, Danas);
        lock (gate)
        {
            preostalo = config.GetValue("Shop:PoklonDnevniLimit", 100) - poklonjeno.GetValueOrDefault(kljuc);
            if (iznos > preostalo) return new Poklon(false, preostalo, false);
            poklonjeno[kljuc] = poklonjeno.GetValueOrDefault(kljuc) + iznos;
        }
        if (!await Potrosi(od, iznos))
        {
            lock (gate) poklonjeno[kljuc] -= iznos;
            return new Poklon(false, preostalo, true);
        }
        await Dodaj(kome, iznos);
        return new Poklon(true, preostalo - iznos, false);
    }

    /// <summary>Shop:PoklonPremium:Dana days of Premium for Shop:PoklonPremium:Tokena tokens; false for too few tokens.</summary>
    public async Task<bool> PokloniPremium(int od, int kome)
    {
        if (!await Potrosi(od, config.GetValue("Shop:PoklonPremium:Tokena", 60))) return false;
        await ProduziPremium(kome, config.GetValue("Shop:PoklonPremium:Dana", 1));
        return true;
    }

    /// <summary>A player came online (Bind, under the lock): the day is noted, and a long absence earns the return bonus.</summary>
    void Dosao(Account a)
    {
        int id = a.Player.PlayerId, nakon = config.GetValue("Shop:BonusZaPovratak:NakonDana", 0);
        DaniOnline(id).Add(Danas);
        if (nakon > 0 && a.OtisaoUtc < DateTime.UtcNow.AddDays(-nakon))
            bonusi[id] = config.GetValue("Shop:BonusZaPovratak:Tokena", 0);
    }

    HashSet<DateOnly> DaniOnline(int playerId)
    {
        lock (gate) return daniOnline.TryGetValue(playerId, out var d) ? d : daniOnline[playerId] = new();
    }

    public int Bonus(int playerId)
    {
        lock (gate) return bonusi.GetValueOrDefault(playerId);
    }

    /// <summary>The bonus credited, 0 when none was waiting.</summary>
    public async Task<int> PreuzmiBonus(int playerId)
    {
        int iznos;
        lock (gate)
            if (!bonusi.Remove(playerId, out iznos) || iznos <= 0) return 0;
        await Dodaj(playerId, iznos);
        return iznos;
    }

    /// <summary>The promo packs the player may claim now.</summary>
    public List<Promo> PromoPaketi(int playerId)
    {
        lock (gate)
        {
            var dani = DaniOnline(playerId);
            dani.Add(Danas);
            int zaredom = 0;
            while (dani.Contains(Danas.AddDays(-zaredom))) zaredom++;
            return (config.GetSection("Shop:PromoPaketi").Get<List<Promo>>() ?? new())
                .Where(p => p.DanaZaredom <= zaredom && !preuzetiPromo.Contains((playerId, p.Id))).ToList();
        }
    }

    /// <summary>The tokens of the pack, 0 when the player may not claim it.</summary>
    public async Task<int> PreuzmiPromo(int playerId, string promoId)
    {
        Promo p;
        lock (gate)
        {
            p = PromoPaketi(playerId).FirstOrDefault(x => x.Id == promoId);
            if (p == null) return 0;
            preuzetiPromo.Add((playerId, p.Id));
        }
        await Dodaj(playerId, p.Tokena);
        return p.Tokena;
    }
}
