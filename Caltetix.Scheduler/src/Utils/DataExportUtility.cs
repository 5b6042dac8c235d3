using System;
using System.Collections.Generic;
using System.IO;
using Caltetix.Model;
using Caltetix.util;
using BelveLio.utils;
using JallaNix.Workspace.Manager;
using NLog;
using JallaNix.Workspace.Conversions;
using JallaNix.Workspace.Configuration;

namespace Caltetix.Scheduler.Utils
{
    /// <summary>
    /// Exports one logger's data file to a destination file. ExportDataFile prepares the logger's
    /// output, then opens the destination, deleting any old copy and writing an optional metadata
    /// block and column header. It then streams the source through DataFileHandler.readData, whose
    /// SourceFileConsumer calls back WriteExportDataRecord for each record. Cleanup closes both
    /// handlers. Failures are logged and counted in _writeErrors rather than thrown, and callers
    /// read the count through GetErrors.
    /// </summary>
    public class DataExportUtility
    {
        /// <summary>
        /// Static, so SetReportsLogFile redirects logging for every instance; SourceFileConsumer
        /// keeps its own logger and is not redirected.
        /// </summary>
        private static NLog.Logger _logMe = LogManager.GetLogger("DataExportUtility");
        /// <summary>
        /// When true, each "---" in a source record becomes "NAN" before the logger converts it;
        /// only the seven-argument constructor sets it.
        /// </summary>
        private bool useNAN;

        private NLog.Logger Log
        {
            get { return _logMe; }
        }

        private bool writeColumnHeader;
        /// <summary>
        /// Failures since the last GetErrors call, counted by ConvertDelimiters, ExportDataFile
        /// and, once per bad record, SourceFileConsumer.
        /// </summary>
        private int _writeErrors;

        /// <summary>
        /// Stateless callback handed to readData; being nested, it can increment the exporter's
        /// private error counter.
        /// </summary>
        private class SourceFileConsumer : IDataFileReader
        {
            private static NLog.Logger _log = LogManager.GetLogger("DataExportUtility");

            /// <summary>
            /// Called for each source record; myObj is the exporter passed to readData. A failing
            /// record is logged, counted in GetErrors and skipped so one bad line does not stop the
            /// export.
            /// </summary>
            public void consumeData(object myObj, string fileRecord)
            {
                try
                {
                    ((DataExportUtility) myObj).WriteExportDataRecord(fileRecord);
                }
                catch (Exception)
                {
                    _log.Error(String.Format("Problem with file record: {0}", fileRecord));
                    ((DataExportUtility) myObj)._writeErrors++;
                }
            }
        }

        /// <summary>
        /// Both handlers live from OpenDestinationFile and ReadDataFile until Cleanup;
        /// writeVdvHeaderFile also assigns and then nulls _destinationFileHandler, so it must not
        /// run while an export is open.
        /// </summary>
        private DataFileHandler _sourceFileHandler;
        private DataFileHandler _destinationFileHandler;
        private DateFormat.Type formatDate;
        private TimeFormat.Type formatTime;
        private DataLogger dataLogger;
        /// <summary>
        /// Used only for data records; metadata and header lines take writeLine's own terminator.
        /// </summary>
        private string lineTerminator = "\n";
        private MetaData _metaData;

        /// <summary>
        /// With this constructor alone, writeColumnHeader stays false, useNAN false and the time
        /// format at its default.
        /// </summary>
        public DataExportUtility(DataLogger dataLogger, DateFormat.Type dateFormatOverride)
        {
            this.dataLogger = dataLogger;
            formatDate = dateFormatOverride;
        }

        public DataExportUtility(DataLogger dataLogger, DateFormat.Type dateFormat, TimeFormat.Type timeFormat, bool writeHdr, MetaData metaData)
            : this(dataLogger, dateFormat)
        {
            formatTime = timeFormat;
            writeColumnHeader = writeHdr;
            _metaData = metaData;
        }

        public DataExportUtility(DataLogger dataLogger, DateFormat.Type dateFormat, TimeFormat.Type timeFormat, string lineTerm, bool writeHdr, MetaData metaData)
            : this(dataLogger, dateFormat, timeFormat, lineTerm, writeHdr, metaData, false)
        {

        }

        /// <summary>
        /// Chains through the five- and two-argument constructors before setting the terminator and
        /// NAN option.
        /// </summary>
        public DataExportUtility(DataLogger dataLogger, DateFormat.Type dateFormat, TimeFormat.Type timeFormat, string lineTerm, bool writeHdr, MetaData metaData, bool nan)
            : this(dataLogger, dateFormat, timeFormat, writeHdr, metaData)
        {
            lineTerminator = lineTerm;
            useNAN = nan;
        }

        /// <summary>
        /// Replaces every comma on every line, quoted or not, so "a,b,c" with ";" becomes "a;b;c".
        /// The whole file is held in memory, lines are rewritten with the platform newline, and
        /// failures are counted, not thrown.
        /// </summary>
        public void ConvertDelimiters(string filename, string newDelimiter)
        {
            try
            {
                List<String> lines = new List<String>();
                StreamReader read = new StreamReader(File.Open(filename, FileMode.Open));
                string line = read.ReadLine();
                while (line != null)
                {
                    lines.Add(line.Replace(",", newDelimiter));
                    line = read.ReadLine();
                }
                read.Close();
                // The converted lines go to a new file that replaces the original only once fully
                // written; if reading or writing fails, the original is left untouched.
                StreamWriter writer = File.CreateText(filename + ".tmp");
                foreach (string tline in lines)
                {
                    writer.WriteLine(tline);
                }
                writer.Flush();
                writer.Close();
                // File.Move throws if the target exists, so the original is deleted first.
                File.Delete(filename);
                File.Move(filename + ".tmp", filename);
            }
            catch(Exception ex)
            {
                _logMe.Error(string.Format("{0}. Problem opening/writing file, {1}: ", ex.Message, filename));
                _writeErrors++;

            }
        }

        /// <summary>
        /// The order matters: the logger's output is initialized before the destination opens, and
        /// the header is written before any record. Any exception from the first two steps is
        /// counted once. Source read failures are logged inside ReadDataFile and not counted here.
        /// Cleanup runs in every case.
        /// </summary>
        public void ExportDataFile(string sourceFile, string destinationFile, string colHeader, MetaData metaData)
        {
            try
            {
                dataLogger.initializeDataOutput();
                OpenDestinationFile(destinationFile, colHeader, metaData);
                ReadDataFile(sourceFile);
            }
            catch (Exception e)
            {
                _logMe.Error(string.Format("Error exporting data file {0} to {1}. Error: {2}", sourceFile, destinationFile, e.Message));
                _writeErrors++;
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Reading the count resets it, so a second call returns 0 unless new errors occurred.
        /// </summary>
        public int GetErrors()
        {
            int deliver = _writeErrors;
            _writeErrors = 0;
            return deliver;
        }

        /// <summary>
        /// Case-sensitive; "VDV" and "DAT" both give ".dat", and any other code, including "csv",
        /// gives an empty string.
        /// </summary>
        public string GetExtension(string format)
        {
            if (format == "VDV") { return ".dat"; }
            if (format == "CSV") { return ".csv"; }
            if (format == "DAT") { return ".dat"; }
            if (format == "TXT") { return ".txt"; }
            return "";
        }



        /// <summary>
        /// Returns metadata for the first project in the current workspace that contains this
        /// logger, or null if none does. The interval text is "Logarithmic" unless single-interval
        /// mode is on, and the sensor count is 0 when SensorList is null.
        /// </summary>
        public static MetaData GetMetaData(DataLoggerConfig loggerConfig)
        {
            int numSensors = 0;
            MetaData md = null;
            WorkspaceConfig ws = WorkspaceManager.Instance.CurrentWorkspace;
            foreach (ProjectConfig proj in ws.getProjects())
            {
                if (proj.findDataLogger(loggerConfig.Id) != null)
                {
                    string interval = "Logarithmic";
                    if (loggerConfig.IsSingleIntervalEnabled)
                    {
                        interval = loggerConfig.IntervalLength.ToString();
                    }
                    if (loggerConfig.SensorList != null)
                    {
                        numSensors = loggerConfig.SensorList.Count;
                    }
                    md = new MetaData(ws.Name, proj.Name, loggerConfig.Name, interval, loggerConfig.LastCollectedDate, numSensors);
                    break;
                }
            }
            return md;
        }

        public void SetReportsLogFile(string logName)
        {
            _logMe = LogManager.GetLogger(logName);
        }

        /// <summary>
        /// Writes a companion file named from destFileName with its last extension replaced by
        /// ".txt": header "Time, Temp" for "data.dat" gives data.txt with lines "1:Time" and
        /// "2:Temp", each ending in CRLF. A name with no dot makes Substring throw before the try.
        /// Only IOException yields false.
        /// </summary>
        public bool writeVdvHeaderFile(string destFileName, string header)
        {
            bool result = false;
            string[] tokens = header.Split(',');
            string newFileName = string.Format("{0}.txt", destFileName.Substring(0, destFileName.LastIndexOf('.')));
            try
            {
                if (File.Exists(newFileName))
                {
                    File.Delete(newFileName);
                }
                _destinationFileHandler = new DataFileHandler(newFileName, true);
                for (int a = 0; a < tokens.Length; a++)
                {
                    _destinationFileHandler.writeLine(String.Format("{0}:{1}", a + 1, tokens[a].Trim()), "\r\n");
                }
                _destinationFileHandler.close();
                _destinationFileHandler = null;
                result = true;
            }
            catch (IOException ioe)
            {
                Log.Error(String.Format("Error opening file, {0}, during file export", newFileName),ioe);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Null handlers are skipped. If closing the source throws, the destination is not closed
        /// and neither field is cleared; the error is logged but not counted.
        /// </summary>
        private void Cleanup()
        {
            try
            {
                if (_sourceFileHandler != null)
                {
                    _sourceFileHandler.close();
                }
                if (_destinationFileHandler != null)
                {
                    _destinationFileHandler.close();
                }
                _sourceFileHandler = null;
                _destinationFileHandler = null;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error during \"Cleanup()\".");
            }
        }

        /// <summary>
        /// DataCollectionDate is read as four year digits, three day-of-year digits, then a
        /// remainder appended after the date; day "045" adds 44 days to January 1. The date text
        /// follows the current culture. Each metadata line doubles the separator, so with ';' a
        /// line reads "Project:;;Name". Only IOException is logged here before rethrowing.
        /// </summary>
        private void OpenDestinationFile(string destinationFile, string header, MetaData metaData)
        {
            char separatorChar = dataLogger.GetSeparatorChar();

            try
            {
                if (File.Exists(destinationFile))
                {
                    File.Delete(destinationFile);
                }
                _destinationFileHandler = new DataFileHandler(destinationFile, true);
                if (metaData != null)
                {
                    DateTime timeVal = new DateTime(int.Parse(metaData.DataCollectionDate.Substring(0, 4)), 1, 1);
                    timeVal = timeVal.AddDays(int.Parse(metaData.DataCollectionDate.Substring(4, 3)) - 1);
                    _destinationFileHandler.writeLine(string.Format("Workspace:{0}{0}{1}", separatorChar, metaData.WorkspaceName));
                    _destinationFileHandler.writeLine(string.Format("Project:{0}{0}{1}", separatorChar, metaData.ProjectName));
                    _destinationFileHandler.writeLine(string.Format("Scan Interval:{0}{0}{1}", separatorChar, metaData.ScanInterval));
                    _destinationFileHandler.writeLine(string.Format("Collection Date:{0}{0}{1}{2}", separatorChar, timeVal.ToShortDateString(), metaData.DataCollectionDate.Substring(7)));
                    _destinationFileHandler.writeLine(string.Format("Number of Sensors:{0}{0}{1}", separatorChar, metaData.NumberOfSensors));
                }
                if (writeColumnHeader)
                {
                    // The caller supplies a comma-separated header; it is converted to the
                    // logger's separator to match the data records.
                    if (separatorChar != ',') { header = header.Replace(',', separatorChar); }
                    _destinationFileHandler.writeLine(header);
                }
            }
            catch (IOException ioe)
            {
                Log.Error("Error opening destination file during file export", ioe);
                throw;
            }
        }

        /// <summary>
        /// Returns the record count from readData, or 0 on failure. Every exception is logged and
        /// swallowed, so ExportDataFile carries on as if the read succeeded and the error count
        /// does not grow.
        /// </summary>
        private int ReadDataFile(string dataFile)
        {
            int lines = 0;
            string loggerid = dataLogger.Configuration.Id;
            string loggerName = dataLogger.Configuration.Name;

            try
            {
                _sourceFileHandler = new DataFileHandler(loggerName, loggerid, dataFile, false);
                // Passing this as the state object is what lets SourceFileConsumer call back into
                // WriteExportDataRecord.
                lines = _sourceFileHandler.readData(this, new SourceFileConsumer());
            }
            catch (IOException ioe)
            {
                Log.Error(String.Format("Unable to open source data file during export: {0}", ioe.Message));
            }
            catch (DataReaderException dre)
            {
                Log.Error(String.Format("Unable to read source data file during export: {0}", dre.Message));
            }
            catch (Exception e)
            {
                Log.Error(String.Format("Unable to read source data file during export: {0}", e.Message));
            }
            return lines;
        }

        protected void writeExportHeaderRecord(string record)
        {
            _destinationFileHandler.writeLine(record);
        }

        /// <summary>
        /// Exceptions propagate to SourceFileConsumer, which counts them and skips the record. The
        /// NAN replacement runs before the logger conversion, so "12.5,---" reaches it as
        /// "12.5,NAN".
        /// </summary>
        protected void WriteExportDataRecord(string record)
        {
            if (useNAN)
            {
                record = record.Replace("---", "NAN");              
            }
            record = dataLogger.convertDataFileRecordForExport(record, formatDate, formatTime);
            _destinationFileHandler.writeLine(record,lineTerminator);
        }
    }
}
