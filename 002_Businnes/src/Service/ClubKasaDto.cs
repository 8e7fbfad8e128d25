/*
 * Holds a balance, two prices and two lists of ClubKasaRed rows; both lists start empty rather
 * than null.
 */
using System.Collections.Generic;
using Common;

namespace Businnes.Service
{
    public class ClubKasaDto
    {
        public int Stanje { get; set; }
        public int CijenaSljedecegNivoa { get; set; }
        public int CijenaPromjeneImena { get; set; }
        public List<ClubKasaRed> Donatori { get; set; } = new();
        public List<ClubKasaRed> Promjene { get; set; } = new();
    }
}
