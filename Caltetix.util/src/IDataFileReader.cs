/*
 * Callback that DataFileHandler.readData calls for each accepted line, passing the context object
 * through.
 */
using System;

namespace Caltetix.util
{
    public interface IDataFileReader
    {
        void consumeData(Object myObj, String message);
    }
}
