/*
 * Settable pair of Botova and DrziMinuta, built empty or from both values.
 */
namespace Common.Bot;

public class BotStepenica
{
    public BotStepenica() { }
    public BotStepenica(int botova, int minuta) { Botova = botova; DrziMinuta = minuta; }

    public int Botova { get; set; }
    public int DrziMinuta { get; set; }
}
