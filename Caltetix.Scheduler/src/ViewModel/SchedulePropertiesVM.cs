/*
 * Edits one data logger's schedule and export settings through bindable properties. The
 * constructor copies the config's values into the view model, turning hour and minute into
 * two-digit text, and keeps the config. SetProperties parses the edited values back, writes them
 * onto that same config and saves it. Every setter raises PropertyChanged, and setting the export
 * format also updates ControlEnabled.
 */
using JallaNix.Workspace.Configuration;
using System;

using System.ComponentModel;

namespace Caltetix.Scheduler.ViewModel {
    public class SchedulePropertiesVM : INotifyPropertyChanged {
        private bool _controlEnabled;
        private string _scheduleHours = "00";
        private string _scheduleMinutes = "00";
        private bool _exportMetaData;
        private bool _exportSerialDate;
        private bool _exportColumnHdrs;
        private string _exportFileFormat = "";
        private string _exportLocation = "";
        private string _exportSeparatorChar = "";
        private bool _scheduleAdded;
        private bool _scheduledExport;
        private bool _scheduleRepeat;
        private double _scheduledRepeatInterval;

        private DataLoggerConfig _myLogger;

        public SchedulePropertiesVM(DataLoggerConfig dlc) {
            ScheduleAdded = dlc.ScheduleAdded;
            ScheduledExport = dlc.ScheduledExport;
            ScheduleRepeat = dlc.ScheduleRepeat;
            // Two-digit text, e.g. hour 7 becomes "07", which SetProperties parses back.
            ScheduleHours = dlc.ScheduleHours.ToString("00");
            ScheduleMinutes = dlc.ScheduleMinutes.ToString("00");
            ScheduledRepeatInterval = dlc.ScheduleRepeatInterval;

            // Setting the format here also sets ControlEnabled, so it starts consistent with the
            // stored format.
            this.ExportFileFormat = dlc.ExportFileFormat;
            this.ExportMetaData = dlc.ExportMetaData;
            this.ExportLocation = dlc.ExportLocation;
            this.ExportSeparatorChar = dlc.ExportSeparatorChar;
            this.ExportSerialDate = dlc.IsExportDateOrdinal;
            this.ExportColumnHdrs = dlc.IsWriteFileHeadersEnabled;

            _myLogger = dlc;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool ControlEnabled { get { return this._controlEnabled; } set { this._controlEnabled = value; OnPropertyChanged("ControlEnabled"); } }
        public bool ExportColumnHdrs { get { return this._exportColumnHdrs; } set { this._exportColumnHdrs = value; OnPropertyChanged("ExportColumnHdrs"); } }
        /// <summary>
        /// ControlEnabled is false only for the exact value "VDV", and its notice is raised before
        /// ExportFileFormat's own.
        /// </summary>
        public String ExportFileFormat { get { return this._exportFileFormat; } set { this._exportFileFormat = value; ControlEnabled = value != "VDV"; OnPropertyChanged("ExportFileFormat"); } }
        public String ExportLocation { get { return this._exportLocation; } set { this._exportLocation = value; OnPropertyChanged("ExportLocation"); } }
        public bool ExportMetaData { get { return this._exportMetaData; } set { this._exportMetaData = value; OnPropertyChanged("ExportMetaData"); } }
        public String ExportSeparatorChar { get { return this._exportSeparatorChar; } set { this._exportSeparatorChar = value; OnPropertyChanged("ExportSeparatorChar"); } }
        public bool ExportSerialDate { get { return this._exportSerialDate; } set { this._exportSerialDate = value; OnPropertyChanged("ExportSerialDate"); } }
        public bool ScheduleAdded { get { return _scheduleAdded; } set { _scheduleAdded = value; OnPropertyChanged("ScheduleAdded"); } }
        public bool ScheduledExport { get { return _scheduledExport; } set { _scheduledExport = value; OnPropertyChanged("ScheduledExport"); } }
        public bool ScheduleRepeat { get { return _scheduleRepeat; } set { _scheduleRepeat = value; OnPropertyChanged("ScheduleRepeat"); } }
        public String ScheduleHours { get { return _scheduleHours; } set { _scheduleHours = value; OnPropertyChanged("ScheduleHours"); } }
        public String ScheduleMinutes { get { return _scheduleMinutes; } set { _scheduleMinutes = value; OnPropertyChanged("ScheduleMinutes"); } }
        public double ScheduledRepeatInterval { get { return _scheduledRepeatInterval; } set { _scheduledRepeatInterval = value; OnPropertyChanged("ScheduledRepeatInterval"); } }

        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler temp = this.PropertyChanged;
            if (temp != null) {
                temp(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void SetProperties() {
            // Int32.Parse throws FormatException on text that is not a whole number, such as an
            // empty box, and no range is checked here, so both values reach SetSchedule as typed.
            int schedHr = Int32.Parse(this.ScheduleHours);
            int schedMin = Int32.Parse(this.ScheduleMinutes);
            // Ensures a trailing backslash: "D:\Exports" uses "{0}\" and becomes "D:\Exports\",
            // while "D:\Exports\" is kept. For an empty location both sides are -1, so it stays
            // empty.
            String myFormat = (this.ExportLocation.LastIndexOf(@"\") == this.ExportLocation.Length - 1 ? "{0}" : @"{0}\");

            // The schedule goes through one SetSchedule call, and the export fields are assigned
            // one by one; save comes last so it persists all of them.
            this._myLogger.SetSchedule(schedHr, schedMin, this.ScheduledRepeatInterval, this.ScheduleRepeat, this.ScheduleAdded);

            this._myLogger.ScheduledExport = this.ScheduledExport;
            this._myLogger.ExportLocation = String.Format(myFormat, this.ExportLocation);
            this._myLogger.ExportFileFormat = this.ExportFileFormat;
            this._myLogger.ExportSeparatorChar = this.ExportSeparatorChar;
            this._myLogger.IsExportDateOrdinal = this.ExportSerialDate;
            this._myLogger.ExportMetaData = this.ExportMetaData;
            this._myLogger.IsWriteFileHeadersEnabled = this.ExportColumnHdrs;

            _myLogger.save();

        }
    }
}
