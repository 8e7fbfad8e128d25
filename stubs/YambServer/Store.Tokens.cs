// Part of the YambServer stand-in (see Program.cs): a player's token balance. Every area that
// spends or pays tokens goes through here, so the client hears the new balance (UpdateTokens).
namespace YambServer;

public partial class Store
{
    public int Tokens(int playerId)
    {
        lock (gate) return accounts.TryGetValue(playerId, out var a) ? a.Tokens : 0;
    }

    /// <summary>Takes the amount off the balance; false, and nothing taken, when it is not enough.</summary>
    public async Task<bool> Potrosi(int playerId, int amount)
    {
        int novo;
        lock (gate)
        {
            if (amount < 0 || !accounts.TryGetValue(playerId, out var a) || a.Tokens < amount) return false;
            novo = a.Tokens -= amount;
        }
        await Notify(playerId, "UpdateTokens", novo);
        return true;
    }

    /// <summary>Adds earned tokens (rewards, gifts received, a purchase that was paid).</summary>
    public async Task Dodaj(int playerId, int amount)
    {
        int novo;
        lock (gate)
        {
            if (!accounts.TryGetValue(playerId, out var a)) return;
            novo = a.Tokens += amount;
        }
        await Notify(playerId, "UpdateTokens", novo);
    }
}
