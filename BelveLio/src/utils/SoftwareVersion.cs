/*
 * Parses a version string such as "2.5.1 beta". Only the first space-separated token counts, and
 * its dot-separated parts become major, minor and IO type, here 2, 5 and RS232, which ToString
 * shows as V2.5.1.
 */
using System;

namespace BelveLio.utils
{
    /// <summary>
    /// Software version of format major.minor.iotype, where the io type is one of:
    /// ENUM {
    /// USB,
    /// RS232,
    /// RADIO
    /// } 
    /// </summary>
    public class SoftwareVersion
    {
        public enum IOType {
            USB,
            RS232,
            RADIO
        }
	    private IOType _ioType;
        private int _majorRevision = -99;
	    private int _minorRevision = -99;

        public SoftwareVersion(string version)
	    {
	        // A null or empty string keeps both revisions at -99 and the IO type at its default
	        // USB, because the RS232 default below is never reached.
	        if (string.IsNullOrEmpty(version)) return;
		    string[] swInfo = version.Split(new char[] { ' ' });
		    string[] swVersion = swInfo[0].Split(new char[] { '.' });

            _ioType = IOType.RS232;
		    int j = 0;
		    while (j < swVersion.Length)
		    {
                try
                {
                    switch (j)
                    {
                        case 0:
                            _majorRevision = int.Parse(swVersion[j]);
                            break;
                        case 1:
                            _minorRevision = int.Parse(swVersion[j]);
                            break;
                        case 2:
                            _ioType = parseIOType(swVersion[j]);
                            break;
                    }
                }
                catch (FormatException)
                {
                    // A non-numeric part stops parsing; parts read before it keep their values.
                    return;
                }
			    ++j;
		    }
	    }
        public int MajorRevision
        {
            get { return _majorRevision; }
        }
        public int MinorRevision
        {
            get { return _minorRevision; }
        }
        public IOType IoType
        {
            get { return _ioType; }
        }
	    public IOType parseIOType(String type)
	    {
            // Only the first character is read, so "12" gives RS232, and a digit outside 0 to 2
            // still casts to an unnamed IOType.
            int comVal = int.Parse(type.Substring(0, 1));
            return (IOType)comVal;
	    }
        public override string ToString()
        {
            return string.Format("V{0}.{1}.{2}",_majorRevision, _minorRevision, (int)_ioType);
        }
    }
}
