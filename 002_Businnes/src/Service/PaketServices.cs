/*
 * Plain data holders for token and premium package details, with no logic of their own.
 */
namespace Businnes.Service;

public class TokenPaketInfo
{
    public int Tokena { get; set; }
    public int Centi { get; set; }
    public string Ikona { get; set; } = null!;
}

public class PremiumPaketInfo
{
    public int Dana { get; set; }
    public int Tokena { get; set; }
}
