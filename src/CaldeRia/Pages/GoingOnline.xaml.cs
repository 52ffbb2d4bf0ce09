/*
 * The going-online page binds to the main view and has one action: its cancel button sends the
 * shared FSM a GoingOnlineCanceling event.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldeRia
{
    /// <summary>
    /// Interaction logic for GoingOnline.xaml
    /// </summary>
    public partial class GoingOnline : UserControl
    {
        private FSM _fsm;

        public GoingOnline(FSM fsm)
        {
            InitializeComponent();
            DataContext = MainView.Current;

            // Keep reference to FSM
            _fsm = fsm;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling is left to the FSM's transition for this event.
            _fsm.GoToNext(FSMEvent.GoingOnlineCanceling);
        }
    }
}
