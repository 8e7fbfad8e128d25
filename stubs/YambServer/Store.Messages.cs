// Part of the YambServer stand-in (see Program.cs): chat messages, and per player those that could
// not be handed over live and wait for the next sign-in.
using Common;

namespace YambServer;

public partial class Store
{
    readonly List<Message> poruke = new();
    readonly Dictionary<int, List<Message>> naCekanju = new();

    /// <summary>M2: the waiting messages, handed over once.</summary>
    public List<Message> TakePending(int playerId)
    {
        lock (gate)
        {
            if (!naCekanju.Remove(playerId, out var lista)) return new();
            return lista;
        }
    }

    /// <summary>M3: the private messages the player sent or got.</summary>
    public List<Message> PrivateHistory(int playerId)
    {
        lock (gate) return poruke.Where(m => m.messageTyp == MessageTyp.OnePlayer && (m.PlayerId == playerId || m.ContextKomeId == playerId)).ToList();
    }
}
