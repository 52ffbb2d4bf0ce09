/*
 * Shows the go-secure-failed screen: the creator sets the action text, Loaded copies it into the
 * view, and each button logs an event before opening help or driving the state machine.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldeRia
{
    /// <summary>
    /// Interaction logic for GoSecureFailed.xaml
    /// </summary>
    public partial class GoSecureFailed : UserControl
    {
        private FSM _fsm;

        /// <summary>
        /// This must be set before the control loads, because it is read only once, in
        /// UserControl_Loaded, so later changes do not appear.
        /// </summary>
        public string ActionDescriptionText { get; set; }

        public GoSecureFailed(FSM fsm)
        {
            InitializeComponent();

            this.DataContext = MainView.Current;

            _fsm = fsm;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            actionDescriptionText.Text = ActionDescriptionText;
        }

        private void contactUsButton_Click(object sender, RoutedEventArgs e)
        {
            Bal.ReportUiReasonEx(null, Constants.GAEventCUGoSecureFailedContactUsButton);

            // Opens the contact-us anchor of the FAQ page under the data path, passing the state
            // machine along.
            Utils.ShowWebPage(MainView.Current, _fsm, Config.DataPath + "faqs.html#contactus", "", false, true);
        }

        private void retryButton_Click(object sender, RoutedEventArgs e)
        {
            Bal.ReportUiReasonEx(null, Constants.GAEventCUGoSecureFailedRetryButton);

            // A retry is sent only when one of the two online statuses holds, and any other status
            // falls back to active discovery.
            if (Bal.NetworkStatus == Bal.NetworkStatuses.DRAVINIA_ONLINE || Bal.NetworkStatus == Bal.NetworkStatuses.ONLINE)
            {
                _fsm.GoToNext(FSMEvent.RetrySecure);
            }
            else
            {
                _fsm.GoToNext(FSMEvent.ActiveDiscover);
            }
        }
    }
}
