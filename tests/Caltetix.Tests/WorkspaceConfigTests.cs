/*
 * Tests that a workspace built on disk reads back with its project, children and logger settings
 * intact. Each fact first calls CreateWorkspace, which saves a workspace, one project, a logger
 * with two sensors, a string with one sensor, a modem and a hole. Load then reads the workspace
 * back from the folder and returns its single project. Tests change, delete, reorder or copy
 * children, then call Load again to compare. The theory at the end checks date and time format
 * names without touching disk.
 */
using System;
using System.IO;
using JallaNix.Workspace.Configuration;
using JallaNix.Workspace.Conversions;
using JallaNix.Workspace.Models;
using JallaNix.XMLConfiguration;
using Xunit;

namespace Caltetix.Tests
{
    /// <summary>
    /// Workspace configuration: a workspace with one project holding a logger (two sensors), a
    /// string (one sensor), a modem and a hole, written through the add* methods (project, sensors
    /// and hole as LogView writes them: their own files, listed by id) and read back from disk.
    /// </summary>
    public class WorkspaceConfigTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form makes each folder name unique; xUnit builds a new instance for
        /// every test, so each test writes into its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "caltetix-ws-" + Guid.NewGuid().ToString("N"));

        public WorkspaceConfigTests() { Directory.CreateDirectory(_dir); }

        /// <summary>
        /// The recursive delete removes every file and subfolder the test wrote under the folder.
        /// </summary>
        public void Dispose() { Directory.Delete(_dir, true); }

        private ProjectConfig CreateWorkspace()
        {
            // Load later asserts the workspace name "Lab", read back from this folder.
            WorkspaceConfig ws = new WorkspaceConfig("", "Lab", "", _dir, true);
            ws.saveAsNewConfiguration(_dir);
            ProjectConfig project = new ProjectConfig("proj_1");
            project.Name = "Dam A";
            // The project folder path is the workspace FullPath with the id appended by plain
            // string concatenation.
            project.saveAsNewConfiguration(ws.FullPath + project.Id);
            // No file name is passed, so only the id is listed in the workspace file; the project
            // already wrote its own file on the previous line.
            AddChild(ws.FullPath, ".wkspc", "projects/project##", project.Id);

            // The logger is given its folder, the project path plus its id; the first fact expects
            // DataPath to be a data subfolder of it.
            DataLoggerConfig logger = new DataLoggerConfig("DL0001", project.FullPath + "DL0001");
            logger.Name = "Piezo A";
            logger.Model = DataLoggerModel.DataLoggerModels.LC4;
            // The first fact reads these back as hours 6, minutes 30, repeat interval 12.5 and
            // both flags true.
            logger.SetSchedule(6, 30, 12.5, true, true);
            logger.ScheduledExport = true;
            logger.ExportLocation = _dir + "\\exports\\";
            project.addDataLogger(logger);
            // The order of these two calls is the SensorList order checked in the first fact:
            // DL0001_1/PZ-1, then DL0001_2/PZ-2.
            AddChild(logger.FullPath, ".logger", "sensors/sensor##", "DL0001_1", ".gage", "PZ-1");
            AddChild(logger.FullPath, ".logger", "sensors/sensor##", "DL0001_2", ".gage", "PZ-2");

            AddressableStringConfig str = new AddressableStringConfig("ADDR1");
            str.Name = "String 1";
            project.AddString(str);
            AddChild(str.FullPath, ".string", "sensors/sensor##", "ADDR1_1", ".gage", "T-1");
            ModemConfig modem = new ModemConfig("M1");
            modem.Name = "Modem 1";
            project.AddModem(modem);
            // The hole is listed in the project file under Holes and gets its own .hole file in a
            // folder named H1 inside the project folder.
            AddChild(project.FullPath, ".proj", "Holes/hole##", "H1", ".hole", "Hole 1");
            return project;
        }

        /// <summary>
        /// Lists the id in the owner's file and, with a file name, writes that child's own file (id
        /// and name) in the owner's folder + id.
        /// </summary>
        private static void AddChild(string folder, string ownerFile, string list, string id, string file = null, string name = null)
        {
            // Without a file name only the owner's list entry is written.
            if (file != null)
            {
                Xmlconfig child = ConfigUtils.createNewConfiguration(folder + id, file, "configuration");
                child.Settings["id"].Value = id;
                child.Settings["name"].Value = name;
                child.Commit();
            }
            Xmlconfig owner = new Xmlconfig(folder + ownerFile, false);
            // A key ending in ## adds a new entry each time instead of overwriting one, so
            // repeated calls on the same owner list every child; XmlConfigurationTests shows this
            // with s1 and s2.
            owner.Settings[list]["id"].Value = id;
            // Until Commit runs, the id is not on disk, and Load would not see the child.
            owner.Commit();
        }

        private ProjectConfig Load()
        {
            WorkspaceConfig ws = WorkspaceConfig.createFromConfiguration(_dir);
            Assert.Equal("Lab", ws.Name);
            // Single fails unless exactly one project was listed, so a duplicate listing would
            // show up here.
            Assert.Single(ws.getProjects());
            return ws.getProjects()[0];
        }

        [Fact]
        public void SavedWorkspaceLoadsBackWithItsLoggerHoleAndString()
        {
            CreateWorkspace();

            ProjectConfig project = Load();
            Assert.Equal("Dam A", project.Name);
            DataLoggerConfig logger = Assert.Single(project.getDataLoggers());
            Assert.Equal("DL0001", logger.Id);
            Assert.Equal("Piezo A", logger.Name);
            Assert.Equal(DataLoggerModel.DataLoggerModels.LC4, logger.Model);
            Assert.Equal(new[] { "DL0001_1", "DL0001_2" }, logger.SensorList.ConvertAll(s => s.Id).ToArray());
            Assert.Equal(new[] { "PZ-1", "PZ-2" }, logger.SensorList.ConvertAll(s => s.Name).ToArray());
            Assert.True(logger.ScheduleAdded);
            Assert.Equal(6, logger.ScheduleHours);
            Assert.Equal(30, logger.ScheduleMinutes);
            Assert.True(logger.ScheduleRepeat);
            Assert.Equal(12.5, logger.ScheduleRepeatInterval);
            Assert.True(logger.ScheduledExport);
            Assert.Equal(_dir + "\\exports\\", logger.ExportLocation);
            // DataPath is expected in the logger folder's data subfolder, ending with the platform
            // separator.
            Assert.Equal(project.FullPath + "DL0001\\data" + Path.DirectorySeparatorChar, logger.DataPath);
            Assert.Equal("Hole 1", Assert.Single(project.Holes).Name);
            Assert.Equal("String 1", Assert.Single(project.AddrStrings).Name);
            Assert.Equal("Modem 1", Assert.Single(project.Modems).Name);
        }

        [Fact]
        public void LoggerSaveKeepsChangedValuesAndSensors()
        {
            CreateWorkspace();
            DataLoggerConfig logger = Load().getDataLoggers()[0];
            // Every value set here differs from CreateWorkspace's, so any field that save did not
            // write would fail after the reload.
            logger.SetSchedule(23, 5, 1, false, false);
            logger.ExportFileFormat = "TXT";
            logger.ExportSeparatorChar = "Tab";
            logger.IsWriteFileHeadersEnabled = false;
            logger.UserPosition = 42;
            logger.DataFileModeType = DataFileMode.Type.NEW;
            logger.DataCollectionType = DataCollection.Type.NewData;
            logger.DateFormatType = DateFormat.Type.JULIAN;
            // Only the logger is saved; the project is not, yet the reload must see the changes.
            logger.save();

            DataLoggerConfig reloaded = Load().getDataLoggers()[0];
            Assert.False(reloaded.ScheduleAdded);
            Assert.Equal(23, reloaded.ScheduleHours);
            Assert.Equal(5, reloaded.ScheduleMinutes);
            Assert.False(reloaded.ScheduleRepeat);
            Assert.Equal(1, reloaded.ScheduleRepeatInterval);
            Assert.Equal("TXT", reloaded.ExportFileFormat);
            Assert.Equal("Tab", reloaded.ExportSeparatorChar);
            Assert.False(reloaded.IsWriteFileHeadersEnabled);
            Assert.Equal(42, reloaded.UserPosition);
            Assert.Equal(DataFileMode.Type.NEW, reloaded.DataFileModeType);
            Assert.Equal(DataCollection.Type.NewData, reloaded.DataCollectionType);
            Assert.Equal(DateFormat.Type.JULIAN, reloaded.DateFormatType);
            // The two sensors from CreateWorkspace must survive a save of the logger alone.
            Assert.Equal(2, reloaded.SensorList.Count);

            // The connection copy is detached: it cannot be saved over the logger.
            Assert.Throws<CaltetixConfigurationException>(() => reloaded.copy("connecting").save());
        }

        [Fact]
        public void DeletedChildrenAreGoneAfterReload()
        {
            CreateWorkspace();
            ProjectConfig project = Load();
            // No save follows these deletes, so each delete must write the change to disk before
            // the reload.
            project.delete(project.getDataLoggers()[0]);
            project.delete(project.AddrStrings[0]);
            project.delete(project.Modems[0]);

            ProjectConfig reloaded = Load();
            Assert.Empty(reloaded.getDataLoggers());
            Assert.Empty(reloaded.AddrStrings);
            Assert.Empty(reloaded.Modems);
            // The hole was not deleted and must still be there.
            Assert.Single(reloaded.Holes);
        }

        [Fact]
        public void MovedChildrenKeepTheirPlacesAfterSave()
        {
            CreateWorkspace();
            ProjectConfig project = Load();
            var list = project.getOrderedChildList();
            // The ids are copied before any move, so the expected order refers to the starting
            // positions.
            string[] ids = list.ConvertAll(c => c.Id).ToArray();
            // The moves take items, not indexes. Starting from [0,1,2,3], moving 2 up gives
            // [0,2,1,3]. Moving 0 down gives [2,0,1,3]. Item 3 is already last and stays, giving
            // ids 2,0,1,3.
            project.moveChildNodeUp(list[2]);
            project.moveChildNodeDown(list[0]);
            project.moveChildNodeDown(list[3]);
            project.save();

            Assert.Equal(new[] { ids[2], ids[0], ids[1], ids[3] }, Load().getOrderedChildList().ConvertAll(c => c.Id).ToArray());
        }

        [Fact]
        public void StringSavedAsNewIsWrittenWithItsSensorAtTheNewPlace()
        {
            CreateWorkspace();
            // The copy goes to a new folder; reading it back on its own shows the sensor was
            // written along with the string.
            Load().AddrStrings[0].saveAsNewConfiguration(Path.Combine(_dir, "copy"));

            AddressableStringConfig copy = AddressableStringConfig.createFromConfiguration(Path.Combine(_dir, "copy"));
            Assert.Equal("String 1", copy.Name);
            Assert.Equal("T-1", Assert.Single(copy.SensorList).Name);
        }

        /// <summary>
        /// Each row gives the kind, the input text, the expected enum name and the logger code
        /// string; "unknown" and "NONE" both map to code "9".
        /// </summary>
        [Theory]
        [InlineData("date", "julian", "JULIAN", "0")]
        [InlineData("date", "month,day", "US_STD", "1")]
        [InlineData("date", "day,month", "DMY_STD", "2")]
        [InlineData("date", "MM/DD/yyyy", "MMsDDsYYYY", "5")]
        [InlineData("date", "unknown", "INVALID", "9")]
        [InlineData("date", "NONE", "NONE", "9")]
        [InlineData("time", "hhmm", "HHMMSS", "0")]
        [InlineData("time", "hh,mm", "BRITISH", "1")]
        [InlineData("time", "hh:mm", "US_STD", "2")]
        [InlineData("time", "unknown", "INVALID", "9")]
        [InlineData("time", "NONE", "NONE", "9")]
        public void FormatNamesGiveTheirTypeAndLoggerCode(string kind, string text, string type, string code)
        {
            if (kind == "date")
            {
                DateFormat.Type t = DateFormat.fromString(text);
                Assert.Equal(type, t.ToString());
                Assert.Equal(code, DateFormat.getCode(t));
            }
            else
            {
                TimeFormat.Type t = TimeFormat.fromString(text);
                Assert.Equal(type, t.ToString());
                Assert.Equal(code, TimeFormat.getCode(t));
            }
        }
    }
}
