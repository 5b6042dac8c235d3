using System;
using System.Collections.Generic;
using System.Threading;
using Caltetix.Comm.Serial;
using Caltetix.Comm.Net;
using Caltetix.Model;

namespace Caltetix.Comm
{
    /// <summary>
    /// Defines connection types, such as serial port (local or remote), modem, etc.
    /// </summary>
    public abstract class Connection
    {

        #region Member Variables

        /// <summary>Number of times to attempt to wake up the data logger.</summary>
        protected const int CONNECTION_ATTEMPTS = 4;

        /// <summary>Represents the wake up AKA: Star character.</summary>
        public const char STAR_CHAR = '*';

        /// <summary>
        /// Upper case A
        /// </summary>
        public const char A_CHAR = 'A';

        /// <summary>
        /// Upper case U
        /// </summary>
        public const char U_CHAR = 'U';
        /// <summary>
        /// Upper case W
        /// </summary>
        public const char W_CHAR = 'W';

        /// <summary>
        /// Lower case q
        /// </summary>
        public const char q_CHAR = 'q';

        /// <summary>Upper case K</summary>
        public const char K_CHAR = 'K';


        /// <summary>Carriage return character.</summary>
        public const char RETURN_CHAR = '\r';

        /// <summary>Line feed character.</summary>
        public const char LINE_FEED_CHAR = '\n';

        /// <summary>String encapsulating the wake up character.</summary>
        public const String STAR_STRING = "*";

        /// <summary>
        /// This and the next two strings are fixed texts the data logger sends. Matching them
        /// depends on the exact spelling and case.
        /// </summary>
        public const String ARE_YOU_SURE = "Are you sure(Y/N)?";

        public const String UPDATE_FIRMWARE = "Update Firmware(Y/N)?";

        public const String WAITING_FOR_UPDATE = "Waiting for update...";

        /// <summary> The data logger's response to a wake up call.</summary>
        protected const String WAKE_UP_RESPONSE = "Hello. Press ? for Help.";

        /// <summary>Time elapsed.</summary>
        protected int _elapsedTime;

        /// <summary>Indicates whether a response has been received during
        /// waiting period.</summary>
        protected bool _responseReceived = false;

        /// <summary>Indicates whether the connection is open or not.</summary>
        protected bool _isOpen = false;

        /// <summary>Indicates whether the data logger has responded to a wake up
        /// call or not.</summary>
        protected volatile bool _wokeUp = false;

        /// <summary>Indicates whether the receive data is waiting for data
        /// to come in or not.</summary>
        protected volatile bool _receiveLooping = false;

        /// <summary>Indicates whether the connection is collecting data.</summary>

        protected volatile bool _collectingData = false;

        /// <summary>Indicates whether the receive data thread should be receiving
        /// incoming data or not.</summary>
        protected volatile bool _receivingData = false;

        /// <summary>Indicates whether the wake up timer is running or not.
        /// Has to be synchronized.</summary>
        protected bool _inWakeUpTimer = false;

        /// <summary>Indicates whether the response check timer is running.
        /// Has to be synchronized.</summary>
        protected bool _inResponseCheckTimer = false;



        /// <summary>Amount of time (in ticks) that needs to pass before checking
        /// for responses.</summary>
        protected static long _responseTimerTicks = 0;

        /// <summary>
        /// Static like _responseTimerTicks, so it is shared by every connection instance, not kept
        /// per connection.
        /// </summary>
        protected static long _timeThen = 0;


        /// <summary>Indicates whether response for command was received
        /// and the command can be sent successfully.</summary>
        protected bool _responseChkManOver = false;

        /// <summary>Current baud rate to send and receive with.</summary>
        protected int _baudRate = 0;

        /// <summary>How long is the response time to a particular command.</summary>
        protected int _cmdResponseTime = 0;

        /// <summary>How long to wait between sending the characters of the command.</summary>
        protected int _interCharDelay = 0;

        /// <summary>How long to wait between sending different lines.</summary>
        protected int _interLineDelay = 0;

        /// <summary>
        /// Starts at 0, like the other timing and rate settings, until a subclass sets it.
        /// </summary>
        protected int _networkAddress = 0;

        /// <summary>Number of wake ups sent.</summary>
        protected int _wakeUpCount = 0;

        /// <summary>Message counter.</summary>
        protected int _responseCounter = 0;

        /// <summary>String that holds RETURN.</summary>
        protected volatile string _responseString = "";

        /// <summary>The command being sent to the data logger.</summary>
        protected string _pendingCommand = "";

        /// <summary>The response received from the data logger.</summary>
        protected string _responseText = "";

        /// <summary>
        /// Kept apart from WAKE_UP_RESPONSE: this field is per instance and can change, while the
        /// constant is fixed.
        /// </summary>
        protected string _wakeUpResponse = "";


        /// <summary>List of listeners that are using this connection.</summary>
        protected List<IConnectionListener> _connectionListeners = new List<IConnectionListener>();

        /// <summary>Timer that checks to see if a response has been received or
        /// not after a command has been issued to the data logger.</summary>
        protected Timer _responseCheckTimer = null;

        /// <summary>Timer that waits for a certain amount of time and then checks
        /// to see if the data logger has awaken or not.</summary>
        protected Timer _wakeUpTimer = null;

        /// <summary>The thread constantly checking for data coming into the serial
        /// port.</summary>
        /// <remarks>ThreadDataMonitorCallback() is the call back method that is 
        /// triggered when there is data to be read.</remarks>
        protected Thread _receiveThread = null;

        /// <summary>Time in milliseconds spent waiting for a response to a previously
        /// sent command.</summary>
        protected long _timeWas = 0;

        /// <summary>
        /// A mutex to prevent collecting data while sending commands.
        /// </summary>
        protected volatile Mutex _mutx;

        #endregion

        #region Constructors

        /// <summary>Constructor.</summary>
        protected Connection()
        {

        }

        #endregion

        #region Public methods

        /// <summary>
        /// Opens the port
        /// </summary>
        /// <returns>true if successful, otherwise false</returns>
        public abstract bool open();

        /// <summary>
        /// Opens the connection at the specified baudrate.
        /// </summary>
        /// <param name="baudrate">The baudrate to open the connection at.</param>
        /// <returns>bool TRUE is port is successfully opened, otherwise FALSE</returns>
        public abstract bool Open(int baudrate);

        /// <summary>
        /// Closes the port
        /// </summary>
        /// <returns>true if successful, otherwise false</returns>
        public abstract bool close();

        /// <summary>
        /// Disable the response checking timer.
        /// </summary>
        public abstract void DisableResponseChecking();

        /// <summary>
        /// Triggers the data logger to dump all its data files thru the serial port.
        /// </summary>
        /// <param name="msg">Command to run, which will trigger the dump.</param>
        /// <param name="timeout">How long to wait for the dump to be completed.</param>
        public abstract void EnableDataCollection(string msg, int timeout);

        /// <summary>
        /// Enables closer monitoring of the connection for situations where sending a message
        /// requires checking for a response.
        /// </summary>
        public abstract void EnableResponseChecking();

        /// <summary>
        /// Identifies the baudrate of a connection.
        /// </summary>
        /// <returns>The baudrate as an int (0 if there was an error)</returns>
        public abstract int GetCurrentBaudRate();


        /// <summary>
        /// Returns the factor to use to modify the response time for this connection.
        /// </summary>
        /// <returns>A factor to be used for modifying response times.</returns>
        public abstract int getResponseDelayFactor();

        /// <summary>
        /// Wakes up the data logger and then calls send(message).
        /// </summary>
        /// <param name="message">The string message to be sent to the data logger.</param>
        /// <returns>TRUE if wake up call was successful, otherwise FALSE.</returns>
        public abstract bool Send(string message);
        /// <summary>
        /// Wakes up the data logger and then calls send(message) where it requests
        /// that the data logger needs to check and see if the last command received was
        /// completed or not, within the specified amount of time. If the response has
        /// not been completed then a second wake up call is sent (along with an ESC
        /// character) and this method is recursively called.
        /// </summary>
        /// <param name="message">The string message to be sent to the data logger.</param>
        /// <param name="responseTime">This is the amount of time in milliseconds to
        /// wait to see if the response has been received. If the response is incomplete after this
        /// amount of time passes then a second wake up call is sent (including the ESC character).</param>
        public abstract void Send(string message, int responseTime);

        /// <summary>
        /// Wakes up the data logger and then calls send(message) where it requests
        /// that the data logger needs to check and see if the last command received was
        /// completed or not, within the specified amount of time. If the response has
        /// not been completed then a second wake up call is sent (along with an ESC
        /// character) and this method is recursively called.
        /// </summary>
        /// <param name="message">The string message to be sent to the data logger.</param>
        /// <param name="responseTime">This is the amount of time in milliseconds to
        /// wait to see if the response has been received. If the response is incomplete after this
        /// amount of time passes then a second wake up call is sent (including the ESC character).</param>
        public abstract void Send(string message, int responseTime, bool needWaking);

        /// <summary>
        /// Sends a message that requests numerous responses. This method was created for station
        /// download collections and download calibration collections.
        /// </summary>
        /// <param name="message">The command to be sent which triggers multiple lines in the response.</param>
        /// <param name="responseTime">Time to wait before checking responses.</param>
        /// <param name="responses">The expected number of responses.</param>
        public abstract void Send(string message, int responseTime, int responses);

        /// <summary>
        /// Add the specified listener to the list of listeners so that when data
        /// is detected the connection notifies all listeners of the event.
        /// </summary>
        /// <param name="listener">The listener being notified of the data.</param>
        public abstract void addListener(IConnectionListener listener);

        /// <summary>
        /// Tests to still see if the connection is open or not.
        /// </summary>
        /// <returns>true if the connection is closed, false if connection is still open.</returns>
        public abstract Boolean isClosed();

        /// <summary>
        /// Enables or disables population of this class's circular buffer for network fetches.
        /// </summary>
        /// <param name="isNetworkEnabled">If true, population of circular buffer is enabled; if
        /// false, it is disabled.</param>
        public abstract void setNetworkEnabled(Boolean isNetworkEnabled);


        #endregion

    }



    /// <summary>
    /// Defines the data necessary to describe a specific instance of a Connection.
    /// </summary>
    public abstract class ConnectionConfig
    {

        /// <summary>
        /// Describes what kind of connection this config defines.
        /// </summary>
        protected JallaNix.Workspace.Configuration.ConnectionType connectionType;

        /// <summary>
        /// Get the type of connection this configuration defines.
        /// </summary>
        /// <returns>The type of connection.</returns>
        public JallaNix.Workspace.Configuration.ConnectionType getConnectionType()
        {
            // May be the default enum value when a subclass never sets connectionType.
            return connectionType;
        }
    }

}
