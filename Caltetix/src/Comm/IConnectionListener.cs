namespace Caltetix.Comm {
	/// <summary>
	/// SerialPortConnection passes every reply line and status marker, such as READING_DATA,
	/// PARSING_DATA and COLLECTING_DONE, through onMessageReceived.
	/// </summary>
	public interface IConnectionListener {
		/// <summary>
		/// Call to inform listeners the connection has been established.
		/// </summary>
		void onConnectionOpen(string connectionId);
		/// <summary>
		/// Call to inform listeners the connection has been closed.
		/// </summary>
		void onConnectionClosed(string connectionId);
		/// <summary>
		/// Call to inform listeners the message has been received.
		/// </summary>
		void onMessageReceived(string message);
    }
}
