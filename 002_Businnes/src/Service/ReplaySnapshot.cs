/*
 * Pairs a Game with a list of Move values; Potezi starts empty, not null.
 */
using System.Collections.Generic;
using Common;

namespace Businnes.Service
{
    public class ReplaySnapshot
    {
        public Game Game { get; set; }
        public List<Move> Potezi { get; set; } = new();
    }
}
