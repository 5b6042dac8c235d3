using System;

namespace BelveLio.utils
{
    /// <summary>
    /// the StoredRead object contains all the fields that are in a Spot Read recorded in Instrument Memory, and those common to a Differential Level Set read. These includes dateTime, Raw Reads, Vibrating Wire Output, and Thermistor Output, SensorName, Level, and the 4 differntial values: Aplus, Aminus, Bplus, Bminus
    /// </summary>
    public class StoredRead
    {
        /// <summary>
        /// The value is in DateTime ticks, so 0 reads back as 01/01/0001 00:00:00.
        /// </summary>
        long _dateTime = 0;
        double[] _rawReads = null;
        string _level = "0";
        string _aPlus = "0";
        string _aMinus = "0";
        string _bPlus = "0";
        string _bMinus = "0";
        string _sensorName = "";
        string _thermOut = "";
        string _vibOut = "";


        public StoredRead(long dateTime, string vwOut, string thermOut)
        {
            _dateTime = dateTime;
            _vibOut = vwOut;
            _thermOut = thermOut;
        }
        public StoredRead(long dateTime, string vwOut, string thermOut, string sensorName) : this(dateTime, vwOut, thermOut)
        {
            _sensorName = sensorName;
        }
        /// <summary>
        /// This chains through the raw-reads constructor, which sets _vibOut to "", and then
        /// overwrites it with vwOut.
        /// </summary>
        public StoredRead(long dateTime, double[] rawReads, string vwOut, string thermOut, string sensorName)
            : this(dateTime, rawReads, thermOut)
        {
            _vibOut = vwOut;
            _sensorName = sensorName;
        }
        /// <summary>
        /// The vibrating-wire output is left empty; only the thermistor output and raw reads are
        /// kept.
        /// </summary>
        public StoredRead(long dateTime, double[] rawReads, string thermOut) : this(dateTime, "", thermOut)
        {
            _rawReads = rawReads;
        }
        public StoredRead(string level, string aPlus, string aMinus, string bPlus, string bMinus)
        {
            _level = level;
            _aPlus = aPlus;
            _aMinus = aMinus;
            _bPlus = bPlus;
            _bMinus = bMinus;
        }

        /// <summary>
        /// returns the date of reading in format MM/dd/yyyy HH:mm:ss
        /// </summary>
        public string DateStored
        {
            get
            {
                DateTime dt = new DateTime(_dateTime);
                // This format string always uses the slash and colon separators of the current
                // culture, so the text can differ between machines.
                return dt.ToString("MM/dd/yyyy HH:mm:ss");
            }
        }
        /// <summary>
        /// returns the vibrating wire output of reading
        /// </summary>
        public string VibOut
        {
            get { return _vibOut; }
        }
        /// <summary>
        /// returns the therm out of reading
        /// </summary>
        public string ThermOut
        {
            get { return _thermOut; }
        }
        /// <summary>
        /// returns the date time of reading
        /// </summary>
        public DateTime DateAndTime
        {
            get { return new DateTime(_dateTime); }
        }
        /// <summary>
        /// returns the raw reads of reading
        /// </summary>
        public double[] RawReads
        {
            // The caller's array is returned as it is, so changes by a caller alter the stored
            // read.
            get { return _rawReads; }
        }
        /// <summary>
        /// returns the SensorName
        /// </summary>
        public string SensorName
        {
            get { return _sensorName; }
        }
        public string Level
        {
            get { return _level; }
        }
        public string Aminus
        {
            get { return _aMinus; }
        }
        public string Aplus
        {
            get { return _aPlus; }
        }
        public string Bminus
        {
            get { return _bMinus; }
        }
        public string Bplus
        {
            get { return _bPlus; }
        }
    }
}
