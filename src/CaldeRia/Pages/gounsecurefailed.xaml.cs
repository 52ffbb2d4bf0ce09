/*
 * Shows the go-unsecure-failed screen, where each button logs its own UI event before opening help
 * or acting on the state machine.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldeRia
{
    /// <summary>
    /// Interaction logic for GoUnsecureFailed.xaml
    /// </summary>
    public partial class GoUnsecureFailed : UserControl
    {
        private FSM _fsm;

        public GoUnsecureFailed(FSM fsm)
        {
            InitializeComponent();

            this.DataContext = MainView.Current;

            _fsm = fsm;
        }

        private void contactUsButton_Click(object sender, RoutedEventArgs e)
        {
            Bal.ReportUiReasonEx(null, Constants.GAEventCUGoUnsecureFailedContactUsButton);

            // Opens the contact-us section of the FAQ page found under the data path.
            Utils.ShowWebPage(MainView.Current, _fsm, Config.DataPath + "faqs.html#contactus", "", false, true);
        }

        private void retryButton_Click(object sender, RoutedEventArgs e)
        {
            Bal.ReportUiReasonEx(null, Constants.GAEventCUGoUnsecureFailedRetryButton);

            // With either online status, the retry fires GoUnsecure directly, and otherwise
            // control goes back to active discovery.
            if (Bal.NetworkStatus == Bal.NetworkStatuses.DRAVINIA_ONLINE || Bal.NetworkStatus == Bal.NetworkStatuses.ONLINE)
            {
                _fsm.GoToNext(FSMEvent.GoUnsecure);
            }
            else
            {
                _fsm.GoToNext(FSMEvent.ActiveDiscover);
            }
        }
    }
}
