/*
 * Overview data: optional active series, test-period flag and end time, plus profile and series
 * lists.
 */
namespace Common.Admin;

public class AdminBotoviPregled
{
    public AdminBotSerija? Aktivna { get; set; }
    public bool TestniRokAktivan { get; set; }
    public DateTime? TestniRokVaziDo { get; set; }
    public List<AdminBotProfil> Profili { get; set; } = new();
    public List<AdminBotSerija> Serije { get; set; } = new();
}
