/*
 * Exception type for meter connection failures; SerialPortWrapper throws it with the original
 * error as the inner exception.
 */
using System;

namespace ZalraNo.Connection
{
    public class CalrevelConnectionException : Exception
    {
        public CalrevelConnectionException(string message) : base(message)
        {
        }

        public CalrevelConnectionException(string message, Exception exc) : base(message, exc)
        {
        }
    }
}
