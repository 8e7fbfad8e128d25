// Part of the YambServer stand-in (see Program.cs): clubs, the club quest bonus and
// the club symbols (the setting KlubSimboli), whose images are the blank placeholder wwwroot/blank.png. The caller
// is the player of the bearer token; the playerId the client also sends is not trusted. A refused
// action answers { ok: false, greska: code } with 403 (NemaPrava), 409 (NedovoljnoTokena), 404
// (NemaKluba) or 400; the two PUTs (edit, avatar) answer it with 200, as ClubService reads them through
// Api.PutJson, which throws on any other status. Details of a club that doesn't exist are the body null.
namespace YambServer;

static class ApiClubs
{
    record NoviKlub(string Name, string Tag, string TagColor, string TagTextColor, string Description, int Join);
    record Ulazak(string Message);
    record Cilj(int TargetId);
    record Uloga(int TargetId, int Role);
    record Iznos(int Amount);
    record Ime(string Name);
    record Avatar(int Kind, string AvatarRef);
    record Redoslijed(List<int> ClubIds);

    static IResult Odgovor(Store.ClubResult r) => r.Ok ? Results.Ok(r) : Results.Json(r, statusCode: r.Greska switch
    {
        "NemaPrava" => 403,
        "NedovoljnoTokena" => 409,
        "NemaKluba" => 404,
        _ => 400,
    });

    public static void MapClubs(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();
        string blank = Path.Combine(app.Environment.ContentRootPath, "wwwroot", "blank.png");
        List<string> Simboli() => app.Configuration.GetSection("KlubSimboli").Get<List<string>>() ?? new();

        // The caller's action, or 401 without a valid token.
        async Task<IResult> Kao(HttpContext ctx, Func<int, Task<Store.ClubResult>> akcija) =>
            store.Me(ctx) is { } me ? Odgovor(await akcija(me.PlayerId)) : Results.Unauthorized();
        async Task<IResult> KaoPut(HttpContext ctx, Func<int, Task<Store.ClubResult>> akcija) =>
            store.Me(ctx) is { } me ? Results.Ok(await akcija(me.PlayerId)) : Results.Unauthorized();
        IResult Citaj(HttpContext ctx, Func<int, object> upit) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized() : upit(me.PlayerId) is { } odgovor ? Results.Ok(odgovor) : Results.StatusCode(403);

        app.MapGet("api/clubs/tags", () => store.Clubs());
        app.MapGet("api/clubs", (string q, int? skip, int? take, HttpContext ctx) => Citaj(ctx, me => store.ClubList(me, q, skip ?? 0, take ?? 50)));
        app.MapGet("api/clubs/my", (HttpContext ctx) => Citaj(ctx, me => store.MyClubs(me)));
        app.MapGet("api/clubs/invites", (HttpContext ctx) => Citaj(ctx, me => store.ClubInvites(me)));
        app.MapGet("api/clubs/{id:int}", (int id, HttpContext ctx) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized() : store.ClubDetails(id, me.PlayerId) is { } c ? Results.Ok(c) : Results.Content("null", "application/json"));
        app.MapGet("api/clubs/{id:int}/requests", (int id, HttpContext ctx) => Citaj(ctx, me => store.ClubRequests(id, me)));
        app.MapGet("api/clubs/{id:int}/events", (int id, HttpContext ctx) => Citaj(ctx, me => store.ClubEvents(id, me)));
        app.MapGet("api/clubs/{id:int}/kasa", (int id, HttpContext ctx) => Citaj(ctx, me => store.ClubKasa(id, me)));
        app.MapGet("api/clubs/{id:int}/quest-progress", async (int id, HttpContext ctx) =>
            store.Me(ctx) is null ? Results.Unauthorized() : await store.ClubQuestProgress(id) is { } p ? Results.Ok(p) : Results.NotFound());

        app.MapPost("api/clubs", (NoviKlub b, HttpContext ctx) => Kao(ctx, me => store.CreateClub(me, b.Name, b.Tag, b.TagColor, b.TagTextColor, b.Description, b.Join)));
        app.MapPost("api/clubs/{id:int}/join", (int id, Ulazak b, HttpContext ctx) => Kao(ctx, me => store.JoinClub(id, me, b.Message)));
        app.MapDelete("api/clubs/{id:int}/request", async (int id, HttpContext ctx) =>
            store.Me(ctx) is not { } me ? Results.Unauthorized() : await store.WithdrawRequest(id, me.PlayerId) ? Results.Ok() : Results.NotFound());
        app.MapPost("api/clubs/{id:int}/requests/{targetId:int}/approve", (int id, int targetId, HttpContext ctx) => Kao(ctx, me => store.ResolveRequest(id, me, targetId, true)));
        app.MapPost("api/clubs/{id:int}/requests/{targetId:int}/reject", (int id, int targetId, HttpContext ctx) => Kao(ctx, me => store.ResolveRequest(id, me, targetId, false)));
        app.MapPost("api/clubs/{id:int}/invite", (int id, Cilj b, HttpContext ctx) => Kao(ctx, me => store.InviteToClub(id, me, b.TargetId)));
        app.MapPost("api/clubs/{id:int}/invite/accept", (int id, HttpContext ctx) => Kao(ctx, me => store.AnswerInvite(id, me, true)));
        app.MapPost("api/clubs/{id:int}/invite/decline", (int id, HttpContext ctx) => Kao(ctx, me => store.AnswerInvite(id, me, false)));
        app.MapPost("api/clubs/{id:int}/leave", (int id, HttpContext ctx) => Kao(ctx, me => store.LeaveClub(id, me)));
        app.MapPost("api/clubs/{id:int}/kick", (int id, Cilj b, HttpContext ctx) => Kao(ctx, me => store.KickMember(id, me, b.TargetId)));
        app.MapPost("api/clubs/{id:int}/role", (int id, Uloga b, HttpContext ctx) => Kao(ctx, me => store.ChangeRole(id, me, b.TargetId, b.Role)));
        app.MapPut("api/clubs/{id:int}", (int id, NoviKlub b, HttpContext ctx) => KaoPut(ctx, me => store.EditClub(id, me, b.Tag, b.TagColor, b.TagTextColor, b.Description, b.Join)));
        app.MapPost("api/clubs/{id:int}/donate", (int id, Iznos b, HttpContext ctx) => Kao(ctx, me => store.Donate(id, me, b.Amount)));
        app.MapPost("api/clubs/{id:int}/levelup", (int id, HttpContext ctx) => Kao(ctx, me => store.LevelUp(id, me)));
        app.MapPost("api/clubs/{id:int}/rename", (int id, Ime b, HttpContext ctx) => Kao(ctx, me => store.RenameClub(id, me, b.Name)));
        app.MapPut("api/clubs/{id:int}/avatar", (int id, Avatar b, HttpContext ctx) => KaoPut(ctx, me => store.SetClubAvatar(id, me, b.Kind, b.AvatarRef, Simboli())));
        app.MapPost("api/clubs/{id:int}/avatar/upload", async (int id, HttpContext ctx) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            var slika = ctx.Request.HasFormContentType ? (await ctx.Request.ReadFormAsync()).Files["file"] : null;
            if (slika == null || slika.Length == 0) return Results.BadRequest();
            using var bajtovi = new MemoryStream();
            await slika.CopyToAsync(bajtovi);
            var (r, avatarRef) = await store.UploadClubAvatar(id, me.PlayerId, bajtovi.ToArray());
            return r.Ok ? Results.Ok(new { avatarRef }) : Odgovor(r);
        });
        app.MapDelete("api/clubs/{id:int}", (int id, HttpContext ctx) => Kao(ctx, me => store.DeleteClub(id, me)));
        app.MapPost("api/clubs/order", (Redoslijed b, HttpContext ctx) => Kao(ctx, me =>
        {
            store.OrderClubs(me, b.ClubIds);
            return Task.FromResult(new Store.ClubResult(true));
        }));

        app.MapGet("api/avatars/club-symbols", () => Simboli());
        app.MapGet("avatars/club-symbols/{simbol}.png", (string simbol) =>
            Simboli().Contains(simbol) ? Results.File(blank, "image/png") : Results.NotFound());
    }
}
