/*
 * Data holders for a head-to-head record between two players. H2HResult totals wins, losses and
 * draws and keeps per-match H2HMec entries with each side's result.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// Rezultat head-to-head poređenja između dva igrača.
    /// </summary>
    public class H2HResult
    {
        public int Odigrano { get; set; }
        public int MojePobjede { get; set; }
        public int NjegovePobjede { get; set; }
        public int Nerjeseno { get; set; }
        public DateTime? ZadnjiDuel { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is non-null unless replaced.
        /// </summary>
        public List<H2HMec> Mecevi { get; set; } = new List<H2HMec>();
        public string ProtivnikNick { get; set; }

        /// <summary>
        /// Omits draws: 5 own wins and 2 opponent wins give "5:2".
        /// </summary>
        public string KratkiSkor => $"{MojePobjede}:{NjegovePobjede}";
    }

    public class H2HMec
    {
        public int GameId { get; set; }
        public DateTime Datum { get; set; }
        public int Typ { get; set; }
        public int Kombinacija { get; set; }
        public int MojRezultat { get; set; }
        public int NjegovRezultat { get; set; }
        public int Ishod { get; set; }
    }
}
