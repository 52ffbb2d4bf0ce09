/*
 * Asks for a text answer and closes itself after a given number of seconds. The buttons set
 * DialogResult, but a timeout clears the text and closes without setting it, so TellValue then
 * gives back no answer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CaldeRia
{
    public partial class AskTellDialog : Window
    {
        public AskTellDialog(int timeout)
        {
            InitializeComponent();

            DispatcherTimer dTimer = new DispatcherTimer();
            dTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            // The timeout is in whole seconds, so 30 gives a 30-second interval. Stopping the
            // timer on Closed keeps it from ticking after the window is gone.
            dTimer.Interval = new TimeSpan(0, 0, 0, timeout);
            dTimer.Start();
            Closed += (sender, e) => dTimer.Stop();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Connect_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            tellTextBox.Text = null;
            this.Close();
        }

        public string TellValue
        {
            get { return tellTextBox.Text; }
        }
    }
}
