using System;
using Caltetix.Comm.Net;
using Caltetix.Comm.Serial;

namespace Caltetix.Comm
{
    /// <summary>
    /// Exception thrown when there is a connection error to the data logger.
    /// </summary>
    [Serializable] class ConnectionException : System.IO.IOException
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">The message describing what happened.</param>
        public ConnectionException(String message): base(message)
        {
        }       
    }
}
