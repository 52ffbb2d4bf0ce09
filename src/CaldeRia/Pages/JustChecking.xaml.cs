/*
 * Terms page shown before going online. The terms checkbox gates both the accept button and the
 * auto-connect checkbox. The help links open local, localized FAQ or EULA pages. Decline restarts
 * discovery. Accept saves the user's choices to Config and Bal and then asks the FSM to go online.
 */
using System.Windows;
using System.Windows.Controls;
using CaldeRia;

namespace CaldeRia
{
    public partial class JustChecking : UserControl
    {
        private FSM _fsm;

        public JustChecking(FSM fsm)
        {
            InitializeComponent();

            this.DataContext = MainView.Current;
            _fsm = fsm;
           
            // The terms box starts checked, so accept and auto-connect start enabled, and
            // auto-connect shows the value Bal currently holds.
            acceptTermsCheckbox.IsChecked = true;
            autoConnectCheckbox.IsEnabled = (bool)acceptTermsCheckbox.IsChecked;
            autoConnectCheckbox.IsChecked = Bal.AutoConnect;
            acceptButton.IsEnabled = (bool)acceptTermsCheckbox.IsChecked;
        }

        private void FAQs_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Utils.ShowWebPage((MainView.Current), null, Utils.GetLocalizedFilePath(Config.DataPath, Config.FaqsFile), null, false, true);
        }

        private void BCA_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Utils.ShowWebPage((MainView.Current), null, Utils.GetLocalizedFilePath(Config.DataPath, "eula.html"), null, false, true);
        }

        private void TOSCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            // One checkbox drives both controls. Unchecking disables them but keeps auto-connect's
            // checked value, which is only stored on accept.
            this.acceptButton.IsEnabled = this.autoConnectCheckbox.IsEnabled = (bool)cb.IsChecked;
        }

        private void TOSHelp_Button_Click(object sender, RoutedEventArgs e)
        {
            Utils.ShowWebPage((MainView.Current), null, Utils.GetLocalizedFilePath(Config.DataPath, Config.FaqsFile + "#tos"), null, false, true);
        }

        private void ACHelpButton_Click(object sender, RoutedEventArgs e)
        {
            Utils.ShowWebPage((MainView.Current), null, Utils.GetLocalizedFilePath(Config.DataPath, Config.FaqsFile + "#autoconnect"), null, false, true);
        }

        private void Decline_Button_Click(object sender, RoutedEventArgs e)
        {
            this._fsm.GoToNext(FSMEvent.Discover); // Go back to the very beginning since user isn't agreeing to anything.
        }

        private void Accept_Button_Click(object sender, RoutedEventArgs e)
        {
            // Set the ClickThrough state here, so that it's typed in the one place it's read.
            Config.ClickThrough = (bool)acceptTermsCheckbox.IsChecked;

            // Set the AutoConnect status in the BAL, so the value is read there regardless of status.
            Bal.AutoConnect = (bool)autoConnectCheckbox.IsChecked;

            // Both settings are written before this call, so they are in place when the FSM
            // handles GoOnline.
            this._fsm.GoToNext(FSMEvent.GoOnline);
        }
    }
}
