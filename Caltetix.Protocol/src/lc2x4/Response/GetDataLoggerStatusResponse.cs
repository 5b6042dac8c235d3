#region

using System;
using System.Collections.Generic;
using Caltetix;
using Caltetix.Protocol;
using Caltetix.Protocol.Response;
using JallaNix.Workspace.Models;

#endregion

namespace Caltetix.Protocol.lc2x4.Response {
    public class GetDataLoggerStatusResponse : LoggerCommand {
        /// <summary>
        /// Stays null unless at least one reply line was passed in, so MemoryLocationsResponse can
        /// return null.
        /// </summary>
        private GetArrayPointersResponse _memoryLocationsResponse;
        private bool _isMonitoringEnabled = false;
        private bool _isLoggingEnabled = false;
        private bool _areLogIntervalsEnabled = false;
        /// <summary>
        /// Stays LC2x4 unless the multiplexer line starts with one of the two recognized prefixes.
        /// </summary>
        private DataLoggerModel.DataLoggerModels _dataLoggerModel = DataLoggerModel.DataLoggerModels.LC2x4;
        private int _scanInterval = 0;

        public GetDataLoggerStatusResponse()
            : base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_DATALOGGER_STATUS)) {
        }

        public GetDataLoggerStatusResponse(List<String> responses)
            : this() {
            int i = 0;
            foreach (String response in responses) {
                // The post-increment switches on the current position before advancing, so the
                // first line matches case 0.
                switch (i++) {
                    case 0:
                        ParseMemoryLocations(response);
                        break;
                    case 1:
                        ParseMultiplexerType(response);
                        break;
                    case 2:
                        ParseScanInterval(response);
                        break;
                    case 3:
                        ParseLoggingStatus(response);
                        break;
                    case 4:
                        ParseLogIntervals(response);
                        break;
                    case 5:
                        ParseMonitorStatus(response);
                        break;
                }
            }
        }

        private int GetIntegerValue(String[] nameValuePairs, int index) {
            // Reads the text after the first colon, trimmed, so "x:30" gives 30. With no colon,
            // IndexOf returns -1 and the whole token is parsed. Nothing is caught here, so a bad
            // number or an out-of-range index throws out of the constructor.
            return Int32.Parse(nameValuePairs[index].Substring(nameValuePairs[index].IndexOf(":") + 1).Trim());
        }

        private void ParseLoggingStatus(String loggingStatusDisplay) {
            // Any line without this exact prefix, including an empty one, counts as logging
            // enabled.
            if (loggingStatusDisplay.StartsWith("Logging Stopped.")) {
                _isLoggingEnabled = false;
            }
            else {
                _isLoggingEnabled = true;
            }
        }

        private void ParseLogIntervals(String logIntervalsDisplay) {
            if (logIntervalsDisplay.StartsWith("Log intervals disabled.")) {
                _areLogIntervalsEnabled = false;
            }
            else {
                _areLogIntervalsEnabled = true;
            }
        }

        //RT00047: Get array pointers in one object
        public GetArrayPointersResponse MemoryLocationsResponse {
            get { return _memoryLocationsResponse; }
        }

        private void ParseMemoryLocations(String memoryLocationsDisplay) {
            _memoryLocationsResponse = new GetArrayPointersResponse(memoryLocationsDisplay);
        }

        private void ParseMonitorStatus(String monitorStatusDisplay) {
            // Unlike the logging and log-interval checks, the default here is off, and only this
            // exact prefix turns monitoring on.
            if (monitorStatusDisplay.StartsWith("Monitor mode enabled.")) {
                _isMonitoringEnabled = true;
            }
            else {
                _isMonitoringEnabled = false;
            }
        }

        private void ParseMultiplexerType(String multiplexerTypeDisplay) {
            if (multiplexerTypeDisplay.StartsWith("4 Channel Multiplexer")) {
                _dataLoggerModel = DataLoggerModel.DataLoggerModels.LC4;
            }
            else if (multiplexerTypeDisplay.StartsWith("16 Channel Multiplexer")) {
                _dataLoggerModel = DataLoggerModel.DataLoggerModels.LC16;
            }
        }

        private void ParseScanInterval(String scanIntervalDisplay) {
            // The split uses single spaces, so two spaces in a row produce an empty token that
            // shifts the position. The value must sit in the third token, as in "a b c:30", which
            // gives 30.
            String[] nameValuePairs = scanIntervalDisplay.Split(' ');
            _scanInterval = GetIntegerValue(nameValuePairs, 2);
        }

        public bool AreLogIntervalsEnabled {
            get { return _areLogIntervalsEnabled; }
        }

        public bool IsLoggingEnabled {
            get { return _isLoggingEnabled; }
        }

        public bool IsMonitoringEnabled {
            get { return _isMonitoringEnabled; }
        }

        public DataLoggerModel.DataLoggerModels LoggerModel {
            get { return _dataLoggerModel; }
        }

        public int ScanInterval {
            get { return _scanInterval; }
        }

        public override string toString() {
            return GetId();
        }
    }
}
