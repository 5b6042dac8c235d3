/*
 * Wraps a System.IO.Ports serial port and uses a background receive thread and a 25 ms timer to
 * turn incoming characters into line events. Open configures and opens the port, creates the
 * shared mutex and starts Receive, which polls every 5 ms, drops null characters and appends text
 * to _responseString under the mutex. Send clears the buffers, stops the timer, writes the command
 * and restarts the timer. Each tick moves _responseString into _responseText, raises RecvdMsgEvent
 * for a CRLF-terminated line, and flushes leftover text after 40 idle ticks. Close stops the loop,
 * disposes the timer, aborts the thread, then frees the mutex and port.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Threading;
using NLog;
using BelveLio.utils;

namespace BelveLio.Serial
{
	public class SerialPortConnection
	{
        private static Logger _logger = LogManager.GetLogger("*");
      	/// <summary>
      	/// Raised from the response timer's thread-pool thread for received text, and from the
      	/// port's pin-change handler with CONNECTION_CLOSED when carrier detect reports a drop.
      	/// </summary>
      	public event SerialReceiveEvent RecvdMsgEvent;

		/// <summary>
		/// Guards _responseString, _responseText and port writes across the receive thread, the
		/// timer and senders; it is created in Open and closed and nulled in CloseConnection. A
		/// Mutex belongs to the thread that took it, so ReleaseMutex on another thread throws
		/// ApplicationException, which the catch blocks swallow.
		/// </summary>
		protected volatile Mutex _mutx;
        /// <summary>
        /// Static, so it is shared by every instance; it is true for the length of a tick, so an
        /// overlapping tick returns at once and disposers wait for it.
        /// </summary>
        private static bool _inResponseCheckTimer = false;
        // Set while a tick raises RecvdMsgEvent, so a handler that sends or closes does not wait
        // for the tick that called it.
        private static volatile bool _inResponseEvent = false;
		private bool _pinChanging = false;

        /// <summary>
        /// True from EnableResponseChecking until DisableResponseChecking; the tick only does its
        /// heartbeat step while it is set.
        /// </summary>
        private static bool _responseChkManOver = false;

		protected bool _isOpen = false;
		protected bool _isStartup = true;
		protected volatile bool _receiveLooping = false;
		/// <summary>
		/// While false, SendMsg refuses any send made with wakeUpCall set and returns false without
		/// writing.
		/// </summary>
		protected volatile bool _wokeUp = false;
		protected volatile bool _responseReceived = false;

        private static long _timeThen = 0;
        /// <summary>
        /// Milliseconds between characters; Open copies it into _interCharDelay on every open.
        /// </summary>
        protected static int CHAR_XMIT_DELAY = 5;
		protected int _elapsedTime = 0; // for incoming data timeouts
        protected static long _responseTimerTicks = 0;
		protected int _baudRate = 0;
		protected int _cmdResponseTime = 0;

        /// <summary>
        /// Milliseconds slept after each character written; zero makes SendLine use a single
        /// WriteLine instead of SendChars.
        /// </summary>
        private int _interCharDelay = 0;

		protected int _interLineDelay = 0;
		protected int _wakeUpCount = 0;
		/// <summary>
		/// Counts ticks since text last arrived from the receive thread; at 40 ticks, about one
		/// second at 25 ms, any partial line is flushed.
		/// </summary>
		protected int _responseCounter = 0;
		protected SerialPort _port = null;

		protected string _lastMessageSent = "";
		protected string _portName = "";
		protected string _pendingCommand = "";

		/// <summary>
		/// Raw text appended by Receive and not yet taken by a tick; read and cleared only while
		/// _mutx is held.
		/// </summary>
		protected volatile StringBuilder _responseString = new StringBuilder(64);
        /// <summary>
        /// Text collected across ticks, waiting for a CRLF before it is raised as a line.
        /// </summary>
        protected StringBuilder _responseText = new StringBuilder(128);

		//This timer is for processing responses received from the device.
		protected System.Threading.Timer _responseCheckTimer = null;

		//This thread is for receiving "unsolicited" communications
		protected Thread _receiveThread = null;

		//Constructor.
		public SerialPortConnection(string port, int baud)
		{
			_portName = port;
			_baudRate = baud;
		} // end constructor

        public int InterCharDelay
        {
            get
            {
                return _interCharDelay;
            }
            set
            {
                _interCharDelay = value;
            }
        }
		//Is the serial port instance closed?
		public bool IsClosed
		{
			get
			{
				// Refreshes _isOpen from the real port state, so IsClosed is true when there is no
				// port or the port is shut.
				_isOpen = (_port != null && _port.IsOpen) ? true : false;
				return !_isOpen;
			}
		} // end IsClosed.

		//Close the connection and return if successful.
		private bool CloseConnection(int delay)
		{
			_isOpen = false;

            // The loop is asked to stop, then given the delay to finish its current pass before
            // the timer and thread are torn down.
            if (_receiveThread != null)
            {
                _logger.Debug("Shutting down receive thread");
                _receiveLooping = false; // shut down response thread
                Utils.Sleep(delay);
            }

            _logger.Debug("Disposing of _responseCheckTimer");
            if (_responseCheckTimer != null)
            {
                // Waits for a running tick, unless that tick is raising RecvdMsgEvent, since the
                // handler may be the one calling Close and would wait on itself.
                while (_inResponseCheckTimer && !_inResponseEvent)
                    Thread.Sleep(5);

                _responseCheckTimer.Dispose();
            }

			if (_receiveThread != null)
			{
                _logger.Debug("Aborting receive thread");
				_receiveThread.Abort();
			}

			_receiveThread = null;
			Utils.Sleep(delay);

			_logger.Debug("Closing _mutx");
			if (_mutx != null)
			{
				_mutx.Close();
			}
			// Nulled so that the next Open creates a fresh mutex.
			_mutx = null;

			_logger.Debug("Closing connection on port " + _portName);
			if (_port != null)
			{
				_port.Close();
				_logger.Debug("Disposing of port " + _portName);
				_port.Dispose();
				Utils.Sleep(delay);
				_port = null;
			}

			return true;
		} // end Close

        /// <summary>
        /// Writes and flushes one character at a time with _interCharDelay ms between them; for
        /// example "AB\r" with a 5 ms delay takes about 15 ms plus write time. It takes no lock
        /// itself, so callers hold _mutx.
        /// </summary>
        private void SendChars(string serTxt)
        {
            char[] txt = serTxt.ToCharArray();
            foreach (char ch in txt)
            {
                char[] ser = new char[1];
                ser[0] = ch;
                _port.Write(ser, 0, 1);
                _port.BaseStream.Flush();
                Thread.Sleep(_interCharDelay);
            }

            Thread.Sleep(0);
        }
        private void SendLine(string txt, string newLine)
        {
            string exMsg = "";

            // Set before WriteLine so the line ends with the given terminator, "\r" from SendMsg,
            // rather than the port default.
            _port.NewLine = newLine;
            try
            {
                // Mutex is re-entrant for the owning thread, so this wait succeeds when SendMsg
                // already holds _mutx; each WaitOne is matched by one release.
                _mutx.WaitOne();
                if (_port.IsOpen)
                {
                    if (_interCharDelay == 0)
                        _port.WriteLine(txt);
                    else
                        SendChars(txt + newLine);

                    _port.BaseStream.Flush();
                }
                _mutx.ReleaseMutex();
            }
            catch (TimeoutException)
            {
                _logger.Debug(" Timeout Exception while sending line: " + newLine);
                try
                {
                    _mutx.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                    _logger.Debug("Exception while releasing Mutex1!");
                }
                throw new ConnectionException("Timeout error.");
            }
            catch (Exception exc)
            {
                exMsg = exc.Message;
                _logger.Debug("Other exception: " + exMsg);
                try
                {
                    _mutx.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                    _logger.Debug("Exception while releasing Mutex2!");
                }
                throw new ConnectionException("Generic error: " + exMsg);
            }
        }
 
        //Send a command to the device.
        private bool SendMsg(string message, bool wakeUpCall, bool terminate)
        {
            _pendingCommand = message;

            _responseText = _responseText.Remove(0, _responseText.Length);
            // The timer is stopped before the buffers are reset, so a tick cannot deliver stale
            // text from an earlier command between the reset and the write.
            DisableResponseChecking();
            if (!_wokeUp && wakeUpCall)
            {
                _logger.Debug("Failed to wake up!");
                EnableResponseChecking();
                return false;
            }

            try
            {
                // Held while the buffers and counter are reset and the command is written, so the
                // receive thread cannot append during the reset and only replies to this message
                // are collected.
                _mutx.WaitOne();
                _responseString = _responseString.Remove(0, _responseString.Length);
                _responseText = _responseText.Remove(0, _responseText.Length);
                _responseCounter = 0;
                _responseReceived = false;
                _logger.Debug(this.GetType().ToString() + " - (3) Sending command: " + message);
                // With terminate set the message goes out through SendLine with a carriage return;
                // otherwise it is sent as given, character by character.
                if (terminate)
                    SendLine(message, "\r");
                else
                    SendChars(message);
                _mutx.ReleaseMutex();
                // The timer restarts only after a successful write; on an exception it stays
                // disabled and the exception goes to the caller.
                EnableResponseChecking();
            }
            catch (Exception exc)
            {
                _logger.Debug("Exception sending command: " + message + " - " + exc.Message);
                try
                {
                    _mutx.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                }
                throw;
            }
            return true;
        }

		//------------------------------------------------------
		// Events
		//-----------------------------------------------------
        private void UpdateResponseText(string txt)
        {
            // Raised on the timer's thread-pool thread, so Windows Forms handlers must marshal to
            // the UI thread. Handler exceptions are logged and dropped, so one failing subscriber
            // does not stop the tick. The tick lets go of _mutx while handlers run, so a handler
            // may send a command on this thread or through the UI thread.
            _responseReceived = true;
            // Lets DisableResponseChecking and CloseConnection, called from a handler, skip
            // waiting for this tick.
            _inResponseEvent = true;
            _mutx.ReleaseMutex();
            try
            {
                if (RecvdMsgEvent != null)
                    RecvdMsgEvent(this, new TextUpdateEventArgs(txt));
            }
            catch (Exception exc)
            {
                _logger.Debug("UpdateResponseText error: " + exc.Message);
            }
            _inResponseEvent = false;
            // The handler may have closed the connection and nulled _mutx; otherwise the mutex is
            // taken back because the tick releases it after this returns.
            if (_mutx != null)
                _mutx.WaitOne();
        }

		//Close the connection and return if successful.
		public bool Close()
		{
			// With a 250 ms delay CloseConnection sleeps up to three times, so a close with a
			// thread and port takes about 750 ms.
			return CloseConnection(250);
		}

        public void DisableResponseChecking()
        {
            if (_responseCheckTimer != null)
            {
                // Spins until a running tick ends so the timer is not disposed mid-callback, unless
                // that tick is raising RecvdMsgEvent. Afterwards _responseCheckTimer is null.
                while (_inResponseCheckTimer && !_inResponseEvent)
                    Thread.Sleep(0);

                _responseCheckTimer.Dispose();
            }
            _responseCheckTimer = null;

            // Stops the heartbeat step until EnableResponseChecking runs again.
            _responseChkManOver = false;
        }

        public void EnableResponseChecking()
        {
            // Cleared so the new timer's first tick is not skipped by a flag left set from an
            // earlier timer.
            _inResponseCheckTimer = false;
            _responseCounter = 0;
            _responseText = _responseText.Remove(0, _responseText.Length);
            // Due time 0 runs the first tick at once; the 25 ms period gives 40 ticks a second,
            // which makes the 40-tick flush about one second.
            _responseCheckTimer = new Timer(
                new TimerCallback(responseCheckTimer_Tick), null, 0, 25);
            _responseChkManOver = true;
        }

		//Open the connection and return if successful.
		public bool Open()
		{
			// Reopening runs the full close first, which also discards the mutex and the receive
			// thread.
			if (_isOpen)
			{
				Close();
			}

			if (_port != null)
			{
				if (_port.IsOpen)
					_port.Close();
			}

			_isStartup = true;
			
			ConnectionException connEx;

			try
			{
				// 8 data bits, no parity, one stop bit and no flow control.
				_port = new SerialPort(_portName, _baudRate, Parity.None, 8, StopBits.One);
				_port.Handshake = Handshake.None;
				// Overwrites any value set through InterCharDelay before Open.
				_interCharDelay = CHAR_XMIT_DELAY;
				_interLineDelay = 0;
				// Reads and writes fail after 5 seconds; a write timeout reaches SendLine as
				// TimeoutException.
				_port.ReadTimeout = 5000;
				_port.WriteTimeout = 5000;
				_port.DiscardNull = true;
				_port.RtsEnable = false;
				// DTR is raised and RTS left low when the port opens.
				_port.DtrEnable = true;
				_port.ReadBufferSize = 4096;

                // Handlers are attached before Open so pin and error events from the start are
                // seen.
                _port.PinChanged += new SerialPinChangedEventHandler(_port_PinChanged);
                _port.ErrorReceived += new SerialErrorReceivedEventHandler(_port_ErrorReceived);

				Thread.Sleep(150);

				_port.Open();

				if (_port == null)
				{
					_logger.Error("Error opening port " + _portName);
					return false;
				}

				_isOpen = true;
                _logger.Debug("Port " + _portName + " is open!");
			}
			catch (System.IO.IOException iex)
			{
                _logger.Error(iex.Message);
				// An IOException here usually means the port cannot be taken; Close tears down
				// anything partly built before the wrapped exception is thrown.
				connEx = new ConnectionException("ERROR opening connection on port: " + _portName + ".\nPort may be in use: close other app, or use different port." + iex.Message);
                Close();
                throw connEx;
			} // end IOException
			catch (Exception exc)
			{
				_logger.Error("ERROR opening port " + exc);
  				connEx = new ConnectionException("ERROR opening connection on port: " + _portName + ".\nOriginal cause: " + exc.Message);
				Close();
                throw connEx;
			}

            // Created before the receive thread starts, since Receive locks _mutx on its first
            // pass.
            if (_mutx == null)
                _mutx = new Mutex();

			try
			{
				// A receive thread is started only if none exists, so repeated opens do not start
				// a second reader.
				if(_receiveThread == null)
				{
					_receiveThread = new Thread(new ThreadStart(Receive));
					_receiveThread.Start();
					_logger.Debug("Starting Receive thread.");
					Thread.Sleep(150);
				}
			}
			catch (ThreadStateException)
			{
				_logger.Debug("Error starting Receive thread.");

				if (_port != null && _port.IsOpen)
					_port.Close();

				throw;
			}

			// Clears anything the new receive thread has already collected so the first Send
			// starts empty.
			_mutx.WaitOne();
			_responseString = _responseString.Remove(0, _responseString.Length);
			_responseText = _responseText.Remove(0, _responseText.Length);
			_responseReceived = false;
			_mutx.ReleaseMutex();

			return true;
		} // end Open.

		//Send a command to the device.
		public bool Send(string message, bool wakeUpCall)
		{
			// This overload always ends the message with a carriage return.
			return SendMsg(message, wakeUpCall, true);
		} // end Send.

		//Send a command to the device.
		public bool Send(string message, bool wakeUpCall, bool terminate)
		{
			return SendMsg(message, wakeUpCall, terminate);
		} // end Send.

		private void responseCheckTimer_Tick(Object state)
		{
            // Timer callbacks can overlap on the thread pool when one tick runs longer than 25 ms;
            // a second tick returns here instead of taking the mutex.
            if (_inResponseCheckTimer)
                return;

            int pos = 0;
            string receivedTxt = "";
            _inResponseCheckTimer = true;

			_mutx.WaitOne();

			try
			{
				_responseCounter++;
				if (_responseString.Length > 0)
				{
					_responseText.Append(_responseString.ToString());
					_responseString = _responseString.Remove(0, _responseString.Length);
					// New data restarts the idle count, so the flush below only fires after 40
					// ticks with nothing new.
					_responseCounter = 0;
				}

				// Only the first CRLF-ended line is taken per tick; "OK\r\n12\r\n" raises "OK" now
				// and "12" on the next tick 25 ms later, and an empty line between two CRLFs is
				// dropped.
				if ((pos = _responseText.ToString().IndexOf("\r\n")) >= 0)
				{
                    receivedTxt = _responseText.ToString(0, pos);
                    _responseText = _responseText.Remove(0, pos + 2);
                    if (receivedTxt != "")
                        UpdateResponseText(receivedTxt);
                }

				// The test is for exactly 40, so it fires once per idle stretch; if the text is
				// empty at 40 the counter keeps rising and nothing fires until new data resets it.
				if (_responseCounter == 40 && _responseText.Length > 0)
				{
					_logger.Debug("Dumped _responseText after 1 second.");
                    receivedTxt = _responseText.ToString(); // maybe some response is in there?
					_responseText = _responseText.Remove(0, _responseText.Length); // yes, get rid of leftovers
					_responseCounter = 0;
                    UpdateResponseText(receivedTxt);
				}

				// While checking is on, this only refreshes the timestamp once a second has
				// passed.
				if (_responseChkManOver) // handle "heartbeat" checking here
				{
					if (DateTime.Now.Ticks - _responseTimerTicks > TimeSpan.TicksPerSecond)
					{
						_responseTimerTicks = DateTime.Now.Ticks;
					}
				}
            }
            catch (Exception exc)
            {
                _logger.Debug("_responseCheckTimer error: " + exc.Message);
            }

            // A handler run during this tick may have closed the connection and nulled _mutx.
            if (_mutx != null)
                _mutx.ReleaseMutex();

            _inResponseCheckTimer = false;
        } // end responseCheckTimer_Tick

        private void _port_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            // Guards against a second pin-change event running while one is being handled.
            if (_pinChanging)
                return;

            _pinChanging = true;
            switch (e.EventType)
            {
                case SerialPinChange.CDChanged:
                    try
                    {
                        // Reading CDHolding throws IOException when the device is gone, and that
                        // is what marks the connection as dropped.
                        bool htest = _port.CDHolding;
                    }
                    catch (System.IO.IOException)
                    {
                        _mutx.WaitOne();
                        _logger.Error("Connection on " + _port.PortName + " was dropped!!");
                        _mutx.ReleaseMutex();

                        // Raised after the release, since a subscriber may close the connection
                        // or throw.
                        if (RecvdMsgEvent != null)
                            RecvdMsgEvent(this, new TextUpdateEventArgs("", TextUpdateEventArgs.EventStatus.CONNECTION_CLOSED));
                    }
                    break;

                // CTS changes are ignored, matching the disabled handshake.
                case SerialPinChange.CtsChanged:
                    break;
            }
            _pinChanging = false;
        }

        private void _port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            _logger.Error("Error received: " + e.EventType);
        }

		//Receive thread.
		// "unsolicited" communications from the device
		//
		private void Receive()
		{
			try
			{
				//NOTE: This is an infinite loop so the thread should not be closed outside of the CloseConnection method,
                // or any other function that will be using the serial port.
				char nextChar = '\0';
				StringBuilder resp = new StringBuilder(64);
				_timeThen = DateTime.Now.Ticks;

				_receiveLooping = true;                   
				while (_receiveLooping)
				{
					//If the port is closed, just sleep.
					if (!_port.IsOpen)
					{
						Thread.Sleep(5);
						_receiveLooping = false;
                        break;
					}

					// Drains every byte now buffered before taking the mutex, so the lock is held
					// once per pass and not per character.
					while (_port.BytesToRead > 0 && _receiveLooping)
					{
						nextChar = (char)_port.ReadChar();

						// Null characters are skipped, in addition to the port's DiscardNull
						// setting.
						if (nextChar.Equals('\0'))
						{
							continue;
						}

						resp.Append(nextChar);
					}

					//Make sure we didn't stop receiving
					if (!_receiveLooping)
					{
						break;
					}

					// Received text is handed to the timer only under the mutex; resp is cleared
					// after each handoff so nothing is appended twice.
					_mutx.WaitOne();
					if (resp.Length > 0)
					{
						_responseString.Append(resp.ToString());
						resp.Remove(0, resp.Length);
					}
					_mutx.ReleaseMutex();

					if (DateTime.Now.Ticks - _timeThen > TimeSpan.TicksPerSecond)
					{
						_timeThen = DateTime.Now.Ticks;
					}

					// 5 ms between polls bounds how long a character waits in the driver buffer.
					Thread.Sleep(5);
				}
			}
			catch (System.IO.IOException)
			{
                // Releases the mutex in case the error came while it was held;
                // ApplicationException means this thread did not own it and is ignored.
                try
                {
                    _mutx.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                }
                Thread.CurrentThread.Abort();                
            }
            catch (ObjectDisposedException)
            {
                if (_receiveThread != null)
                {
                    _receiveThread = null;
                }
            }
		} // end Receive thread

	} // end SerialPortConnection class

	//EventArgs class that handles serial connection updates
	public class TextUpdateEventArgs : System.EventArgs
	{
        /// <summary>
        /// READING is the default status; CONNECTION_CLOSED is sent with empty text when a pin
        /// change shows the link dropped.
        /// </summary>
        public enum EventStatus {READING, RECORD_DATA, CONNECTION_CLOSED};
		private string _myText = "";
		private EventStatus _myStat = EventStatus.READING;

		/// <summary>
		/// Leaves the status at READING, which is how every received-line event is raised.
		/// </summary>
		public TextUpdateEventArgs(string msgReceived)
		{
			_myText = msgReceived;
		}

        public TextUpdateEventArgs(string msg, EventStatus status)
        {
            _myText = msg;
            _myStat = status;
        }

		public string TextReceived
		{
			get
			{
				return _myText;
			}
		}

		public EventStatus MyStat
		{
			get
			{
				return _myStat;
			}

			set
			{
				_myStat = value;
			}
		}
	} // end TextUpdateEventArgs

	//Exception raised for serial connection failures
	public class ConnectionException : System.IO.IOException
	{
		public ConnectionException(string message) : base(message)
		{
		}
	} // end ConnectionException
} // end namespace
