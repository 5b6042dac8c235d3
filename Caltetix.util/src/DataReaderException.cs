/*
 * Exception type that passes only a message to its base class.
 */
using System;

namespace Caltetix.util
{
    public class DataReaderException : Exception
    {
        public DataReaderException(String message) : base(message) { }
    }
}
