// Part of the YambServer stand-in (see Program.cs): the help. HelpWindow opens
// {ServerUrl}/help/{lang}/#anchor, lang being Common.Jezici.Kod of the program's language; every
// such language gets the one plain page wwwroot/help/index.html, a chapter for each anchor the
// program asks for.
using Common;

namespace YambServer;

static class ApiHelp
{
    public static void MapHelp(this WebApplication app)
    {
        app.MapGet("help/{lang}", (string lang, IWebHostEnvironment env) =>
            Jezici.Kod(lang) == lang && env.WebRootFileProvider.GetFileInfo("help/index.html") is { Exists: true } f
                ? Results.File(f.CreateReadStream(), "text/html; charset=utf-8") : Results.NotFound());
    }
}
