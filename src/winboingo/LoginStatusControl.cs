/*
 * Shows the connection status panel. UpdateData copies the current message, button labels and
 * spinner flag from Program.MainView into the label or embedded browser and the two buttons. The
 * click handlers send the user's choice back to the same MainView. The panel reflects MainView
 * only when UpdateData is called.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using winboingo.Properties;

namespace winboingo {
    public partial class LoginStatusControl : ConnectTabChild {
        public LoginStatusControl() : base() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Two visible buttons are each 164 wide. A lone button is 328 wide, the width of two
        /// buttons side by side.
        /// </summary>
        private readonly Size TwoButtonSize = new Size { Width = 164, Height = 42 };
        private readonly Size OneButtonSize = new Size { Width = 328, Height = 42 };

        private void MainViewConnectAction(object sender, EventArgs e) {
            // spam safety handled by UI lockout
            if (Program.MainView.VpnCancelAvailable) {
                Program.MainView.VpnCancel();
            } else {
                Program.MainView.ConnectAction();
            }
        }

        private void MainViewVpnAction(object sender, EventArgs e) {
            Program.MainView.VpnAction();
        }

        internal void UpdateData() {
            if (Program.MainView.MessageLabelIsHtml) {
                this.webBrowserConnectMessage.ForceHtml = String.Format(Resources.BMS_HTML_WRAPPER, Program.MainView.MessageLabel);
            } else {
                string text = Program.MainView.CycleMessage ?? Program.MainView.MessageLabel;
                // A progress line is added only while the spinner shows and a maximum is known.
                // For example, value 3 and max 10 are formatted through BUBBLE_PROGRESS, two line
                // breaks below the message.
                if (Program.MainView.Spinner && Program.MainView.ProgressMax > 0) {
                    text += "\n\n" + String.Format(Resources.BUBBLE_PROGRESS, Program.MainView.ProgressValue, Program.MainView.ProgressMax);
                }
                labelConnectMessage.Text = text;
            }

            this.webBrowserConnectMessage.Visible = Program.MainView.MessageLabelIsHtml;
            this.labelConnectMessage.Visible = !Program.MainView.MessageLabelIsHtml;

            int nbuttons = 0;
            if (Program.MainView.VpnCancelAvailable) {
                // special button to let user cancel connecting
                nbuttons++;
                this.buttonConnect.Text = Resources.VPN_CANCEL;
                this.buttonConnect.Visible = true;
            } else if (Program.MainView.ConnectActionLabel != null) {
                nbuttons++;
                this.buttonConnect.Text = Program.MainView.ConnectActionLabel;
                this.buttonConnect.Visible = true;
            } else {
                this.buttonConnect.Text = "";
                this.buttonConnect.Visible = false;
            }

            if (Program.MainView.VPNActionLabel != null) {
                nbuttons++;
                this.buttonVpn.Text = Program.MainView.VPNActionLabel;
                this.buttonVpn.Visible = true;
            } else {
                this.buttonVpn.Visible = false;
                this.buttonVpn.Text = "";
            }

            // Both buttons get the same size even when one is hidden. With two visible buttons
            // each is 164 wide; with zero or one, each is 328.
            this.buttonConnect.Size = this.buttonVpn.Size = nbuttons == 2 ? TwoButtonSize : OneButtonSize;

            if (Program.MainView.Spinner) {
                this.Spinner.Visible = true;
            } else {
                this.Spinner.Visible = false;
            }
        }
    }
}
