using Caltetix.Comm;

namespace Caltetix.Model
{
    /// <summary>
    /// A listener DataLogger keeps by name; it receives the connection events and messages of
    /// IConnectionListener.
    /// </summary>
    public interface LoggerListener : IConnectionListener
    {
    }
}
