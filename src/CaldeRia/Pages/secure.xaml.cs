/*
 * Drives the secure screen's reroute combo box: Utils fills it and wires
 * rerouteControl_ItemSelected, the constructor chooses the starting item, and only later picks
 * reach the state machine.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldeRia
{
    /// <summary>
    /// Interaction logic for Secure.xaml
    /// </summary>
    public partial class Secure : UserControl
    {
        private FSM _fsm;

        private bool _initializing;

        public Secure(FSM fsm)
        {
            InitializeComponent();

            _fsm = fsm;

            int selectedIndex = Utils.PopulateRerouteControl(rerouteControl,
                                                             rerouteControl_ItemSelected);

            this.DataContext = MainView.Current;

            // The flag is set before SelectedIndex is assigned and cleared after, so the handler
            // ignores the selection made during construction.
            _initializing = true;

            // If no index comes back, a prompt item is inserted first and selected; because the
            // index was negative, no chosen item is shifted out of place.
            if (selectedIndex < 0) {
                ComboBoxItem reroute = new ComboBoxItem() { Content = Properties.Resources.RerouteItemSelect };
                rerouteControl.Items.Insert(0, reroute);
                selectedIndex = 0;
            }

            rerouteControl.SelectedIndex = selectedIndex;

            _initializing = false;
        }

        /* Event Handlers --------------------------- */

        private void rerouteControl_ItemSelected(object sender, RoutedEventArgs e)
        {
            if (_initializing == false) {
                Bal.ReportUiReasonEx(Constants.UIEventMainViewRerouteSecureButton, Constants.GAEventCUSecureRerouteButton);

                ComboBoxItem rerouteItem = sender as ComboBoxItem;
                // The chosen item's Tag, as a string or null otherwise, names the reroute sent
                // with RerouteSecure.
                _fsm.GoToNext(FSMEvent.RerouteSecure, rerouteItem.Tag as string);
            }
        }
    }
}
