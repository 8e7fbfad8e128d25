// Part of the YambServer stand-in (see Program.cs): chat messages, and per player those that could
// not be handed over live and wait for the next sign-in. A message goes to the players it is for:
// global to everyone signed in, a game's to its players and spectators, a private one to its
// addressee (the sender shows it himself), a club's and a club notice to the club's members.
// Moderation (Store.Reports.cs) hides a message: it leaves the history and the waiting lists, and
// those who got it are told (MessageHidden).
using Common;

namespace YambServer;

public partial class Store
{
    readonly List<Message> poruke = new();
    readonly Dictionary<int, List<Message>> naCekanju = new();
    /// <summary>(player, other player): the last id given out when the player closed their private chat.</summary>
    readonly Dictionary<(int, int), int> zatvoreniRazgovori = new();

    /// <summary>
    /// Records the message and sends it (MessageAdded) to those it is for; addressed players
    /// who are offline get it at their next sign-in (GET api/messages/pending). 400 a type a player can't send or an
    /// empty text, 404 an unknown game or addressee, 403 a game he neither plays nor watches, a
    /// club he is not in, or a club notice from a plain member.
    /// </summary>
    public async Task<(int Status, int MsgId)> AddMessage(Player from, MessageTyp typ, int komeId, string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return (400, 0);
        var poruka = new Message(from.PlayerId, text) { messageTyp = typ, ContextKomeId = komeId, Nick = from.NickName, CreateTime = DateTime.UtcNow };
        switch (typ)
        {
            case MessageTyp.Global:
                break;
            case MessageTyp.MyGame:
                if (FindGame(komeId) is not { } game) return (404, 0);
                if (!Igraci(game).Contains(from.PlayerId) && !Posmatraci(komeId).Contains(from.PlayerId)) return (403, 0);
                break;
            case MessageTyp.OnePlayer:
                lock (gate) if (!accounts.ContainsKey(komeId)) return (404, 0);
                if (komeId == from.PlayerId) return (400, 0);
                break;
            case MessageTyp.Club:
            case MessageTyp.ClubAnnounce:
                var klub = MyClubs(from.PlayerId).FirstOrDefault(k => k.ClubId == komeId);
                if (klub == null || typ == MessageTyp.ClubAnnounce && klub.MojaUloga == ClubRole.Clan) return (403, 0);
                break;
            default:
                return (400, 0);
        }
        poruka.MessageId = NewId();
        var primaoci = Primaoci(poruka);
        lock (gate)
        {
            poruke.Add(poruka);
            foreach (int id in primaoci.Where(id => typ != MessageTyp.Global && !connections.Values.Any(c => c.PlayerId == id)))
            {
                if (!naCekanju.TryGetValue(id, out var lista)) naCekanju[id] = lista = new();
                lista.Add(poruka);
            }
        }
        foreach (int id in primaoci) await Notify(id, "MessageAdded", poruka);
        return (200, poruka.MessageId);
    }

    /// <summary>Who a message is for: everyone signed in, the game's players and spectators, the addressee, the club's members.</summary>
    List<int> Primaoci(Message m)
    {
        switch (m.messageTyp)
        {
            case MessageTyp.Global:
                lock (gate) return connections.Values.Select(c => c.PlayerId).Distinct().ToList();
            case MessageTyp.MyGame:
                var game = FindGame(m.ContextKomeId);
                return (game == null ? new List<int>() : Igraci(game)).Concat(Posmatraci(m.ContextKomeId)).Append(m.PlayerId).Distinct().ToList();
            case MessageTyp.OnePlayer:
                return new() { m.ContextKomeId };
            default:
                return ClubMemberIds(m.ContextKomeId);
        }
    }

    /// <summary>
    /// A moderated message leaves the history and the waiting lists; its readers and its sender
    /// are told (MessageHidden), and the sender gets a notice why (SystemNotice).
    /// </summary>
    async Task SakrijPoruku(Message m)
    {
        lock (gate)
        {
            poruke.Remove(m);
            foreach (var lista in naCekanju.Values) lista.Remove(m);
        }
        foreach (int id in Primaoci(m).Append(m.PlayerId).Distinct()) await Notify(id, "MessageHidden", m.MessageId);
        await Notify(m.PlayerId, "SystemNotice", "Your message \"" + m.Msg + "\" was hidden after other players reported it.");
    }

    /// <summary>The waiting messages, handed over once.</summary>
    public List<Message> TakePending(int playerId)
    {
        lock (gate)
        {
            if (!naCekanju.Remove(playerId, out var lista)) return new();
            return lista;
        }
    }

    /// <summary>The private messages the player sent or got, less those of the chats he closed before them.</summary>
    public List<Message> PrivateHistory(int playerId)
    {
        lock (gate)
            return poruke.Where(m => m.messageTyp == MessageTyp.OnePlayer && (m.PlayerId == playerId || m.ContextKomeId == playerId))
                .Where(m => m.MessageId > zatvoreniRazgovori.GetValueOrDefault((playerId, m.PlayerId == playerId ? m.ContextKomeId : m.PlayerId)))
                .ToList();
    }

    /// <summary>The player closes his private chat with the other; its messages so far stay out of his history.</summary>
    public void ClosePrivate(int playerId, int otherId)
    {
        lock (gate) zatvoreniRazgovori[(playerId, otherId)] = lastId;
    }
}
