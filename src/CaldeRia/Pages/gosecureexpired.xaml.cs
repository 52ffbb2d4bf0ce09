/*
 * Shows the go-secure-expired screen, where each of the two buttons logs its own UI event and then
 * moves the shared state machine on.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldeRia
{
    /// <summary>
    /// Interaction logic for GoSecureExpired.xaml
    /// </summary>
    public partial class GoSecureExpired : UserControl
    {
        private FSM _fsm;

        public GoSecureExpired(FSM fsm)
        {
            InitializeComponent();

            this.DataContext = MainView.Current;

            _fsm = fsm;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel sends the state machine back to active discovery.
            Bal.ReportUiReasonEx(null, Constants.GAEventCUGoSecureExpiredCancelButton);

            _fsm.GoToNext(FSMEvent.ActiveDiscover);
        }

        private void continueButton_Click(object sender, RoutedEventArgs e)
        {
            // Continue sends the state machine the GoSecure event again.
            Bal.ReportUiReasonEx(null, Constants.GAEventCUGoSecureExpiredContinueButton);

            _fsm.GoToNext(FSMEvent.GoSecure);
        }
    }
}
