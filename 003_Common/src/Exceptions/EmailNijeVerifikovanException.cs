using System;

namespace Common.Exceptions
{
    /// <summary>
    /// Baca se kad igrac ima nalog bez verifikovanog emaila.
    /// </summary>
    public class EmailNijeVerifikovanException : Exception
    {
        /// <summary>
        /// Nick igraca cija verifikacija emaila nedostaje.
        /// </summary>
        public string Nick { get; }

        /// <summary>
        /// No message is passed to the base, so the default Exception text remains. Callers
        /// identify the player by Nick.
        /// </summary>
        public EmailNijeVerifikovanException(string nick)
        {
            Nick = nick;
        }
    }
}
