/*
 * Holds the program's date, time and unit conversions. `DateFormat` keeps parallel name and code
 * tables indexed by its `Type` enum, and turns "julian" or "gregorian" text (plus an optional
 * time) into a `DateTime` it can print in several ways. `TimeFormat` and `UnitType` map names to
 * enum members by position in string arrays, so each array must stay in the same order as its
 * enum. `UnitConversion` is a read-only record pairing two units with a factor, and
 * `DecimalFormat` applies one stored numeric format string.
 */
using System;
using System.Linq;

namespace JallaNix.Workspace.Conversions {
    public class DateFormat {
        /// <summary>
        /// The first ten members are the logger's formats; the members from NONE on are the layouts the
        /// model and the exports use and are not sent to a logger.
        /// </summary>
        public enum Type { JULIAN, US_STD, DMY_STD, ISO, ORDINAL, MMsDDsYYYY, F1_EXPORT, GREGORIAN, VDV, INVALID,
                           NONE, MAPPING, DMY_DASH, YYYYsMMsDD, DEFAULT, XLS, GMCSL, INTEGER, INTEGER_NO_LEADING_ZEROS,
                           CONVERTED_YYYY_MM_DD, YYYYMMM_DD };

        /// <summary>
        /// Indexed by `(int)Type`, so it needs one entry per enum member (21). GREGORIAN gets "7",
        /// and VDV, INVALID and every member from NONE on get "9".
        /// </summary>
        static string[] _codes = new string[] {"0","1","2","3","4","5","6","7","9","9",
                                               "9","9","9","9","9","9","9","9","9","9","9"};
        /// <summary>
        /// Plain mutable static ints; `DEFAULT` copies `MEDIUM`'s value (2) once, when the class is
        /// initialised.
        /// </summary>
        public static int FULL = 0;
        public static int LONG = 1;
        public static int MEDIUM = 2;
        public static int SHORT = 3;
        public static int DEFAULT = MEDIUM;
        string _type;
        /// <summary>
        /// Set only by the private constructor, so instances built with the public constructors
        /// return null from `getCode()`.
        /// </summary>
        string code;
        DateTime _dt;

        /// <summary>
        /// Parallel to `Type` by index. "julian" appears at both 0 and 8, so name lookups always
        /// stop at index 0.
        /// </summary>
        public static string[] _dateFormatTypes = { "julian", "month,day", "day,month", "year-month-day", 
                                                    "ordinal", "MM/DD/yyyy", "yyyy,month,day", "gregorian", "julian", "INVALID",
                                                    "NONE", "MAPPING", "DMY_DASH", "YYYYsMMsDD", "DEFAULT", "XLS", "GMCSL", "INTEGER",
                                                    "INTEGER_NO_LEADING_ZEROS", "CONVERTED_YYYY_MM_DD", "YYYYMMM_DD" };
        /// <summary>
        /// Stores the text's index in `_dateFormatTypes` as `code`. For example, "gregorian" gives
        /// "7", while "NONE" gives "10", unlike the static `getCode(Type.NONE)`, which gives "9".
        /// Unmatched text falls back to 9.
        /// </summary>
        private DateFormat(string dateType) {
            int i=0;
            _type=dateType;
            foreach (string type in _dateFormatTypes) {
                if (type==dateType)
                    break;
                i++;
            }
            // The loop ends with `i` equal to the array length when nothing matched.
            if (i>=_dateFormatTypes.Length)
                i=9;
            code=i.ToString();
        }
        public DateFormat(string type, string date) {
            _type=type;
            _dt=ConvertDate(date);
        }
        public DateFormat(string type, string date, string time) {
            _type=type;
            _dt=ConvertDate(date);
            AddTime(time);
        }
        /// <summary>
        /// Types other than "julian" and "gregorian" leave the result at the current local time.
        /// </summary>
        private DateTime ConvertDate(string date) {
            string yr="";
            string mo="";
            string doy="";
            DateTime dt=DateTime.Now;
            switch(_type) {
                // The first four characters are the year and the rest is the day of the year. For
                // "2012143", January 1 2012 plus 142 days gives May 22 2012.
                case "julian":  // expected 2012143
                    try {
                        yr = date.Substring(0, 4);
                        doy = date.Substring(4);
                        dt = new DateTime(int.Parse(yr), 1, 1);
                        dt = dt.AddDays(int.Parse(doy) - 1);
                    } catch (ParseException ex) {
                    }
                    break;
                // Fixed positions yyyyMMdd, so "20120523" gives May 23 2012. This branch has no
                // try, so a short string or bad digits throw out of the constructor.
                case "gregorian": // Expected 20120523
                    yr = date.Substring(0, 4);
                    mo = date.Substring(4, 2);
                    doy = date.Substring(6);
                    dt = new DateTime(int.Parse(yr), int.Parse(mo), int.Parse(doy));
                    break;
            }
            return dt;
        }
        /// <summary>
        /// Only "julian" dates take a time; other types leave `_dt` at midnight or at the current
        /// time.
        /// </summary>
        private void AddTime(string time) {
            string hh="";
            string mm="";
            string ss="0";
            time=time.Trim();
            switch(_type) {
                case "julian":
                    try {
                        // A colon form such as "14:30" or "14:30:45" splits into parts, and the
                        // seconds stay "0" when there is no third part.
                        if (time.Contains(':')) {
                            string[] tmp=time.Split(':');
                            hh=tmp[0];
                            mm=tmp[1];
                            if (tmp.Length>2)
                                ss=tmp[2];
                        } else {
                            // A compact form takes two digits for the hours. "1430" gives 14:30,
                            // and "143045" gives 14:30:45 because the remainder is longer than two
                            // digits.
                            hh=time.Substring(0, 2);
                            mm=time.Substring(2);
                            if (mm.Length>2) {
                                mm=time.Substring(2,2);
                                ss=time.Substring(4, 2);
                            }
                        }
                        // Each unit is added in turn, so if a later parse throws, the units
                        // already added stay in `_dt` and the exception is swallowed.
                        _dt=_dt.AddHours(double.Parse(hh));
                        _dt=_dt.AddMinutes(double.Parse(mm));
                        _dt=_dt.AddSeconds(double.Parse(ss));
                    }catch(ParseException ex){ }
                    catch (Exception ex2) { }
                    break;
            }
        }
        /// <summary>
        /// Returns the OLE Automation date (whole days plus a fraction of a day). The pattern
        /// always prints at least one decimal place, up to 13.
        /// </summary>
        public string ConvertToOrdinal() {
            return _dt.ToOADate().ToString("#.0############");
        }
        public string getCode() {
            return code;
        }
        /// <summary>
        /// Looks the code up by enum position, so `Type.JULIAN` gives "0" and any member from VDV
        /// on gives "9".
        /// </summary>
        public static string getCode (DateFormat.Type thisType) {
            return _codes [(int)thisType];
        }
        /// <summary>
        /// Uses `DateTime.ToString`, so both standard and custom .NET date format strings apply,
        /// with the current culture.
        /// </summary>
        public string Format(string formatString) {
            
            return _dt.ToString(formatString);
        }
        public string GetDayOfYear() {
            // Pads to three digits, for example day 5 gives "005" and day 143 gives "143".
            return _dt.DayOfYear.ToString("00#");
        }
        /// <summary>
        /// This returns the enum value at the index of the first matching name. "julian" therefore
        /// always maps to JULIAN, never VDV. Unknown text returns INVALID.
        /// </summary>
        public static DateFormat.Type fromString(string value) {
		  	 int count=0;
        	 foreach (string dfType in _dateFormatTypes) {
			    if (dfType.Equals(value)) {
                    return (DateFormat.Type)count;
			    }
                count++;
		  	 }
        	 return DateFormat.Type.INVALID;
        }

        /// <summary>
        /// Returns the type text given to the constructor, not the date.
        /// </summary>
        public string toString()
        {
            return _type;
        }
    }
    public class ParseException : FormatException {
        public ParseException(string errorMessage) : base(errorMessage){
        }
    }

    /// <summary>
    /// Names and codes are kept in arrays parallel to `Type`, the same way as in `DateFormat`.
    /// </summary>
    public class TimeFormat {
        /// <summary>
        /// The first four members are the logger's formats; the members from NONE on are the layouts
        /// the model uses and are not sent to a logger.
        /// </summary>
        public enum Type { HHMMSS, BRITISH, US_STD, INVALID, NONE, CONVERTED_TIME, HsMsS, ZERO_x_FLAG };
        static string[] _names = new string[] { "hhmm", "hh,mm", "hh:mm", "INVALID", "NONE", "CONVERTED_TIME", "HsMsS", "ZERO_x_FLAG" };
        /// <summary>
        /// "hhmm" gives "0", "hh,mm" gives "1", "hh:mm" gives "2", and every other member gives
        /// "9".
        /// </summary>
        static string[] _codes = new string[] { "0", "1", "2", "9", "9", "9", "9", "9" };

        /// <summary>
        /// Exact, case-sensitive match by position. Because `value.Equals` is called on the
        /// argument, a null value throws `NullReferenceException`.
        /// </summary>
        public static TimeFormat.Type fromString(string value) {
            int counter =0;
            foreach (string timeName in _names) {
                if (value.Equals(timeName)) {
                    return (TimeFormat.Type)counter;
                }
                counter++;
            }
            return TimeFormat.Type.INVALID;
        }
        public static string getCode (TimeFormat.Type type) {
            return _codes[(int)type];
        }
    }

    /// <summary>
    /// Immutable after construction; the properties only expose the fields.
    /// </summary>
    public class UnitConversion {
        private MeasurementType type;
        private UnitType.UnitTypes fromUnit;
        private UnitType.UnitTypes toUnit;
        private double factor;
    
        public UnitConversion(MeasurementType type, UnitType.UnitTypes fromUnit, UnitType.UnitTypes toUnit, 
   									    double factor) {
            this.type=type;
            this.fromUnit=fromUnit;
            this.toUnit=toUnit;
            this.factor=factor;	   				  
        }
        public MeasurementType Type { 
            get {return type; } 
        }
        public UnitType.UnitTypes FromUnit { 
            get {return fromUnit; } 
        }
        /// <summary>
        /// Resolved through `UnitType._units`, so `UnitTypes.KPA` gives "kPa".
        /// </summary>
        public string FromUnitName {
            get { return UnitType.GetName(fromUnit); }
        }
        public UnitType.UnitTypes ToUnit { 
            get {return toUnit; } 
        }
        public string ToUnitName {
            get { return UnitType.GetName(toUnit); }
        }
        public double Factor { 
            get {return factor; } 
        }
        /// <summary>
        /// Uses the enum member names, for example "… conversion from FEET to METERS using factor
        /// 0.3048".
        /// </summary>
        public override string ToString() {
            return type + " conversion from " + fromUnit + " to "  + toUnit + " using factor " + factor; 
        }
    }
    /// <summary>
    /// The format string is used as given, with no checking, so an invalid pattern only shows up
    /// when `Format` runs.
    /// </summary>
    public class DecimalFormat {
        private string _myFormat="";
        
        public DecimalFormat(string format)
        {
            _myFormat=format;
        }
        public string Format(double val) {
            // Follows `double.ToString` rules under the current culture, so the decimal separator
            // depends on the thread's culture.
            return val.ToString(_myFormat);
        }
    }
    public class UnitType {
        public enum UnitTypes {	CENTIMETERS,
                                CENTIMETERS_H2O,
                                FEET,
                                FEET_H2O,
                                INCHES,
                                INCHES_H2O,
                                KILOGRAMS,
                                KIPS,
                                MBAR,
                                METRIC_TON,
                                METERS,
                                METERS_H2O,
                                MILLIMETERS,
                                MILLIMETERS_H2O,
                                POUNDS,
                                PSI,
                                TONS,
                                KPA,
                                MPA,
                                KNEWTONS,
                                NONE,
                                DIGITS,
                                USTRAIN_C,
                                USTRAIN_D,
                                USTRAIN_E,
                                BAR
                               };

        /// <summary>
        /// Display names parallel to `UnitTypes` (26 entries). Both `GetEnum` and `GetName` depend
        /// on this order.
        /// </summary>
        public static string[] _units = {   "centimeters",
                                            "centimeters H2O",
                                            "feet",
                                            "feet H2O",
                                            "inches",
                                            "inches H2O",
                                            "kilograms",
                                            "kips",
                                            "mbar",
                                            "metric tons",
                                            "meters",
                                            "meters H2O",
                                            "millimeters",
                                            "millimeters H2O",
                                            "pounds",
                                            "psi",
                                            "tons",
                                            "kPa",
                                            "MPa",
                                            "kilonewtons",
                                            "none",
                                            "digits",
                                            "microstrain(C)",
                                            "microstrain(D)",
                                            "microstrain(E)",
                                            "bar"
                                        };
        /// <summary>
        /// Also indexed by `UnitTypes` position.
        /// </summary>
        private static string[] _abbrev = { "cm", "cm H2O", "ft", "'H2O", "in", "\"H2O", "kg", "kip", "mbar", "MT", "m", "m H2O",
                                            "mm", "mm H2O", "lb", "psi", "tn", "kPa", "MPa", "kN", "dg", "dg", "μstrain", "μstrain",
                                            "μstrain", "bar"};
        /// <summary>
        /// Hands out the array itself, so a caller that writes to an element changes it for every
        /// user.
        /// </summary>
        public static string[] Abbrev { get { return _abbrev; } }
        /// <summary>
        /// Case-sensitive exact match on the full name ("kPa", not "kpa"); unknown text gives
        /// `UnitTypes.NONE`.
        /// </summary>
        public static UnitTypes GetEnum(string value) {
            int ctr = 0;
            foreach (string unit in _units) {
                if (unit == value) return (UnitTypes)ctr;
                ctr++;
            }
            return UnitTypes.NONE;
        }
        /// <summary>
        /// A value cast from an int outside the enum's range throws `IndexOutOfRangeException`.
        /// </summary>
        public static string GetName(UnitTypes unit) {
            return _units[(int)unit];
        }
    }
}
