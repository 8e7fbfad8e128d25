/*
 * One award entry for a player: award id, counter, context string and last event time.
 */
using System;

namespace Common
{
    public class PlayerAward
    {
        public string AwardId { get; set; }
        public int Brojac { get; set; }
        public string Kontekst { get; set; }
        /// <summary>UTC trenutak zadnjeg događaja.</summary>
        public DateTime ZadnjiUtc { get; set; }
    }
}
