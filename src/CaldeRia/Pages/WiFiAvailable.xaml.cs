/*
 * The Wi-Fi-available page binds to the main view, and its connect button sends the shared FSM a
 * GoOnline event.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldeRia
{
    /// <summary>
    /// Connecting page
    /// </summary>
    public partial class WiFiAvailable : UserControl
    {
        // Fields
        private FSM _fsm;

        public WiFiAvailable(FSM fsm)
        {
            InitializeComponent();
            DataContext = MainView.Current;
            
            // Keep reference to FSM
            _fsm = fsm;
        }

        private void connectButton_Click(object sender, RoutedEventArgs e)
        {
            // Connecting is left to the FSM's transition for GoOnline.
            _fsm.GoToNext(FSMEvent.GoOnline);
        }
    }
}
