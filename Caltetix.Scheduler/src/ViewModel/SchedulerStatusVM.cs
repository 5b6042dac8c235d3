/*
 * Keeps the latest collection status per status name for the status window. Add stores a name's
 * first status and merges later ones into the stored object via UpdateStatus. It then raises
 * PropertyChanged for Statuses, whose getter returns a fresh array snapshot each time.
 */
using Caltetix.Scheduler.Work;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Caltetix.Scheduler.ViewModel {


    public class SchedulerStatusVM : INotifyPropertyChanged {
        private Dictionary<string, CollectionStatus> _statuses;

        public SchedulerStatusVM() {
            _statuses = new Dictionary<string, CollectionStatus>();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public CollectionStatus[] Statuses { get { return _statuses.Values.ToArray<CollectionStatus>(); } }

        public void Add(CollectionStatus myStatus) {

            // A null Name makes the dictionary throw ArgumentNullException.
            if (this._statuses.ContainsKey(myStatus.Name)) {
                this._statuses[myStatus.Name].UpdateStatus(myStatus);
            } else {
                this._statuses[myStatus.Name] = myStatus;
            }

            OnPropertyChanged("Statuses");
        }

        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler temp = this.PropertyChanged;
            if (temp != null) {
                temp(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
