/*
 * Wraps the message endpoints of the HTTP API and sends the logged-in player's id from GlobalCache
 * with every request, so a user must be logged in before any call. The list reads fall back to an
 * empty list when the API returns null.
 */
using Common;

namespace Businnes.Service;

public class MessageService
{
    public static async Task<int> AddMessage(Message msg)
    {
        var r = await Api.PostJson<MsgAddedResp>("api/messages", new { playerId = GlobalCache.Instance.LoggedUser.PlayerId, messageTyp = (int)msg.messageTyp, contextKomeId = msg.ContextKomeId, msg = msg.Msg });
        // Yields 0 when the response body is null.
        return r?.MsgId ?? 0;
    }

    public static async Task<List<Message>> GetPending()
    {
        return await Api.GetJson<List<Message>>($"api/messages/pending?playerId={GlobalCache.Instance.LoggedUser.PlayerId}") ?? new List<Message>();
    }

    public static async Task<List<Message>> GetPrivateHistory()
    {
        return await Api.GetJson<List<Message>>($"api/messages/private?playerId={GlobalCache.Instance.LoggedUser.PlayerId}") ?? new List<Message>();
    }

    public static async Task ClosePrivate(int otherId)
    {
        await Api.PostJson("api/messages/private/close", new { playerId = GlobalCache.Instance.LoggedUser.PlayerId, otherPlayerId = otherId });
    }

    /// <summary>
    /// Holds the response body, which is read only for its MsgId value.
    /// </summary>
    private class MsgAddedResp { public int MsgId { get; set; } }
}
