/*
 * Plain data holder with no logic: an error entry with an id, optional text fields, an occurrence
 * count and first and last UTC times.
 */
namespace Common.Admin;

public class AdminBotGreska
{
    public int GreskaId { get; set; }
    public string? Potpis { get; set; }
    public string? Izvor { get; set; }
    public string? Klijent { get; set; }
    public string? VarijantaKljuc { get; set; }
    public string? Poruka { get; set; }
    public string? Detalj { get; set; }
    public int Broj { get; set; }            // agregirani COUNT istog potpisa
    public DateTime PrviUtc { get; set; }
    public DateTime ZadnjiUtc { get; set; }
}
