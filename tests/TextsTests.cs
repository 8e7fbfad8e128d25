/*
 * Checks the localized texts against the source code that uses them. Kod reads every .cs and .xaml
 * file under the src folder of each listed part, and both tests search that text with regular
 * expressions. The first test checks that every key found, plus keys built from enum names, has a
 * non-blank text and that every geometry name resolves. The second finds format calls, counts the
 * arguments each one passes with Argumenata, and checks the text formats with that many values.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using AppRes;
using Common;

namespace Tests;

public class TextsTests
{
    /// <summary>
    /// CallerFilePath fills in this file's path at compile time, so two GetDirectoryName steps go
    /// from tests/TextsTests.cs up to the folder that holds the part folders.
    /// </summary>
    static string Izvor([CallerFilePath] string ovaj = "") => Path.GetDirectoryName(Path.GetDirectoryName(ovaj))!;

    /// <summary>The source of every part, so the keys are read from the code itself.</summary>
    static string Kod() => string.Join("\n", new[] { "001_AppRes", "002_Businnes", "003_Common", "004_SkinRender", "005_YambDesktop" }
        .SelectMany(d => Directory.EnumerateFiles(Path.Combine(Izvor(), d, "src"), "*", SearchOption.AllDirectories))
        .Where(f => f.EndsWith(".cs") || f.EndsWith(".xaml")).Select(File.ReadAllText));

    /// <summary>
    /// Captures the literal key passed first to any of the lookup forms, with either a parenthesis
    /// or an indexer and an optional "key: " name.
    /// </summary>
    static readonly string Poziv = @"(?:Resource\.GetString|Lokalizacija\.GetString(?:\.Invoke)?|Translator\.Instance|\bR)[(\[]\s*(?:key: )?""(\w+)""";

    [Fact]
    public void SvakiTrazeniKljucImaTekst()
    {
        string kod = Kod();
        // Literal keys in lookups and their ternaries, the wrappers R/Tekst/Dodaj/Potvrdi, menu Tags and nameof.
        var kljucevi = Regex.Matches(kod, @"(?:GetString(?:\.Invoke)?|Instance|\bR|\bTekst|Dodaj(?:Stavku)?|Potvrdi)\s*[(\[]([^()\[\]]*)")
            .SelectMany(m => Regex.Matches(m.Groups[1].Value, @"""(\w+)""(?!\s*\+)").Select(k => k.Groups[1].Value))
            .Concat(Regex.Matches(kod, @"Tag=""(Cmd\w+)""|nameof\(Resource\.(\w+)\)").Select(m => m.Groups[1].Value + m.Groups[2].Value))
            .Concat(Enum.GetNames<ColumnTyps>().SelectMany(c => new[] { "Column" + c, "ColumnOpis_" + c }))
            .Concat(Enum.GetNames<GameTypes>().SelectMany(t => new[] { "VrstaPoteza" + t, "Vrsta" + t }))
            .Concat(Enum.GetNames<VrstaRangiranosti>().Select(r => "Rangiranost" + r))
            .Concat(Enum.GetNames<ClubRole>().Select(r => "KlubUloga" + r))
            .Concat(Enum.GetNames<MessageTyp>().Select(t => "Tab" + t))
            .Append("KlubGreskaGreska").Distinct().ToList();
        // The lower bound stops the test passing vacuously if the paths or patterns stop matching.
        Assert.True(kljucevi.Count > 400, "the key scan found only " + kljucevi.Count);
        Assert.DoesNotContain(kljucevi, k => string.IsNullOrWhiteSpace(Resource.GetString(k)));
        Assert.DoesNotContain(Enum.GetNames<GeometryEnum>(), g => Resource.GetGeometryByName(g) == "");
        // An unknown key yields null rather than a placeholder, so the blank check above really
        // detects missing texts.
        Assert.Null(Resource.GetString("NoSuchKey"));
    }

    [Fact]
    public void FormatTekstoviPrimajuArgumentePozivaoca()
    {
        string kod = Kod();
        // The index of the first '(' in the match is the opening of the Format call itself.
        var pozivi = Regex.Matches(kod, @"Format\(\s*(?:AppRes\.|Ixvavia\.)?" + Poziv)
            .Select(m => (m.Groups[1].Value, Argumenata(kod, m.Index + m.Value.IndexOf('('))))
            .Concat(Enum.GetValues<ClubEventTyp>().Select(t => ("KlubDog" + (int)t, 3)))
            .Concat(Enum.GetNames<QuestGroup>().Select(g => ("ZadatakOpis" + g, 1)))
            .Append(("CekaPovratak", 2)).Append(("CekaSe", 1)).ToList();
        Assert.True(pozivi.Count > 50, "the format scan found only " + pozivi.Count);
        foreach (var (kljuc, n) in pozivi)
        {
            string tekst = Resource.GetString(kljuc);
            Assert.False(string.IsNullOrWhiteSpace(tekst), kljuc);
            // The n null values make string.Format throw if the text uses a placeholder index of n
            // or higher.
            var ex = Record.Exception(() => string.Format(tekst, new object[n]));
            Assert.True(ex == null, $"{kljuc} does not take {n} argument(s): {tekst}");
        }
    }

    /// <summary>Arguments after the format text in the call that opens at kod[otvor].</summary>
    static int Argumenata(string kod, int otvor)
    {
        // Commas count only at depth 1, so for Format(R("X"), a, f(b, c)) the result is 2.
        int dubina = 0, zareza = 0;
        for (int i = otvor; ; i++)
        {
            char c = kod[i];
            // Skips string literals, jumping over escaped characters, so quoted commas and
            // brackets are not counted.
            if (c == '"') { while (kod[++i] != '"') if (kod[i] == '\\') i++; }
            else if (c is '(' or '[' or '{') dubina++;
            else if (c is ')' or ']' or '}' && --dubina == 0) return zareza;
            else if (c == ',' && dubina == 1) zareza++;
        }
    }
}
