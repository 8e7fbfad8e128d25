// Part of the YambServer stand-in (see Program.cs): referral codes. Every account gets its own
// code at registration; an account registered with it remembers who invited it (InvitedBy).
namespace YambServer;

public partial class Store
{
    public Account FindByRefCode(string kod)
    {
        if (string.IsNullOrWhiteSpace(kod)) return null;
        lock (gate) return accounts.Values.FirstOrDefault(a => a.RefCode == kod.Trim().ToUpperInvariant());
    }
}
