/*
 * Holds one chat message as settable properties; the two-argument constructor fills only the
 * player id and the text, leaving nick, ids, type and time at their defaults.
 */
using System;

namespace Common
{
    /// <summary>
    /// One chat message.
    /// </summary>
    public class Message
    {
        public string Nick { get; set; }
        public int MessageId { get; set; }
        public MessageTyp messageTyp { get; set; }
        public int ContextKomeId { get; set; }
        public int PlayerId { get; set; }
        public string Msg { get; set; }        // tekst poruke
        public DateTime CreateTime { get; set; }
        public Message() { }
        public Message(int playerId, string message) { this.PlayerId = playerId; this.Msg = message; }
    }
}
