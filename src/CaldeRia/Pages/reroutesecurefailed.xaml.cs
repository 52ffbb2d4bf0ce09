/*
 * Shows the reroute-secure-failed screen: the creator fills ActionDescriptionText, Loaded copies
 * it into the view once, and each button logs an event before opening help or moving the state
 * machine.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldeRia
{
    /// <summary>
    /// Interaction logic for RerouteSecureFailed.xaml
    /// </summary>
    public partial class RerouteSecureFailed : UserControl
    {
        private FSM _fsm;

        /// <summary>
        /// This is read only in UserControl_Loaded, so it must be set before the control loads.
        /// </summary>
        public string ActionDescriptionText { get; set; }

        public RerouteSecureFailed(FSM fsm)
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
            Bal.ReportUiReasonEx(null, Constants.GAEventCURerouteSecureFailedContactUsButton);

            // Opens the contact-us anchor of the FAQ page under the data path.
            Utils.ShowWebPage(MainView.Current, _fsm, Config.DataPath + "faqs.html#contactus", "", false, true);
        }

        private void retryButton_Click(object sender, RoutedEventArgs e)
        {
            Bal.ReportUiReasonEx(null, Constants.GAEventCURerouteSecureFailedRetryButton);

            // Only the two online statuses retry with RetrySecure, and any other network status
            // returns to active discovery.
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
