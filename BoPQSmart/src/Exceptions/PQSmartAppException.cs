/*
 * Single exception type thrown by BoCommands and BoParsing for communication and parsing failures.
 */
using System;

namespace BoPQSmart.Exceptions
{
    public class PQSmartAppException : Exception
    {
        public PQSmartAppException(string message) : base(message) { }
        public PQSmartAppException(string message, Exception exc) : base(message, exc) { }
    }
}
