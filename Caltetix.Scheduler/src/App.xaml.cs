/*
 * Runs the WPF application around a tray icon held as an application resource. On startup it looks
 * for a "-s" command-line argument and creates the icon. It then reads the icon's data context as
 * a NotifyIconViewModel and starts the scheduler when the flag was given. On exit it hides and
 * disposes the icon.
 */
using System.Windows;

using NLog;

using Caltetix.Model;
using Caltetix.Scheduler.ViewModel;

using JallaNix.Workspace.Configuration;
using Caltetix.Scheduler.Properties;
using JallaNix.Workspace;


namespace Caltetix.Scheduler {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        #region Members
        private H.NotifyIcon.TaskbarIcon notifyIcon;
        public H.NotifyIcon.TaskbarIcon NotifyIcon { get { return this.notifyIcon; } }
        public bool IsWorking { get; set; }
        public bool HasCollectionError { get; set; }

        #endregion

        #region Constructors
        protected override void OnStartup(StartupEventArgs e) {
            bool startSchedule = false;

            base.OnStartup(e);

            // A "-s" anywhere among the arguments sets the flag, and a repeated "-s" changes
            // nothing; other arguments are ignored. For example, "-x -s" starts the scheduler.
            if (e.Args != null && e.Args.Length != 0) {
                foreach (string arg in e.Args) {
                    if (arg == "-s")
                        startSchedule = true;
                }
            }
            this.notifyIcon = (H.NotifyIcon.TaskbarIcon)FindResource("NotifyIcon");
            // An icon declared as a resource is not in the visual tree, so it must be created explicitly to appear.
            this.notifyIcon.ForceCreate();

            // The cast throws if the data context is some other type; a null context only skips
            // the automatic start.
            NotifyIconViewModel model = (NotifyIconViewModel)this.notifyIcon.DataContext;
            if (model != null && startSchedule)
                model.StartScheduler();
        }

        #endregion
        /// <summary>
        /// Sets notify icon status
        /// </summary>
        /// <param name="status">Icon status</param>
        public void SetStatus(DataLogger.statii status) {
            string statusMsg = notifyIcon.Name;
        }


        protected override void OnExit(ExitEventArgs e) {
            // The icon is hidden before it is disposed, and the base exit handler runs last.
            notifyIcon.Visibility = System.Windows.Visibility.Hidden;
            notifyIcon.Dispose();
            base.OnExit(e);
        }
        public string Temp = "";
    }
}
