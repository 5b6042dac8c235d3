/*
 * Holds one bindable status line: a name, the current and previous status texts, and a timestamp.
 * Each setter raises PropertyChanged so that bound GUI elements refresh. UpdateStatus copies the
 * current status and time into a history list as a short entry. It then takes over the status,
 * previous status and time of the entry passed in, raising change events for each.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Caltetix.Scheduler.Work {
    public class CollectionStatus : INotifyPropertyChanged {
        #region Members
        private DateTime _time;

        private string _name = "";
        private string _status = "";
        private string _prevStatus = "";

        /// <summary>
        /// Created only by the four-argument constructor.
        /// </summary>
        private List<CollectionStatus> _oldStatii;
        #endregion

        #region Constructors
        public CollectionStatus(string name, string status, string prevStatus, DateTime time) {
            this._name = name;
            this._status = status;
            this._prevStatus = prevStatus;
            this._time = time;
            _oldStatii = new List<CollectionStatus>();
        }
        /// <summary>
        /// Builds history entries: the name and previous status stay empty and no history list is
        /// made, so StatusHistory returns null for them.
        /// </summary>
        public CollectionStatus(string status, DateTime time) {
            this._status = status;
            this._time = time;
        }
        #endregion
        // Acessors
        #region Properties
        public string Name {
            get { return _name; }
            set {
                _name = value;
                this.OnPropertyChanged("Name");
            }
        }
        public string Status {
            get { return _status; }
            set {
                _status = value;
                this.OnPropertyChanged("Status");
            }
        }
        public string PrevStat {
            get { return _prevStatus; }
            set {
                _prevStatus = value;
                this.OnPropertyChanged("PrevStat");
            }
        }
        public string Time {
            // Formats as the culture's short date followed by 24-hour time, for example a date
            // then "14:05:09".
            get { return String.Format("{0} {1}", _time.ToShortDateString(), _time.ToString("HH:mm:ss")); }
            // The assigned value is ignored; assigning anything only raises PropertyChanged so
            // bindings re-read the formatted time.
            set { this.OnPropertyChanged("Time"); }
        }
        public List<CollectionStatus> StatusHistory { get { return _oldStatii; } }
        #endregion

        /// <summary>
        /// Moves/adds old status to old status list and replaces old status data with new status
        /// </summary>
        /// <param name="newStat">New status</param>
        public void UpdateStatus(CollectionStatus newStat) {

            // Only the status text and time are archived, and this happens before they are
            // overwritten; the name and previous status are not kept.
            _oldStatii.Add(new CollectionStatus(this._status, this._time));
            // Update to new status info
            this.Status = newStat._status;
            this.PrevStat = newStat._prevStatus;
            // _time is set directly with no event, so the following assignment to Time is what
            // raises its change.
            this._time = newStat._time;
            Time = "";
        }


        #region INotifyPropertyChanged
        // Event to propagate changes from this object to GUI elements bound to it.
        public event PropertyChangedEventHandler PropertyChanged;

        // Creates the method to raise the event with a passed string value.
        protected virtual void OnPropertyChanged(string propertyName) {
            // Copying the delegate first means a subscriber removed after the null check cannot
            // cause a null call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
