using System;
using System.Text; 
using System.Threading; 
using Caltetix.util; 
using BelveLio.utils;
using System.IO.Ports; 
using System.Collections.Generic;

namespace Caltetix.Comm.Serial	{

	/// <summary>
	/// Attempts to open the passed in serial port for communications.
	/// </summary>
	public class SerialPortConnection : Connection { 
		/// <summary>
		/// Fixed owner tag for the port; nothing else in this class reads it.
		/// </summary>
		static protected string PORT_OWNER_NAME = "logView";

		/// <summary>
		/// Multiplier handed out through getResponseDelayFactor; 1 means a one-second delay unit.
		/// </summary>
		static protected int MODEM_RESPONSE_DELAY_FACTOR = 1; //1-second modem delay
		/// <summary>
		/// Default pause in milliseconds between characters; a nonzero value makes SendLine send
		/// one character at a time.
		/// </summary>
		static protected int CHAR_XMIT_DELAY		= 3;		//3 ms bet 2 chars
		static protected int DEFAULT_CMD_RESPONSE_TIME = 5;

		protected bool				_isNetworkEnabled = false;
		protected volatile bool		_isHandshakeSent = false;
		protected SerialPort		_port = null;

		protected string			_lastMessageSent = "";
		protected string			_portName = "";

		/// <summary>
		/// The constructor.
		/// </summary>
		/// <param name="config">The serial connection settings</param>
		public SerialPortConnection(SerialConnectionConfig config) {
			_portName = config.Port;
			_baudRate = config.BaudRate;
			_networkAddress = config.NetworkAddress;
			_isNetworkEnabled = config.IsNetworkEnabled;

			// This mutex guards _responseString, _responseText, _responseCounter and
			// _responseReceived, which the receive thread, the timers and the Send callers all
			// share.
			_mutx = new Mutex();
		}

		#region Connection Members
		public class SerialPortListener {}

		#region onMessageReceived
		/// <summary>
		/// Received a message with which to call all listeners.
		/// </summary>
		/// <param name="message">The message to pass to listeners.</param>
		public void onMessageReceived(string message) {
			// A lone "*" is the terminator marker; it still reaches every listener like any other
			// reply.
			if((message.Length == 1) && (message.Equals("*"))) {

			}

			// closeConnection puts a new empty list in place, so a delivery still running here
			// finishes on the list it started with.
			foreach(IConnectionListener listener in _connectionListeners) {
				listener.onMessageReceived(message);
			}
		}
		#endregion

		#region addListener
		/// <summary>
		/// Add a listener for the message received action.	
		/// </summary>
		/// <param name="listener">The listener to call with onMessageReceived</param>
		public override void addListener(IConnectionListener listener) {
			Program.Log.Debug("Adding listener for SerialPortConnection.onMessage" + listener.ToString());
			_connectionListeners.Add(listener);
		}
		#endregion

		#region open
		/// <summary>
		/// Opens the port using the port name passed to constructor.
		/// </summary>
		/// <returns>
		/// Returns true if open is successful.
		/// </returns>
		public override bool open() {
			// Reopening tears down the old session first, so timers, the receive thread and the
			// mutex are discarded; the listeners are kept.
			if(_isOpen) {											//If the port is already open
				List<IConnectionListener> listeners = _connectionListeners;
				close();											//Close it
				_connectionListeners = listeners;
			}

			// Covers a port object that is still open while _isOpen is false.
			if(_port != null) {
				if(_port.IsOpen) _port.Close();
			}
				
			try {
				_port = new SerialPort(_portName, _baudRate, Parity.None, 8, StopBits.One);
				_port.Handshake = Handshake.None;
	
				_interCharDelay = CHAR_XMIT_DELAY;						//milliseconds
				_interLineDelay = 0;									//milliseconds
				// Receive switches this to 0 during data collection in EnableDataCollection; a
				// reopen restores it.
				_port.ReadTimeout = 5*1000;								//5 seconds
				_port.WriteTimeout = 3*1000;							//3 seconds
				_port.DiscardNull = true;
				_port.RtsEnable = false;
				// DTR is raised and RTS is left low, with no flow control.
				_port.DtrEnable = true;
                _port.ReadBufferSize = 4096;
	
				// Short pause before opening; gives the device side time after the previous port
				// was closed.
				System.Threading.Thread.Sleep(150);
				_port.Open();
				if(_port == null) {												
					Program.Log.Error("Error opening port " + _portName);
					return false;
				}

				// A new mutex, as an earlier close() may have closed _mutx and set it to null.
				_mutx = new Mutex();
				_isOpen = true;
				Program.Log.Debug("Port " + _portName + " is open!");
			} catch(System.IO.IOException pe) {						//Can't open the port - probably can't get it
				ConnectionException ex = new ConnectionException("ERROR opening dataLogger connection on port: "+_portName + ".\nPort may be in use: close other app, or use different port." + pe.Message);
				// close() clears listeners and sets _mutx to null, so a failed open leaves the
				// object needing a fresh Open before any Send.
				close();
				throw ex;
			} catch(System.Exception se) {					
				Program.Log.Error("ERROR opening port " + se);
				ConnectionException ex = new ConnectionException("ERROR opening dataLogger connection on port: " + _portName + ".\nOriginal cause: " + se.Message);
				close();
				throw ex;
			}

			return true;
		}

		#region Open - with port specific baud rate
		/// <summary>
		/// Opens the port at the given baud rate.
		/// </summary>
		public override bool Open(int baudrate)	{						//used by DataRetriever
			_baudRate = baudrate;			
			return open();
		}										
		#endregion Open
		#endregion Open

		#region DisableResponseChecking
		/// <summary>
		///  Method to turn off the timer that checks for responses
		///  after sending a command.
		/// </summary>
		public override void DisableResponseChecking() {
			if(_responseCheckTimer != null) {								//check response timer
				while(_inResponseCheckTimer) Thread.Sleep(2);					//is in the timer? wait until out
				_responseCheckTimer.Dispose();								//can pause next line
			}
			_responseCheckTimer = null;
			_responseChkManOver = false;
		}
		#endregion

		#region EnableResponseChecking
		/// <summary>
		/// Method to turn on the timer that checks for responses
		/// after sending a command.
		/// </summary>
		public override void EnableResponseChecking() {
			_inResponseCheckTimer = false;
			_responseCounter = 0;
			_responseText = "";
			// Fires at once and then every 25 ms; _responseChkManOver keeps Send from disposing
			// this timer after a command.
			_responseCheckTimer = new Timer(new TimerCallback(responseCheckTimer_Tick), null, 0, 25);
			_responseChkManOver = true;
		}
		#endregion

		#region GetBytes
		/// <summary>
		/// Each char must fit in one byte; Convert.ToByte throws OverflowException for any char
		/// above 255.
		/// </summary>
		private byte[] GetBytes(string serText)	{
			int i = 0;
			byte[] arr = new byte[serText.Length];
			
			foreach(char ch in serText)
				arr[i++] = Convert.ToByte(ch);
			return arr;
		}
		#endregion GetBytes

		#region SendChars
		/// <summary>
		/// Writes and flushes one char at a time with _interCharDelay ms between them, so a 10-char
		/// line at 3 ms takes at least 30 ms plus 2 ms.
		/// </summary>
		private void SendChars(string serTxt) {
			char[] chars = serTxt.ToCharArray();
			foreach(char ch in chars) {
				char[] c = new char[1];
				c[0] = ch;

				_port.Write(c, 0, 1);										//send char
				_port.BaseStream.Flush();

				Thread.Sleep(_interCharDelay);
			}//for

			Thread.Sleep(2);
		}//SendChars
		#endregion SendChars

		#region SendLine
		private void SendLine(string txt, string newLine) {
			// Sets the terminator for WriteLine; on the SendChars path newLine is added to the
			// text directly.
			_port.NewLine = newLine;
				
			try {
				// A closed port sends nothing and raises no error.
				if(_port.IsOpen) {
					if(_interCharDelay == 0)
						_port.WriteLine(txt);												
					else	
						SendChars(txt+newLine);

					_port.BaseStream.Flush();
				}
			} catch(System.Exception) {
				try { }
				catch(System.ApplicationException){}
				throw;
			}
		}
		#endregion SendLine

		#region UpdateResponseText
		/// <summary>
		/// Every parsed line, marker and status string passes through here, so _responseReceived is
		/// set before listeners run.
		/// </summary>
		private void UpdateResponseText(string txt) {
			//The TERM_CHAR '*' is single char that demarks delimiters
			//i.e., "this is a response.\r*\n" 1st char the TERM_CHAR, followed by line terminator
			_responseReceived = true;
			onMessageReceived(txt);	
		}
		#endregion

		#region responseCheckTimer_Tick
		private void responseCheckTimer_Tick(System.Object state) {
			// Timer callbacks can overlap on pool threads; this flag lets a late tick skip instead
			// of waiting for the mutex.
			if(_inResponseCheckTimer) return;
			int	k = 0;
			string	txt = "";
			_inResponseCheckTimer = true;

			_mutx.WaitOne();
			try {
				// Counts ticks since the last new input; at 25 ms per tick, 8 idle ticks is about
				// 200 ms.
				_responseCounter++;

				if(_responseString != "") {
					_responseText += _responseString;
					_responseString = "";
					_responseCounter = 0;
				}

				//Remove echo of command from response.
				//Valid response will be in form: PendingCommand\r\nResponse\r\n*\r\n
				if(_responseText.Contains(_pendingCommand)) {		
					// Drops everything up to and including the echo, e.g. "CMD\r\nREPLY\r\n" for
					// command "CMD\r" becomes "REPLY\r\n" after the trim.
					k = _responseText.IndexOf(_pendingCommand);
					_responseText = _responseText.Substring(k + _pendingCommand.Length);
					if(_responseText.StartsWith("\r") || _responseText.StartsWith("\n"))
						_responseText = _responseText.TrimStart();
				}

				if(_responseText.Contains("\r\n")) { 
					// The wake-up reply may still be in the buffer, and text up to its end is
					// removed before the first line is taken.
					if(_responseText.Contains(WAKE_UP_RESPONSE)) {
						k = _responseText.IndexOf(WAKE_UP_RESPONSE);
						_responseText = _responseText.Substring(k + WAKE_UP_RESPONSE.Length);
					}

					// Only one line is taken per tick; any more lines wait for the next 25 ms
					// tick.
					k = _responseText.IndexOf("\r\n");
					txt = _responseText.Substring(0, k);
					// Empty lines, such as a bare "\r\n", are dropped and do not mark a response
					// as received.
					if(txt != "") UpdateResponseText(txt);

					_responseText = _responseText.Substring(k + 2);					//advance past \r\n
				}

				// A partial line with no "\r\n" is flushed to listeners after 8 quiet ticks, about
				// 200 ms, so a reply without a line end is not held forever.
				if(_responseCounter == 8 && _responseText != "") {
					Program.Log.Debug("Dumped _responseText after 8 ticks.");
					UpdateResponseText(_responseText);
					_responseText = "";
					_responseCounter = 0;
				}

				if(_responseChkManOver == true) {							//Is response checking on?

					// 10,000,000 ticks is one second.
					if((DateTime.Now.Ticks - _responseTimerTicks) > 10000000) {					
						_responseTimerTicks = DateTime.Now.Ticks;			
					}
				}
			} catch(System.Exception e) {
				txt = e.Message;
				Program.Log.Debug("_responseCheckTimer error: " + txt);
			}
			// Released outside the try, so the mutex is freed after an exception too.
			_mutx.ReleaseMutex();
			_inResponseCheckTimer = false;
		}
		#endregion

		#region wakeUpTimer_Tick
		private void wakeUpTimer_Tick(System.Object state)
		{
			// The tick runs every 100 ms; this flag stops a new tick from running while the
			// previous one is still working.
			if(_inWakeUpTimer) return;
			try {
				// Once woken, the timer stops itself at the next tick.
				if(_wokeUp) {
					_wakeUpTimer.Dispose();
					_wakeUpTimer = null;
					return;
				}
				_inWakeUpTimer = true;
				string responseString = "";

				_mutx.WaitOne();
				responseString = _responseString + _responseText;
				_mutx.ReleaseMutex();	

				// Only peeks at the shared text. The response tick later consumes the same text,
				// so the wake-up reply still reaches the parser; while response checking runs for
				// listeners, the tick may already have moved it into _responseText.
				if(responseString != "")	{
					_wakeUpResponse += responseString;
					Program.Log.Debug("Wake-up response: " + responseString);
					// Either a "*" terminator or "Hello" from the logger counts as awake.
					if(responseString.Contains("*") || responseString.Contains("Hello")) {
						Thread.Sleep(50);
						_wokeUp = true;
						_wakeUpResponse = "";
						Program.Log.Debug("The beast has awakened!!");
						_inWakeUpTimer = false;
						return;
					}
				}
			} catch (NullReferenceException) {  //Shouldn't happen anymore not an error.
				_inWakeUpTimer = false;
				return;
			} catch (Exception e) {
				Program.Log.Debug("Exception in wakeUpTimer_Tick: "+e.Message);
				_inWakeUpTimer = false;
				return;
			}

			//every 2 seconds
			if(_elapsedTime % 2000 == 0) {
				// The fifth time this runs (about 8 s in), the count reaches 5 and the timer stops
				// without another write.
				if(++_wakeUpCount > CONNECTION_ATTEMPTS)	{								//after 4 tries
					_wokeUp = false;
					Program.Log.Debug("Tried " + CONNECTION_ATTEMPTS + " times to wake up logger!");
					_responseText = "";
					if(_wakeUpTimer != null) _wakeUpTimer.Dispose();
					_wakeUpTimer = null;
				}
				else {
					try {
						_port.Write("\r");									//send carr return 	
						_port.BaseStream.Flush();
						Program.Log.Debug("Attempt " + _wakeUpCount + " to wake up logger");
					} catch(System.TimeoutException) {
						Program.Log.Debug("Timeout exception trying to wake logger!!");
						_wokeUp = false;
						_responseText = "";
						if(_wakeUpTimer != null) _wakeUpTimer.Dispose();
						_wakeUpTimer = null;
					}
				}
			}

			_elapsedTime += 100;
			_inWakeUpTimer = false;
		}//wakeUpTimer_Tick

		#endregion wakeUpTimer_Tick

		#region Send

		#region DeviceWakeUp
		private void DeviceWakeUp()	{
			long	timeNow = 0;

			// An open failure here is only logged; the later write then fails or times out inside
			// the wake-up timer.
			if(!_port.IsOpen) {
				try {
					_port.Open();											//open port
					Thread.Sleep(50);
				} catch(System.IO.IOException e) {
					Program.Log.Error("Failed trying to open COM Port : " + _port.PortName + "! " + e.Message);
				}
			}

			_wakeUpResponse = "";
			_wokeUp = false;										//toggled in timer
			_elapsedTime = 0;										//toggled in timer
			_wakeUpCount = 0;											//toggled in timer  

			try {
				// Only one receive thread per connection; it keeps running between commands until
				// close.
				if(_receiveThread == null) {
					_receiveThread = new Thread(new ThreadStart(Receive));
					_receiveThread.Start();
					Program.Log.Debug("Starting Receive thread.");
					// Gives the new thread time to set _receiveLooping and start reading before
					// the wake-up characters go out.
					Thread.Sleep(150);												//must sleep, these threads are unpredictable
				}
			} catch(ThreadStateException) {
				Program.Log.Debug("Error starting Receive thread.");
				if((_port != null) && (_port.IsOpen))
					_port.Close();
				throw;
			}

			_mutx.WaitOne();
			_responseString = "";
			_responseText = "";
			_responseReceived = false;
			_mutx.ReleaseMutex();

			// Every 100 ms, starting now; the thread below polls _wokeUp while the timer does the
			// work.
			_wakeUpTimer = new Timer(new TimerCallback(wakeUpTimer_Tick), null, 0, 100);
			_timeWas = DateTime.Now.Ticks;
			timeNow = DateTime.Now.Ticks;
			// _cmdResponseTime is in ms and one ms is 10,000 ticks, so a 5000 ms timeout waits up
			// to 50,000,000 ticks.
			while((timeNow - _timeWas) < (_cmdResponseTime * 10000)) {  //ms to ticks
				
				timeNow = DateTime.Now.Ticks;
                Thread.Sleep(2);         // This needs to be 2 or less so the Send(...) function will not wait too long and miss the '*'
				if(_wokeUp) return;
			}
		}
		#endregion

		#region Send - Public API
		/// <summary>
		/// This method sends the command same as all Send methods. This version waits for the response. The terminating
		/// character is waited for and the contents of the response are returned except for the terminating character.
		/// </summary>
		/// <param name="message">The message to send</param>
		/// <param name="timeOut">The timeOut</param>
		public override void Send(string message, int timeOut)
		{
			Send(message, timeOut, true);
		}
		/// <param name="message">The message to send</param>
		/// <param name="timeOut">The timeOut</param>
		/// <param name="needWaking">The station to be woken up?</param>
		public override void Send(string message, int timeOut, bool needWaking)
		{
			// The logger echoes the command with its "\r", so this is the exact string the
			// response timer removes.
			_pendingCommand = message + "\r";
			_responseText = ""; //this variable is shared with responseCheckTimer

			_cmdResponseTime = timeOut;
			// DeviceWakeUp sets it again, so without waking nothing is taken off the budget.
			_timeWas = DateTime.Now.Ticks;

			if(needWaking) DeviceWakeUp();						//open port

			// Takes the wake-up time out of the caller's budget, e.g. 5000 ms less 1200 ms for
			// waking leaves 3800 ms; it can go negative, and then the wait loop runs no times.
			_cmdResponseTime = _cmdResponseTime - (int)((DateTime.Now.Ticks - _timeWas) / 10000);

			long	time;

			// When waking fails nothing is sent and the caller is not told; only the log shows it.
			if(!_wokeUp)
			{
				Program.Log.Debug("Failed to wake up!");
			}
			else if (message == "")//just used for check baud
			{
				//this method does not wait for a response - treated as there is one
				//used by DataRetriever.run
				UpdateResponseText("*");
			}
			else
			{
				try
				{
					_mutx.WaitOne();
					_responseText = "";
					_responseString = "";
					_responseCounter = 0;
					_responseReceived = false;
					Program.Log.Debug(GetType().ToString() + " - (1) Sending command: " + message);
					// Sent while holding the mutex so the receive thread cannot add reply text
					// until the buffers are cleared and the command has gone out.
					try {
						SendLine(message, "\r");
					} finally {
						_mutx.ReleaseMutex();
					}

					// The timer may already exist if EnableResponseChecking ran; it is only
					// created when missing.
					if(_responseCheckTimer == null)
						_responseCheckTimer = new Timer(new TimerCallback(responseCheckTimer_Tick), null, 0, 25);
				}
				catch(System.Exception e)
				{
					Program.Log.Debug("Exception sending command: " + message + " - " + e.Message);
					throw;
				}

				_timeWas = DateTime.Now.Ticks;
				time = DateTime.Now.Ticks;
				while((time - _timeWas) < (_cmdResponseTime * 10000))
				{
					Thread.Sleep(2);
					time = DateTime.Now.Ticks;

					// Returns on the first parsed line, not on the "*" terminator.
					if(_responseCheckTimer == null || _responseReceived) {
						break;
					}
				}

				// Response checking was only on for this command, so it is turned off again unless
				// EnableResponseChecking asked for it to stay on.
				if(!_responseChkManOver)
				{
					if(_responseCheckTimer != null) _responseCheckTimer.Dispose();
					_responseCheckTimer = null;
				}
			}//is woken up
		}//send

		/// <summary>
		/// This method chops the line from getting sent when waiting for a response.  This version will wait
		/// for the terminator character ('*') x number of times in the response.  This can be used to wait
		/// for multiple responses from the device or one.
		/// </summary>
		/// <param name="message">The message to send</param>
		/// <param name="timeOut">The timeOut</param>
		/// <param name="responses">The number of responses to wait for before returning</param>
		public override void Send(string message, int timeOut, int responses)
		{
			_pendingCommand = message + "\r";
			_responseText = "";										//this variable is shared with responseCheckTimer

			_cmdResponseTime = timeOut;
			// Zero or negative counts return before waking or sending anything.
			if(responses < 1) {
				Program.Log.Debug("Not enough responses specified!");
				return;	
			}

			Program.Log.Debug(("Timeout: " + timeOut + ", Responses: " + responses));
			DeviceWakeUp();												//open port

			_cmdResponseTime = _cmdResponseTime - (int)((DateTime.Now.Ticks - _timeWas) / 10000);

			long	time;

			if(!_wokeUp) {
				Program.Log.Debug("Device failed to wake up!");
			}
			else {
				try {
					_mutx.WaitOne();

					_responseText = "";
					_responseString = "";
					_responseCounter = 0;
					Program.Log.Debug(GetType().ToString() + " - (2) Sending command: " + message);
					try {
						SendLine(message, "\r");						//send command (this could take time)
						// Cleared only after the send, still under the mutex, so a line parsed
						// before this does not count toward the wanted responses.
						_responseReceived = false;
					} finally {
						_mutx.ReleaseMutex();
					}

					if(_responseCheckTimer == null)
						_responseCheckTimer = new Timer(new TimerCallback(responseCheckTimer_Tick), null, 0, 25);
				} catch(System.Exception e)	{
					Program.Log.Debug("Exception sending command: " + message + " - " + e.Message);
					throw;
				}
				
				_timeWas = DateTime.Now.Ticks;
				time = DateTime.Now.Ticks;

				//break when the wanted number of responses have been received

				while((time - _timeWas) < (_cmdResponseTime * 10000))
				{
					Thread.Sleep(2);
					time = DateTime.Now.Ticks;

					// Each parsed line counts as one response; the flag is cleared under the mutex
					// so each one is counted once.
					_mutx.WaitOne();
					if(_responseReceived) {
						_responseReceived = false;
						if(--responses == 0) {
							_mutx.ReleaseMutex();
							break;
						}
					}
					_mutx.ReleaseMutex();
				}
				
				if(!_responseChkManOver)
				{
					if(_responseCheckTimer != null) _responseCheckTimer.Dispose();
					_responseCheckTimer = null;
				}
			}//is woken up
		}//send

		/// <summary>
		/// Use this method to send a message continually to the device.
		/// </summary>
		/// <param name="message">The message to send</param>
		/// <returns>true if message was successfully sent</returns>
		public override bool Send(string message)
		{
			return Send(message, true, true);
		}
		private bool Send(string message, bool wakeUp, bool responseChk)
		{
			// No "\r" is added here, unlike the timed Send overloads, so the echo-stripping match
			// relies on the command text only.
			_pendingCommand = message;
			_responseText = "";										//this variable is shared with responseCheckTimer
			// Stops the response timer so it cannot take part of the reply while the buffers are
			// reset.
			DisableResponseChecking();
			if(wakeUp) {
				DeviceWakeUp();										//open port		
				if(!_wokeUp) {
					Program.Log.Debug("Failed to wake up!");
					// Turns checking back on even when the wake-up fails, so the listening state
					// stays the same for callers.
					EnableResponseChecking();
					return false;
				}
			}

			try {
				_mutx.WaitOne();

				_responseText = "";
				_responseString = "";
				_responseCounter = 0;
				_responseReceived = false;
				Program.Log.Debug(GetType().ToString() + " - (3) Sending command: " + message);
				try {
					SendLine(message, "\r");
				} finally {
					_mutx.ReleaseMutex();
				}
				if(responseChk) EnableResponseChecking();			//used for online advisor
			} catch(System.Exception e) {
				Program.Log.Debug("Exception sending command: " + message + " - " + e.Message);
				throw;
			}

			return true;
		}//send
		#endregion

		#endregion Send

		#region EnableDataCollection
		/// <summary>
		/// This method receives data collecting events but starts the start time after the
		/// cmd has successfully sent.  Some post processing occurs to separate the result
		/// from the feedback resulting in the sending of the command itself (which is echo'd
		/// back to the receiver buffer).
		/// </summary>
		/// <param name="msg">The command message to send.</param>
		/// <param name="timeout">The timeout in seconds to wait prior to receiving the data collection results.</param>
		public override void EnableDataCollection(string msg, int timeout) {
			// Here the timeout is in seconds and is changed to ms, unlike the Send overloads,
			// which take ms.
			_cmdResponseTime = timeout * 1000;											//sync'ed to ms for start collection reporting
			Program.Log.Debug(string.Format("EnableDataCollection command response time: {0}", timeout));

			// No wake-up and no response timer: from here on the receive thread reads the reply
			// itself.
			Send(msg, false, false);
			// ReadTimeout 0 makes ReadChar throw TimeoutException at once when no byte is waiting,
			// which the receive loop catches and treats as end of the batch.
			_port.ReadTimeout			= 0;
			_timeThen					= DateTime.Now.Ticks;									//timer only used in DataRetriever

			// Both flags switch Receive into collection mode; _receivingData goes false at the "*"
			// after the rows, and _collectingData after the rows are passed on.
			_receivingData = true;																//Becomes false in Receive()

			_collectingData				= true;
			UpdateResponseText("READING_DATA");
		}

		#endregion EnableDataCollection

		#region getResponseDelayFactor
		public override int getResponseDelayFactor() {
			return MODEM_RESPONSE_DELAY_FACTOR;
		}
		#endregion

		#region GetCurrentBaudRate
		public override int GetCurrentBaudRate() {
			return _baudRate;
		}
		#endregion

		#region setNetworkEnabled
		/// <param name="isNetworkEnabled"></param>
		public override void setNetworkEnabled(bool isNetworkEnabled) {
			_isNetworkEnabled = isNetworkEnabled;
		}
		#endregion

		#region isClosed
		public override bool isClosed()	{
			return !_isOpen;
		}//isClosed
		#endregion

		#region close
		public override bool close() {
			return closeConnection(250);
		}

		/// <param name="delay"></param>
		protected bool closeConnection(int delay) {
			// Marked closed first so isClosed reports the change while the teardown below is still
			// running.
			_isOpen = false;

			Program.Log.Debug("Clearing connection listener");
			// A new empty list, not a cleared or null one, so a delivery running on the receive
			// thread or a timer is not broken and addListener still works.
			_connectionListeners = new List<IConnectionListener>();

			Program.Log.Debug("Disposing of _responseCheckTimer");
			if(_responseCheckTimer != null) _responseCheckTimer.Dispose();

			Program.Log.Debug("Disposing of _wakeUpTimer");
			if(_wakeUpTimer != null) _wakeUpTimer.Dispose();

			if (_receiveThread != null)
			{
				Program.Log.Debug("Closing receive thread");
				// Asks the loop to stop, waits delay ms for it to leave, then aborts it if it is
				// still running.
				_receiveLooping = false;
				Utils.Sleep(delay);
				_receiveThread.Abort();
			}
			_receiveThread = null;

			// With the default 250 ms, close pauses up to three times, about 750 ms in all.
			Utils.Sleep(delay);

			Program.Log.Debug("Closing _mutx");
			if(_mutx != null) {
				_mutx.Close();
			}
			_mutx = null;

			Program.Log.Debug("Closing connection on port " + _portName);
			if(_port != null) {
				_port.Close();
				Program.Log.Debug("Disposing of port " + _portName);
				_port.Dispose();
				Utils.Sleep(delay);
				_port = null;
			}

			return false;
		}//closeConnection
		#endregion

		#region Receive
		/// <remarks>
		///		This thread loops continuously reading input from the port into
		///		_responseString.  The focus is on data that will be used in the 
		///		UI to show activity of the device.
		/// </remarks>
		private void Receive() {										//Thread #1 to open - and last to close
			try {
				char			c;
				string			txt = "";
				StringBuilder	lineBuffer = new StringBuilder();
				List<string>	storeStr = new List<string>(430);

				_timeThen = DateTime.Now.Ticks;
				_receiveLooping = true;
				while(_receiveLooping)
				{
					if(!_port.IsOpen)
					{
						Thread.Sleep(5);								//needed, referencing closed _port
						_receiveLooping = false;
					}
					else if(!_collectingData)
					{
						// Reads everything waiting and skips NULs; ReadChar decodes with the port
						// Encoding.
						while(_port.BytesToRead > 0) {
							c = (char)_port.ReadChar();					//read port
							if(c.Equals('\0')) {}
							else
							{
								txt += c;

								// On close the loop stops partway so it does not read from a port
								// that is closing.
								if(!_receiveLooping) {					//Call to close.  Need more data or will throw port closing exceptions
									break;
								}
							}
						}

						// Hands the raw text to the response timer, which does the echo removal
						// and line splitting.
						_mutx.WaitOne();
						_responseString += txt;
						_mutx.ReleaseMutex();

						if((DateTime.Now.Ticks - _timeThen) > 10000000)
						{
							_timeThen = DateTime.Now.Ticks;
						}

						txt = "";
						// A 5 ms poll between reads keeps the loop from spinning on an idle port.
						Thread.Sleep(5);
					}
					else
					{
						if(_receivingData)
						{
							while(_port.BytesToRead > 0)
							{
								try { c = (char)_port.ReadChar(); }
								catch(System.IO.IOException)
								{
									Program.Log.Debug(GetType().ToString() + ": IO Exception...");
									break;
								}
								catch(System.TimeoutException)
								{
									Program.Log.Debug(GetType().ToString() + ": Timeout waiting for EOL...");
									break;
								}

								// In collection mode "\r" ends a row and "\n" is ignored.
								if(c.Equals('\n'))
								{
								} 
								else if(c.Equals('*')) {										//demarking char
									// A "*" before any row is treated as the end of the command
									// echo reply, so collection ends only at the first "*" after
									// data.
									if(storeStr.Count > 0)	{
										UpdateResponseText("PARSING_DATA");					//2-part response		

										_receivingData	= false;
										break;
									}
								} 
								else if(c.Equals('\r'))	{  // =='\r' not '\r\n'
									//Line boundary...command complete
									if(lineBuffer.ToString() != _pendingCommand) {
										storeStr.Add(lineBuffer.ToString());	
										// A status marker is sent for each row as it arrives; the
										// row text itself goes out later, all at once.
										UpdateResponseText("READING_DATA");		//stuff prior to the 1st response *
									}
									lineBuffer.Clear();								//only cleared at line boundary and during data collection
								} else lineBuffer.Append(c);			//append a char to the response
							}//while
						}//if receivingData
						else
						{
							// Rows are only passed on after the "*"; every stored row goes out in
							// order, then COLLECTING_DONE.
							_timeThen = DateTime.Now.Ticks;
							foreach(string str in storeStr)	{
								UpdateResponseText(str);							
							}
							Program.Log.Debug(GetType().ToString() + ": Done writing rows...");
							UpdateResponseText("COLLECTING_DONE");
							storeStr.Clear();
							_collectingData = false;						//Kills data collection loop
						}
					}//else collecting
				}//while(_receiveLooping)
			} catch(System.IO.IOException) {
				try {
					// The thread may not own the mutex here, so the ApplicationException from
					// ReleaseMutex is swallowed.
					_mutx.ReleaseMutex();									//normal thread termination
				} catch(ApplicationException) { }

				Thread.CurrentThread.Abort();
			} catch(ObjectDisposedException) {
				// A disposed port ends the thread quietly and clears the reference so a later
				// wake-up starts a new receive thread.
				if(_receiveThread != null) {
					_receiveThread = null;
				}
			}
		}//Receive
		#endregion Receive
		#endregion Connection Members
	}//class SerialPortConnection
}//package
