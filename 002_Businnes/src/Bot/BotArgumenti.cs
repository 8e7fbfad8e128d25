/*
 * Parses the start-up options for a bot process, either from command-line arguments or from a URL
 * query string that is rewritten into the same "--key value" form. IzUpita turns each name=value
 * pair into two tokens and hands them to Procitaj, so both sources follow one set of rules. A bot
 * is configured only when a --bot or --varijanta token is present and a non-blank nick is
 * supplied; otherwise the result is null.
 */
namespace Businnes.Bot;

/// <summary>Argumenti pokretanja bot procesa.
/// Bez `--bot` ili `--varijanta` nema bota.</summary>
public class BotArgumenti
{
    public string Nick;
    /// <summary>
    /// Default password, kept unless a --pass value is given.
    /// </summary>
    public string Lozinka = "BOT_PASSWORD";
    public string Varijanta;
    /// <summary>Uloga botove stolice u partiji: true = otvara partiju kao domaćin (kreator),
    /// false = ulazi kao dolazeći igrač.</summary>
    public bool Kreator = false;
    public string Vlasnik;
    public Common.Bot.BotNivo Nivo = Common.Bot.BotNivo.Srednji;
    public int SerijaId = 0;
    /// <summary>Multiplikator brzine (1.0 = podrazumevano).</summary>
    public double Brzina = 1.0;
    /// <summary>
    /// Kept at 120 unless --stuck-timeout is followed by a valid integer.
    /// </summary>
    public int StuckTimeoutSek = 120;
    public int Rok = 0;
    public string EmailSufiks;

    public const string Jezik = "sr-Latn-RS";

    public static BotArgumenti? Procitaj(string[] args)
    {
        // Only the presence of the --bot or --varijanta token is checked here, not its value, so
        // "--bot 0" still enables a bot.
        if (args == null || !args.Any(a => a.Equals("--bot", StringComparison.OrdinalIgnoreCase)
                                       || a.Equals("--varijanta", StringComparison.OrdinalIgnoreCase)))
            return null;

        var b = new BotArgumenti();
        // Each token is paired with the one after it, and the loop stops one short of the end so
        // args[i + 1] stays in range. A key in last position has no value and is ignored. Unknown
        // keys and the value tokens themselves fall through the switch without effect.
        for (int i = 0; i < args.Length - 1; i++)
        {
            var naredni = args[i + 1];
            switch (args[i].ToLowerInvariant())
            {
                case "--nick": b.Nick = naredni; break;
                case "--pass": b.Lozinka = naredni; break;
                case "--varijanta": b.Varijanta = naredni; break;
                // Any value other than "kreator" (in any case) sets false, so a later --uloga
                // overrides an earlier one.
                case "--uloga": b.Kreator = naredni.Equals("kreator", StringComparison.OrdinalIgnoreCase); break;
                case "--vlasnik": b.Vlasnik = naredni; break;
                case "--nivo":
                    // A value that isn't an integer leaves the default Srednji level. Any integer
                    // is cast to BotNivo without a range check.
                    if (int.TryParse(naredni, out var nv))
                        b.Nivo = (Common.Bot.BotNivo)nv;
                    break;
                case "--serija":
                    if (int.TryParse(naredni, out var sr))
                        b.SerijaId = sr;
                    break;
                case "--speed":
                    // Invariant culture is used so that a value like "1.5" parses the same way on
                    // machines with any regional settings.
                    if (double.TryParse(naredni, System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture, out var br))
                        b.Brzina = br;
                    break;
                case "--stuck-timeout":
                    if (int.TryParse(naredni, out var st))
                        b.StuckTimeoutSek = st;
                    break;
                case "--rok":
                    if (int.TryParse(naredni, out var rk))
                        b.Rok = rk;
                    break;
                case "--email-sufiks": b.EmailSufiks = naredni; break;
            }
        }
        // Even with --bot present, a missing or whitespace-only nick produces null.
        return string.IsNullOrWhiteSpace(b.Nick) ? null : b;
    }

    /// <summary>Isto pravilo za query string (?bot=1&amp;nick=...).</summary>
    public static BotArgumenti? IzUpita(string? upit)
    {
        if (string.IsNullOrWhiteSpace(upit)) return null;
        // For "?bot=1&nick=bot1", the split gives "bot=1" and "nick=bot1", which become
        // ["--bot","1","--nick","bot1"].
        var parovi = upit.TrimStart('?').Split('&');
        var lista = new List<string>();
        foreach (var par in parovi)
        {
            int eq = par.IndexOf('=');
            // Pairs with no '=' or with an empty name ('=' at index 0) are skipped. A pair such as
            // "bot=" still adds "--bot" with an empty value.
            if (eq <= 0) continue;
            // Both name and value are URL-unescaped, so "%2D" or "%20" arrive at Procitaj already
            // decoded.
            lista.Add("--" + Uri.UnescapeDataString(par[..eq]));
            lista.Add(Uri.UnescapeDataString(par[(eq + 1)..]));
        }
        return Procitaj(lista.ToArray());
    }
}
