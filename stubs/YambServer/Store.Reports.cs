// Part of the YambServer stand-in (see Program.cs): reports of a club, a player or a message
// and messages to the administrator. Each player may file so many reports and contact
// messages a day (UTC), the settings Config:PrijaveDnevniLimit and Config:KontaktDnevniLimit; a
// message that Config:PrijaveZaSkrivanje different players reported is hidden (Store.Messages.cs).
// What an administrator would read is written to this console.
using Common;

namespace YambServer;

public partial class Store
{
    record Report(int ReporterId, int TargetType, int TargetId, int ReasonTyp, string Comment, DateTime Utc);
    record Kontakt(int PlayerId, string Text, DateTime Utc);

    /// <summary>ReportService.Meta, the targetType of a report.</summary>
    const int MetaKlub = 1, MetaIgrac = 2, MetaPoruka = 3;

    readonly List<Report> prijave = new();
    readonly List<Kontakt> kontakti = new();

    int Postavka(string ime) => config.GetValue<int>("Config:" + ime);

    /// <summary>
    /// 404 an unknown target, 429 the reporter's daily limit reached; a repeat of his report
    /// of the same target is not filed again (Duplikat). Sakriveno: this report hid the message.
    /// </summary>
    public async Task<(int Status, bool Duplikat, bool Sakriveno)> Prijavi(int reporterId, int targetType, int targetId, int reasonTyp, string comment)
    {
        Message poruka = null;
        lock (gate)
        {
            bool postoji = targetType switch
            {
                MetaKlub => Clubs().Any(c => c.ClubId == targetId),
                MetaIgrac => accounts.ContainsKey(targetId),
                MetaPoruka => (poruka = poruke.FirstOrDefault(m => m.MessageId == targetId)) != null,
                _ => false
            };
            if (!postoji) return (404, false, false);
            if (prijave.Any(p => p.ReporterId == reporterId && p.TargetType == targetType && p.TargetId == targetId)) return (200, true, false);
            if (prijave.Count(p => p.ReporterId == reporterId && p.Utc.Date == DateTime.UtcNow.Date) >= Postavka("PrijaveDnevniLimit")) return (429, false, false);
            prijave.Add(new Report(reporterId, targetType, targetId, reasonTyp, comment, DateTime.UtcNow));
            Console.WriteLine($"[report by {reporterId}] target {targetType}/{targetId}, reason {reasonTyp}: {comment}");
            if (poruka == null || prijave.Count(p => p.TargetType == MetaPoruka && p.TargetId == targetId) < Postavka("PrijaveZaSkrivanje"))
                return (200, false, false);
        }
        await SakrijPoruku(poruka);
        return (200, false, true);
    }

    /// <summary>400 an empty text, 429 the player's daily limit reached.</summary>
    public int PosaljiKontakt(int playerId, string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return 400;
        lock (gate)
        {
            if (kontakti.Count(k => k.PlayerId == playerId && k.Utc.Date == DateTime.UtcNow.Date) >= Postavka("KontaktDnevniLimit")) return 429;
            kontakti.Add(new Kontakt(playerId, text, DateTime.UtcNow));
        }
        Console.WriteLine($"[contact from {playerId}] {text}");
        return 200;
    }
}
