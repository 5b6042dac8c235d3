using Caltetix.Scheduler.ViewModel;

namespace Caltetix.Scheduler.View {
    /// <summary>
    /// Interaction logic for SchedulerStatusView.xaml: shows the rows of the given SchedulerStatusVM.
    /// </summary>
    public partial class SchedulerStatusView : WindowEx {
        public SchedulerStatusView(SchedulerStatusVM statusVM) {
            InitializeComponent();

            Locate();

            this.DataContext = statusVM;
        }
    }
}
