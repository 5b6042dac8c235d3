using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Caltetix.util
{
    /// <summary>
    /// Reads a saved reading file one line at a time, swapping a renamed recorder ID and splitting
    /// lines where two records were run together.
    /// </summary>
    public class DataFileHandler : FileHandler
    {
        string _loggerName = null;  // topLevelFolder renaming may require change in logger Id
        string _loggerId = null;

        public DataFileHandler(String dataFileName, bool forOutput)
            : base(dataFileName, forOutput)
        {
        }

        /// <summary>
        /// The rename fields are set only when id and name are different, so with equal values
        /// readData leaves every line as it was.
        /// </summary>
        public DataFileHandler(String name, String id, String dataFileName, bool forOutput)
            : base(dataFileName, forOutput)
        {
            // rename logger IDs to match the workspace command file
            if (id != name)
            {
                _loggerName = name;
                _loggerId = id;
            }
        }

        public bool isEmpty()
        {
            bool empty = false;

            try
            {
                // Checks the output stream, so calling this on a handler opened only for input
                // throws when fos is null.
                empty = fos.Length == 0;
            }
            catch (System.IO.IOException e)
            {
                // ignore, but this assumes file cannot be closed
            }

            return empty;
        }

        public String FileName
        {
            get { return base.fileName; }
        }

        /// <summary>
        /// Returns the number of non-empty lines that were read, counting lines the validity check
        /// rejected, and pieces split off the front of a merged line are not counted.
        /// </summary>
        public int readData(System.Object myObj, IDataFileReader dataReader)
        {
            int count = 0;
            String msg = "";
            Encoding textEncoding = Encoding.UTF8;

            // read through but close stream only when entire reads are complete.
            // Don't try to keep them hanging around after just part of Read Data is complete.
            try
            {
                // The first pass only reads the first line to choose the encoding; closing that
                // reader also closes fis, which is why it is reopened below.
                fis.Position = 0;

                // encoding dependent on data file; alphabet binary may be unusable because it encodes alpha-str-lengths in binary, e.g. "2" for "<lf>D" 
                StreamReader bufReader = new StreamReader(fis, textEncoding);

                if (!bufReader.EndOfStream)
                {
                    msg = bufReader.ReadLine();

                    // When the first line has fewer than 6 comma-separated fields, the file is
                    // read again as ASCII.
                    if (msg.Split(Constants.CHAR_COMMA).Length < 6)    // data is encoded incorrectly
                        textEncoding = Encoding.ASCII;
                }

                bufReader.Close();

                // reopen with corrected enconding, if necessary
                setupFileInputStream();
                fis.Position = 0;
                bufReader = new StreamReader(fis, textEncoding);

                while (!bufReader.EndOfStream)
                {
                    msg = bufReader.ReadLine();

                    // fix logger Ids, if necessary
                    string loggerId;

                    int firstComma = msg.IndexOf(Constants.CHAR_COMMA);

                    if (firstComma >= 0)
                    {
                        loggerId = msg.Substring(0, firstComma);
                        string fileLoggerId = loggerId;

                        if (!String.IsNullOrEmpty(_loggerName) && !String.IsNullOrEmpty(_loggerId))
                        {
                            if (loggerId == _loggerId)
                            {
                                // Only the ID fields are renamed, not data values holding the same text.
                                msg = _loggerName + msg.Substring(firstComma);
                                loggerId = _loggerName;
                            }
                        }

                        // A record run on to the end of another starts with the ID and a comma and
                        // has as many fields as the record before it; the ID text inside a data
                        // value does not split the line.
                        int lastLoggerIdIdx = msg.LastIndexOf(fileLoggerId + Constants.CHAR_COMMA);

                        if (lastLoggerIdIdx > 0 && msg.Substring(0, lastLoggerIdIdx).Count(c => c == Constants.CHAR_COMMA)
                            == msg.Substring(lastLoggerIdIdx).Count(c => c == Constants.CHAR_COMMA))
                        {
                            // found 2 data messages, one run together from different loggers due to file corruption
                            Program.Log.Debug(String.Format("Found 2 arrays combined as one:\r\n{0}", msg));

                            string tmpMessage = msg.Substring(0, lastLoggerIdIdx);

                            if (CheckForValidArrayIndex(tmpMessage))
                                dataReader.consumeData(myObj, tmpMessage);

                            // Only two records run together are split; a line holding three is
                            // left whole.
                            msg = loggerId + msg.Substring(lastLoggerIdIdx + fileLoggerId.Length);
                        }
                    }

                    // Blank lines are skipped before counting and are not included in the total.
                    if (msg == "") // guard for exception arrays in this file
                        continue;

                    if (CheckForValidArrayIndex(msg))
                        dataReader.consumeData(myObj, msg);
          
                    count++;
                }

                bufReader.Close();
                fis.Close();
            }
            catch (System.IO.IOException e)
            {
                Program.Log.Error("ERROR", e);
                throw;
            }
            catch (System.ObjectDisposedException e)
            {
                // A disposed stream is logged and the partial count is returned; IOExceptions are
                // thrown on to the caller.
                Program.Log.Error("ERROR", e);
            }
            finally
            {
            }

            return count;
        }

        // our tmp file format has several valid "arrays" at the end of each run, if you group them by the number of
        // commas, or the number of collected data values - but only the actual array matches our arrayIndexes, which
        // are from a loggerProjectManager.getCopyLoggerDetails(), which retrieves device data for the actual logger columns
        private bool CheckForValidArrayIndex(string array)
        {
            // add 1 to skip the comma; ugly hack, but works
            var lastArrayIndex = array.LastIndexOf(Constants.CHAR_COMMA) + 1;

            var idx = array.Substring(lastArrayIndex).Trim();

            return IsIntegerIndex(idx);
        }

        /// <summary>
        /// An empty string returns true, and char.IsDigit also accepts non-ASCII Unicode digits.
        /// </summary>
        public static bool IsIntegerIndex(string idx)
        {
            // make sure entire thing is just digits; user might have encoded "0x1F3<CR><LF>" to binary, which would removed these...
            foreach (char chIdx in idx)
            {
                if (!char.IsDigit(chIdx))
                    return false;
            }

            return true;
        }
    }
}
