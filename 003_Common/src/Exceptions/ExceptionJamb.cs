/*
 * Game-specific exception whose three constructors pass nothing, a message, or a message plus
 * inner exception to Exception.
 */
using System;

namespace Common.Exceptions
{
    public class ExceptionJamb:Exception
    {
        public ExceptionJamb()
        {
        }
        public ExceptionJamb(string message)
            : base(message)
        {
            
        }
        public ExceptionJamb(string message, Exception inner)
            : base(message, inner)
        {
            
        }
    }
}
