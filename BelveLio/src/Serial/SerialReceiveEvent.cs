/*
 * Declares an event-handler signature taking a sender and TextUpdateEventArgs, returning nothing.
 */
namespace BelveLio.Serial
{
    public delegate void SerialReceiveEvent(object sender, TextUpdateEventArgs e);
}
