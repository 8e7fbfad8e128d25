/*
 * Data holders for account counts: AdminBotNalozi totals accounts, files and prefixes and carries
 * per-table rows, each AdminBotTabelaRed pairing a table name with two row counts.
 */
namespace Common.Admin;

public class AdminBotNalozi
{
    public int Naloga { get; set; }
    public int NalogaObrisanih { get; set; }
    public bool ImaTudjihRedova { get; set; }
    public int FajlovaNaDisku { get; set; }
    public List<string> Prefiksi { get; set; } = new();
    public List<AdminBotTabelaRed> Tabele { get; set; } = new();
}

public class AdminBotTabelaRed
{
    public string? Tabela { get; set; }
    public int Redova { get; set; }
    public int UkupnoRedova { get; set; }
}
