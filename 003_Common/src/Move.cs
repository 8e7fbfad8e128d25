/*
 * Carries one scored move: the player and game, its sequence number, the column and row it fills,
 * the value written, and the game's serialized rolls.
 */
namespace Common
{
    public class Move
    {
        public int moveId { get; set; }
        public int GameId { get; set; }
        public int PlayerId { get; set; }
        public int MoveNo { get; set; }
        public ColumnTyps ColumnTyp { get; set; }
        public RowTyps RowTyp { get; set; }
        public int Value { get; set; }
        public bool IsTemporal { get; set; }
        /// <summary>Svi bacaji partije, serijalizovano — vidi <see cref="BacanjaZapis"/>.</summary>
        public string Bacanja { get; set; }
        public Move() { }
    }
}
