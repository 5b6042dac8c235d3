/*
 * Runs Scheduler collection and export against a StandIn on a local port, then checks the data
 * file, export files, NLog output, status rows and saved configuration left behind. MakeLogger
 * writes a one-project, one-logger workspace below a per-test temp folder and makes it current.
 * UseSchedulerLog optionally sends the Scheduler's NLog file targets there, and RunImmediate runs
 * one ScheduleProcessor to completion. The constructor and Dispose both clear WorkspaceManager's
 * static singleton by reflection, so a test neither inherits nor leaves a current workspace. The
 * "WorkspaceManager" collection keeps these tests from running in parallel with others in it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Caltetix.Model;
using Caltetix.Model.Array;
using Caltetix.Scheduler.ViewModel;
using Caltetix.Scheduler.Work;
using JallaNix.Workspace.Configuration;
using JallaNix.Workspace.Manager;
using LoggerStandIn;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using Xunit;

namespace Caltetix.Tests
{
    /// <summary>
    /// The Scheduler's collection and export jobs, run as NotifyIconViewModel.LaunchScheduleProc runs them (a
    /// ScheduleProcessor as BackgroundWorker, ProgressChanged into SchedulerStatusVM, DoWork = StartImediate) against the
    /// logger stand-in: ScheduleProcessor → CollectionTask → DataLoggerFactory → DataLogger → EthernetConnection →
    /// stand-in → data file → DataExportUtility → export file. The workspace (one project, one logger) is written to a
    /// temp folder and made current through WorkspaceManager, which GetMetaData reads.
    /// </summary>
    [Collection("WorkspaceManager")]
    public class SchedulerTests : IDisposable
    {
        private const string LoggerId = "LC2-SIM01";
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own GUID-named
        /// folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "caltetix-sched-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Lies in the build output folder rather than under _dir, so Dispose deletes it
        /// separately.
        /// </summary>
        private readonly string _registry = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logViewConfig.xml");
        private readonly string _export;

        public SchedulerTests()
        {
            // The trailing separator matters because ExportLines joins ExportLocation and the file
            // name by plain concatenation, as in .../export/ + Site1 + .csv.
            _export = Path.Combine(_dir, "export") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(_export);
            Restart();
        }

        public void Dispose()
        {
            // Dropping the NLog configuration first stops file targets from writing into _dir,
            // which is deleted last.
            LogManager.Configuration = null;
            File.Delete(_registry);
            Restart();
            Directory.Delete(_dir, true);
        }

        private static void Restart()
        {
            // Nulls the private static _instance so the next WorkspaceManager.Instance builds a
            // new manager; if that field is renamed, GetField returns null and this line throws.
            typeof(WorkspaceManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>Writes workspace "Lab" / project "Dam A" / logger "Site1" (an LC2 on 127.0.0.1:port) and makes it current.</summary>
        private DataLoggerConfig MakeLogger(int port, string collection, string fileMode, string format)
        {
            string ws = Path.Combine(_dir, "Lab");
            string proj = Path.Combine(ws, "proj_1");
            string lg = Path.Combine(proj, LoggerId);
            Directory.CreateDirectory(lg);
            // The ids chain the files together: the workspace lists proj_1, the project lists the
            // logger id, and the logger folder is named after that id.
            File.WriteAllText(Path.Combine(ws, ".wkspc"), "<configuration><id>wkspc_1</id><name>Lab</name><ordinalPosition>0</ordinalPosition>" +
                "<projects><project><id>proj_1</id></project></projects></configuration>");
            File.WriteAllText(Path.Combine(proj, ".proj"), "<configuration><id>proj_1</id><name>Dam A</name><ordinalPosition>0</ordinalPosition>" +
                "<dataLoggers><dataLogger><id>" + LoggerId + "</id></dataLogger></dataLoggers></configuration>");
            File.WriteAllText(Path.Combine(lg, ".logger"), "<configuration><id>" + LoggerId + "</id><name>Site1</name><model>TX</model>" +
                "<ordinalPosition>0</ordinalPosition><connectionType>NETWORK</connectionType><connNetworkIp>127.0.0.1</connNetworkIp>" +
                "<connNetworkPort>" + port + "</connNetworkPort><dataCollectionMode>" + collection + "</dataCollectionMode>" +
                "<dataFileMode>" + fileMode + "</dataFileMode><scheduleAdded>True</scheduleAdded><scheduledExport>True</scheduledExport>" +
                "<exportFileFormat>" + format + "</exportFileFormat><exportLocation>" + _export + "</exportLocation>" +
                "<exportSeparatorChar>Comma</exportSeparatorChar><exportMetaData>True</exportMetaData>" +
                "<writeFileHeadersEnabled>True</writeFileHeadersEnabled></configuration>");
            WorkspaceConfig workspace = WorkspaceConfig.createFromConfiguration(ws);
            WorkspaceManager.Instance.CurrentWorkspace = workspace;
            return workspace.getProjects().First().getDataLoggers().First();
        }

        /// <summary>Loads the Scheduler's NLog configuration from the build output, its logs folder moved below the temp folder.</summary>
        private string UseSchedulerLog()
        {
            XmlLoggingConfiguration config = new XmlLoggingConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Caltetix.Scheduler.exe.nlog"));
            foreach (FileTarget target in config.AllTargets.OfType<FileTarget>())
                target.FileName = ((SimpleLayout)target.FileName).Text.Replace("${basedir}", _dir);
            LogManager.Configuration = config;
            return Path.Combine(_dir, "logs");
        }

        /// <summary>Launches the processor as LaunchScheduleProc does for "collect now" and waits for it to complete.</summary>
        private static ScheduleProcessor RunImmediate(DataLoggerConfig cfg, SchedulerStatusVM statusVM)
        {
            ScheduleProcessor worker = new ScheduleProcessor(cfg, null);
            ManualResetEvent completed = new ManualResetEvent(false);
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            // Without a SynchronizationContext, as in a test, BackgroundWorker raises
            // ProgressChanged on thread-pool threads, so adds to the status view model are locked.
            worker.ProgressChanged += (s, e) => { lock (statusVM) { statusVM.Add((CollectionStatus)e.UserState); } };
            worker.RunWorkerCompleted += (s, e) => completed.Set();
            worker.DoWork += new DoWorkEventHandler(worker.StartImediate);
            worker.RunWorkerAsync();
            Assert.True(completed.WaitOne(TimeSpan.FromSeconds(120)), "collection did not complete");
            Thread.Sleep(500);      // progress reports posted before completion may still be running
            return worker;
        }

        private static string[] ExportLines(DataLoggerConfig cfg, string extension)
        {
            // Replaces the last ".dat" with the export extension, so Site1.dat becomes Site1.csv;
            // for a name without ".dat", LastIndexOf gives -1 and Substring throws, which is why
            // the append test builds its path by hand.
            string baseName = cfg.DataFileName.Substring(0, cfg.DataFileName.LastIndexOf(".dat"));
            return File.ReadAllLines(cfg.ExportLocation + baseName + extension);
        }

        [Fact]
        public void CollectNowDownloadsNewArraysAndExportsCsvWithMetadataAndHeaders()
        {
            // In these tests the expected number of data rows equals the StandIn's third
            // constructor argument: 3 here, then 2, 4 and 2.
            using (StandIn logger = new StandIn("LC2", 0, 3))
            {
                logger.Start();
                DataLoggerConfig cfg = MakeLogger(logger.Port, "NewData", "NEW", "CSV");
                SchedulerStatusVM statusVM = new SchedulerStatusVM();
                string logs = UseSchedulerLog();

                RunImmediate(cfg, statusVM);

                // Flushes NLog so its buffered entries are in the files before they are read.
                LogManager.Flush();
                Assert.Contains("Data collection complete for Site1", File.ReadAllText(Path.Combine(logs, "collection.log")));
                Assert.Contains("CreateSocket", File.ReadAllText(Path.Combine(logs, "scheduler.log")));
                Assert.Equal(3, File.ReadAllLines(cfg.DataPath + cfg.DataFileName).Count(l => l.Contains(",")));
                string[] lines = ExportLines(cfg, ".csv");
                // The CSV holds 5 metadata lines, the header line and 3 data rows, 9 lines in all;
                // Number of Sensors is 0 because the written logger has no sensors.
                Assert.Equal(new[] { "Workspace:,,Lab", "Project:,,Dam A", "Scan Interval:,,60" }, lines.Take(3));
                Assert.StartsWith("Collection Date:,,", lines[3]);
                Assert.Equal("Number of Sensors:,,0", lines[4]);
                Assert.StartsWith(DataArray.HDR_LoggerName + ",", lines[5]);
                Assert.Equal(3, lines.Skip(6).Count(l => l.StartsWith("Site1,")));
                Assert.Equal(9, lines.Length);

                // One logger gives exactly one status row; its last status is the export result,
                // while the history still holds the earlier "Waiting to Start".
                CollectionStatus row = Assert.Single(statusVM.Statuses);
                Assert.Equal("Site1", row.Name);
                Assert.Equal("Export Done (1)", row.Status);
                Assert.Contains(row.StatusHistory, h => h.Status == "Waiting to Start");

                cfg.save();     // the export date is written as "yyyyDDD HH:mm:ss", DDD the day of the year
                DateTime today = DateTime.Today;
                // DayOfYear is padded to three digits, so day 36 is written 036, followed by a
                // space before the time.
                Assert.Contains("<lastDataExportDate>" + today.Year + today.DayOfYear.ToString("000") + " ",
                    File.ReadAllText(Path.Combine(_dir, "Lab", "proj_1", LoggerId, ".logger")));
            }
        }

        [Fact]
        public void VdvExportWritesTheDatFileAndTheNumberedFieldList()
        {
            using (StandIn logger = new StandIn("LC2", 0, 2))
            {
                logger.Start();
                DataLoggerConfig cfg = MakeLogger(logger.Port, "NewData", "NEW", "VDV");

                RunImmediate(cfg, new SchedulerStatusVM());

                string[] rows = ExportLines(cfg, ".dat");
                Assert.Equal(2, rows.Length);
                Assert.All(rows, r => Assert.StartsWith("Site1,", r));
                // The VDV field list has one "n:name" line per column of a data row, numbered from
                // 1, with the logger name first and the array number last.
                string[] fields = ExportLines(cfg, ".txt");
                Assert.Equal("1:" + DataArray.HDR_LoggerName, fields[0]);
                Assert.Equal(rows[0].Split(',').Length, fields.Length);
                Assert.Equal(fields.Length + ":" + DataArray.HDR_ARRAY_NUMBER, fields.Last());
            }
        }

        [Fact]
        public void CollectAllModeCollectsAndExportsEveryArray()
        {
            using (StandIn logger = new StandIn("LC2", 0, 4))
            {
                logger.Start();
                // ALL mode must collect every array the StandIn holds, all 4, not only new ones.
                DataLoggerConfig cfg = MakeLogger(logger.Port, "ALL", "NEW", "CSV");

                RunImmediate(cfg, new SchedulerStatusVM());

                Assert.Equal(4, File.ReadAllLines(cfg.DataPath + cfg.DataFileName).Count(l => l.Contains(",")));
                Assert.Equal(4, ExportLines(cfg, ".csv").Count(l => l.StartsWith("Site1,")));
            }
        }

        [Fact]
        public void AppendModeExportsADataFileWhoseNameLacksDat()
        {
            using (StandIn logger = new StandIn("LC2", 0, 2))
            {
                logger.Start();
                DataLoggerConfig cfg = MakeLogger(logger.Port, "NewData", "APPEND", "CSV");
                // Renamed after MakeLogger; the export name is the whole data file name plus .csv,
                // here Site1.txt.csv.
                cfg.DataFileName = "Site1.txt";

                RunImmediate(cfg, new SchedulerStatusVM());

                Assert.Equal(2, File.ReadAllLines(cfg.ExportLocation + "Site1.txt.csv").Count(l => l.StartsWith("Site1,")));
            }
        }

        [Fact]
        public void UnreachableLoggerEndsInTheErrorState()
        {
            // No StandIn is started on this port, so connecting fails.
            DataLoggerConfig cfg = MakeLogger(StandIn.FreePort(), "NewData", "NEW", "CSV");
            SchedulerStatusVM statusVM = new SchedulerStatusVM();
            string logs = UseSchedulerLog();

            ScheduleProcessor worker = RunImmediate(cfg, statusVM);

            LogManager.Flush();
            Assert.Contains("Failed connecting to Site1", File.ReadAllText(Path.Combine(logs, "collection.log")));
            Assert.Equal(DataLogger.statii.error, worker.LoggerState);
            CollectionStatus row = Assert.Single(statusVM.Statuses);
            Assert.Equal("Error. See log.", row.Status);
            Assert.Equal(0, worker.ScheduledRecord.TimesRun);
        }

        /// <summary>
        /// First due time (ms from the start) and period (ms): a time of day already past moves to tomorrow; no repeat gives -1.
        /// </summary>
        [Theory]
        [InlineData(9, 6, 30, true, 1.5, 21.5 * 3600000, 5400000)]
        [InlineData(5, 6, 0, false, 24, 3600000, -1)]
        public void ScheduleRecordGivesFirstDueTimeAndPeriod(int startHour, int hours, int minutes, bool repeat, double interval, double delayMs, int period)
        {
            DataLoggerConfig cfg = new DataLoggerConfig("DL1", Path.Combine(_dir, "DL1"));
            // Row one: from 09:00 the set time 06:30 has passed, so the first run is 06:30
            // tomorrow, 21.5 h = 77,400,000 ms away, repeating every 1.5 h = 5,400,000 ms; row
            // two: from 05:00, 06:00 is 1 h = 3,600,000 ms away, and with repeat false the period
            // is -1.
            cfg.SetSchedule(hours, minutes, interval, repeat, true);
            // The start is built from today's date and passed to GetTimeUntilTask as ticks, so the
            // result does not depend on when the test runs.
            DateTime start = DateTime.Today.AddHours(startHour);

            ScheduleRecord record = new ScheduleRecord(cfg, start);

            Assert.Equal((long)delayMs, record.GetTimeUntilTask(start.Ticks));
            Assert.Equal(period, record.Period);
        }
    }
}
