// Part of the YambServer stand-in (see Program.cs): reports and the contact form.
namespace YambServer;

static class ApiReports
{
    record ReportBody(int ReporterId, int TargetType, int TargetId, int ReasonTyp, string Comment);
    record ContactBody(int PlayerId, string Text);

    public static void MapReports(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        app.MapPost("api/reports", async (ReportBody b, HttpContext ctx) =>
        {
            if (store.Me(ctx) is not { } me) return Results.Unauthorized();
            var (status, duplikat, sakriveno) = await store.Prijavi(me.PlayerId, b.TargetType, b.TargetId, b.ReasonTyp, b.Comment);
            return status == 200 ? Results.Ok(new { ok = !duplikat, duplikat, sakriveno }) : Results.StatusCode(status);
        });
        app.MapPost("api/contact", (ContactBody b, HttpContext ctx) =>
            store.Me(ctx) is { } me ? Results.StatusCode(store.PosaljiKontakt(me.PlayerId, b.Text)) : Results.Unauthorized());
    }
}
