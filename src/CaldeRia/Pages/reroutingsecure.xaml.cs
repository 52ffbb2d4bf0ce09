/*
 * Shows the rerouting-secure screen and, once loaded, sets its status title from the current VPN
 * connection state.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldeRia
{
    /// <summary>
    /// Interaction logic for ReroutingSecure.xaml
    /// </summary>
    public partial class ReroutingSecure : UserControl
    {
        private FSM _fsm;

        public ReroutingSecure(FSM fsm)
        {
            InitializeComponent();

            this.DataContext = MainView.Current;

            _fsm = fsm;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A connected VPN gets the rerouting title, and without one the title reports a failed
            // secure reroute; the title is chosen only once, at load.
            if (Bal.IsVPNConnected.Value)
            {
                statusTitle.Content = Properties.Resources.StatusTitleReroutingSecure;
            }
            else
            {
                statusTitle.Content = Properties.Resources.StatusTitleSecureRerouteFailed;
            }
        }
    }
}
