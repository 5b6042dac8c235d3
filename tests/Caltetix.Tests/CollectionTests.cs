/*
 * Runs full downloads and record conversions for several logger models against StandIn loggers on
 * loopback TCP ports. LoggerFixture is shared by the tests of a class: it starts one StandIn per
 * key on demand, saves a one-logger project with its connection settings into a temp folder, and
 * reloads the project as the workspace loads it; at the end it stops the StandIns and deletes the
 * folder. CollectingListener handles the streamed rows: it passes each row to collectData, and the
 * done message or a nonzero result finalizes the file and saves the user position. Tests then
 * check the data file, the reloaded position and the history file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Caltetix.Comm;
using Caltetix.Comm.Serial;
using Caltetix.Model;
using JallaNix.Workspace.Configuration;
using JallaNix.Workspace.Conversions;
using JallaNix.XMLConfiguration;
using LoggerStandIn;
using Xunit;
using Models = JallaNix.Workspace.Models.DataLoggerModel.DataLoggerModels;

namespace Caltetix.Tests
{
    /// <summary>
    /// One stand-in per model family on a free loopback port, and a temp folder for the projects.
    /// </summary>
    public class LoggerFixture : IDisposable
    {
        /// <summary>
        /// The dictionary is keyed by the full key, so "LC4" and "LC4#reset" are separate StandIns
        /// of the same model.
        /// </summary>
        private readonly Dictionary<string, StandIn> _standIns = new Dictionary<string, StandIn>();
        /// <summary>
        /// Ends with a separator because callers append project IDs by plain concatenation.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "caltetix-model-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        /// <summary>
        /// The stand-in for a model ("LC4"), or a separate one of that model ("LC4#reset").
        /// </summary>
        public StandIn Get(string key)
        {
            lock (_standIns)
            {
                if (!_standIns.ContainsKey(key))
                {
                    // Only the text before '#' names the model; the port comes back through Port.
                    // The first collection test expects a fresh StandIn built with 3 to give three
                    // arrays.
                    StandIn s = new StandIn(key.Split('#')[0], 0, 3);
                    s.Start();
                    _standIns[key] = s;
                }
                return _standIns[key];
            }
        }

        /// <summary>
        /// A project with one logger saved into the temp folder, its connection written into the
        /// .logger file, and loaded back as the workspace loads it. Port 0: the stand-in's port.
        /// </summary>
        public DataLoggerConfig SavedLogger(string key, Models type, string projectId, string connection = "NETWORK", int port = 0)
        {
            StandIn s = Get(key);
            string model = s.Model;
            ProjectConfig project = new ProjectConfig(projectId);
            // The project is saved before the logger is built, because the logger's path comes
            // from project.FullPath.
            project.saveAsNewConfiguration(Folder + projectId);
            // The logger path is the project folder plus the StandIn's ID, so the logger's files
            // sit inside the project.
            DataLoggerConfig dlc = new DataLoggerConfig(s.Id, project.FullPath + s.Id);
            dlc.Name = model + "-logger";
            dlc.Model = type;
            // APPEND mode lets the second collection add rows to the same file; the collection
            // test expects 5 rows after 3 and then 2.
            dlc.DataFileModeType = DataFileMode.Type.APPEND;
            dlc.DataFileName = model + ".dat";
            dlc.UserPosition = 1;
            project.addDataLogger(dlc);
            // The connection settings go into a separate .logger file next to the logger path;
            // Commit writes it to disk, so Reload reads them.
            Xmlconfig file = new Xmlconfig(dlc.FullPath + ".logger", false);
            file.Settings["connectionType"].Value = connection;
            file.Settings["connNetworkIp"].Value = "127.0.0.1";
            // A port argument of 0 means the StandIn's own port; the closed-port test passes
            // another free port, where nothing answers.
            file.Settings["connNetworkPort"].Value = (port == 0 ? s.Port : port).ToString();
            // The direct port is filled in as well, so the SERIAL configuration has a value to
            // build its connection from.
            file.Settings["connDirectPort"].Value = "COM3";
            file.Commit();
            // The config is returned as read back from disk rather than the in-memory dlc, so
            // tests see what the workspace would load.
            return Reload(projectId);
        }

        public DataLoggerConfig Reload(string projectId)
        {
            // Only the first logger is returned, since each project made here holds one.
            return ProjectConfig.createFromConfiguration(Folder + projectId).getDataLoggers()[0];
        }

        public void Dispose()
        {
            // The StandIns are stopped before the folder is deleted.
            foreach (StandIn s in _standIns.Values)
                s.Stop();
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Does what the Scheduler's CollectionListener does with the rows of a download.
    /// </summary>
    public class CollectingListener : LoggerListener
    {
        private readonly DataLogger _logger;
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        public int Result;

        public CollectingListener(DataLogger logger) { _logger = logger; }

        public void onConnectionOpen(string connectionId) { }

        public void onConnectionClosed(string connectionId) { }

        /// <summary>
        /// Rows are recognized by a comma or an "MS:" marker; other messages are ignored.
        /// </summary>
        public void onMessageReceived(string message)
        {
            // The done message finishes with 1, the success value that Collect asserts.
            if (message == "COLLECTING_DONE")
                Finish(1);
            else if (message.Contains(",") || message.Contains("MS:"))
            {
                // collectData returns 0 while the download goes on; any other value ends it with
                // that result.
                int result = _logger.collectData(message);
                if (result != 0)
                    Finish(result);
            }
        }

        private void Finish(int result)
        {
            // The user position is saved only when finalizing succeeds, so a failed finalize does
            // not move the point where the next download starts.
            if (_logger.finalizeDataCollection(false))
                _logger.saveUserPosition();
            // Only the first Finish records its result; a done message after an error result
            // cannot overwrite it.
            if (!Done.WaitOne(0))
                Result = result;
            Done.Set();
        }

        /// <summary>
        /// collectNewData, then the listener is added as CollectionTask adds it; returns the count.
        /// </summary>
        public static int Collect(DataLogger logger)
        {
            // The count of new arrays is returned; 0 means nothing to fetch and a negative value
            // means failure (the temp-file test expects -1), and in both cases no listener is
            // added.
            int arrays = logger.collectNewData();
            if (arrays > 0)
            {
                CollectingListener listener = new CollectingListener(logger);
                // RemoveListener below uses the same "Scheduler" name.
                logger.addListener("Scheduler", listener);
                // The 60-second limit makes a stalled download fail the test instead of hanging
                // it.
                Assert.True(listener.Done.WaitOne(60000));
                Assert.Equal(1, listener.Result);
                logger.RemoveListener("Scheduler");
            }
            return arrays;
        }
    }

    public class CollectionTests : IClassFixture<LoggerFixture>
    {
        private readonly LoggerFixture _fx;

        public CollectionTests(LoggerFixture fx) { _fx = fx; }

        private static string[] DataRows(DataLoggerConfig cfg)
        {
            // Only lines containing a comma are counted as rows.
            return File.ReadAllLines(cfg.getDataPath() + cfg.DataFileName).Where(l => l.Contains(",")).ToArray();
        }

        [Theory]
        [InlineData("LC2", Models.TX)]
        [InlineData("LC4", Models.LC4)]
        [InlineData("LC16", Models.LC16)]
        [InlineData("LC3", Models.TXCD)]
        public void CollectNewData_OverEthernet_WritesNewArraysAndKeepsPosition(string model, Models type)
        {
            StandIn s = _fx.Get(model);
            DataLoggerConfig cfg = _fx.SavedLogger(model, type, "collect" + model);
            DataLogger logger = DataLoggerFactory.createDataLogger(cfg);

            // Connect, collect and disconnect each have to succeed for the saved state below to
            // mean anything.
            Assert.True(logger.connect());
            Assert.Equal(3, CollectingListener.Collect(logger));
            Assert.True(logger.disconnect());

            string[] rows = DataRows(cfg);
            Assert.Equal(3, rows.Length);
            // Each row starts with the logger's name and a comma.
            Assert.All(rows, r => Assert.StartsWith(cfg.Name + ",", r));
            // The reloaded config is checked, which proves the position was written to disk and
            // not only kept in memory.
            Assert.Equal(s.UP, _fx.Reload("collect" + model).UserPosition);
            string history = File.ReadAllText(cfg.DataPath + "history.xml");
            Assert.Contains("<FileName>" + cfg.DataFileName + "</FileName>", history);

            // a second collection takes only the arrays made since
            s.AddArrays(2);
            // The logger is rebuilt from the reloaded config, so the second download starts from
            // the saved position and takes only the 2 new arrays.
            logger = DataLoggerFactory.createDataLogger(_fx.Reload("collect" + model));
            Assert.True(logger.connect());
            Assert.Equal(2, CollectingListener.Collect(logger));
            logger.disconnect();
            rows = DataRows(cfg);
            Assert.Equal(5, rows.Length);
            Assert.EndsWith(",5", rows[4]);
            // The last row carries index 5, and the saved position is 6, one past it.
            Assert.Equal(6, _fx.Reload("collect" + model).UserPosition);
        }

        [Theory]
        [InlineData(DateFormat.Type.JULIAN, "2024,045,1034,11")]
        [InlineData(DateFormat.Type.US_STD, "02/14/2024,1034,11")]
        [InlineData(DateFormat.Type.GREGORIAN, "20240214,1034,11")]
        public void ExportOfAStoredRecord_FormatsItsJulianDate(DateFormat.Type format, string dateAndTime)
        {
            // The config is never saved; the conversion needs only the model.
            DataLoggerConfig cfg = new DataLoggerConfig("LC4-X", _fx.Folder + "LC4-X");
            cfg.Model = Models.LC4;
            // The stored record keeps year and day-of-year in one field and the time with colons;
            // the expected export rewrites the date per format and splits the time into
            // hours-minutes and seconds fields.
            string stored = "Logger,2024045,10:34:11,3.52,21.4,2500.125,2600.125,2700.125,2800.125,20.0,20.1,20.2,20.3,7";
            Assert.Equal("Logger," + dateAndTime + ",3.52,21.4,2500.125,2600.125,2700.125,2800.125,20.0,20.1,20.2,20.3,7",
                DataLoggerFactory.createDataLogger(cfg).convertDataFileRecordForExport(stored, format, TimeFormat.Type.HHMMSS));
        }

        [Theory]
        [InlineData(Models.TX, "Logger,2024045,10:34:11,3.52,21.4,2500.125,20.0,7")]
        [InlineData(Models.LC4, "Logger,2024045,10:34:11,3.52,21.4,2500.125,2600.125,2700.125,2800.125,20.0,20.1,20.2,20.3,7")]
        public void ExportHeaders_ForIsoDates_NameTheRecordsColumns(Models type, string stored)
        {
            DataLoggerConfig cfg = new DataLoggerConfig("ISO-X", _fx.Folder + "ISO-X");
            cfg.Model = type;
            DataLogger logger = DataLoggerFactory.createDataLogger(cfg);
            // The header names carry a leading space.
            string[] headers = logger.getHeaders(DateFormat.Type.ISO, TimeFormat.Type.HHMMSS).Split(',');
            Assert.Equal(new[] { " Year", " Month", " Day", " Hours and Minutes" }, headers.Skip(1).Take(4));
            // Header and exported record must have the same number of fields, for the short TX
            // record and for the longer LC4 record alike.
            Assert.Equal(headers.Length, logger.convertDataFileRecordForExport(stored, DateFormat.Type.ISO, TimeFormat.Type.HHMMSS).Split(',').Length);
        }

        [Theory]
        [InlineData(Models.TX, "LC2-X")]
        [InlineData(Models.LC4, "LC4-X,2024,2,14,1034,11,3.52,21.4,2500.125,2600.125,2700.125,2800.125,20.0,20.1,20.2,20.3,x7")]
        public void StoringARejectedGregorianMessage_GivesNoArray(Models type, string message)
        {
            DataLoggerConfig cfg = new DataLoggerConfig("G-X", _fx.Folder + "G-X");
            cfg.Model = type;
            cfg.DateFormatType = DateFormat.Type.GREGORIAN;
            // Both messages are expected to give null: the first has no data fields, and the
            // second ends in "x7", which is not an integer index.
            Assert.Null(DataLoggerFactory.createDataLogger(cfg).convertMessageToDataArrayForStorage(message));
        }

        [Fact]
        public void CollectNewData_WhenTheTemporaryFileCannotBeMade_Fails()
        {
            // A separate StandIn keeps this test from taking arrays from the shared "LC2" StandIn.
            DataLoggerConfig cfg = _fx.SavedLogger("LC2#tempfile", Models.TX, "tempfile");
            if (Directory.Exists(cfg.DataPath))
                Directory.Delete(cfg.DataPath, true);
            // A plain file now stands where the data folder was, so no temporary file can be
            // created inside it, and collectNewData returns -1.
            File.WriteAllText(cfg.DataPath.TrimEnd(Path.DirectorySeparatorChar), "");
            DataLogger logger = DataLoggerFactory.createDataLogger(cfg);
            Assert.True(logger.connect());
            Assert.Equal(-1, logger.collectNewData());
            logger.disconnect();
        }

        [Fact]
        public void AddListener_BeforeConnecting_IsAccepted()
        {
            DataLoggerConfig cfg = new DataLoggerConfig("L-X", _fx.Folder + "L-X");
            cfg.Model = Models.LC4;
            DataLogger logger = DataLoggerFactory.createDataLogger(cfg);
            // A listener can be registered on a logger that is not connected.
            Assert.True(logger.addListener("Scheduler", new CollectingListener(logger)));
        }

        [Fact]
        public void Connect_ToLoopbackPortWithoutListener_ReturnsFalse()
        {
            // The shared StandIn supplies only the ID; the port is a different free port that
            // nothing listens on.
            DataLoggerConfig cfg = _fx.SavedLogger("LC2", Models.TX, "closed", "NETWORK", StandIn.FreePort());
            Assert.False(DataLoggerFactory.createDataLogger(cfg).connect());
        }

        [Fact]
        public void Connect_ModemConfiguration_ReturnsFalse()
        {
            DataLoggerConfig cfg = _fx.SavedLogger("LC2", Models.TX, "modem", "MODEM");
            // With MODEM as the connection type, connect returns false even though the IP and port
            // point at a running StandIn.
            Assert.False(DataLoggerFactory.createDataLogger(cfg).connect());
        }

        [Fact]
        public void ConnectionFactory_SerialConfiguration_BuildsSerialPortConnection()
        {
            DataLoggerConfig cfg = _fx.SavedLogger("LC2", Models.TX, "serial", "SERIAL");
            // Only the built type is checked, so nothing is opened and no COM port is needed.
            Assert.IsType<SerialPortConnection>(ConnectionFactory.createConnection(cfg));
        }
    }
}
