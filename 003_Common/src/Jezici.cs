/*
 * Normalizes culture or language names to the app's supported codes and turns them into
 * CultureInfo objects for formatting. Kod is the single mapping point: Kultura and Datum both pass
 * their input through it, so any input is first reduced to a supported code, with sr-Latn as the
 * fallback.
 */
using System;
using System.Globalization;

namespace Common
{
    /// <summary>
    /// Podržani jezici aplikacije:
    /// sr-Latn, sr, en, de, hr, fr, bs, sv, nb, da, es, sl, mk i sr-Latn-ME.
    /// </summary>
    public static class Jezici
    {
        public const string Osnovni = "sr-Latn";

        /// <summary>
        /// Matching is exact and case-sensitive after trimming: "en" and "en-US" give en, but "EN"
        /// or "en-GB" fall to sr-Latn. "no" maps to nb, and "cnr" maps to sr-Latn-ME.
        /// </summary>
        public static string Kod(string kultura)
        {
            if (string.IsNullOrWhiteSpace(kultura))
            {
                return Osnovni;
            }

            switch (kultura.Trim())
            {
                case "en-US":
                case "en":
                    return "en";
                case "de-DE":
                case "de":
                    return "de";
                case "sr":
                case "sr-Cyrl-RS":
                case "sr-Cyrl":
                    return "sr";
                case "sr-Latn-RS":
                case Osnovni:
                    return Osnovni;
                case "hr-HR":
                case "hr":
                    return "hr";
                case "fr-FR":
                case "fr":
                    return "fr";
                case "bs":
                case "bs-Latn-BA":
                case "bs-Latn":
                    return "bs";
                case "sr-Latn-ME":
                case "cnr":
                    return "sr-Latn-ME";
                case "sv-SE":
                case "sv":
                    return "sv";
                case "nb-NO":
                case "nb":
                case "no":
                    return "nb";
                case "da-DK":
                case "da":
                    return "da";
                case "es-ES":
                case "es":
                    return "es";
                case "sl-SI":
                case "sl":
                    return "sl";
                case "mk-MK":
                case "mk":
                    return "mk";
                default:
                    return Osnovni;
            }
        }

        public static CultureInfo Kultura(string jezik)
        {
            // If the runtime lacks the mapped culture, GetCultureInfo throws
            // CultureNotFoundException and the base culture is used instead.
            try
            {
                return CultureInfo.GetCultureInfo(Kod(jezik));
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.GetCultureInfo(Osnovni);
            }
        }

        public static string Datum(DateTime vrijednost, string jezik)
        {
            // Uses the culture's short date pattern ("d"), so the order of day, month and year and
            // the separators follow the chosen language.
            return vrijednost.ToString("d", Kultura(jezik));
        }
    }
}
