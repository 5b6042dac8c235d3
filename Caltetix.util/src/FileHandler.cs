/*
 * Base class for line-based file access. The constructor opens either an append-mode output stream
 * or an input stream on the named file; subclasses read through fis and write through writeLine. A
 * failed open is logged and leaves the stream null, after which writeLine writes nothing. close
 * flushes and releases whichever streams are open.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Caltetix.util
{
    public abstract class FileHandler
    {
        /// <summary>
        /// Null when the handler was not opened for output, when the open failed, or after
        /// cleanupFileOutputStream.
        /// </summary>
        protected FileStream fos = null;
        /// <summary>
        /// DataFileHandler.readData rewinds this stream and reopens it through
        /// setupFileInputStream.
        /// </summary>
        protected FileStream fis = null;
        protected String fileName = "";

        protected FileHandler(String fileName, Boolean outputFile)
        {
            this.fileName = fileName;

            // Only one stream is opened here; the other stays null unless resetFile or a subclass
            // opens it.
            if (outputFile)
                setupFileOutputStream(true);
            else
                setupFileInputStream();
        }

        private void setupFileOutputStream(Boolean append)
        {
            try
            {
                // appending and writing can test more quickly; but for .NET they write async and we may have to wait
                fos = new FileStream(this.fileName, FileMode.Append);
            }
            catch (System.Exception e)
            {
                Program.Log.Error("Got error opening Interim Command File: " + e.Message);
            }
        }

        protected void setupFileInputStream()
        {
            try
            {
                // FileMode.Open needs an existing file. Only FileNotFoundException is caught, so
                // other failures, such as a missing directory or a sharing conflict, reach the
                // caller.
                fis = new FileStream(this.fileName, FileMode.Open);
            }
            catch (System.IO.FileNotFoundException e)
            {
                Program.Log.Error("Error opening [" + this.fileName + "] for reading: " + e.Message);
            }
        }

        private void cleanupFileOutputStream()
        {
            try
            {
                if (fos != null)
                {
                    bool empty = fos.Length == 0;

                    // Setting fos to null afterwards makes writeLine skip writes until the stream
                    // is reopened.
                    fos.Flush();
                    fos.Close();

                    fos = null;
                }
            }
            catch (System.IO.IOException e)
            {
                Program.Log.Error(String.Format("Exception thrown opening file: {0}, {1}", this.fileName, e.Message));
            }
        }

        public void resetFile()
        {
            // close
            try
            {
                // The output stream is closed and then reopened, so this also opens output on a
                // handler built for input.
                cleanupFileOutputStream();
                setupFileOutputStream(false);
            }
            catch (System.IO.IOException e)
            {
                Program.Log.Warn("File reset interrupted while waiting to acquire write lock" + e.Message);
            }
            finally
            {
            }
        }

        public void writeLine(String line)
        {
            try
            {
                if (fos != null)
                {
                    // Each line gets one LF, so files written here use LF endings on every
                    // platform.
                    line += "\n";			// Unix line termination

                    byte[] data = Encoding.UTF8.GetBytes(line);

                    try
                    {
                        // A closed stream reports CanWrite false. resetFile then reopens it and
                        // the write is tried once more; if the reopen failed, the outer catch logs
                        // the error.
                        if (fos.CanWrite)
                        {
                            fos.Write(data, 0, data.Length);
                        }
                        else // shouldn't happen often, so we'll be inefficient
                        {
                            resetFile();
                            fos.Write(data, 0, data.Length);
                        }
                    }
                    catch (IOException e)
                    {
                        // Write failures are logged and swallowed, so the caller gets no signal
                        // that a line was lost.
                        Program.Log.Error("Error writing to file " + this.fileName + " - ", e);
                    }
                }
            }
            catch (System.Exception e)
            {
                Program.Log.Warn("writeLine interrupted while waiting to acquire read lock" + e.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Alternate method to specify that a line will terminate with something
        /// other than Unix LF
        /// </summary>
        /// <param name="line">the data to write</param>
        /// <param name="terminator">everything needs to write a terminator - LF, CR LF, etc.</param>
        /// <see cref="writeLine(String)"/>
        public void writeLine(String line, String terminator)
        {
            try
            {
                if (fos != null)
                {
                    // The caller supplies the whole terminator, for example "\r\n" for CR LF; an
                    // empty terminator writes the line with none.
                    line += terminator;
                    byte[] data = Encoding.UTF8.GetBytes(line);

                    try
                    {
                        if (fos.CanWrite)
                        {
                            fos.Write(data, 0, data.Length);
                        }
                        else // shouldn't happen very often, so we'll be inefficient
                        {
                            resetFile();
                            fos.Write(data, 0, data.Length);
                        }
                    }
                    catch (IOException e)
                    {
                        Program.Log.Error("Error writing to file " + this.fileName + " - ", e);
                    }
                }
            }
            catch (System.Exception e)
            {
                Program.Log.Warn("writeLine interrupted while waiting to acquire read lock" + e.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Closing the input stream does not null fis, so calling close twice closes it again,
        /// which FileStream allows.
        /// </summary>
        public void close()
        {
            cleanupFileOutputStream();

            try
            {
                if (fis != null)
                    fis.Close();
            }
            catch (IOException e)
            {
                Program.Log.Debug("IOException closing file input stream");
            }
        }

        public void deleteFile()
        {
            // File.Delete throws IOException if the file is still open without delete sharing, so
            // call close first.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }
    }
}
