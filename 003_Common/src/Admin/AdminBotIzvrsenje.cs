/*
 * Plain data holder for one run: optional series and game ids, integer outcome, UTC start and
 * optional end, move count.
 */
namespace Common.Admin;

public class AdminBotIzvrsenje
{
    public int IzvrsenjeId { get; set; }
    public int? SerijaId { get; set; }
    public int? GameId { get; set; }
    public string? Klijenti { get; set; }
    public int Ishod { get; set; }
    public DateTime PocetakUtc { get; set; }
    public DateTime? KrajUtc { get; set; }
    public int Poteza { get; set; }
    public string? Poruka { get; set; }
}
