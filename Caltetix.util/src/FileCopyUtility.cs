/*
 * Copies a data file record by record. copyDataFile stores both handlers in fields, and
 * readDataFile has the source handler's readData pass each accepted line to a nested consumer. The
 * consumer casts the context object back to this instance and writes the line to the destination.
 * The handler fields are shared state that is set per call and cleared in cleanup, so an instance
 * runs one copy at a time.
 */
using System;

namespace Caltetix.util
{
    public class FileCopyUtility
    {
        private DataFileHandler sourceFileHandler = null;
        private DataFileHandler destinationFileHandler = null;

        public FileCopyUtility()
        {
        }

        /// <summary>
        /// Both handlers are closed even when the read fails; the failure is passed on to the caller.
        /// </summary>
        public void copyDataFile(DataFileHandler sourceFileHandler, DataFileHandler destinationFileHandler) 
        {
            // These fields must be set before readDataFile runs, because the consumer reaches the
            // destination only through this instance.
            this.sourceFileHandler = sourceFileHandler;
            this.destinationFileHandler = destinationFileHandler;

            try
            {
                readDataFile();
            }
            finally
            {
                cleanup();
            }
        }

        // call cleanup if you use the copyDataFile operation or risk memory leak
        private void cleanup()
        {
            sourceFileHandler.close();
            destinationFileHandler.close();

            sourceFileHandler = null;
            destinationFileHandler = null;
        }

        /// <summary>
        /// The count is of lines, not records written. A line that fails the index check still
        /// counts, an empty line does not, and a line split into two records counts once.
        /// </summary>
        private int readDataFile()
        {
            int copyCount = 0;

            try
            {
                copyCount = sourceFileHandler.readData(this, new SourceFileConsumer());
            }
            catch (System.IO.IOException e)
            {
                Program.Log.Error(string.Format("Unable to read source data file during file copy operation: : {0}", e.Message));
                // Each branch logs and rethrows, so the finally block in copyDataFile still closes
                // both handlers.
                throw;
            }
            catch (System.IO.InvalidDataException e)
            {
                Program.Log.Debug("Unable to read source data file during file copy operation: ");
                throw;
            }
            catch (Exception e) // catch all; if this exception occurs something bad happened
            {
                Program.Log.Error(string.Format("Unable to read source data file during file copy operation: {0}", e.Message));
                throw;
            }

            Program.Log.Info("Copied temporary data file.  Total records copied: " + copyCount);
            return copyCount;
        }

        /// <summary>
        /// writeLine adds a single LF to each record it writes.
        /// </summary>
        protected void copyFileRecord(String record)
        {
            destinationFileHandler.writeLine(record);
        }

        private class SourceFileConsumer : IDataFileReader
        {
            /// <summary>
            /// myObj must be a FileCopyUtility; readDataFile passes this, so the cast holds.
            /// </summary>
            public void consumeData(Object myObj, String fileRecord)
            {
                ((FileCopyUtility)myObj).copyFileRecord(fileRecord);
            }
        }

    }
}
