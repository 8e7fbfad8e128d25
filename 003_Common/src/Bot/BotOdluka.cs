/*
 * Holds one bot decision: an action, a column, a row, an integer value and a six-entry keep array.
 */
namespace Common.Bot
{
    public class BotOdluka
    {
        public BotAkcija Akcija { get; set; }
        public Column Kolona { get; set; }
        public RowTyps Red { get; set; }
        public int Vrijednost { get; set; }
        public bool[] Zadrzi { get; set; } = new bool[6];
    }
}
