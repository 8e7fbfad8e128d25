/*
 * String constants: tooltips for four game statuses and display names for four ranking kinds,
 * matching the members of VrstaRangiranosti in name and order.
 */
namespace Common;

public static class Constants
{
    public const string GameStatusesKreiranje_ToolTip = "Ceka se pocetak igre";
    public const string GameStatusesUToku_ToolTip = "Igra je u toku";
    public const string GameStatusesZavrseno_ToolTip = "Igra je zavrsena";
    public const string GameStatusesPrekinuto_ToolTip = "Igra je prekinuta";
    public const string RangiranaName = "Rangirana";
    public const string SlobodnaName = "Slobodna";
    public const string ParoviRangiranaName = "Rangirana u parovima";
    public const string ParoviSlobodnaName = "Slobodna u parovima";
}
