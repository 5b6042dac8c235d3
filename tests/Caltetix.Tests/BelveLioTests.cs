/*
 * Exercises helpers from the utils library against real files in a temp folder: listing data files
 * by extension and ID, character-only number checks, enum ordering, XML configuration creation and
 * lookup, label font shrinking, version-string parsing, newest-first file sorting, culture-ordered
 * list-view sorting and the internal header control's layout. xUnit builds a new instance for each
 * test, so each test gets its own folder, created in the constructor and deleted recursively in
 * Dispose. Touch writes a one-character file and stamps its modification time, so the sorting test
 * controls the order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelveLio.utils;
using Xunit;

namespace Caltetix.Tests
{
    public class BelveLioTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix gives each instance its own folder, so the recursive delete in Dispose
        /// only removes this test's files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "caltetix-belve-" + Guid.NewGuid().ToString("N"));

        public BelveLioTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// The timestamp is set after the write, because writing the file would otherwise replace
        /// it with the current time.
        /// </summary>
        private string Touch(string name, DateTime written)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, "x");
            File.SetLastWriteTime(path, written);
            return path;
        }

        #region Utils

        [Fact]
        public void GetDataFilesMatchesDatExtensionAndFiltersIdCaseSensitively()
        {
            // All four files share one time because only their names matter here.
            DateTime t = DateTime.Now;
            foreach (string name in new[] { "L1_a.DAT", "l1_b.dat", "L1_c.txt", "L2.dat.bak" })
                Touch(name, t);
            // The trailing separator matters: the second assertion expects the folder string and
            // the file name joined by plain concatenation.
            string folder = _dir + Path.DirectorySeparatorChar;

            // With both flags off, every .dat name comes back without its folder, whatever its ID;
            // the extension test ignores case, so .DAT passes, while .txt and .dat.bak fail.
            List<string> all = Utils.GetDataFiles(folder, "L1", false, false);
            // Directory enumeration order is not fixed, so the list is sorted; with ordinal order,
            // uppercase L sorts before lowercase l.
            all.Sort(StringComparer.Ordinal);
            Assert.Equal(new[] { "L1_a.DAT", "l1_b.dat" }, all);

            // With both flags on, only the name that starts with "L1" in the same case is kept,
            // and it comes back as a full path; l1_b.dat drops out.
            Assert.Equal(new[] { folder + "L1_a.DAT" }, Utils.GetDataFiles(folder, "L1", true, true));
            // A folder that does not exist gives an empty list, not an exception.
            Assert.Empty(Utils.GetDataFiles(Path.Combine(_dir, "missing"), "L1", false, true));
        }

        [Theory]
        [InlineData("123", true, true)]
        [InlineData("", true, true)]
        [InlineData("\u0661\u0662", true, true)]
        [InlineData("-12.5", true, false)]
        [InlineData("+1,5", true, false)]
        [InlineData("+-.,", true, false)]
        [InlineData("1e5", false, false)]
        [InlineData(" 1", false, false)]
        public void IsFloatAndIsNumberCheckCharactersOnly(string val, bool isFloat, bool isNumber)
        {
            // By these cases, IsFloat accepts digits, signs, points and commas in any count or
            // order ("+-.," passes), while IsNumber accepts digits only; both accept the empty
            // string and digits from another Unicode script, and both reject exponents and spaces.
            Assert.Equal(isFloat, Utils.IsFloat(val));
            Assert.Equal(isNumber, Utils.IsNumber(val));
        }

        [Fact]
        public void GetEnumValuesKeepsDeclarationOrder()
        {
            // The values come in declaration order, not by name: sorted by name, RADIO and RS232
            // would come before USB.
            Assert.Equal(new[] { "USB", "RS232", "RADIO" },
                Utils.getEnumValues<SoftwareVersion.IOType>().Select(v => v.ToString()));
        }

        [Fact]
        public void NewConfigurationIsWrittenAndLoadedAndMissingOneGivesNull()
        {
            // The logger subfolder does not exist yet, so creating the configuration also has to
            // create the folder, as the next assertion checks.
            string folder = Path.Combine(_dir, "logger");
            Assert.NotNull(Utils.createNewConfiguration(folder, "history.xml", "configuration"));
            Assert.True(File.Exists(Path.Combine(folder, "history.xml")));

            JallaNix.XMLConfiguration.Xmlconfig config = Utils.getConfiguration(folder, "history.xml");
            // The third argument to createNewConfiguration becomes the name of the root settings
            // element.
            Assert.Equal("configuration", config.Settings.Name);
            // A missing file gives null rather than throwing.
            Assert.Null(Utils.getConfiguration(folder, "missing.xml"));

            // Assigning through the indexer adds the key, so GetConfigString can read it back.
            config.Settings["id"].Value = "7";
            Assert.Equal("7", Utils.GetConfigString(config.Settings, "id"));
            config.Settings["id##"].Value = "8";
            // Once a second key "id##" sits beside "id", the lookup of "id" is expected to throw
            // ApplicationException rather than return either value.
            Assert.Throws<ApplicationException>(() => Utils.GetConfigString(config.Settings, "id"));
        }

        [Fact]
        public void CheckTextForFitStopsShrinkingWhenTextNeverFits()
        {
            // A 5-pixel panel cannot hold "Depth" at any font size, so the test only checks that
            // the shrink loop ends with a positive font size.
            using (Panel panel = new Panel { Width = 5 })
            using (Label label = new Label { Text = "Depth" })
            {
                Utils.CheckTextForFit(label, panel);
                Assert.True(label.Font.Size > 0);
            }
        }

        #endregion

        #region SoftwareVersion

        [Theory]
        [InlineData("2.5.1 build 7", 2, 5, SoftwareVersion.IOType.RS232, "V2.5.1")]
        [InlineData("3.10.2", 3, 10, SoftwareVersion.IOType.RADIO, "V3.10.2")]
        [InlineData("1.2.02", 1, 2, SoftwareVersion.IOType.USB, "V1.2.0")]
        [InlineData("4.1", 4, 1, SoftwareVersion.IOType.RS232, "V4.1.1")]
        [InlineData("x.5", -99, -99, SoftwareVersion.IOType.RS232, "V-99.-99.1")]
        [InlineData("", -99, -99, SoftwareVersion.IOType.USB, "V-99.-99.0")]
        public void SoftwareVersionParsesMajorMinorAndIoType(string text, int major, int minor, SoftwareVersion.IOType io, string formatted)
        {
            // ToString prints V, major and minor, then the IO type's position in the enum (USB 0,
            // RS232 1, RADIO 2), so "1.2.02" comes back as V1.2.0; when the major part fails to
            // parse, minor is also -99, as "x.5" shows.
            SoftwareVersion version = new SoftwareVersion(text);
            Assert.Equal(major, version.MajorRevision);
            Assert.Equal(minor, version.MinorRevision);
            Assert.Equal(io, version.IoType);
            Assert.Equal(formatted, version.ToString());
        }

        #endregion

        #region Sorting

        [Fact]
        public void ModTimeCompareSortsNewestFirst()
        {
            // One file is an hour older and one an hour newer than this base; they are created in
            // neither ascending nor descending order, so the sort has to move items.
            DateTime t = new DateTime(2026, 1, 1, 12, 0, 0);
            List<FileInfo> files = new[] { Touch("mid", t), Touch("old", t.AddHours(-1)), Touch("new", t.AddHours(1)) }
                .Select(p => new FileInfo(p)).ToList();

            // ModTimeCompare puts the later LastWriteTime first.
            files.Sort(new ModTimeCompare());

            Assert.Equal(new[] { "new", "mid", "old" }, files.Select(f => f.Name));
        }

        [Theory]
        [InlineData(true, new[] { "apple", "Banana", "cherry" })]
        [InlineData(false, new[] { "cherry", "Banana", "apple" })]
        public void SortComparerOrdersTheWrappedColumnByCulture(bool ascending, string[] expected)
        {
            // Each wrapper holds a two-column item and column index 1, so the comparer sees the
            // fruit text and not the constant "row" column.
            ArrayList rows = new ArrayList();
            foreach (string text in new[] { "Banana", "cherry", "apple" })
                rows.Add(new SortWrapper(new ListViewItem(new[] { "row", text }), 1));

            // Culture order puts "Banana" between "apple" and "cherry", where ordinal order would
            // put it first; descending reverses the list.
            rows.Sort(new SortWrapper.SortComparer(ascending));

            Assert.Equal(expected, rows.Cast<SortWrapper>().Select(w => w.Text));
        }

        #endregion

        #region HeaderControl

        /// <summary>
        /// HeaderControl is internal and paints through msimg32 (absent under Mono), so only its layout is run.
        /// </summary>
        [Theory]
        [InlineData(new[] { 50, 80 }, false, 132, 148)]
        [InlineData(new[] { 50, 80 }, true, 134, 166)]
        [InlineData(new[] { 50 }, false, 51, 67)]
        public void HeaderControlLaysColumnsOutWithGapsAndScrollMargin(int[] widths, bool hiRes, int width, int withMargin)
        {
            // The type is internal, so it is reached by reflection; the name string has to match
            // the namespace and class exactly, or GetType returns null.
            Type type = typeof(Utils).Assembly.GetType("BelveLio.utils.HeaderControl");
            using (Control header = (Control)Activator.CreateInstance(type))
            {
                // One pixel is added per column, or two in high resolution: 50+80+2=132,
                // 50+80+4=134, and 50+1=51; with two titles but one width, the width array sets
                // the column count.
                type.GetMethod("SetColumnsTextAndWidth").Invoke(header, new object[] { new[] { "Depth", "Reading" }, widths, hiRes });
                Assert.Equal(width, header.Width);
                // The scroll margin adds 16 pixels, or 32 in high resolution: 132 becomes 148, 134
                // becomes 166 and 51 becomes 67.
                type.GetMethod("AddScrollMargin").Invoke(header, null);
                Assert.Equal(withMargin, header.Width);
            }
        }

        #endregion
    }
}
