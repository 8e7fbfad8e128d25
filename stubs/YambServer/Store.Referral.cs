// Part of the YambServer stand-in (see Program.cs): referral codes. Every account gets its own
// code at registration; an account registered with it remembers who invited it (InvitedBy).
// An invitee stays Pending until he finishes his first ranked game; the inviter then has
// Referral:RokIzboraDana days to choose one of the schemes Referral:Seme (Awaiting, Expired once
// the time is up). A chosen scheme (Active) pays its Iznos for each ISO week, from the week of the
// choice, in which the invitee finished a game, for Sedmica such weeks (then Expired); what is due
// is credited (Store.Dodaj) when the inviter's referrals are read or a scheme is chosen.
using Common;

namespace YambServer;

public partial class Store
{
    /// <summary>A chosen scheme: from when it counts and how much of it has been paid.</summary>
    class ReferralIzbor
    {
        public ReferralShema Shema;
        public DateTime Od;
        public int Isplaceno;
    }

    // invitee's id (the ReferralId) -> the scheme his inviter chose
    readonly Dictionary<int, ReferralIzbor> referralIzbori = new();

    public Account FindByRefCode(string kod)
    {
        if (string.IsNullOrWhiteSpace(kod)) return null;
        lock (gate) return accounts.Values.FirstOrDefault(a => a.RefCode == kod.Trim().ToUpperInvariant());
    }

    List<ReferralShema> ReferralSeme() => config.GetSection("Referral:Seme").Get<List<ReferralShema>>() ?? new();

    static DateTime PocetakSedmice(DateTime utc) => QuestPeriod.IsoWeekStart(QuestPeriod.IsoWeekKey(utc));

    /// <summary>The invitee's row as his inviter sees it.</summary>
    ReferralRed ReferralRed(Account pozvani)
    {
        var sad = DateTime.UtcNow;
        var igre = ZavrseneOd(pozvani.Player.PlayerId, DateTime.MinValue);
        var r = new ReferralRed
        {
            ReferralId = pozvani.Player.PlayerId, InvitedNick = pozvani.Player.NickName, Status = (int)ReferralStatus.Pending,
            OdigraoOveSedmice = igre.Any(x => x.Game.EndTime >= PocetakSedmice(sad)), ZadnjiAktivanUtc = igre.Max(x => x.Game.EndTime),
        };
        ReferralIzbor izbor;
        lock (gate) izbor = referralIzbori.GetValueOrDefault(pozvani.Player.PlayerId);
        if (izbor == null)
        {
            var prva = igre.Where(x => x.Game.Rangiranost is VrstaRangiranosti.Rangirana or VrstaRangiranosti.ParoviRangirana).Min(x => x.Game.EndTime);
            if (prva == null) return r;
            r.ChoiceDeadlineUtc = prva.Value.AddDays(config.GetValue("Referral:RokIzboraDana", 14));
            r.Status = (int)(sad > r.ChoiceDeadlineUtc ? ReferralStatus.Expired : ReferralStatus.Awaiting);
            return r;
        }
        r.Shema = izbor.Shema.Sifra;
        r.WeeksTotal = izbor.Shema.Sedmica;
        r.PerWeek = izbor.Shema.Iznos;
        r.Plafon = izbor.Shema.Plafon;
        r.WeeksCounted = Math.Min(r.WeeksTotal, igre.Where(x => x.Game.EndTime >= izbor.Od).Select(x => PocetakSedmice(x.Game.EndTime.Value)).Distinct().Count());
        r.TotalEarned = r.WeeksCounted * r.PerWeek;
        r.Status = (int)(r.WeeksCounted < r.WeeksTotal ? ReferralStatus.Active : ReferralStatus.Expired);
        return r;
    }

    /// <summary>The player's code, the schemes and his invitees; what their schemes owe him is paid first.</summary>
    public async Task<ReferralResponse> Referral(int playerId)
    {
        List<Account> pozvani;
        string kod;
        lock (gate)
        {
            kod = accounts[playerId].RefCode;
            pozvani = accounts.Values.Where(a => a.InvitedBy == playerId).OrderBy(a => a.CreatedUtc).ToList();
        }
        var redovi = pozvani.Select(ReferralRed).ToList();
        int duguje = 0;
        lock (gate)
            foreach (var r in redovi.Where(r => r.Shema != null))
            {
                var izbor = referralIzbori[r.ReferralId];
                duguje += r.TotalEarned - izbor.Isplaceno;
                izbor.Isplaceno = r.TotalEarned;
            }
        if (duguje > 0) await Dodaj(playerId, duguje);
        return new ReferralResponse
        {
            MojKod = kod, Seme = ReferralSeme(), Redovi = redovi,
            RegruterBroj = redovi.Count(r => r.Status != (int)ReferralStatus.Pending),
            BrojNovih = redovi.Count(r => r.Status == (int)ReferralStatus.Awaiting),
        };
    }

    /// <summary>404 not the caller's invitee, 409 not waiting for a choice, 400 no such scheme.</summary>
    public async Task<int> IzaberiReferralShemu(int playerId, int referralId, string sifra)
    {
        Account pozvani;
        lock (gate) pozvani = accounts.GetValueOrDefault(referralId);
        if (pozvani == null || pozvani.InvitedBy != playerId) return 404;
        if (ReferralRed(pozvani).Status != (int)ReferralStatus.Awaiting) return 409;
        if (ReferralSeme().FirstOrDefault(s => s.Sifra == sifra) is not { } shema) return 400;
        lock (gate)
        {
            if (referralIzbori.ContainsKey(referralId)) return 409;
            referralIzbori[referralId] = new ReferralIzbor { Shema = shema, Od = PocetakSedmice(DateTime.UtcNow) };
        }
        await Referral(playerId);
        return 200;
    }
}
