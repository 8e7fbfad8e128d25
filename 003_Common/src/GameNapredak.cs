namespace Common
{
    /// <summary>
    /// Napredak igrača (za progress bar)
    /// </summary>
    public class GameNapredak
    {
        /// <summary>
        /// Parameterless constructor kept for code that fills the properties one by one.
        /// </summary>
        public GameNapredak() { }

        /// <summary>
        /// No check ties Odigrano to Ukupno; a progress bar should guard against Ukupno being zero.
        /// </summary>
        public GameNapredak(int gameId, int odigrano, int ukupno)
        {
            GameId = gameId;
            Odigrano = odigrano;
            Ukupno = ukupno;
        }

        /// <summary>
        /// Id igre
        /// </summary>
        public int GameId { get; set; }

        /// <summary>
        /// Kategorija je odigrano
        /// </summary>
        public int Odigrano { get; set; }

        /// <summary>
        /// Kategorija je ukupno
        /// </summary>
        public int Ukupno { get; set; }
    }
}
