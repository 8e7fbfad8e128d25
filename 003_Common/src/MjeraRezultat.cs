namespace Common
{
    /// <summary>Jedna akumulirana mjera: ime, izvor (server/client) i percentili u ms.</summary>
    public class MjeraRezultat
    {
        /// <summary>
        /// Percentile and max values are truncated to whole milliseconds.
        /// </summary>
        public string Naziv { get; set; }
        public string Izvor { get; set; }
        /// <summary>
        /// Samples kept in the buffer, at most 4000, not the total seen.
        /// </summary>
        public int Uzoraka { get; set; }
        public int P50Ms { get; set; }
        public int P95Ms { get; set; }
        public int P99Ms { get; set; }
        public int MaxMs { get; set; }
    }
}
