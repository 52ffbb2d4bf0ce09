/*
 * Failure page shown after a go-online attempt, with a description text supplied by the caller, a
 * link to the FAQ contact section and a retry button. The retry chooses its FSM event from the
 * network Bal reports as available.
 */
using System.Windows;
using System.Windows.Controls;
using CaldeRia;

namespace CaldeRia
{
    public partial class GoOnlineFailed : UserControl
    {
        private FSM _fsm;

        public string ActionDescriptionText { get; set; } // Set in the MainView to pass FSM data.

        public GoOnlineFailed(FSM fsm)
        {
            InitializeComponent();

            this.DataContext = MainView.Current;
            _fsm = fsm;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This copy runs at Loaded because the property can only be set after the constructor.
            // A later change to the property does not update the text.
            actionDescriptionText.Text = ActionDescriptionText;
        }

        // Go to the contact section of the FAQ page.
        private void contactUsButton_Click(object sender, RoutedEventArgs e)
        {
            Utils.ShowWebPage((MainView.Current), _fsm, Utils.GetLocalizedFilePath(Config.DataPath, Config.FaqsFile + "#contactus"), null, false, true);
        }

        // Retry the appropriate connection attempt based on current connected state.
        private void retryButton_Click(object sender, RoutedEventArgs e)
        {
            // With no network at all, retry goes back to discovery; any other network type retries
            // going online directly.
            switch (Bal.AvailableNetwork)
            {
                case Bal.NetworkTypes.NONE:
                    {
                        _fsm.GoToNext(FSMEvent.ActiveDiscover);
                        break;
                    }
                default:
                    {
                        _fsm.GoToNext(FSMEvent.GoOnline);
                        break;
                    }
            }
        }
    }
}
