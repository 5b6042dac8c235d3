using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using NLog;

namespace Caltetix.Comm.Net {

    /// <summary>
    /// TCP link to a data logger. A background Receive thread fills _responseString; timer
    /// callbacks drain it into lines and pass them to listeners. _mutx guards the shared response
    /// fields between these threads.
    /// </summary>
    public class EthernetConnection : Connection { 

        //************************************
        // Variables
        //************************************

        //TCP
        private volatile Socket _socket = null;
        /// <summary>
        /// Every instance writes to the one logger named "reportsLogger".
        /// </summary>
        private static Logger log = LogManager.GetLogger("reportsLogger");

        protected static string PORT_OWNER_NAME = "logView";
        protected static int MODEM_RESPONSE_DELAY_FACTOR = 5;
        /// <summary>
        /// Milliseconds slept after each byte in SendLine. It is doubled for buffers of 20
        /// characters or more.
        /// </summary>
        protected static int CHAR_XMIT_DELAY = 3; //Inter-byte transmission delay (in ms) 
        protected static int CONNECT_ATTEMPTS = 4;
        protected int _port;
        protected string _name;
        protected bool isFriendly = false;

        protected bool isNetworkEnabled = false;

        protected bool isStartup = true;

        protected volatile bool isHandshakeSent = false;
        protected volatile bool isSecondHandshakeSent = false;

        /// <summary>
        /// Taken from the config but never read in this class. Command timeouts come from the Send
        /// arguments instead.
        /// </summary>
        protected int _timeout = 0;
        protected string _host = "127.0.0.1";
   
        protected string lastMessageSent = null;

        
        protected List<string> messageBuffer = new List<string>();

        //************************************
        // Constructor
        //************************************
        public EthernetConnection(NetworkConnectionConfig config) {
            _port = config.getPort();
            _host = config.getHost();
            _timeout = config.getTimeout();
            _name = String.Format("{0}:{1}", _host, _port);
            _interCharDelay = CHAR_XMIT_DELAY;
            _mutx = new Mutex();
        }

        //************************************
        // Methods
        //************************************
        private void ConfigureTcpSocket() {
            // Send and receive block for at most 1000 ms. EnableDataCollection later sets
            // ReceiveTimeout to 0, which means no timeout, for the rest of the socket's life.
            _socket.ExclusiveAddressUse = true;
            _socket.LingerState         = new LingerOption(false, 10);
            _socket.NoDelay             = true;
            _socket.ReceiveBufferSize   = 8192;
            _socket.ReceiveTimeout      = 1000;
            _socket.SendBufferSize      = 8192;
            _socket.SendTimeout         = 1000;
            _socket.Ttl                 = 42;
        }

        /// <summary>
        /// Tries to connect up to numberOfTries + 1 times, sleeping delay seconds after each
        /// SocketException. The sleep also follows the final failure. With (5, 5) that is 6
        /// attempts and about 30 s before giving up. Any other exception ends the loop at once.
        /// </summary>
        private Boolean Connect( int delay, int numberOfTries ) {
            Boolean success     = false;
            int     tryCounter  = 0;

            IPEndPoint endPoint = CreateSocket();
            if (endPoint == null) {
                return false;
            }
            ConfigureTcpSocket();

            while( !success ) {
                try {
                    _socket.Connect(endPoint);
                    success = true;
                }//try
                catch( ArgumentNullException error ) {
                    log.Debug(String.Format("Could not create endpoint: {0}", error.ToString()));
                    break;
                }///arg null ex
                catch( SocketException error ) {

                    log.Debug(String.Format(
                        "SocketException: {0}. \r\nRe-try in {1} seconds\r\nSocket is {2} blocking.\r\nSocket is {3} bound.",
                        error.ToString(),
                        delay,
                        _socket.Blocking ? "" : "not",
                        _socket.IsBound ? "" : "not"
                    ));
                    Thread.Sleep(delay * 1000);

                    // The counter is checked before it is incremented, so a value of 0 still
                    // allows one retry.
                    if( tryCounter == numberOfTries ) {
                        break;
                    }
                    tryCounter++;
                }//socket ex
                catch( Exception error ) {
                    log.Debug(String.Format("Unexpected exception : {0}", error.ToString()));
                    break;
                }//generic ex
            }//while

            return success;
        }///Connect

        /// <summary>
        /// Returns the endpoint and creates a new socket unless the current one is still connected,
        /// since a socket that was disconnected cannot connect again. It returns null on any
        /// failure, including DNS lookup failure.
        /// </summary>
        private IPEndPoint CreateSocket() {
            
            IPEndPoint ipEndPoint = null;
            try {
                IPAddress ipAddress;
                // For a hostname, only the first resolved address is used. The socket is IPv4
                // only, so a name that resolves first to an IPv6 address will fail at Connect.
                if (!IPAddress.TryParse(_host, out ipAddress))
                    ipAddress = Dns.GetHostEntry(_host).AddressList[0];
                ipEndPoint = new IPEndPoint(ipAddress, _port);

                log.Info("CreateSocket");
                if (_socket == null || !_socket.Connected) {
                    _socket = new Socket(
                        AddressFamily.InterNetwork,
                        SocketType.Stream,
                        ProtocolType.Tcp
                    );
                }//if
            }//try
            catch( Exception error ) {
                log.Debug(String.Format("Problem creating socket: {0}", error.ToString()));
                return null;
            }//catch

            return ipEndPoint;
        }///create socket

        
        /// <summary>
        /// Opens the socket if needed and starts the single Receive thread. It then polls the
        /// wake-up timer until _wokeUp is set or _cmdResponseTime ms pass. The caller must set
        /// _cmdResponseTime first. _timeWas is left at the start time so callers can subtract the
        /// time spent here.
        /// </summary>
        private void DeviceWakeUp() {
            long timeNow = 0;

            if (_socket == null || !_socket.Connected) {
                _isOpen = Connect(5, 5);
            }


            _wakeUpResponse = "";
            _wokeUp = false;

            // The wake-up flags are reset before this check, so a failed open leaves _wokeUp false
            // and the callers bail out.
            if (!_isOpen) {
                log.Error("Socket not open or connected!");
                return;
            }

            _elapsedTime = 0;
            _wakeUpCount = 0;

            // Receive ends its loop when the socket is found closed, so a thread that has ended is
            // replaced as well as a missing one.
            if (_receiveThread == null || !_receiveThread.IsAlive) {
                try {
                    _receiveThread = new Thread(new ThreadStart(Receive));
                    _receiveThread.Start();                    
                    log.Debug("Starting Receive thread.");

                    // Gives the receive thread time to start before wake-up characters go out.
                    Thread.Sleep(150);
                }//try
                catch (ThreadStateException) {
                    log.Debug("Error starting Receive thread.");
                    close();
                    throw;
                }//catch
            }//if
            
            // Clears any stale reply so the wake-up check sees only new data.
            _mutx.WaitOne();
            _responseString = "";
            _responseText = "";
            _responseReceived = false;
            _mutx.ReleaseMutex();


            _wakeUpTimer = new System.Threading.Timer(new TimerCallback(wakeUpTimer_Tick), null, 0, 100);

            //Actually waits for a response or timeout.
            _timeWas = DateTime.Now.Ticks;
            timeNow = DateTime.Now.Ticks;
            // DateTime ticks are 100 ns, so ms * 10000 gives ticks. For example, 3000 ms is
            // 30,000,000 ticks.
            while (timeNow - _timeWas < (_cmdResponseTime * 10000)) {
                timeNow = DateTime.Now.Ticks;
                Thread.Sleep(2);
                if (_wokeUp) break; 
            }
        }///device wake up

        
        /// <summary>
        /// Retries once with no delay, and only while _isOpen is set. Any failure marks the link
        /// closed.
        /// </summary>
        private void Reconnect() {
                        
            Boolean success = false;

            if (_socket != null && _socket.Connected) {
                log.Info("socket connected skipping...");
                return;
            }

            if( _isOpen ) {    
                log.Info(String.Format("{0}: *** Socket re-connection attempt", Thread.CurrentThread.ManagedThreadId.ToString()));
                
                try {
                    log.Info("reconnect -> calling createSocket()");
                    IPEndPoint endPoint = CreateSocket();
                    _socket.Connect(endPoint);
                    success = true;
                }//try
                catch (Exception e) {
                    log.Info(String.Format("Exception while attempting to reconnect - {0}", e));
                }//catch
            }//if

            if (!success) {
                _isOpen = false;
            }
        }///reconnect

        


        /// <summary>
        /// Sends one command. When wakeUp is set it wakes the device first and returns false if it
        /// stays silent. It does not wait for a reply. Replies arrive later through the response
        /// timer when responseChk is set.
        /// </summary>
        private Boolean Send(string message, Boolean wakeUp, Boolean responseChk) {
            _pendingCommand = message;
            _responseText = "";
            // Stops the timer so it cannot parse old text while the buffers are being reset.
            DisableResponseChecking();

            if (wakeUp) {
                DeviceWakeUp();

                if (!_wokeUp) {
                    log.Debug("Failed to wake up!");
                    EnableResponseChecking();
                    return false;
                }//if
            }//if


            try {
                // The mutex is held across the whole byte-by-byte write and released even when the
                // write throws.
                _mutx.WaitOne();
                _responseText       = "";
                _responseString     = "";
                _responseCounter    = 0;
                _responseReceived   = false;
                log.Debug(String.Format("{0} - (3) Sending command: {1}", GetType(), message));

                try {
                    SendLine( message, "\r");
                }//try
                finally {
                    _mutx.ReleaseMutex();
                }//finally

                if (responseChk)
                    EnableResponseChecking();

    
            }//try
            catch( Exception error ) {
                log.Debug(String.Format("Exception sending command: {0} - {1}", message, error.Message));
                throw;
            }//catch

            return true;
        }//send



        /*
         * This is the lowest level write method we use. All higher order
         * write methods will only add some wrapper to the strings that get sent
         * to sendLine() via send()
         *
         * Appends the given newline to the text and writes it to the socket.
         *
         */
        private void SendLine( string txt, string newLine) {
            // Sends nothing if the socket is closed or disconnected, and reports no error.
            string buffer = String.Format("{0}{1}", txt, newLine);
            
            try {
                if (_socket != null && _socket.Connected) {
                    
                    Byte[] bytesToSend = System.Text.Encoding.ASCII.GetBytes(buffer);
                    // Buffers under 4 characters, the newline included, go out in one write.
                    // Longer ones go one byte at a time with a pause between bytes. For example,
                    // "DIR\r" at 3 ms takes about 12 ms, and a 25-character line takes about 150
                    // ms at 6 ms per byte.
                    if (buffer.Length < 4) {
                        _socket.Send(bytesToSend);
                        return;
                    }

                    int interCharDelay = buffer.Length < 20 ? _interCharDelay : 2 * _interCharDelay;

                    foreach (Byte b in bytesToSend) {
                        _socket.Send(new Byte[] { b });
                        Thread.Sleep(interCharDelay);
                    }//for
                }//if
            }//try
            catch (Exception) {
                throw;
            }//catch
        }//send line



        /*
         * Just derefences any response text and sends it back on its way.
         */
        private void UpdateResponseText( string txt) {
            // Senders' wait loops poll this flag, so it is set before the listeners run.
            _responseReceived = true;
            onMessageReceived(txt);
        }//send response





        /* 
         * Some reorganization of the original code was made to make it easier to follow
         * and for all connection types to function the same way.
         */
        protected Boolean CloseConnection(int delay) {
            // Always returns false, so close() never reports success. A socket left while _isOpen
            // is false is not closed here.
            if (_isOpen) {
                log.Debug(String.Format("Closing connection: {0}", _name));
                _isOpen = false;
                if( _socket != null ) {
                    _socket.Close();
                    _socket = null;
                }///if not null
            }//if open

            return false;
        }///on close


         //************************************
         // Abstract Methods
         //************************************
        public override void addListener(IConnectionListener listener) {
            _connectionListeners.Add(listener);
        }///add listener



        //************************************
        // Generic Methods
        //************************************

        public override Boolean close() {
            return CloseConnection(1);
        }//close

        /// <summary>
        /// Waits for any running tick to finish before disposing, so a tick does not run against
        /// reset buffers. A tick already scheduled on the thread pool may still start afterward.
        /// </summary>
        public override void DisableResponseChecking() {
            if (_responseCheckTimer != null) {
                while (_inResponseCheckTimer) {
                    Thread.Sleep(2);
                }//while
                
                _responseCheckTimer.Dispose();
            }

            _responseCheckTimer = null;

            _responseChkManOver = false;
          
        }//disable response timer
     


        /// <summary>
        /// Sends without waking or response checking, then switches Receive into row-collection
        /// mode. timeout is in seconds here, unlike the ms used by the other Send overloads. After
        /// this, receives on this socket block indefinitely.
        /// </summary>
        public override void EnableDataCollection( string msg, int timeout) {
            _cmdResponseTime = timeout * 1000;
            log.Debug(String.Format("EnableDataCollection command response time: {0}", timeout));
            Send( msg, false, false);
            _socket.ReceiveTimeout = 0;
        
            _timeThen = DateTime.Now.Ticks;
            _receivingData = true;
            _collectingData = true;
            UpdateResponseText( "READING_DATA");
        }//enable data collection


        


        public override void EnableResponseChecking() {
            _inResponseCheckTimer = false;
            _responseCounter  = 0;
            _responseText = "";
            //Enable a timer to periodically check response string
            _responseCheckTimer = new System.Threading.Timer( new TimerCallback(responseCheckTimer_Tick), null, 0, 25);
            // Marks the timer as manually enabled, so the timed Send overloads leave it running
            // when they finish.
            _responseChkManOver = true;
        }//enable response checking


        public override int GetCurrentBaudRate() {
            // There is no baud rate on TCP, so -1 is reported.
            return -1;
        }///get current baud rate



        /*
         * Physical layer function.
         */
        public override int getResponseDelayFactor() {
            return MODEM_RESPONSE_DELAY_FACTOR;
        }//get response delay factor




        public override Boolean isClosed() {
            return !_isOpen;
        }///is closed



        public void onMessageReceived(String message) {
            foreach( IConnectionListener cl in _connectionListeners) {
                cl.onMessageReceived(message);
            }//for
        }//onMessageRecieved




        /// <summary>
        /// Reopens a connection that is already open, which drops the old socket first.
        /// </summary>
        public override Boolean open() {
            log.Debug("Opening connection");
     
            if( _isOpen ) {
                close();
            }//if

            return _isOpen = Connect(5, 5);
        }//open







        /// <summary>
        /// Always fails. The network link cannot be opened by baud rate.
        /// </summary>
        public override Boolean Open(int baudrate) {
            //Don't honor baudrate when trying to open Ethernet port.
            return false;
        }//open




        public override Boolean Send(string message) {
            return Send(message, true, true);
        }//send 




        /// <summary>
        /// Waits up to timeOut ms, counted after the wake-up, until the given number of lines
        /// arrive. responses below 1 sends nothing.
        /// </summary>
        public override void Send(string message, int timeOut, int responses) {
            _pendingCommand = String.Format("{0}{1}", message, "\r");
            _responseText   = "";
            _cmdResponseTime    = timeOut;
            int responseCount   = responses;

            if (responses < 1) {
                log.Debug("Not enough responses specified!");
                return;
            }//if

            log.Debug(String.Format("Timeout: {0}, Responses: {1}", timeOut.ToString(), responses));
            DeviceWakeUp();

            // Subtracts the wake-up time from the budget. The loop below resets _timeWas, so the
            // remaining budget starts after sending. A slow wake-up can make this negative, which
            // skips waiting.
            _cmdResponseTime -= (int)((DateTime.Now.Ticks - _timeWas) / 10000);

            if (!_wokeUp) {
                log.Debug("Device failed to wake up!");
                return;
            }//if


            try {
                _mutx.WaitOne();
                _responseText       = "";
                _responseString     = "";
                _responseCounter    = 0;
                log.Debug(String.Format("{0} - (2) Sending command: {1}", this.GetType().ToString(), message));
                
                try {
                    SendLine( message, "\r");
                    // The flag is cleared after the send. A reply parsed during the slow write is
                    // lost to the counter but still reaches listeners.
                    _responseReceived = false;
                }//try
                finally {
                    _mutx.ReleaseMutex();
                }//finally

                if (_responseCheckTimer == null) {
                    _responseCheckTimer = new System.Threading.Timer(new TimerCallback(responseCheckTimer_Tick), null, 0, 25);                    
                }//if
               
            }//try
            catch (Exception error) {
                log.Debug(String.Format("Exception sending command: {0} - {1}", message, error.Message)); 
                throw;
            }//catch


            _timeWas = DateTime.Now.Ticks;
            
            long timeNow = DateTime.Now.Ticks;
            while (timeNow - _timeWas < (_cmdResponseTime * 10000)) {
                System.Threading.Thread.Sleep(2);
                timeNow = DateTime.Now.Ticks;

                _mutx.WaitOne();
                if (_responseReceived) {
                    _responseReceived = false;

                    // Counts a reply each time the flag is seen set. Several lines parsed between
                    // polls count as one.
                    if( ( responseCount = responseCount - 1 ) == 0 ) {
                        _mutx.ReleaseMutex();
                        break;
                    }//if we have the right number of responses        
                }//if              
                _mutx.ReleaseMutex();
            }//while

            if (!_responseChkManOver) {
                if (_responseCheckTimer != null )
                    _responseCheckTimer.Dispose();
                _responseCheckTimer = null;
            }//if
        }//send



        public override void Send( string message, int timeOut)  {
            Send(message, timeOut, true); //Send it and wake it up (true)
        }//send




        /// <summary>
        /// Waits for the first reply line or until the timeout. It returns early if the response
        /// timer has been disposed elsewhere.
        /// </summary>
        public override void Send(string message, int timeOut, Boolean needWaking) {
            _pendingCommand = message + "\r";
            _responseText = "";

            _cmdResponseTime = timeOut;
            // DeviceWakeUp sets it again, so without waking nothing is taken off the timeout.
            _timeWas = DateTime.Now.Ticks;

            if( needWaking ) DeviceWakeUp();

            // Takes the time spent waking off the timeout.
            _cmdResponseTime -= (int)((DateTime.Now.Ticks - _timeWas) / 10000);

            if (!_wokeUp) {
                log.Debug("Failed to wake up!");
                return;
            }//if

            // An empty command sends nothing. It reports "*", the same marker treated as a wake-up
            // reply.
            if (message == "") {
                UpdateResponseText("*");
                return;
            }//if

            try {
                _mutx.WaitOne();
                _responseText       = "";
                _responseString     = "";
                _responseCounter    = 0;
                _responseReceived   = false;
                
                log.Debug(String.Format("{0} - (1) Sending command: {1}", this.GetType().ToString(), message));
                
                try {
                    SendLine(message, "\r");
                }//try
                finally {
                    _mutx.ReleaseMutex();
                }//finally

                if (_responseCheckTimer == null) 
                    _responseCheckTimer = new System.Threading.Timer(new TimerCallback(responseCheckTimer_Tick), null, 0, 25); //.net timer library  

            }//try
            catch (Exception error) {
                log.Debug(String.Format("Exception sending command: {0} = {1}", message, error.Message));
                throw;
            }//catch
            
            _timeWas = DateTime.Now.Ticks;

            long timeNow = DateTime.Now.Ticks;
            while (timeNow - _timeWas < (_cmdResponseTime * 10000)) {
                System.Threading.Thread.Sleep(2);
                timeNow = DateTime.Now.Ticks;
                if (_responseCheckTimer == null || _responseReceived) {
                    break;
                }
            }//while
            
            if (!_responseChkManOver) {
                if (_responseCheckTimer != null) _responseCheckTimer.Dispose();
                _responseCheckTimer = null;
            }//if
        }//send - timeout - needsWaking





        //Placeholder - this is a serial only function!
        public override void setNetworkEnabled(Boolean isNetworkEnabled) {
        }//set network enabled




        // Process the received response text, passing complete lines to the listeners.
        private void responseCheckTimer_Tick(object state) {
            // Skips this tick if the previous one is still running. Timer callbacks can overlap on
            // pool threads.
            if (_inResponseCheckTimer) return;

            int         index       = 0;
            string      response    = "";
            _inResponseCheckTimer   = true;

            _mutx.WaitOne();

            try {

                _responseCounter++;

                //Gets here from Receive() thread if there's any data to add to the response text.
                if ( _responseString != "" ) {
                    _responseText += _responseString;
                    _responseString = "";
                    _responseCounter = 0;
                }
                
                // Removes the echoed command and everything before it. _pendingCommand includes
                // "\r" in the timed overloads but not in the Send(string, bool, bool) path.
                if (_responseText.Contains(_pendingCommand)) {
                    index = _responseText.IndexOf(_pendingCommand);
                    _responseText = _responseText.Substring(index + _pendingCommand.Length);
                    if (_responseText.StartsWith("\r") || _responseText.StartsWith("\n"))
                        _responseText = _responseText.TrimStart();
                }

                // Only one line is emitted per tick. Further complete lines wait for later ticks,
                // which come every 25 ms.
                if (_responseText.Contains("\r\n")) {

                    if (_responseText.Contains(WAKE_UP_RESPONSE) ) {
                        index = _responseText.IndexOf(WAKE_UP_RESPONSE);
                        _responseText = _responseText.Substring(index + WAKE_UP_RESPONSE.Length);
                    }//if

                    index = _responseText.IndexOf("\r\n");
                    response = _responseText.Substring(0, index);

                    if (response != "") {
                        UpdateResponseText(response);
                    }//if

                    _responseText = _responseText.Substring(index + 2);
                }//if

                // The counter resets whenever new data arrives. After 8 quiet ticks, any leftover
                // text without a line ending is flushed as a line.
                if (_responseCounter == 8 && _responseText != "") {
                    log.Debug("Dumped _responseText after 8 ticks.");
                    UpdateResponseText(_responseText);
                    _responseText = "";
                    _responseCounter = 0;
                }//if

                if (_responseChkManOver) {
                    // Only refreshes the stored time about once a second. Nothing else here reads
                    // it.
                    if ((DateTime.Now.Ticks - _responseTimerTicks) > 10000000) {
                        _responseTimerTicks = DateTime.Now.Ticks;
                    }//if
                }//if
            	
	        }//try
            catch( Exception ex ) {
                // The mutex is still released after an error, because the release follows the
                // catch.
                log.Debug(String.Format("_responseCheckTimer error: {0}", ex.Message));
            }//catch

            _mutx.ReleaseMutex();
            _inResponseCheckTimer = false;
        }///responseCheckTimer_Tick(object state)       

         



       
        /// <summary>
        /// Checks for a wake-up response and periodically re-sends the wake-up character.
        /// </summary>
        /// <param name="state"></param>
       private void wakeUpTimer_Tick( object state) {
            if( _inWakeUpTimer ) return;
           
            try {
                if( _wokeUp ) {
                    if( _wakeUpTimer != null ) _wakeUpTimer.Dispose();
                    _wakeUpTimer = null;
                    return;
                }//if

                _inWakeUpTimer = true;
                string responseBuffer = "";

                _mutx.WaitOne();
                // Only peeks at the shared text. The response tick later consumes the same text,
                // so the wake-up reply still reaches the parser; while response checking runs for
                // listeners, the tick may already have moved it into _responseText.
                responseBuffer = _responseString + _responseText;
                _mutx.ReleaseMutex();

                if (responseBuffer != "") {
                    _wakeUpResponse += responseBuffer;
                    log.Debug(String.Format("Wake-up response: {0}", responseBuffer));

                    // A reply holding "*" or "Hello" counts as awake. This checks only the newest
                    // chunk, not the accumulated _wakeUpResponse.
                    if (responseBuffer.Contains("*") || responseBuffer.Contains("Hello")) {
                        // Short pause after waking before the caller continues.
                        Thread.Sleep(50);
                        _wokeUp = true;
                        _wakeUpResponse = "";
                        log.Debug("The beast has awakened!!");
                        _inWakeUpTimer  = false;
                        return;
                    }//if
                }//if

                if (_elapsedTime % 2000 == 0) {
                    if (++_wakeUpCount > CONNECTION_ATTEMPTS) {
                        _wokeUp = false;
                        log.Debug(String.Format("Tried {0} times to wake up logger!", CONNECTION_ATTEMPTS));
                        _responseText = "";

                        if (_wakeUpTimer != null) _wakeUpTimer.Dispose();
                        _wakeUpTimer = null;
                    }//if
                    else {
                        _socket.Send(Encoding.ASCII.GetBytes("\r"));
                        log.Debug(String.Format("Attempt {0} to wake up logger", _wakeUpCount));
                    }//else
                }//if
            }//try
            catch( NullReferenceException error ) {
                log.Debug(String.Format("NullReferenceException Exception in wakeUpTimer_Tick: {0}", error.Message));
            }//catch
            catch( SocketException error ) {
                log.Debug(String.Format("Socket Exception in wakeUpTimer_Tick: {0}", error.Message));
            }//catch
            catch( Exception error ) {
                log.Debug(String.Format("Exception in wakeUpTimer_Tick: {0}", error.Message));
            }//catch
            finally {
                // Runs even after the awake return above, so the count keeps advancing on every
                // tick.
                _elapsedTime += 100;
                _inWakeUpTimer = false;
                log.Debug("Finally in wakeUpTimer_Tick");
            }//finally
        }///wakeUpTimer_Tick





        //************************************
        // Receive - Communication in
        //************************************
        private void Receive() {
            try {
                char c;
                int nBytes = 0;
                string rawBuffer = "";
                StringBuilder lineBuffer = new StringBuilder();
                List<string> collectedDataCache = new List<string>(430);
                Byte[] bytes = new Byte[1024];

                _timeThen = DateTime.Now.Ticks;
                _receiveLooping = true;

                while (_receiveLooping) {

                    if (_socket == null || !_socket.Connected) {
                        // A closed socket ends the loop. The thread then exits and must be started
                        // again by DeviceWakeUp.
                        Thread.Sleep(5); //Loop
                        _receiveLooping = false;
                        continue;
                    }//if

                    if( !_collectingData ) {        
                        //***** Normal Operation *****
                        //No data collection, just handle the command response messages
                        try {
                            while (_socket.Available > 0) {
                                nBytes = _socket.Receive(bytes);
                                rawBuffer += Encoding.ASCII.GetString(bytes, 0, nBytes); //Add any characters to the buffer

                                if (!_receiveLooping) {
                                    break;
                                }//if
                            }//while bytesavail
                        }//try
                        catch( SocketException error ) {
                            log.Debug( String.Format("Error, {0}, reading socket: {1}", error.ErrorCode, error.Message) );
                        }//catch

                        try {
                            _mutx.WaitOne();
                            _responseString = String.Format("{0}{1}", _responseString, rawBuffer);
                            _mutx.ReleaseMutex();
                        }//try
                        catch (AbandonedMutexException) {
                            // An abandoned mutex is still acquired by this thread when WaitOne
                            // throws, so it is released here.
                            _responseString = String.Format("{0}{1}", _responseString, rawBuffer);
                            _mutx.ReleaseMutex();
                        }//catch

                        rawBuffer = ""; //empty the char buffer, we're at the end of the eventData  
                        Thread.Sleep(5); //Loop
                        continue;
                        //***** Normal Operation *****
                    }//if not collecting data

                    //***** Check - Collecting Data and reading rows *****
                    if (_receivingData) {
                        while (_socket.Available > 0) {
                            try {
                                nBytes = _socket.Receive(bytes);
                            }//try
                            catch (SocketException error) {
                                log.Debug(String.Format(
                                    "Socket exception while collecting data. Code: {0}, Msg: {1}",
                                    error.ErrorCode,
                                    error.Message
                                ));
                                break;
                            }//catch

                            for (int i = 0; i < nBytes; i++) {
                                c = Convert.ToChar(bytes[i]);

                                if (c == '\n' || c == 0) {
                                    continue;
                                }//if
                                
                                //A '*' ends the data rows.
                                if (c == '*') {
                                    // A '*' before any row is ignored as data. This lets a leading
                                    // wake-up "*" pass. The break only leaves the byte loop, so
                                    // later bytes in the same read are dropped.
                                    if (collectedDataCache.Count > 0) {
                                        UpdateResponseText("PARSING_DATA");
                                        _receivingData = false;
                                        break;
                                    }//if
                                }//if
                                else if (c.Equals('\r')) { //Row End
                                    // Skips the echoed command line. This matches only when the
                                    // row equals _pendingCommand exactly.
                                    if (lineBuffer.ToString() != _pendingCommand) {
                                        collectedDataCache.Add(lineBuffer.ToString());
                                        UpdateResponseText("READING_DATA");
                                    }//if
                                    
                                    lineBuffer.Clear();
                                }//else if
                                else {
                                    // Row in progress, append character
                                    lineBuffer.Append(c);
                                }//else
                            }//for
                        }//while
                        // Loops back with no sleep, so it spins until '*' arrives.
                        continue;
                    }//if receiving data
                    //***** Check - Collecting Data and reading rows *****


                    //***** Pass the collected rows to the client application *****
                    _timeThen = DateTime.Now.Ticks;
                    // Reached once _receivingData is cleared: delivers rows, signals done, and
                    // returns to normal mode.
                    foreach (string response in collectedDataCache) {
                        UpdateResponseText(response);
                    }//for
                    log.Debug(String.Format("{0}: Done writing rows...", GetType().ToString()));
                    UpdateResponseText("COLLECTING_DONE");
                    collectedDataCache.Clear();
                    _collectingData = false;
                    //***** Pass the collected rows to the client application *****


                }//while loop
                
            }//try
            catch (IOException) {

                try {
                    _mutx.ReleaseMutex();
                }//try 2
                catch (ApplicationException) {
                    //caught because receive error flag is true so no open
                }
                // Thread.Abort on the current thread raises ThreadAbortException and ends the
                // receiver.
                Thread.CurrentThread.Abort();
            }//catch
            catch( ObjectDisposedException  ) {
                if( _receiveThread != null ) {
                    _receiveThread = null;
                }///close receive thread
            }///catch object disposed error
                
        }///Receive()
    }//EthernetConnection
}///namespace
