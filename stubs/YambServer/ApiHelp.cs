// Part of the YambServer stand-in (see Program.cs): the help pages. HelpWindow opens
// {ServerUrl}/help/{lang}/#anchor, lang being Common.Jezici.Kod of the program's language; each
// is a plain page, wwwroot/help/{lang}/index.html, with one chapter per anchor the program asks for.
namespace YambServer;

static class ApiHelp
{
    public static void MapHelp(this WebApplication app)
    {
        app.MapGet("help/{lang}", (string lang, IWebHostEnvironment env) =>
            env.WebRootFileProvider.GetFileInfo($"help/{lang}/index.html") is { Exists: true } f
                ? Results.File(f.CreateReadStream(), "text/html; charset=utf-8") : Results.NotFound());
    }
}
