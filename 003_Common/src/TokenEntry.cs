/*
 * Holds one token transaction record as public fields: player, time, type, context, amount and
 * status.
 */
using System;
namespace Common
{
    public class TokenEntry
    {
        public int tokenEntryId;
        public int playerId;
        public DateTime timeStamp;
        public TokenTransType transactionType;
        public int kontextId;
        public int amount;
        public TokenBayStatus entryStatus;
    }
}
