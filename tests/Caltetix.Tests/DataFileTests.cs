/*
 * Tests DataFileHandler's writing and reading, the copy utility and the integer-index check on
 * real files in a fresh temp folder for each test. Write opens a handler with true, writes each
 * line and closes it. Read opens a handler with false, or uses the one it is given, passes each
 * accepted record to a Collector through readData, closes the handler, and checks that the context
 * object reached consumeData unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Caltetix.util;
using Xunit;

namespace Caltetix.Tests
{
    public class DataFileTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "caltetix-df-" + Guid.NewGuid().ToString("N"));

        public DataFileTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        private class Collector : IDataFileReader
        {
            public readonly List<string> Records = new List<string>();
            public object Context;

            public void consumeData(object myObj, string message)
            {
                Context = myObj;
                Records.Add(message);
            }
        }

        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(_dir, name);
            // The true flag opens the file for writing.
            DataFileHandler writer = new DataFileHandler(path, true);
            foreach (string line in lines)
                writer.writeLine(line);
            writer.close();
            return path;
        }

        private static List<string> Read(string path, object context, out int count, DataFileHandler handler = null)
        {
            Collector collector = new Collector();
            // Passing a handler lets the rules test use the constructor that renames IDs.
            handler = handler ?? new DataFileHandler(path, false);
            count = handler.readData(context, collector);
            handler.close();
            // The identity check is skipped when the context is null.
            if (context != null)
                Assert.Same(context, collector.Context);
            return collector.Records;
        }

        [Fact]
        public void WrittenFileIsReadBackRecordByRecordAndCopied()
        {
            string source = Write("source.dat", "L1,2026,120,1200,3.5,1", "L1,2026,120,1300,3.6,2");

            int count;
            object context = new object();
            List<string> records = Read(source, context, out count);
            Assert.Equal(new[] { "L1,2026,120,1200,3.5,1", "L1,2026,120,1300,3.6,2" }, records);
            Assert.Equal(2, count);

            string copy = Path.Combine(_dir, "copy.dat");
            // The source handler opens for reading and the target for writing; the texts must
            // match exactly.
            new FileCopyUtility().copyDataFile(new DataFileHandler(source, false), new DataFileHandler(copy, true));
            Assert.Equal(File.ReadAllText(source), File.ReadAllText(copy));
        }

        [Fact]
        public void ReadDataSplitsMergedRecordsRenamesIdsAndSkipsInvalidOnes()
        {
            string path = Write("rules.dat",
                "OLD,2026,120,1200,3.5,1OLD,2026,120,1300,3.6,2",   // two records run together
                "",                                                  // blank: skipped, not counted
                "OLD,2026,120,1400,3.7,x9");                         // not an integer index: not handed on, but counted

            int count;
            // With "NEW" and "OLD", each record that starts with OLD is split out of the merged
            // line and renamed to NEW.
            List<string> records = Read(path, null, out count, new DataFileHandler("NEW", "OLD", path, false));

            Assert.Equal(new[] { "NEW,2026,120,1200,3.5,1", "NEW,2026,120,1300,3.6,2" }, records);
            Assert.Equal(2, count);

            // A short numeric ID inside a data value neither splits the record nor is renamed there.
            path = Write("numeric.dat", "12,2026,120,1200,3.12,4");
            // Only the leading "12" is the ID, so the "12" inside "3.12" is left alone.
            records = Read(path, null, out count, new DataFileHandler("NEW", "12", path, false));
            Assert.Equal(new[] { "NEW,2026,120,1200,3.12,4" }, records);
        }

        [Fact]
        public void IsEmptyTellsWhetherTheOutputFileHoldsData()
        {
            DataFileHandler handler = new DataFileHandler(Path.Combine(_dir, "empty.dat"), true);
            // A fresh output file counts as empty, and after one write it is non-empty even before
            // close.
            Assert.True(handler.isEmpty());
            handler.writeLine("L1,2026,120,1200,3.5,1");
            Assert.False(handler.isEmpty());
            handler.close();
        }

        [Theory]
        [InlineData("123", true)]
        [InlineData("", true)]
        [InlineData("12a", false)]
        [InlineData("-1", false)]
        public void IsIntegerIndexAcceptsOnlyDigits(string index, bool expected)
        {
            // Digits only: the empty string passes, and a minus sign or a letter fails.
            Assert.Equal(expected, DataFileHandler.IsIntegerIndex(index));
        }
    }
}
