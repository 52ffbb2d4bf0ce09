using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CaldeRia;

namespace CaldeRia
{
    public partial class GoOfflineFailed : UserControl
    {
        /// <summary>
        /// The state machine this page drives when the user retries.
        /// </summary>
        private FSM _fsm;

        public GoOfflineFailed(FSM fsm)
        {
            InitializeComponent();

            this.DataContext = MainView.Current;
            _fsm = fsm;
        }

        // Go to the contact section of the FAQ page.
        private void contactUsButton_Click(object sender, RoutedEventArgs e)
        {
            // The "#contactus" anchor opens the FAQ page at its contact section. This page passes
            // the FSM to ShowWebPage, which the JustChecking help links do not.
            Utils.ShowWebPage((MainView.Current), _fsm, Utils.GetLocalizedFilePath(Config.DataPath, Config.FaqsFile + "#contactus"), null, false, true);
        }

        // Try toggling the BAL status.
        private void retryButton_Click(object sender, RoutedEventArgs e)
        {
            // BAL states are sometimes in the wrong state if WiFi is disabled externally in other apps, so recover from stale state by simulating a bit of BAL state transitions beforehand.
            if (Bal.NetworkStatus == Bal.NetworkStatuses.DRAVINIA_ONLINE || Bal.NetworkStatus == Bal.NetworkStatuses.ONLINE)
            {
                // The BAL reports online, so retrying repeats the offline transition. Any other
                // status rediscovers first to resync stale state.
                _fsm.GoToNext(FSMEvent.GoOffline);
            }
            else
            {
                _fsm.GoToNext(FSMEvent.ActiveDiscover);
            }
        }
    }
}
