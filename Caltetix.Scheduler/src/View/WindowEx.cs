/*
 * Base window that parks itself near the bottom-right corner of the primary screen and logs its
 * first load and activation, using a one-shot flag so the activation is logged once.
 */
using NLog;
using System;
using System.Windows;
using System.Windows.Forms;

namespace Caltetix.Scheduler.View {
    public class WindowEx : Window {
        protected static Logger _logger = LogManager.GetLogger("*");

        private bool _oneShot;

        public WindowEx() { }

        public void Locate() {
            this.ResizeMode = ResizeMode.NoResize;

            foreach (Screen myScreen in Screen.AllScreens) {
                if (myScreen.Primary) {
                    // Places the right and bottom edges 100 units inside the primary working area,
                    // so Width and Height must already hold numbers when Locate runs.
                    this.Left = myScreen.WorkingArea.Right - (this.Width + 100);
                    this.Top = myScreen.WorkingArea.Bottom - (this.Height + 100);
                }
            }

            this.ShowInTaskbar = false;
        }

        private void WindowEx_Loaded(object sender, RoutedEventArgs e) {
            _logger.Debug("Loaded event happened!");
            this.OnActivated(new EventArgs());
        }

        private void WindowEx_Activated(object sender, EventArgs e) {
            // Once the first activation has set the flag, every later activation returns here.
            if (_oneShot) { return; }

            _logger.Debug("Activated event happened!");

            _oneShot = true;
        }
    }
}
