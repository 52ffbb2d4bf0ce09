/*
 * The settings page shows and edits user preferences, and each checkbox flips a value held in
 * Config or Bal and reports the change through Bal.ReportUiReason. The constructor loads the four
 * checkboxes from that stored state. The click handlers then toggle the stored value instead of
 * reading the box, so box and setting stay matched only if they start in sync. The software
 * update, config update and config reset each show a spinner while they run, and the software
 * update runs through Utils.Async and comes back to the controls through Utils.Invoke. Username
 * and ConfigVersion read straight through to Config and Bal, and they are refreshed by raising
 * PropertyChanged after something may have changed them. A hidden click sequence on the version
 * label toggles Bal tracing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CaldeRia
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Event: PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // Fields
        private FSM _fsm;

        /// <summary>
        /// Username
        /// </summary>
        public string Username { get { return Config.Username; } }

        /// <summary>
        /// Config Version
        /// </summary>
        public string ConfigVersion { get { return Bal.Support.ConfigVersion; } }

        // Logging Toggle State
        private Boolean _loggingToggleClickLeft = true;
        /// <summary>
        /// Counts the steps left in the hidden logging toggle; it counts down from 7 over
        /// alternating clicks, and _loggingToggleClickLeft says which click is expected next.
        /// </summary>
        private int _loggingToggleCount = 7;

        /// <summary>
        /// Copying Config and Bal into the boxes here is the only sync between them, because the
        /// handlers below invert the stored values blindly; autoConnect can be clicked only while
        /// click-through terms are accepted.
        /// </summary>
        public Settings(FSM fsm)
        {
            InitializeComponent();

            // keep ref to FSM
            _fsm = fsm;

            // Init client version labelText
            clientVersion.Content = String.Format(Properties.Resources.ClientVersionFormat,
                                                    Version.VersionNumber,
                                                    Bal.Support.SCCCode);

            // Init checkbox states
            notifyWifiDetected.IsChecked = Config.Notify;
            enableSounds.IsChecked = Config.PlaySounds;
            acceptTerms.IsChecked = Config.ClickThrough;
            autoConnect.IsEnabled = Config.ClickThrough;
            autoConnect.IsChecked = Bal.AutoConnect;

            // Current Wi-Fi (Hotspot) label
            currentHotspot.Content = Bal.Support.Ssid;

            // When Bal reports no free networks the terms and auto-connect controls are hidden,
            // and their grid rows are dropped as well; RemoveRange(3, 2) needs at least five row
            // definitions or it throws.
            if (!Bal.FreeNetworks) {
                acceptTerms.Visibility = Visibility.Collapsed;
                acceptTermsHelp.Visibility = Visibility.Collapsed;

                autoConnect.Visibility = Visibility.Collapsed;
                autoConnectHelp.Visibility = Visibility.Collapsed;

                // Only want to remove rows 3 and 4
                settingsGrid.RowDefinitions.RemoveRange(3, 2);
            }
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            // Reports the help event, then opens the localized FAQ file from the data folder;
            // unlike the other help buttons, this one passes no FSM.
            Bal.ReportUiReason( Constants.UIEventSettingsHelp );
            Utils.ShowWebPage( MainView.Current, null, 
                                Utils.GetLocalizedFilePath(Config.DataPath, Config.FaqsFile), 
                                null, false, true );
        }

        private void usernameHyperlink_Click(object sender, RoutedEventArgs e)
        {
            Bal.ReportUiReason( Constants.UIEventSettingsEditUsernamePwd );
            Utils.ShowCredentialsDialog(MainView.Current, _fsm);
            // Bindings then re-read Username, which returns Config.Username, because the
            // credentials dialog may have changed it.
            OnPropertyChanged("Username");
        }

        private void clientVersionHelpButton_Click(object sender, RoutedEventArgs e)
        {
            Bal.ReportUiReason( Constants.UIEventSettingsAbout );
            Utils.ShowAboutDialog( MainView.Current );
        }

        private void notifyWifiDetected_Click(object sender, RoutedEventArgs e)
        {
            // Inverts the stored flag. The report is the settings prefix plus the box's Tag plus
            // _ON or _OFF, so a box tagged X that ends checked reports prefix + "X_ON".
            Config.Notify = !Config.Notify;
            CheckBox theCheckBox = sender as CheckBox;
            Bal.ReportUiReason( Constants.UIEventSettingsPrefix + theCheckBox.Tag + "_"
                                 + (theCheckBox.IsChecked.Value ? "ON" : "OFF") );
        }
        private void enableSounds_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same toggle-and-report pattern as notifyWifiDetected, applied to sound
            // playback.
            Config.PlaySounds = !Config.PlaySounds;
            CheckBox theCheckBox = sender as CheckBox;
            Bal.ReportUiReason( Constants.UIEventSettingsPrefix + theCheckBox.Tag + "_"
                                 + (theCheckBox.IsChecked.Value ? "ON" : "OFF") );
        }

        private void acceptTerms_Click(object sender, RoutedEventArgs e)
        {
            Config.ClickThrough = !Config.ClickThrough;

            // Unticking the terms forces AutoConnect off. Ticking them keeps AutoConnect at its
            // current value, which stays false after an earlier untick, so the user has to turn it
            // on again.
            Bal.AutoConnect = Config.ClickThrough ? Bal.AutoConnect : false;

            // The autoConnect box shows the value after any forcing, and it is clickable only
            // while the terms are accepted.
            autoConnect.IsChecked = Bal.AutoConnect;
            autoConnect.IsEnabled = Config.ClickThrough;
            CheckBox theCheckBox = sender as CheckBox;
            Bal.ReportUiReason( Constants.UIEventSettingsPrefix + theCheckBox.Tag + "_"
                                 + (theCheckBox.IsChecked.Value ? "ON" : "OFF") );
        }
        
        private void acceptTermsHelpButton_Click(object sender, RoutedEventArgs e)
        {
            Bal.ReportUiReason( Constants.UIEventSettingsMoreInfoTOS );
            // Opens the same FAQ file at its tos anchor, and unlike helpButton it passes the FSM
            // along.
            Utils.ShowWebPage( MainView.Current, _fsm, 
                                Utils.GetLocalizedFilePath(Config.DataPath, Config.FaqsFile+"#tos"), 
                                    null, false, true );
        }
        private void autoConnect_Click(object sender, RoutedEventArgs e)
        {
            // Flips Bal.AutoConnect directly; the user can reach this only while the box is
            // enabled, that is, while Config.ClickThrough is true.
            Bal.AutoConnect = !Bal.AutoConnect;
            CheckBox theCheckBox = sender as CheckBox;
            Bal.ReportUiReason( Constants.UIEventSettingsPrefix + theCheckBox.Tag + "_"
                                 + (theCheckBox.IsChecked.Value ? "ON" : "OFF") );
        }

        private void autoConnectHelpButton_Click(object sender, RoutedEventArgs e)
        {
            Bal.ReportUiReason( Constants.UIEventSettingsAutoConnectHelp );
            // Works like the terms help, but opens the FAQ at the autoconnect anchor.
            Utils.ShowWebPage( MainView.Current, _fsm, 
                                Utils.GetLocalizedFilePath(Config.DataPath, Config.FaqsFile+"#autoconnect"), 
                                    null, false, true );
        }

        /// <summary>
        /// Disabling the button first keeps a second update from starting while one is running; the
        /// button comes back only after UpdateSoftware returns.
        /// </summary>
        private void updateSoftware_Click(object sender, RoutedEventArgs e)
        {
            // disable the button during the update
            updateSoftwareButton.IsEnabled = false;

            // run this as a background operation
            Utils.Async(delegate()
            {
                // indicate we are in progress
                Utils.Invoke(delegate()
                {
                    // The background delegate changes the spinner and button through Utils.Invoke
                    // because WPF controls belong to the UI thread.
                    StartProgress(updateSoftwareSpinner);
                });

                // Perform the update
                MainView.Current.SoftwareUpdater.UpdateSoftware();

                // indicate we are done
                Utils.Invoke(delegate()
                {
                    StopProgress(updateSoftwareSpinner);

                    // re-enable the button
                    updateSoftwareButton.IsEnabled = true;
                });
            });
        }

        /// <summary>
        /// The button is hidden rather than disabled until Bal.Update reports back, and the
        /// completion delegate then restores it and the spinner through Utils.Invoke.
        /// </summary>
        private void updateConfigButton_Click(object sender, RoutedEventArgs e)
        {
            // hide the button
            updateConfigButton.Visibility = Visibility.Collapsed;

            // show the progress control
            StartProgress(updateConfigSpinner);

            ManualConfigUpdate(delegate()
            {
                Utils.Invoke(delegate()
                {
                    // hide the progress control
                    StopProgress(updateConfigSpinner);

                    // restore the button
                    updateConfigButton.Visibility = Visibility.Visible;

                    // notify that the config version changed
                    OnPropertyChanged("ConfigVersion");
                });
            });

        }

        /// <summary>
        /// Unlike the update handlers, the reset runs on the UI thread from start to finish. The
        /// confirmation box and Bal.RestoreDefaults both hold this handler until they return, and
        /// the spinner and button are restored whether the answer is Yes or No.
        /// </summary>
        private void resetConfigButton_Click(object sender, RoutedEventArgs e)
        {
            // disable the button during the update
            resetHotspotsButton.IsEnabled = false;

            // start the spinner
            StartProgress(resetConfigSpinner);

            // Prompt the user
            MessageBoxResult result = MessageBox.Show(
                 Properties.Resources.ConfigResetConfirmation,
                 Properties.Resources.ConfigResetConfirmationTitle,
                 MessageBoxButton.YesNo,
                 MessageBoxImage.Warning,
                 MessageBoxResult.Cancel);

            // If accepted, then reset the config version and fetch the config file
            // to effectively reset the config file to its original state.
            if (result == MessageBoxResult.Yes)
            {
                // A single message box reports success or failure from the RestoreDefaults result,
                // and ConfigVersion is re-announced only after a Yes.
                MessageBox.Show((Bal.RestoreDefaults() == Bal.Errors.Ok) ? 
                                    Properties.Resources.ConfigResetComplete :
                                    Properties.Resources.ConfigResetFailed, 
                                Properties.Resources.ConfigResetTitle);

                // notify that the config version changed
                OnPropertyChanged("ConfigVersion");
            }

            // stop the spinner
            StopProgress(resetConfigSpinner);

            // re-enable the button
            resetHotspotsButton.IsEnabled = true;
        }

        /// <summary>
        /// Gives Bal.Update a callback that receives its error code, tells the user the outcome,
        /// and then runs the caller's completion.
        /// </summary>
        private void ManualConfigUpdate(ZeroAction completion)
        {
            Bal.Update(delegate( Bal.Errors err ) 
            {
                // Inform the user.
                MessageBox.Show((err == Bal.Errors.Ok) ?
                                    CaldeRia.Properties.Resources.ConfigUpdateComplete :
                                    CaldeRia.Properties.Resources.ConfigUpdateFailed,
                                CaldeRia.Properties.Resources.ConfigUpdateTitle);

                // Completion runs after both success and failure, so the caller's UI restore
                // happens either way.
                completion();
            });
        }

        /// <summary>
        /// The spinner is made visible before it starts animating; StopProgress does the same two
        /// steps in reverse.
        /// </summary>
        private void StartProgress(AnimatedGIFControl spinner)
        {
            // show the progress control
            spinner.Visibility = Visibility.Visible;

            // start the spinner
            spinner.StartAnimation();
        }

        private void StopProgress(AnimatedGIFControl spinner)
        {
            // stop the spinner
            spinner.StopAnimation();

            // hide the progress control
            spinner.Visibility = Visibility.Collapsed; ;
        }


        private void OnPropertyChanged(string name)
        {
            // Copying the handler first means that an unsubscribe between the null check and the
            // call can't cause a null reference.
            var handler = this.PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }

        // "trace/logging control" code
        private void clientVersion_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A left click counts only when a left click is expected and Ctrl is held; any other
            // left click is ignored and progress is kept.
            if (_loggingToggleClickLeft)
            {
                // Require Ctrl and click for this to count (not just any old left-click)
                if ( Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) )
                {
                    _loggingToggleCount--;
                    _loggingToggleClickLeft = false;
                    // Traced from 7: left 6, right 5, left 4, right 3, left 2, right 1, left 0. So
                    // four Ctrl+left clicks with three plain right clicks between them toggle
                    // tracing, and zero is only ever reached here.
                    if (_loggingToggleCount == 0)
                    {
                        Bal.ToggleTrace();

                        // The box shows the Bal.Logging value after the toggle, and the sequence
                        // then restarts from 7 and waits for a left click.
                        MessageBox.Show("Logging enabled: " + Bal.Logging, "Logging Toggle",
                            MessageBoxButton.OK);

                        /* Reset logging control for next time */
                        _loggingToggleClickLeft = true;
                        _loggingToggleCount = 7;
                    }
                }
            }
        }

        private void clientVersion_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            /* A right-click without Ctrl, after a Ctrl+left-click, counts as the next step */
            if (!_loggingToggleClickLeft && !(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // This handler only lowers the even counts 6, 4 and 2 to odd ones, so it never
                // hits zero; the toggle check lives only in the left-click handler.
                _loggingToggleCount--;
                _loggingToggleClickLeft = true;
            }
        }

    }
}
