// Part of the YambServer stand-in (see Program.cs): skins, frames and avatars, kept in
// Store.Skins.cs. The skin files (skins/{tip}/{id}.json) are static files under wwwroot; the
// preset and frame images are the blank placeholder wwwroot/blank.png; uploads are kept in memory.
using System.Text.Json;
using Common;

namespace YambServer;

static class ApiSkins
{
    record SkinBody(string Tip, string Id);
    record FrameBody(string FrameId);
    record AvatarBody(int Kind, string AvatarRef, int Frame);
    record SkinInfo(string Id, string Naziv, string Tip, int Cijena, int Trajanje, bool Owned, DateTime? IsticeUtc, bool Aktivan);
    record FrameInfo(string Id, string Tip, int Cijena, int Trajanje, int Debljina, bool Owned, DateTime? IsticeUtc);

    public static void MapSkins(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();
        var web = app.Environment.WebRootFileProvider;

        // The name a skin's own file gives it.
        string Naziv(string tip, string id)
        {
            var f = web.GetFileInfo($"skins/{tip}/{id}.json");
            if (!f.Exists) return id;
            using var s = f.CreateReadStream();
            return JsonDocument.Parse(s).RootElement.TryGetProperty("Naziv", out var n) ? n.GetString() : id;
        }
        // Free things are everyone's; the rest is owned once bought.
        bool Ima(Player me, string stvar, Store.Ponuda p, out DateTime? istice)
        {
            istice = null;
            return p.Cijena == 0 || store.Posjeduje(me.PlayerId, stvar, out istice);
        }
        List<string> Preseti() => app.Configuration.GetSection("Shop:AvatarPreseti").Get<List<string>>() ?? new();
        string blank = Path.Combine(app.Environment.ContentRootPath, "wwwroot", "blank.png");

        app.MapGet("api/skins", (string tip, HttpContext ctx) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            string aktivan = tip == "kockice" ? me.SkinKockice : tip == "tabela" ? me.SkinTabela : me.SkinEfekti;
            return Results.Ok(store.Skinovi(tip).Select(p => new SkinInfo(p.Id, Naziv(tip, p.Id), p.Cijena == 0 ? "sistem" : "token",
                p.Cijena, p.Trajanje, Ima(me, tip + "/" + p.Id, p, out var istice), istice, p.Id == aktivan)));
        });
        // api/skins/buy and api/skins/equip: 404 for a skin not in the catalogue; a free one is not sold, one not owned is not worn.
        app.MapPost("api/skins/buy", async (SkinBody b, HttpContext ctx) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized()
            : store.Skinovi(b.Tip).FirstOrDefault(p => p.Id == b.Id) is not { } p ? Results.NotFound()
            : p.Cijena == 0 ? Results.Conflict()
            : Results.StatusCode(await store.Kupi(me.PlayerId, b.Tip + "/" + p.Id, p)));
        app.MapPost("api/skins/equip", async (SkinBody b, HttpContext ctx) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            if (store.Skinovi(b.Tip).FirstOrDefault(p => p.Id == b.Id) is not { } p) return Results.NotFound();
            if (!Ima(me, b.Tip + "/" + p.Id, p, out _)) return Results.StatusCode(403);
            await store.Opremi(me.PlayerId, b.Tip, p.Id);
            return Results.Ok();
        });

        app.MapGet("api/avatars/presets", () => Preseti());
        app.MapGet("api/avatars/mine", (HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.Ok(store.MojiAvatari(me.PlayerId)) : Results.Unauthorized());
        app.MapPost("api/avatars/upload", async (HttpContext ctx) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            var file = ctx.Request.HasFormContentType ? (await ctx.Request.ReadFormAsync()).Files["file"] : null;
            if (file == null || file.Length == 0) return Results.BadRequest();
            using var slika = new MemoryStream();
            await file.CopyToAsync(slika);
            return await store.UploadAvatar(me.PlayerId, slika.ToArray()) is { } avatarRef ? Results.Ok(new { AvatarRef = avatarRef }) : Results.StatusCode(402);
        });
        app.MapGet("avatars/uploads/{avatarRef}.png", (string avatarRef) =>
            store.Upload(avatarRef) is { } slika ? Results.File(slika, "image/png") : Results.NotFound());
        app.MapGet("avatars/presets/avatar-{avatarRef}.png", (string avatarRef) =>
            Preseti().Contains(avatarRef) ? Results.File(blank, "image/png") : Results.NotFound());
        app.MapGet("avatars/frames/frame-{frame}.png", (string frame) =>
            store.Ramovi().Any(p => p.Id == frame) ? Results.File(blank, "image/png") : Results.NotFound());

        app.MapGet("api/avatars/frames", (HttpContext ctx) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized()
            : Results.Ok(store.Ramovi().Select(p => new FrameInfo(p.Id, "token", p.Cijena, p.Trajanje, p.Debljina,
                Ima(me, "ram/" + p.Id, p, out var istice), istice))));
        app.MapPost("api/avatars/frames/buy", async (FrameBody b, HttpContext ctx) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized()
            : store.Ramovi().FirstOrDefault(p => p.Id == b.FrameId) is not { } p ? Results.NotFound()
            : Results.StatusCode(await store.Kupi(me.PlayerId, "ram/" + p.Id, p)));

        // A preset (kind 0 or 1) or one of the player's uploads (kind 2), and no frame (0) or one owned.
        app.MapPost("api/avatars/save", async (AvatarBody b, HttpContext ctx) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            bool avatar = b.Kind == AvatarPutanje.KindUpload ? store.MojiAvatari(me.PlayerId).Contains(b.AvatarRef) : b.Kind is 0 or 1 && Preseti().Contains(b.AvatarRef);
            var ram = store.Ramovi().FirstOrDefault(p => p.Id == b.Frame.ToString());
            if (!avatar) return Results.BadRequest();
            if (b.Frame != 0 && (ram == null || !Ima(me, "ram/" + ram.Id, ram, out _))) return Results.StatusCode(403);
            await store.SnimiAvatar(me.PlayerId, b.Kind, b.AvatarRef, b.Frame);
            return Results.Ok();
        });
    }
}
