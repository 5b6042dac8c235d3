/*
 * Checks Caltetix.Protocol commands without any connection. Requests pairs each command with the
 * request text it must build and whether it is a ComplexLoggerCommand. Parse feeds reply lines
 * through SetResponse one at a time and renders the parsed result as a string, so each theory row
 * is just a code, the expected rendering and the reply lines. The lc2, lc2x4 and lc3 status
 * parsers are fed the same way and flattened by Status into one space-separated line.
 */
using System;
using System.Collections.Generic;
using Caltetix.Protocol;
using Caltetix.Protocol.Response;
using Xunit;

namespace Caltetix.Tests
{
    /// <summary>
    /// The logger commands of Caltetix.Protocol: the request each sends, and how each parser reads
    /// the replies in the form the logger stand-in sends them.
    /// </summary>
    public class ProtocolTests
    {
        /// <summary>
        /// Boolean constructor arguments are written as 1 or 0: lc2x4's (2, true, 1, 0, 0.5, 0)
        /// becomes G2/1/1/0/0.5/0 and lc3's false becomes G1/0/..., while numbers such as -1, 2.5
        /// and 0.125 keep their written form.
        /// </summary>
        public static IEnumerable<object[]> Requests()
        {
            // command, request sent (before the CR), counted multi-line reply
            yield return new object[] { new GetDataLoggerIdCmd(), "ID", false };
            yield return new object[] { new GetDateFormatCmd(), "DF", false };
            yield return new object[] { new GetTimeFormatCmd(), "TF", false };
            yield return new object[] { new GetSystemVersionCmd(), "SV", false };
            yield return new object[] { new StartLoggingCmd(), "ST", false };
            yield return new object[] { new StopMonitoringCmd(), "MD", false };
            yield return new object[] { new GetReadingsTotalCmd(), "RT", false };
            yield return new object[] { new GetArrayPointersCmd(), "P", false };
            yield return new object[] { new GetSingleArrayCmd(), "D1", true };
            // The three status commands all send S; their parsers are tested per family further
            // down.
            yield return new object[] { new Protocol.lc2.GetDataLoggerStatusCmd(), "S", true };
            yield return new object[] { new Protocol.lc2x4.GetDataLoggerStatusCmd(), "S", true };
            yield return new object[] { new Protocol.lc3.Response.GetDataLoggerStatusCmd(), "S", true };
            yield return new object[] { new Protocol.lc2.GetMemoryStatusCmd(), "MS", true };
            yield return new object[] { new Protocol.lc3.Response.GetSensorInformationCmd(), "G", true };
            // Of the three SetSensorInformationCmd families, lc2's is the only one here that is
            // not a ComplexLoggerCommand.
            yield return new object[] { new Protocol.lc2.SetSensorInformationCmd(1, 0, -1, 0), "G1/0/-1/0", false };
            yield return new object[] { new Protocol.lc2x4.SetSensorInformationCmd(2, true, 1, 0, 0.5, 0), "G2/1/1/0/0.5/0", true };
            yield return new object[] { new Protocol.lc3.SetSensorInformationCmd(1, false, 3, 2.5, -1, 0.125), "G1/0/3/2.5/-1/0.125", true };
        }

        [Theory]
        [MemberData(nameof(Requests))]
        public void CommandBuildsTheRequestTheLoggerExpects(LoggerCommand command, string request, bool multiLine)
        {
            // toString is the command's own lower-case method, not object.ToString, and returns
            // the request without the CR.
            Assert.Equal(request, command.toString());
            // DataLogger.sendMessageAndWait casts a command whose replies it counts to ComplexLoggerCommand.
            Assert.Equal(multiLine, command is ComplexLoggerCommand);
        }

        /// <summary>Sends the reply lines to the command as the connection does, and renders what its parser read.</summary>
        private static string Parse(string code, params string[] lines)
        {
            LoggerCommand command;
            // The code "TF set" selects SetTimeFormatCmd, whose reply maps to the same types as
            // TF's; an unknown code throws, so a mistyped row fails instead of testing nothing.
            switch (code)
            {
                case "ID": command = new GetDataLoggerIdCmd(); break;
                case "DF": command = new GetDateFormatCmd(); break;
                case "TF": command = new GetTimeFormatCmd(); break;
                case "TF set": command = new SetTimeFormatCmd(); break;
                case "WF": command = new GetMemoryWrapFormatCmd(); break;
                case "SV": command = new GetSystemVersionCmd(); break;
                case "ST": command = new StartLoggingCmd(); break;
                case "MD": command = new StopMonitoringCmd(); break;
                case "RT": command = new GetReadingsTotalCmd(); break;
                case "P": command = new GetArrayPointersCmd(); break;
                case "D1": command = new GetSingleArrayCmd(); break;
                case "MS": command = new Protocol.lc2.GetMemoryStatusCmd(); break;
                case "G": command = new Protocol.lc3.Response.GetSensorInformationCmd(); break;
                default: throw new ArgumentException(code);
            }
            // Lines go in order, one SetResponse each; the D1 row with no lines makes no call, and
            // its parser is still asked for a result.
            foreach (string line in lines)
                command.SetResponse(line);
            switch (code)
            {
                case "ID": return ((GetDataLoggerIdCmd)command).getParsedResponse().toString();
                // DF and TF render the parsed enum name: "Time format is hhmm." gives HHMMSS and
                // "Time format is hh,mm." gives BRITISH, while a bare "hhmm" or "julian" without
                // the sentence gives INVALID.
                case "DF": return ((GetDateFormatCmd)command).GetParsedResponse().DateFormatType.ToString();
                case "TF": return ((GetTimeFormatCmd)command).getParsedResponse().TimeFormatType.ToString();
                case "TF set": return ((SetTimeFormatCmd)command).getParsedResponse().TimeFormatType.ToString();
                case "WF": return ((GetMemoryWrapFormatCmd)command).getParsedResponse().IsMemoryWrapEnabled.ToString();
                case "SV": return ((GetSystemVersionCmd)command).getParsedResponse().getSystemVersion();
                case "ST": return ((StartLoggingCmd)command).getParsedResponse().IsLoggingEnabled.ToString();
                case "MD": return ((StopMonitoringCmd)command).getParsedResponse().IsMonitoringDisabled.ToString();
                case "RT": return ((GetReadingsTotalCmd)command).GetParsedResponse().GetResponse();
                case "P":
                    GetArrayPointersResponse p = ((GetArrayPointersCmd)command).getParsedResponse();
                    return p.MemoryStatus + "/" + p.OutputPosition + "/" + p.UserPosition;
                // A missing DataArray is rendered as "null" so the no-reply row still compares
                // strings.
                case "D1": return ((GetSingleArrayCmd)command).getParsedResponse().DataArray ?? "null";
                case "MS": return ((Protocol.lc2.GetMemoryStatusCmd)command).getParsedResponse().IsValidResponse.ToString();
                default:
                    GetSensorInformationCmdResponse s = ((Protocol.lc3.Response.GetSensorInformationCmd)command).getParsedResponse();
                    // Channels are asked for by zero-based index, so index 0 is the reply's
                    // "Channel 1"; a lone "Channel 1: Gage:VW" line gives False -1 for both.
                    return s.isSensorEnabled(0) + " " + s.getGageType(0) + " " + s.isSensorEnabled(1) + " " + s.getGageType(1);
            }
        }

        /// <summary>
        /// Some replies are accepted in two forms: P reads both "MS:3 OP:4 UP:1" and "MS: 3 OP: 4
        /// UP: 1" as 3/4/1, and SV reads both a bare version and one after "Software version:". MS
        /// is valid only with the three labelled lines; two lines, or the compact pointer line
        /// followed by "*" lines, give False.
        /// </summary>
        [Theory]
        [InlineData("ID", "LC2-SIM01", "Datalogger ID: LC2-SIM01")]
        [InlineData("DF", "JULIAN", "Date format is julian.")]
        [InlineData("DF", "INVALID", "julian")]
        [InlineData("TF", "HHMMSS", "Time format is hhmm.")]
        [InlineData("TF", "BRITISH", "Time format is hh,mm.")]
        [InlineData("TF", "INVALID", "hhmm")]
        [InlineData("TF set", "BRITISH", "Time format is hh,mm.")]
        [InlineData("WF", "True", "Memory wrap ENABLED: Logging will not stop when memory is full.")]
        [InlineData("WF", "False", "Memory wrap DISABLED: Logging will stop when memory is full.")]
        [InlineData("SV", "5.2.1", "5.2.1")]
        [InlineData("SV", "5.2.1", "Software version: 5.2.1")]
        [InlineData("ST", "True", "Logging started.")]
        [InlineData("ST", "False", "Logging Stopped.")]
        [InlineData("MD", "True", "Monitor mode disabled.")]
        [InlineData("MD", "False", "Monitor mode enabled.")]
        [InlineData("RT", "Readings total: 16000", "Readings total: 16000")]
        [InlineData("P", "3/4/1", "MS:3 OP:4 UP:1")]
        [InlineData("P", "3/4/1", "MS: 3 OP: 4 UP: 1")]
        [InlineData("D1", "LC2-SIM01,2024,123,1230,5,3.52,21.4,2534.117,20.9,17", "LC2-SIM01,2024,123,1230,5,3.52,21.4,2534.117,20.9,17")]
        [InlineData("D1", "null")]
        [InlineData("MS", "True", "Memory status: 3", "Output position: 4", "User position: 1")]
        [InlineData("MS", "False", "Memory status: 3", "Output position: 4")]
        [InlineData("MS", "False", "MS:3 OP:4 UP:1", "*", "*")]
        [InlineData("G", "True 1 False 0", "Channel 1: Gage:1 Linear:1 Zero:0 GF:1 Offset:0", "Channel 2: Gage:0 Linear:1 Zero:0 GF:1 Offset:0")]
        [InlineData("G", "False -1 False -1", "Channel 1: Gage:VW")]
        public void ReplyIsParsed(string code, string parsed, params string[] lines)
        {
            Assert.Equal(parsed, Parse(code, lines));
        }

        /// <summary>
        /// The compact pointer line each status reply starts with; Status renders it as 3/4/1.
        /// </summary>
        private const string Pointers = "MS:3 OP:4 UP:1";

        /// <summary>
        /// The model line decides LoggerModel: "4 Channel Multiplexer" gives LC4, "16 Channel
        /// Multiplexer" gives LC16 and "LC-3 2 Channel" gives TXCD. The lc3 parser reads start and
        /// stop times from an optional last line, leaving two trailing spaces when that line is
        /// absent. It returns null for "2 Channel" with "Scan interval: none", or for no lines at
        /// all.
        /// </summary>
        [Theory]
        [InlineData("lc2", "3/4/1 60 False False False", Pointers, "Single channel", "Scan interval: 60 seconds", "Logging Stopped.", "Log intervals disabled.", "Monitor mode disabled.")]
        [InlineData("lc2x4", "3/4/1 30 True True True LC4", Pointers, "4 Channel Multiplexer", "Scan interval: 30 seconds", "Logging started.", "Log intervals enabled.", "Monitor mode enabled.")]
        [InlineData("lc2x4", "3/4/1 60 False False False LC16", Pointers, "16 Channel Multiplexer", "Scan interval: 60 seconds", "Logging Stopped.", "Log intervals disabled.", "Monitor mode disabled.")]
        [InlineData("lc3", "3/4/1 60 True False False TXCD 12:00 18:30", Pointers, "LC-3 2 Channel", "Scan interval: 60 seconds", "Logging started.", "Log intervals disabled.", "Monitor mode disabled.", "Start time: 12:00 Stop time: 18:30")]
        [InlineData("lc3", "3/4/1 60 False False False TXCD  ", Pointers, "LC-3 2 Channel", "Scan interval: 60 seconds", "Logging Stopped.", "Log intervals disabled.", "Monitor mode disabled.")]
        [InlineData("lc3", "null", Pointers, "2 Channel", "Scan interval: none", "Logging Stopped.")]
        [InlineData("lc3", "null")]
        public void StatusReplyIsParsedForEachModelFamily(string family, string parsed, params string[] lines)
        {
            string result;
            // Each family has its own command and response type, so the same feeding and rendering
            // steps are written out three times.
            if (family == "lc2")
            {
                var cmd = new Protocol.lc2.GetDataLoggerStatusCmd();
                foreach (string line in lines) cmd.SetResponse(line);
                var r = cmd.getParsedResponse();
                result = Status(r.MemoryLocationsResponse, r.ScanInterval, r.IsLoggingEnabled, r.AreLogIntervalsEnabled, r.IsMonitoringEnabled);
            }
            else if (family == "lc2x4")
            {
                var cmd = new Protocol.lc2x4.GetDataLoggerStatusCmd();
                foreach (string line in lines) cmd.SetResponse(line);
                var r = cmd.getParsedResponse();
                result = Status(r.MemoryLocationsResponse, r.ScanInterval, r.IsLoggingEnabled, r.AreLogIntervalsEnabled, r.IsMonitoringEnabled) + " " + r.LoggerModel;
            }
            else
            {
                var cmd = new Protocol.lc3.Response.GetDataLoggerStatusCmd();
                foreach (string line in lines) cmd.SetResponse(line);
                var r = cmd.getParsedResponse();
                // Only the lc3 branch handles a null result, as only lc3 rows expect "null".
                result = r == null ? "null" : Status(r.MemoryLocationsResponse, r.ScanInterval, r.IsLoggingEnabled, r.AreLogIntervalsEnabled, r.IsMonitoringEnabled)
                    + " " + r.LoggerModel + " " + r.LoggerStartTime + " " + r.LoggerStopTime;
            }
            Assert.Equal(parsed, result);
        }

        /// <summary>
        /// Booleans render as True or False, so the lc2 row reads "3/4/1 60 False False False".
        /// </summary>
        private static string Status(GetArrayPointersResponse p, int scan, bool logging, bool intervals, bool monitoring)
        {
            return p.MemoryStatus + "/" + p.OutputPosition + "/" + p.UserPosition + " " + scan + " " + logging + " " + intervals + " " + monitoring;
        }

        [Fact]
        public void UnreadableScanIntervalThrowsFromTheSingleChannelStatusParser()
        {
            // DataLoggerSingleChannel.getDataLoggerStatus catches this and reports no status.
            var cmd = new Protocol.lc2.GetDataLoggerStatusCmd();
            foreach (string line in new[] { Pointers, "Single channel", "Scan interval: none" }) cmd.SetResponse(line);
            // The lc2 parser throws FormatException for "Scan interval: none", where the lc3
            // parser returns null for the same line.
            Assert.Throws<FormatException>(() => cmd.getParsedResponse());
        }
    }
}
