/*
 * Records a player id with its last activity time and connection id.
 */
using System;

namespace Common
{
    public class Online
    {
        public int playerId;
        public DateTime lastActivity;
        public string ConnectionId;
    }
}
