/*
 * Shows the program's name and the executing assembly's version in a window that is its own
 * binding source, so the XAML reads ProgramName and ProgramVersion directly from this class.
 */
using System;
using System.Reflection;

namespace Caltetix.Scheduler.View {
    /// <summary>
    /// Interaction logic for AboutView.xaml: the program's name and version.
    /// </summary>
    public partial class AboutView : WindowEx {
        public AboutView() {
            InitializeComponent();

            Locate();

            this.DataContext = this;
        }

        public string ProgramName {
            get { return "Caltetix Scheduler"; }
        }

        public string ProgramVersion {
            get { return String.Format("Version {0}", Assembly.GetExecutingAssembly().GetName().Version); }
        }
    }
}
