/*
 * Holds one log entry: time stamp, logged id, level, method and message text.
 */
using System;

namespace Common
{
    public class WebLog
    {
        public DateTime Stamp { get; set; }
        public int LoggedId { get; set; }
        public WebLogLovel Levle { get; set; }
        public string Method { get; set;}
        public string Message { get; set; }
    }
}
