// Stand-in for the logger device (not part of the product): plays one data logger over TCP on 127.0.0.1,
// speaking the wire protocol the host code expects (README, "Logger stand-in"). All state is kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LoggerStandIn
{
    /// <summary>
    /// One logger of model LC1, LC2, LC4 (LC-2x4), LC16 (LC-2x16) or LC3. Tests start it in-process:
    /// <c>var s = new StandIn( "LC2", 0, 3 ); s.Start(); ... s.Stop();</c> (port 0 picks a free port, read <see cref="Port"/>).
    /// </summary>
    public class StandIn : IDisposable
    {
        public const int DEFAULT_PORT = 5001;
        /// <summary>Wait after the CR of D&lt;n&gt; before the first dump byte (the host switches to collection mode meanwhile).</summary>
        public const int DUMP_DELAY_MS = 250;
        private static readonly CultureInfo EN = CultureInfo.InvariantCulture;
        // Longest codes first, so that "SC60" is SC and "S" stays the status.
        private static readonly string[] CODES = { "TR0", "TES", "BR", "CS", "DF", "ID", "LC", "LD", "LE", "MD", "ME", "MS", "NA", "ND",
            "NE", "NS", "PC", "RT", "SC", "SP", "SS", "ST", "SV", "TF", "TR", "UF", "WF", "ss", "B", "C", "D", "E", "G", "L", "M", "N",
            "P", "R", "S", "X", "Y" };
        private static readonly string[] DATE_NAMES = { "julian", "month,day", "day,month", "year-month-day", "ordinal", "MM/DD/yyyy",
            "yyyy,month,day", "gregorian" };
        private static readonly string[] TIME_NAMES = { "hhmm", "hh,mm", "hh:mm" };

        private struct Stored
        {
            public DateTime Time;
            public int Seq;
        }

        private readonly object _lock = new object();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;
        private Timer _timer;
        private volatile bool _running;

        private TimeSpan _clockOffset = TimeSpan.Zero;
        private readonly List<Stored> _memory = new List<Stored>();     // index = array position - 1
        private readonly SortedDictionary<int, int[]> _logIntervals = new SortedDictionary<int, int[]>();   // index -> { length s, iterations }
        private int _lastWritten;       // position of the newest array
        private bool _wrapped;          // an array has been written over since the memory was cleared
        private int _taken;             // arrays taken since start, numbers the readings
        private DateTime _nextScan;
        private int _logStep = 1, _logStepCount;
        private DateTime? _startAt, _stopAt;
        private string _pendingConfirm;

        public StandIn( string model, int port, int initialArrays )
        {
            switch ( model )
            {
                case "LC1": case "LC2": Channels = 1; break;
                case "LC4": Channels = 4; break;
                case "LC16": Channels = 16; break;
                case "LC3": Channels = 2; break;
                default: throw new ArgumentException( "model must be LC1, LC2, LC4, LC16 or LC3: " + model );
            }
            Model = model;
            Port = port;
            Id = model + "-SIM01";
            Firmware = "5.2.1";
            ScanInterval = 60;
            Capacity = 8000;
            MemoryWrap = true;
            Battery = 3.52;
            UP = 1;
            Settings = new Dictionary<string, string>();
            Sensors = new SortedDictionary<int, string>();
            for ( int ch = 1; ch <= Channels; ch++ )
                Sensors[ch] = "Gage:1 Linear:1 Zero:0 GF:1 Offset:0";     // a vibrating wire gage read raw
            Received = new List<string>();
            DateTime now = Clock;
            for ( int i = initialArrays; i >= 1; i-- )
                Take( now.AddSeconds( -ScanInterval * i ) );
        }

        #region state
        public string Model { get; private set; }
        public int Channels { get; private set; }
        /// <summary>The listening port; after Start() the real one when 0 was given.</summary>
        public int Port { get; private set; }
        public string Id { get; set; }
        public string Firmware { get; set; }
        /// <summary>Code of the date format (DF): 0 julian (rows YYYY,DDD), 7 gregorian (rows YYYY,M,D).</summary>
        public int DateFormatCode { get; set; }
        /// <summary>Code of the time format (TF): 0 hhmm (rows HHMM,SS), 1 hh,mm (rows HH,MM,SS).</summary>
        public int TimeFormatCode { get; set; }
        public int ScanInterval { get; set; }
        public bool IsLogging { get; set; }
        public bool IsMonitoring { get; set; }
        public bool LogIntervalsEnabled { get; set; }
        public bool MemoryWrap { get; set; }
        public bool NetworkEnabled { get; set; }
        public int NetworkAddress { get; set; }
        public int BaudRate { get; set; }
        public double Battery { get; set; }
        /// <summary>Arrays held before the memory wraps (or logging stops when MemoryWrap is off).</summary>
        public int Capacity { get; set; }
        /// <summary>User position: next array a dump sends.</summary>
        public int UP { get; set; }
        /// <summary>Every set command received, by code (logarithmic intervals as L1, L2.., sensors as G1, G2..).</summary>
        public Dictionary<string, string> Settings { get; private set; }
        /// <summary>Sensor information by channel as G shows it ("Gage:1 Linear:1 Zero:0 GF:1 Offset:0"), changed by G uploads.</summary>
        public SortedDictionary<int, string> Sensors { get; private set; }
        /// <summary>Every command line received, wake-ups left out.</summary>
        public List<string> Received { get; private set; }
        /// <summary>When set, each command received is written here.</summary>
        public TextWriter Log { get; set; }

        /// <summary>The logger's own clock (CS sets it); setting it ahead lets the scans that fall due be taken.</summary>
        public DateTime Clock
        {
            get { return DateTime.Now + _clockOffset; }
            set { lock ( _lock ) { _clockOffset = value - DateTime.Now; } }
        }

        /// <summary>Memory status: the number of arrays stored.</summary>
        public int MS { get { lock ( _lock ) { return _memory.Count; } } }

        /// <summary>Output position: the next position to be written; MS+1 until the memory wraps, then 1..Capacity.</summary>
        public int OP { get { lock ( _lock ) { return _wrapped ? _lastWritten % Capacity + 1 : _memory.Count + 1; } } }

        public void AddArrays( int count )
        {
            lock ( _lock )
            {
                for ( int i = 0; i < count; i++ )
                    Take( Clock );
            }
        }
        #endregion state

        #region server
        /// <summary>A free loopback port.</summary>
        public static int FreePort()
        {
            TcpListener l = new TcpListener( IPAddress.Loopback, 0 );
            l.Start();
            int port = ( (IPEndPoint)l.LocalEndpoint ).Port;
            l.Stop();
            return port;
        }

        public void Start()
        {
            _listener = new TcpListener( IPAddress.Loopback, Port );
            _listener.Start();
            Port = ( (IPEndPoint)_listener.LocalEndpoint ).Port;
            _running = true;
            Thread accept = new Thread( AcceptLoop );
            accept.IsBackground = true;
            accept.Start();
            _timer = new Timer( delegate { lock ( _lock ) { Tick(); } }, null, 200, 200 );
        }

        public void Stop()
        {
            _running = false;
            if ( _timer != null )
                _timer.Dispose();
            if ( _listener != null )
                _listener.Stop();
            lock ( _clients )
            {
                foreach ( TcpClient c in _clients )
                    c.Close();
                _clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop()
        {
            while ( _running )
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch ( Exception ) { return; }
                lock ( _clients ) { _clients.Add( client ); }
                Thread t = new Thread( () => Serve( client ) );
                t.IsBackground = true;
                t.Start();
            }
        }

        /// <summary>Assembles lines up to CR (LF and NUL ignored), answers each from the state. Never closes first.</summary>
        private void Serve( TcpClient client )
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] buffer = new byte[1024];
                StringBuilder line = new StringBuilder();
                int n;
                while ( _running && ( n = stream.Read( buffer, 0, buffer.Length ) ) > 0 )
                {
                    for ( int i = 0; i < n; i++ )
                    {
                        char c = (char)buffer[i];
                        if ( c == '\n' || c == '\0' )
                            continue;
                        if ( c != '\r' )
                        {
                            line.Append( c );
                            continue;
                        }
                        string command = line.ToString().Trim();
                        line.Clear();
                        bool dump;
                        string reply;
                        lock ( _lock )
                        {
                            Tick();
                            try { reply = Handle( command, out dump ); }
                            catch ( Exception ) { dump = false; reply = "Invalid command.\r\n*"; }   // e.g. a number that does not parse
                        }
                        if ( Log != null && command.Length > 0 )
                            Log.WriteLine( "{0} <- {1}", Id, command );
                        if ( dump )
                            Thread.Sleep( DUMP_DELAY_MS );
                        byte[] bytes = Encoding.ASCII.GetBytes( reply );
                        stream.Write( bytes, 0, bytes.Length );
                    }
                }
            }
            catch ( Exception ) { }     // the host closed the socket, or Stop() did
            finally
            {
                client.Close();
                lock ( _clients ) { _clients.Remove( client ); }
            }
        }
        #endregion server

        #region logger
        /// <summary>Takes the scans that fell due on the logger clock, and runs a timed start or stop.</summary>
        private void Tick()
        {
            DateTime now = Clock;
            if ( _startAt.HasValue && now >= _startAt.Value )
            {
                _startAt = null;
                StartLogging( now );
            }
            if ( _stopAt.HasValue && now >= _stopAt.Value )
            {
                _stopAt = null;
                IsLogging = false;
            }
            while ( IsLogging && now >= _nextScan )
            {
                Take( _nextScan );
                _nextScan = _nextScan.AddSeconds( NextStep() );
            }
        }

        private void StartLogging( DateTime now )
        {
            IsLogging = true;
            _logStep = 1;
            _logStepCount = 0;
            _nextScan = now;    // the first array is taken at once
            Tick();
        }

        /// <summary>Seconds to the next scan: the scan interval, or the logarithmic intervals in turn when enabled.</summary>
        private int NextStep()
        {
            int[] li;
            if ( !LogIntervalsEnabled || !_logIntervals.TryGetValue( _logStep, out li ) )
                return Math.Max( 1, ScanInterval );
            if ( ++_logStepCount >= li[1] && _logIntervals.ContainsKey( _logStep + 1 ) )
            {
                _logStep++;
                _logStepCount = 0;
            }
            return Math.Max( 1, li[0] );
        }

        /// <summary>Stores one array at the next output position, wrapping or stopping when the memory is full.</summary>
        private void Take( DateTime time )
        {
            Stored s = new Stored { Time = time, Seq = ++_taken };
            if ( _memory.Count < Capacity )
            {
                _memory.Add( s );
                _lastWritten = _memory.Count;
            }
            else if ( MemoryWrap )
            {
                _wrapped = true;
                _lastWritten = _lastWritten % Capacity + 1;
                _memory[_lastWritten - 1] = s;
            }
            else
                IsLogging = false;
        }

        private void ClearMemory()
        {
            _memory.Clear();
            _lastWritten = 0;
            _wrapped = false;
            UP = 1;
        }

        /// <summary>One data row: [id,] date, time, battery, logger temp, readings, sensor temps, array number.</summary>
        private string Row( Stored s, int position )
        {
            StringBuilder sb = new StringBuilder();
            if ( !String.IsNullOrEmpty( Id ) )
                sb.Append( Id ).Append( ',' );
            DateTime t = s.Time;
            if ( DateFormatCode == 0 )
                sb.Append( t.Year ).Append( ',' ).Append( t.DayOfYear );
            else
                sb.Append( t.Year ).Append( ',' ).Append( t.Month ).Append( ',' ).Append( t.Day );
            if ( TimeFormatCode == 0 )
                sb.Append( ',' ).Append( t.ToString( "HHmm", EN ) ).Append( ',' ).Append( t.Second );
            else
                sb.Append( ',' ).Append( t.Hour ).Append( ',' ).Append( t.Minute ).Append( ',' ).Append( t.Second );
            sb.Append( ',' ).Append( Battery.ToString( "0.00", EN ) ).Append( ",21.4" );
            for ( int ch = 0; ch < Channels; ch++ )
                sb.Append( ',' ).Append( ( 2500.0 + 100 * ch + 0.125 * s.Seq ).ToString( "0.000", EN ) );
            for ( int ch = 0; ch < Channels; ch++ )
                sb.Append( ',' ).Append( ( 20.0 + 0.1 * ch ).ToString( "0.0", EN ) );
            return sb.Append( ',' ).Append( position ).ToString();
        }

        private string PointerLine()
        {
            return String.Format( "MS:{0} OP:{1} UP:{2}", MS, OP, UP );
        }

        /// <summary>D&lt;k&gt;: k rows from UP (0 taken as 1, wrapping C to 1 once wrapped), UP advanced, the pointer line, then *.</summary>
        private string Dump( int count )
        {
            StringBuilder sb = new StringBuilder();
            int pos = UP < 1 ? 1 : UP;
            int sent = 0;
            for ( ; sent < count; sent++ )
            {
                if ( pos > _memory.Count )
                {
                    if ( !_wrapped )
                        break;
                    pos = 1;
                }
                sb.Append( Row( _memory[pos - 1], pos ) ).Append( "\r\n" );
                pos++;
            }
            if ( sent == 0 )
                sb.Append( "There are no arrays to display.\r\n" );
            UP = _wrapped && pos > Capacity ? 1 : pos;
            return sb.Append( PointerLine() ).Append( "\r\n*" ).ToString();
        }

        private string Status()
        {
            string kind = Channels == 1 ? "Single channel" : Channels == 2 ? "LC-3 2 Channel" : Channels + " Channel Multiplexer";
            StringBuilder sb = new StringBuilder();
            sb.Append( PointerLine() ).Append( "\r\n" ).Append( kind ).Append( "\r\n" );
            sb.Append( "Scan interval: " ).Append( ScanInterval ).Append( " seconds\r\n" );
            sb.Append( IsLogging ? "Logging started." : "Logging Stopped." ).Append( "\r\n" );
            sb.Append( LogIntervalsEnabled ? "Log intervals enabled." : "Log intervals disabled." ).Append( "\r\n" );
            sb.Append( IsMonitoring ? "Monitor mode enabled." : "Monitor mode disabled." ).Append( "\r\n" );
            if ( Model == "LC3" )
                sb.Append( "Start time: " ).Append( TimeOf( _startAt ) ).Append( " Stop time: " ).Append( TimeOf( _stopAt ) ).Append( "\r\n" );
            return sb.Append( '*' ).ToString();
        }

        private static string TimeOf( DateTime? t )
        {
            return t.HasValue ? t.Value.ToString( "HH:mm", EN ) : "none";
        }

        /// <summary>The next time the logger clock shows HH:mm.</summary>
        private DateTime At( string hhmm )
        {
            DateTime now = Clock;
            TimeSpan tod = TimeSpan.Parse( hhmm, EN );
            DateTime at = now.Date + tod;
            return at <= now ? at.AddDays( 1 ) : at;
        }

        private string SensorLine( int channel )
        {
            return "Channel " + channel + ": " + Sensors[channel];
        }

        /// <summary>Answers one line: a bare CR is the wake-up; replies end in CR LF and a * prompt.</summary>
        private string Handle( string line, out bool dump )
        {
            dump = false;
            if ( line.Length == 0 )
                return "\r\n*";
            Received.Add( line );
            string code = "?";
            foreach ( string c in CODES )
                if ( line.StartsWith( c, StringComparison.Ordinal ) ) { code = c; break; }
            string arg = code == "?" ? "" : line.Substring( code.Length ).Trim();
            string pending = _pendingConfirm;
            _pendingConfirm = null;
            if ( arg.Length > 0 && code != "P" && code != "D" && code != "B" && code != "L" && code != "G" )
                Settings[code] = arg;
            string reply;
            switch ( code )
            {
                case "MD": IsMonitoring = false; reply = "Monitor mode disabled."; break;
                case "ME": reply = IsMonitoring ? "Monitor mode already enabled." : "Monitor mode enabled."; IsMonitoring = true; break;
                case "M": reply = IsMonitoring ? "Monitor mode enabled." : "Monitor mode disabled."; break;
                case "SV": reply = Firmware; break;
                case "ID":
                    if ( arg.Length > 0 ) Id = arg;
                    reply = "Datalogger ID: " + Id; break;
                case "DF":
                    if ( arg.Length > 0 ) DateFormatCode = int.Parse( arg );
                    reply = "Date format is " + ( DateFormatCode < DATE_NAMES.Length ? DATE_NAMES[DateFormatCode] : "INVALID" ) + "."; break;
                case "TF":
                    if ( arg.Length > 0 ) TimeFormatCode = int.Parse( arg );
                    reply = "Time format is " + ( TimeFormatCode < TIME_NAMES.Length ? TIME_NAMES[TimeFormatCode] : "INVALID" ) + "."; break;
                case "S": case "SS": return Status();
                case "P":
                    if ( arg.Length > 0 ) UP = int.Parse( arg );
                    reply = PointerLine(); break;
                case "B":
                    if ( arg.Length > 0 ) Settings["B"] = arg;
                    reply = PointerLine(); break;
                case "MS":
                    reply = "Memory status: " + MS + "\r\nOutput position: " + OP + "\r\nUser position: " + UP; break;
                case "D":
                    dump = true;
                    return Dump( arg.Length > 0 ? int.Parse( arg ) : 1 );
                case "E": reply = "Bye."; break;
                case "CS":
                    Clock = DateTime.ParseExact( arg, "MM/dd/yy/HH:mm:ss", EN );
                    _nextScan = Clock.AddSeconds( Math.Max( 1, ScanInterval ) );
                    reply = "Current time: " + Clock.ToString( "MM/dd/yy HH:mm:ss", EN ); break;
                case "C": reply = "Current time: " + Clock.ToString( "MM/dd/yy HH:mm:ss", EN ); break;
                case "ST":
                    if ( arg.Length > 0 ) { _startAt = At( arg ); reply = "Logging will start at " + TimeOf( _startAt ) + "."; }
                    else { if ( !IsLogging ) StartLogging( Clock ); reply = "Logging started."; }
                    break;
                case "SP":
                    if ( arg.Length > 0 ) { _stopAt = At( arg ); reply = "Logging will stop at " + TimeOf( _stopAt ) + "."; }
                    else { IsLogging = false; _startAt = null; reply = "Logging stopped."; }
                    break;
                case "N": reply = IsLogging ? "Next time to read: " + _nextScan.ToString( "HH:mm:ss", EN ) : "Logging stopped."; break;
                case "SC":
                    if ( arg.Length > 0 ) { ScanInterval = int.Parse( arg ); _nextScan = Clock.AddSeconds( Math.Max( 1, ScanInterval ) ); }
                    reply = "Scan interval: " + ScanInterval + " seconds"; break;
                case "L":
                    if ( arg.Length > 0 )
                    {
                        string[] p = arg.Split( '/' );
                        _logIntervals[int.Parse( p[0] )] = new int[] { int.Parse( p[1] ), int.Parse( p[2] ) };
                        Settings["L" + p[0]] = p[1] + "/" + p[2];
                    }
                    reply = "Log intervals: " + _logIntervals.Count + ( LogIntervalsEnabled ? " enabled." : " disabled." ); break;
                case "LE": LogIntervalsEnabled = true; Settings[code] = ""; reply = "Log intervals enabled."; break;
                case "LD": LogIntervalsEnabled = false; Settings[code] = ""; reply = "Log intervals disabled."; break;
                case "LC": Settings["Conversion"] = "linear"; reply = "Conversion: linear."; break;
                case "PC": Settings["Conversion"] = "polynomial"; reply = "Conversion: polynomial."; break;
                case "G":
                    if ( arg.Length > 0 )
                    {
                        // G<channel>/<linear 1|0>/<gage>/<zero or A>/<gage factor or B>/<offset or C> on multi-channel loggers,
                        // G<gage>/<zero or A>/<gage factor or B>/<offset or C> on single-channel ones (LC or PC chose the conversion).
                        string[] f = arg.Split( '/' );
                        int channel = Channels > 1 ? int.Parse( f[0] ) : 1;
                        int k = Channels > 1 ? 1 : 0;
                        string linear = Channels > 1 ? f[k++] : ( Settings.ContainsKey( "Conversion" ) && Settings["Conversion"] == "polynomial" ? "0" : "1" );
                        string[] names = linear == "1" ? new string[] { "Zero:", "GF:", "Offset:" } : new string[] { "A:", "B:", "C:" };
                        Sensors[channel] = "Gage:" + f[k] + " Linear:" + linear + " " + names[0] + f[k + 1] + " " + names[1] + f[k + 2] + " " + names[2] + f[k + 3];
                        Settings["G" + channel] = arg;
                        reply = SensorLine( channel ) + "\r\nSensor information set.";
                        break;
                    }
                    List<string> lines = new List<string>();
                    foreach ( int ch in Sensors.Keys )
                        lines.Add( SensorLine( ch ) );
                    reply = String.Join( "\r\n", lines ); break;
                case "X": reply = Row( new Stored { Time = Clock, Seq = _taken + 1 }, OP ); break;
                case "R": _pendingConfirm = "R"; reply = "Are you sure you want to clear the memory (Y/N)?"; break;
                case "Y":
                    if ( pending == "R" )
                    {
                        ClearMemory();
                        reply = "Memory cleared.";
                    }
                    else
                        reply = "Nothing to confirm.";
                    break;
                case "WF":
                    if ( arg.Length > 0 ) MemoryWrap = arg == "1";
                    reply = MemoryWrap ? "Memory wrap ENABLED: Logging will not stop when memory is full." : "Memory wrap DISABLED: Logging will stop when memory is full."; break;
                case "RT":
                    if ( arg.Length > 0 )
                    {
                        Capacity = int.Parse( arg ) * 1000;
                        if ( _memory.Count > Capacity ) { ClearMemory(); }
                    }
                    reply = "Readings total: " + Capacity; break;
                case "BR":
                    BaudRate = int.Parse( arg ) * 1000;
                    reply = "Baud rate: " + BaudRate; break;
                case "NA":
                    if ( arg.Length > 0 ) NetworkAddress = int.Parse( arg );
                    reply = "Network address: " + NetworkAddress; break;
                case "NE": NetworkEnabled = true; reply = "Network recognition enabled."; break;
                case "ND": NetworkEnabled = false; reply = "Network recognition disabled."; break;
                case "NS": reply = NetworkEnabled ? "Network recognition enabled." : "Network recognition disabled."; break;
                case "ss": reply = "Array number display: " + arg + "."; break;
                default: reply = "Invalid command."; break;
            }
            return reply + "\r\n*";
        }
        #endregion logger
    }
}
