/*
 * Tests for the XML configuration layer and for the preferences built on it, each test using its
 * own temp folder. The first test commits values through Settings keys and reads them back through
 * ConfigUtils's typed getters, including defaults for text that does not parse. The other tests
 * cover a missing file, a save into a folder that does not exist, and Preferences read from a
 * hand-written file, changed and saved back, with a missing name treated as an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JallaNix.Workspace.AppPrefs;
using JallaNix.Workspace.Configuration;
using JallaNix.XMLConfiguration;
using Xunit;

namespace Caltetix.Tests
{
    public class XmlConfigurationTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "caltetix-xml-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Not every test creates the folder, so it is deleted only if present.
        /// </summary>
        public void Dispose() { if (Directory.Exists(_dir)) Directory.Delete(_dir, true); }

        [Fact]
        public void SettingsWrittenAndCommittedReadBackThroughConfigUtils()
        {
            // The folder is not created beforehand, so createNewConfiguration must create it for
            // the commit to succeed.
            Xmlconfig cfg = ConfigUtils.createNewConfiguration(_dir, "test.cfg", "configuration");
            cfg.Settings["logger/name"].Value = "Piezo A";
            cfg.Settings["logger/interval"].IntValue = 60;
            cfg.Settings["logger/factor"].Value = "0.25";
            cfg.Settings["logger/enabled"].Value = "True";
            cfg.Settings["logger/bad"].Value = "x";
            // Writing twice through a ## key leaves two "twice" entries; reading "twice" as a
            // single string below then throws.
            cfg.Settings["logger/twice##"].Value = "1";
            cfg.Settings["logger/twice##"].Value = "2";
            cfg.Settings["sensors/sensor##"]["id"].Value = "s1";
            cfg.Settings["sensors/sensor##"]["id"].Value = "s2";
            cfg.Commit();

            Xmlconfig loaded = ConfigUtils.getConfiguration(_dir, "test.cfg");
            ConfigSetting logger = loaded.Settings["logger"];
            Assert.Equal("Piezo A", ConfigUtils.GetConfigString(logger, "name"));
            Assert.Equal(60, ConfigUtils.GetConfigInteger(logger, "interval", 0));
            Assert.Equal(0.25, ConfigUtils.GetConfigDouble(logger, "factor", 0));
            Assert.True(ConfigUtils.GetConfigBoolean(logger, "enabled", false));
            // GetNamedChildren takes the name without ##, and returns the entries in the order
            // they were written.
            Assert.Equal(new[] { "s1", "s2" }, loaded.Settings["sensors"].GetNamedChildren("sensor").Select(s => ConfigUtils.GetConfigString(s, "id")));

            // Bad text gives the default; a repeated field is a configuration error.
            Assert.Equal(7, ConfigUtils.GetConfigInteger(logger, "bad", 7));
            Assert.Equal(1.5, ConfigUtils.GetConfigDouble(logger, "bad", 1.5));
            // The default here is true, so this passes because "x" is not read as false.
            Assert.True(ConfigUtils.GetConfigBoolean(logger, "bad", true));
            Assert.Throws<ApplicationException>(() => ConfigUtils.GetConfigString(logger, "twice"));
        }

        [Fact]
        public void MissingFileLoadsAsNullAndFailedSaveIsConfigurationError()
        {
            // A missing file gives null rather than an exception.
            Assert.Null(ConfigUtils.getConfiguration(_dir, "none.cfg"));

            Xmlconfig cfg = new Xmlconfig();
            cfg.NewXml("configuration");
            // Neither _dir nor its missing subfolder exists in this test, so the save cannot write
            // the file and throws.
            Assert.Throws<CaltetixConfigurationException>(() => cfg.Save(_dir + "\\missing\\x.cfg"));
        }

        [Fact]
        public void PreferencesReadFromFileAndSavedBack()
        {
            Directory.CreateDirectory(_dir);
            // The hand-written values test normalisation: com3 is read back as COM3, TRUE as true,
            // and the padded " 42 " as 42.
            File.WriteAllText(Path.Combine(_dir, "prefs.xml"),
                "<configuration><preferences>" +
                "<preference name=\"lastComPort\" value=\"com3\"/>" +
                "<preference name=\"autoIncEnabled\" value=\"TRUE\"/>" +
                "<preference name=\"invalid\" value=\"x\"/>" +
                "<preference name=\"windowWidth\" value=\" 42 \"/>" +
                "</preferences></configuration>");

            Preferences prefs = new Preferences(ConfigUtils.getConfiguration(_dir, "prefs.xml"));
            Assert.Equal("COM3", prefs.LastComPort);
            Assert.True(prefs.AutoIncEnabled);
            Assert.Equal(42, prefs.GetIntPreference("windowWidth", 0));

            prefs.LastProject = "proj_1";
            prefs.ShowTemperatureGage = true;
            prefs.SetPreference("theme", "dark");
            prefs.Save();

            Xmlconfig saved = ConfigUtils.getConfiguration(_dir, "prefs.xml");
            // The saved file holds nine preference entries, more than the four in the hand-written
            // file plus the three set above.
            Assert.Equal(9, saved.Settings["preferences"].GetNamedChildren("preference").Count);
            Preferences reread = new Preferences(saved);
            Assert.Equal("proj_1", reread.LastProject);
            Assert.True(reread.ShowTemperatureGage);
            Assert.Equal("COM3", reread.LastComPort);
            Assert.Equal("dark", reread.GetPreference("theme", ""));
            Assert.Equal(42, reread.GetIntPreference("windowWidth", 0));
        }

        [Fact]
        public void PreferenceWithoutNameIsAnError()
        {
            Directory.CreateDirectory(_dir);
            File.WriteAllText(Path.Combine(_dir, "prefs.xml"),
                "<configuration><preferences><preference value=\"x\"/></preferences></configuration>");

            // A preference element with no name attribute makes the Preferences constructor throw.
            Assert.Throws<ApplicationException>(() => new Preferences(ConfigUtils.getConfiguration(_dir, "prefs.xml")));
        }
    }
}
