/*
 * Keeps static, process-wide lists of premium packages and token prices; the two Postavi methods
 * replace each list as a whole. It also computes game rewards and per-player package availability.
 * Availability is written onto the shared package objects, so it reflects the last player passed
 * in.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Common
{
    public class TokenManager
    {
        public static List<PramionPaket> pramionPaket = new List<PramionPaket>();
        public static List<CijenaTokena> cjenovnikTokena = new List<CijenaTokena>();
        public static string PutanjaIkona = "Resources\\Icons\\";

        


        public const int NagradaPoKoloni_1 = 1;
        public const int NagradaPoKoloni_2 = 2;

        

        /// <summary>
        /// Popunjava listu premium paketa.
        /// </summary>
        public static void PostaviPremiumPakete(List<PramionPaket> paketi)
        {
            pramionPaket.Clear();
            // Clearing first makes each call a full replacement; a null argument leaves the list
            // empty.
            if (paketi != null) pramionPaket.AddRange(paketi);
        }

        public static void PostaviCjenovnik(List<CijenaTokena> paketi)
        {
            cjenovnikTokena.Clear();
            if (paketi != null) cjenovnikTokena.AddRange(paketi);
        }

        public const int NaPocetkuTokeni = 500;
        
        /// <summary>Nagrada za zavrsenu partiju: kol × (1 ili 0.5) × broj kvalifikovanih strana.</summary>
        public static int GetNagraduZaPartiju(VrstaRangiranosti vrstaRangiranosti,
                                             int columnCount, int brojKvalifikovanihStrana)
        {
            // A zero or negative count pays nothing before the ranking kind is checked.
            if (brojKvalifikovanihStrana <= 0) return 0;
            double multiplikator;
            switch (vrstaRangiranosti)
            {
                case VrstaRangiranosti.Rangirana:
                case VrstaRangiranosti.ParoviRangirana:
                case VrstaRangiranosti.ParoviSlobodna:
                    multiplikator = 1.0;
                    break;

                case VrstaRangiranosti.Slobodna:
                    multiplikator = 0.5;
                    break;

                // Any other ranking kind uses multiplier 0, giving a reward of 0.
                default:
                    multiplikator = 0.0;
                    break;
            }

            double raw = columnCount * multiplikator * brojKvalifikovanihStrana;
            // For example, Slobodna with 3 columns and 1 side gives 1.5, which rounds away from
            // zero to 2; Rangirana with 3 columns and 2 sides gives 6.
            return (int)Math.Round(raw, MidpointRounding.AwayFromZero);
        }
        
        public static void PodesiDostupnostPaketa(Player player)
        {
            // Resetting every package first keeps flags from an earlier player from carrying over.
            foreach (PramionPaket paket in pramionPaket)
            {
                paket.IsDostupan = true;
            }
            foreach (PramionPaket paket in pramionPaket)
            {
                if (player.IsFriend||player.IsAdmin)
                {
                    paket.IsDostupan = false;
                }
                if (player.TokenCount < paket.kostaTokena)
                {
                    paket.IsDostupan = false;
                }
            }
        }
    }
}
