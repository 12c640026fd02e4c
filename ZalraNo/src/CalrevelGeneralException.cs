/*
 * Exception type for general application errors, carrying a message and, optionally, the
 * underlying cause as its inner exception.
 */
using System;

namespace ZalraNo
{
    public class CalrevelGeneralException : Exception
    {
        public CalrevelGeneralException(string message)
            : base(message)
        {
        }

        public CalrevelGeneralException(string message, Exception exc)
            : base(message, exc)
        {
        }
    }
}
