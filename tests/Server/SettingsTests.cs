using System.Globalization;
using AppRes;
using Businnes.Facade;
using Common;

namespace Tests.Server;

/// <summary>Settings (panelSettings), help (HelpWindow), and the theme and language rules they rest on.</summary>
[Collection("Server")]
public class SettingsTests
{
    readonly ServerFixture f;

    public SettingsTests(ServerFixture f) => this.f = f;

    [Fact]
    public async Task PostavkeIzJednePrijaveVrijedeUSljedecoj()
    {
        await f.NewAccount("podesavac", "sifra1");
        await f.SignIn("podesavac", "sifra1");
        // panelSettings: the language combo, the win celebration switch, the notification switches.
        await Facade.Instance.SaveSetting(SettingsEnum.Language, "de-DE");
        await Facade.Instance.SaveSetting(SettingsEnum.WinCelebration, false.ToString());
        await Facade.Instance.SaveSetting(SettingsEnum.NotifOff, "nagrade,klubovi");
        await f.SignOut();

        // Another player's sign-in reads his own, and the next sign-in brings them back from the server.
        await f.NewAccount("podesavac2", "sifra1");
        await f.SignIn("podesavac2", "sifra1");
        Assert.Equal("true", Facade.Instance.GetSetting(SettingsEnum.WinCelebration, "true"));
        await f.SignOut();
        await f.SignIn("podesavac", "sifra1");
        Assert.Equal(("de-DE", "False", "nagrade,klubovi"), (Facade.Instance.GetSetting(SettingsEnum.Language),
            Facade.Instance.GetSetting(SettingsEnum.WinCelebration), Facade.Instance.GetSetting(SettingsEnum.NotifOff)));
    }

    [Fact]
    public async Task PomocZaSvakiJezik()
    {
        // HelpWindow.HelpUrl: {ServerUrl}/help/{Jezici.Kod(language)}/#anchor.
        using var http = new HttpClient();
        foreach (var jezik in Language.LanguageList)
            Assert.Contains("id=\"tok-partije\"", await http.GetStringAsync($"{f.Url}/help/{Jezici.Kod(jezik.Key)}/"));
    }

    [Fact]
    public void BojeSvakeTeme()
    {
        var prije = AppRes.Color.thema;
        try
        {
            foreach (var tema in Enum.GetValues<Thema>())
            {
                AppRes.Color.thema = tema;
                // WPF's ColorConverter reads what ColorTranslator reads: #rrggbb or a colour's name.
                foreach (var o in Enum.GetValues<ColorObject>())
                    Assert.False(System.Drawing.ColorTranslator.FromHtml(AppRes.Color.GetColor(o.ToString())).IsEmpty, $"{tema} {o}");
            }
            Assert.Equal("#3498DB", AppRes.Color.GetColor(nameof(ColorObject.b_Button)));
            AppRes.Color.thema = Thema.Default;
            Assert.Equal("#009900", AppRes.Color.GetColor(nameof(ColorObject.b_Button)));
        }
        finally { AppRes.Color.thema = prije; }
    }

    [Fact]
    public void JezikSeMijenjaSamoNaDrugi()
    {
        var prije = Resource.culture;
        try
        {
            var de = Language.LanguageList.Single(l => l.Key == "de-DE");
            Assert.True(Language.IsLanguageChanged(de));
            Assert.Equal(("de-DE", de), (Resource.culture.Name, Language.SelectedLanguage));
            Assert.False(Language.IsLanguageChanged(de));
            // Texts a language doesn't have are the default ones; a language not in the list shows as the first.
            Assert.Equal("Choose the app theme", Resource.GetString("IzaberiTemu"));
            Resource.culture = new CultureInfo("it-IT");
            Assert.Equal("en-US", Language.SelectedLanguage.Key);
        }
        finally { Resource.culture = prije; }
    }
}
