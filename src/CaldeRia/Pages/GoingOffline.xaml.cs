/*
 * Shows the going-offline page bound to the current main view; its cancel button sends
 * GoingOfflineCanceling to the FSM.
 */
using System.Windows;
using System.Windows.Controls;

// Render current transition state: Going Offline.

namespace CaldeRia
{ 
    public partial class GoingOffline : UserControl
    {
        private FSM _fsm;

        public GoingOffline(FSM fsm)
        {
            InitializeComponent();

            DataContext = MainView.Current;

            _fsm = fsm;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            _fsm.GoToNext(FSMEvent.GoingOfflineCanceling);
        }
    }
}
