/*
 * Exception that carries a message and, through the second constructor, the inner exception that
 * caused it.
 */
using System;

namespace ZalraNo.Parsing
{
    public class CalrevelParsingException : Exception
    {
        public CalrevelParsingException(string message)
            : base(message)
        {
        }

        public CalrevelParsingException(string message, Exception exc)
            : base(message, exc)
        {
        }
    }
}
