/*
 * The exception type that ErrorUtils and MiscUtils throw for parse and application errors; each
 * constructor forwards to System.Exception.
 */
using System;

namespace com.daldarix.bipplatform
{
    public class ParserException : System.Exception
    {
        public ParserException()
        {
        }

        public ParserException(string message)
            : base(message)
        {
        }

        public ParserException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
