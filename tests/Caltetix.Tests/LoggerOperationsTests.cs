/*
 * Drives DataLogger operations over a connection to a StandIn. Each test takes a StandIn from the
 * shared LoggerFixture by a "model#name" key and gets a DataLogger through DataLoggerFactory for a
 * configuration under its own project id. It then runs one group of operations and checks both
 * what the DataLogger returns and the state the StandIn recorded. Connected just builds and
 * connects. ConnectedWithSensors first writes gage files, formats and log intervals into the saved
 * configuration and reloads the project, so the new DataLogger sees them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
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
    /// The logger operations of DataLogger over Ethernet against the stand-in (issue 10).
    /// </summary>
    public class LoggerOperationsTests : IClassFixture<LoggerFixture>
    {
        /// <summary>
        /// One fixture instance serves every test in this class, so StandIn state set through a key
        /// persists; each test uses its own key to keep them apart.
        /// </summary>
        private readonly LoggerFixture _fx;

        public LoggerOperationsTests(LoggerFixture fx) { _fx = fx; }

        /// <summary>
        /// Listener that keeps only the received messages; Add and the test's read both lock the
        /// list because the messages may be delivered on another thread than the test's.
        /// </summary>
        private class Recorder : LoggerListener
        {
            public readonly List<string> Messages = new List<string>();
            public void onConnectionOpen(string connectionId) { }
            public void onConnectionClosed(string connectionId) { }
            public void onMessageReceived(string message) { lock (Messages) Messages.Add(message); }
        }

        /// <summary>
        /// Asserts that connect succeeds, so a test fails here rather than at a later operation on
        /// an unconnected logger.
        /// </summary>
        private DataLogger Connected(string key, Models type, string projectId)
        {
            DataLogger logger = DataLoggerFactory.createDataLogger(_fx.SavedLogger(key, type, projectId));
            Assert.True(logger.connect());
            return logger;
        }

        /// <summary>
        /// Sensors on the first channels (gage code 1, gage factor 0.5, linear unless told) and two
        /// logarithmic intervals, written into the logger's files as LogView writes them.
        /// </summary>
        private DataLogger ConnectedWithSensors(string key, Models type, int sensors, string projectId, bool linear = true)
        {
            DataLoggerConfig cfg = _fx.SavedLogger(key, type, projectId);
            Xmlconfig file = new Xmlconfig(cfg.FullPath + ".logger", false);
            // Channels count from 1 and sensorIndex from 0, so channel 2 gets sensorIndex 1 and id
            // gage2.
            for (int ch = 1; ch <= sensors; ch++)
            {
                string id = "gage" + ch;
                Xmlconfig gage = ConfigUtils.createNewConfiguration(cfg.FullPath + id, ".gage", "configuration");
                gage.Settings["id"].Value = id;
                gage.Settings["name"].Value = "VW" + ch;
                gage.Settings["model"].Value = "1";
                gage.Settings["channelNumber"].Value = ch.ToString();
                gage.Settings["sensorIndex"].Value = (ch - 1).ToString();
                gage.Settings["gageFactor"].Value = "0.5";
                gage.Settings["linear"].Value = linear.ToString();
                gage.Commit();
                // Each pass adds one sensor entry holding the gage's id, which the per-channel
                // G1..Gn checks in the upload and calibration tests depend on.
                file.Settings["sensors/sensor##"]["id"].Value = id;
            }
            // These two formats are what Status_Identity_Formats_AndBattery_AreRead reads back,
            // and what UploadSettings expects to reach the StandIn as DF "0" and TF "0".
            file.Settings["dateFormat"].Value = "JULIAN";
            file.Settings["timeFormat"].Value = "HHMMSS";
            file.Settings["singleIntervalEnabled"].Value = "False";
            // Each "length/iterations" pair is split at the slash: "10/5" gives length 10 and
            // iterations 5, "60/0" gives length 60 and iterations 0; the upload must send them
            // back as L1 "10/5" and L2 "60/0".
            foreach (string interval in new[] { "10/5", "60/0" })
            {
                ConfigSetting li = file.Settings["logIntervals/logInterval##"];
                li["length"].Value = interval.Split('/')[0];
                li["iterations"].Value = interval.Split('/')[1];
            }
            file.Commit();
            // Reloads the project so the DataLogger is built from the configuration just
            // committed, not from the one returned before the edits.
            DataLogger logger = DataLoggerFactory.createDataLogger(_fx.Reload(projectId));
            Assert.True(logger.connect());
            return logger;
        }

        [Fact]
        public void SetTime_SetsTheLoggerClock()
        {
            StandIn s = _fx.Get("LC2#clock");
            // A clock set years back means a pass can only come from setTime writing the current
            // time; the check allows 10 seconds either way.
            s.Clock = new DateTime(2020, 1, 1);
            DataLogger logger = Connected("LC2#clock", Models.TX, "clock");
            Assert.NotNull(logger.setTime());
            Assert.InRange((s.Clock - DateTime.Now).TotalSeconds, -10, 10);
            logger.disconnect();
        }

        [Fact]
        public void StartAndStopLogging_AndMonitoring_SwitchTheLogger()
        {
            StandIn s = _fx.Get("LC4#run");
            DataLogger logger = Connected("LC4#run", Models.LC4, "run");
            Assert.True(logger.DoStartLogging());
            // Each switch is checked on both sides, the StandIn's flag and the DataLogger's own
            // report, so a true return without a state change still fails.
            Assert.True(s.IsLogging && logger.IsLoggingEnabled());
            Assert.True(logger.DoStopLogging());
            Assert.False(s.IsLogging || logger.IsLoggingEnabled());
            Assert.True(logger.DoStartMonitoring());
            Assert.True(s.IsMonitoring && logger.isMonitoringEnabled());
            Assert.True(logger.DoStopMonitoring());
            Assert.False(s.IsMonitoring || logger.isMonitoringEnabled());
            logger.disconnect();
        }

        [Fact]
        public void CollectAllData_WritesEveryArray_CollectLastArrays_HandsOnTheLastOnes()
        {
            StandIn s = _fx.Get("LC3#all");
            s.AddArrays(2);
            DataLogger logger = Connected("LC3#all", Models.TXCD, "all");
            int all = logger.collectAllData();
            Assert.Equal(5, all);
            // The test waits up to 60 seconds for CollectingListener to signal Done before reading
            // the data file, and removes it before the next listener is added.
            CollectingListener listener = new CollectingListener(logger);
            logger.addListener("Scheduler", listener);
            Assert.True(listener.Done.WaitOne(60000));
            logger.RemoveListener("Scheduler");
            DataLoggerConfig cfg = logger.getConfiguration();
            string[] rows = File.ReadAllLines(cfg.getDataPath() + cfg.DataFileName);
            // Substring from the last comma keeps the comma, so a row ending "...,3" yields ",3";
            // the rows must end ",1" to ",5" in that order.
            Assert.Equal(Enumerable.Range(1, 5).Select(i => "," + i), rows.Select(r => r.Substring(r.LastIndexOf(','))));

            Recorder recorder = new Recorder();
            logger.addListener("last", recorder);
            Assert.True(logger.collectLastArrays(2));
            // collectLastArrays(2) is expected to deliver arrays 4 and 5; the half-second sleep
            // gives the messages time to arrive, and only messages containing a comma are
            // compared.
            Thread.Sleep(500);
            lock (recorder.Messages)
                Assert.Equal(new[] { ",4", ",5" }, recorder.Messages.Where(m => m.Contains(",")).Select(r => r.Substring(r.LastIndexOf(','))));
            logger.disconnect();
        }

        [Fact]
        public void SingleRead_ReturnsTheCurrentReading()
        {
            StandIn s = _fx.Get("LC16#read");
            DataLogger logger = Connected("LC16#read", Models.LC16, "read");
            string reading = logger.DoSingleRead();
            Assert.StartsWith(s.Id + ",", reading);
            // 16 * 2 + 8 = 40 comma-separated fields for an LC16; the one-channel D1 reply in
            // ProtocolTests has 1 * 2 + 8 = 10.
            Assert.Equal(16 * 2 + 8, reading.Split(',').Length);
            Assert.True(logger.readSingleArray());
            // The count covers both DoSingleRead and readSingleArray, one X each.
            Assert.Equal(2, s.Received.Count(c => c == "X"));
            logger.disconnect();
        }

        [Fact]
        public void ResetMemory_ClearsTheLogger_ThenTheMemoryWrapIsDetected()
        {
            StandIn s = _fx.Get("LC2#reset");
            DataLogger logger = Connected("LC2#reset", Models.TX, "reset");
            // Collecting 3 arrays first gives the DataLogger a collected position from before the
            // reset; after MS drops to 0 and three new arrays arrive, verifyLoggerMemoryWrap must
            // report RET_WRAP.
            Assert.Equal(3, CollectingListener.Collect(logger));
            Assert.True(logger.resetMemory());
            Assert.Equal(0, s.MS);
            Thread.Sleep(1100);
            s.AddArrays(3);
            Assert.Equal(DataLogger.RET_WRAP, logger.verifyLoggerMemoryWrap());
            logger.disconnect();
        }

        [Theory]
        [InlineData("LC2", Models.TX, 1)]
        [InlineData("LC4", Models.LC4, 2)]
        [InlineData("LC16", Models.LC16, 2)]
        [InlineData("LC3", Models.TXCD, 2)]
        public void UploadSettings_SendsIntervalsIdFormatsAndSensors(string model, Models type, int sensors)
        {
            StandIn s = _fx.Get(model + "#upload");
            DataLogger logger = ConnectedWithSensors(model + "#upload", type, sensors, "upload" + model);
            // The StandIn's ID is changed first, so equality afterwards shows that uploadSettings
            // sent the configured ID.
            s.Id = "OTHER";
            logger.uploadSettings();
            Assert.Equal(logger.getConfiguration().Id, s.Id);
            Assert.True(s.LogIntervalsEnabled);
            Assert.Equal("10/5", s.Settings["L1"]);
            Assert.Equal("60/0", s.Settings["L2"]);
            Assert.True(s.MemoryWrap);
            for (int ch = 1; ch <= sensors; ch++)
                Assert.Contains("/0.5/", s.Settings["G" + ch]);
            Assert.Equal(new[] { "0", "0" }, new[] { s.Settings["DF"], s.Settings["TF"] });
            logger.disconnect();
        }

        [Fact]
        public void CalibrateBaseReadings_ReadsEachSensorAndRestoresItsSettings()
        {
            StandIn s = _fx.Get("LC4#calibrate");
            DataLogger logger = ConnectedWithSensors("LC4#calibrate", Models.LC4, 2, "calibrate");
            List<string> readings = logger.calibrateBaseReadings(logger.getConfiguration().getSensorList());
            Assert.Equal(new[] { "2500.500", "20.0", "2600.500", "20.1" }, readings.Take(4));
            // After calibration the logger must be back as it was: logging off, scan interval 60
            // and the gage factor 0.5 still in G2.
            Assert.False(s.IsLogging);
            Assert.Equal(60, s.ScanInterval);
            Assert.Contains("/0.5/", s.Settings["G2"]);
            Assert.NotNull(logger.calibrateBaseReading(logger.getConfiguration().getSensorList()[0]));
            Assert.Contains("/0.5/", s.Settings["G1"]);
            logger.disconnect();
        }

        [Fact]
        public void CalibrateBaseReadings_UploadsAPolynomialSensorBackAsPolynomial()
        {
            StandIn s = _fx.Get("LC4#poly");
            DataLogger logger = ConnectedWithSensors("LC4#poly", Models.LC4, 1, "poly", false);
            logger.calibrateBaseReadings(logger.getConfiguration().getSensorList());
            Assert.StartsWith("1/0/", s.Settings["G1"]);
            logger.disconnect();
        }

        [Theory]
        [InlineData("LC2", Models.TX, "6.1.0", "G1/0/1/0")]
        [InlineData("LC4", Models.LC4, "4.0.0", "G1/1/1/0/1/0")]
        public void CalibrateBaseReadings_OnNewerFirmware_ReadsWithSlopeOne(string model, Models type, string firmware, string command)
        {
            StandIn s = _fx.Get(model + "#firmware");
            s.Firmware = firmware;
            DataLogger logger = ConnectedWithSensors(model + "#firmware", type, 1, "firmware" + model);
            logger.calibrateBaseReadings(logger.getConfiguration().getSensorList());
            // Received holds the raw requests, so Contains needs the exact command; both follow
            // the layouts built by SetSensorInformationCmd in ProtocolTests, such as lc2's (1, 0,
            // -1, 0) giving G1/0/-1/0.
            Assert.Contains(command, s.Received);
            logger.disconnect();
        }

        [Theory]
        [InlineData("LC2", Models.TX, true)]
        [InlineData("LC4", Models.LC4, true)]
        [InlineData("LC16", Models.LC16, true)]
        [InlineData("LC3", Models.TXCD, true)]
        [InlineData("LC16", Models.LC4, false)]
        public void VerifyModel_MatchesTheLoggersModel(string model, Models type, bool matches)
        {
            // The project id includes model and type, so the mismatched row's LC16 StandIn
            // configured as LC4 gets project "verifyLC16LC4", separate from "verifyLC16LC16".
            DataLogger logger = Connected(model + "#verify", type, "verify" + model + type);
            Assert.Equal(matches, logger.isModelMatchingConfiguration());
            logger.disconnect();
        }

        [Fact]
        public void Status_Identity_Formats_AndBattery_AreRead()
        {
            StandIn s = _fx.Get("LC4#info");
            s.Battery = 1.5;
            DataLogger logger = ConnectedWithSensors("LC4#info", Models.LC4, 2, "info");
            DataLoggerStatus status = logger.getDataLoggerStatus();
            Assert.Equal(new[] { 3, 4 }, new[] { status.MemoryStatus, status.OutputPosition });
            Assert.Equal("10666", logger.getReadingsTotal());
            Assert.Equal(5, logger.getFirmwareVersion().MajorRevision);
            Assert.Equal(s.Id, logger.getId());
            Assert.Equal(DateFormat.Type.JULIAN, logger.getDateFormat());
            Assert.Equal(TimeFormat.Type.HHMMSS, logger.getTimeFormat());
            Assert.True(logger.isBatteryVoltageLow());
            logger.disconnect();
        }

        [Fact]
        public void BatteryVoltage_IsReadFirstThingWithAPointUnderACommaDecimalCulture()
        {
            StandIn s = _fx.Get("LC2#battery");
            s.Battery = 1.5;
            s.Id = "NORTH-02";      // an ID without the "LC" prefix is only known as one after asking the logger
            s.AddArrays(1);
            DataLogger logger = Connected("LC2#battery", Models.TX, "battery");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, double.Parse treats the point in "1.5" as a group separator and gives
            // 15, so a true result shows the voltage was not parsed with the thread culture; the
            // old culture is restored in finally for later tests on this thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.True(logger.isBatteryVoltageLow()); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            logger.disconnect();
        }
    }
}
