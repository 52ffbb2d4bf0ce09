/*
 * Pre-connect prompt panel that asks the user to accept terms and optionally enable auto-connect.
 * Each time it becomes visible, the terms box is reset to checked and auto-connect to unchecked.
 * Unchecking terms disables both Continue and the auto-connect box through ToggleAccept. Continue
 * stores both choices in Bal.AutoConnect and Program.ClickThrough before calling ConnectAction,
 * while Cancel stores nothing; both then show the parent's loginStatus.
 */
using System;
using System.Windows.Forms;
using winboingo.Properties;

namespace winboingo
{
	public partial class JustChecking : ConnectTabChild
	{
		public JustChecking()
		{
			InitializeComponent();

            // Design-time instances skip the KillAuto check, so the designer always shows the
            // auto-connect controls.
            if (!Program.DesignMode && Program.KillAuto)
            {
                checkBoxAuto.Visible = false;
                buttonAutoconnectHelp.Visible = false;
            }

            buttonAcceptHelp.DepressedImage = Resources.HelpQuestionNormal;
            buttonAcceptHelp.BaseImage = Resources.HelpQuestionDepressed;
            buttonAcceptHelp.MouseOverImage = Resources.HelpQuestionDepressed;

            buttonAutoconnectHelp.DepressedImage = Resources.HelpQuestionNormal;
            buttonAutoconnectHelp.BaseImage = Resources.HelpQuestionDepressed;
            buttonAutoconnectHelp.MouseOverImage = Resources.HelpQuestionDepressed;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
            {
                // Setting Checked to true raises CheckedChanged only when it was false, which runs
                // ToggleAccept and re-enables Continue.
                checkBoxClickThrough.Checked = true;
                checkBoxAuto.Checked = false;
            }
            
            base.OnVisibleChanged(e);
        }

        private void buttonAutoconnectHelp_Click(object sender, EventArgs e)
        {
            EulaForm.Pop("help.html#autoconnect");
        }

        private void buttonAcceptHelp_Click(object sender, EventArgs e)
        {
            EulaForm.Pop("help.html#tos");
        }

		private void showFaq(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Link names other than "0" and "1" open nothing.
			switch (e.Link.Name)
			{
				case "0":
					EulaForm.Pop("help.html");
					return;

				case "1":
					EulaForm.Pop("eula.html");
					return;
			}
		}

        private void ToggleAccept(object sender, EventArgs e)
        {
            buttonContinue.Enabled = checkBoxAuto.Enabled = checkBoxClickThrough.Checked;
        }

        private void Continue(object sender, EventArgs e)
        {
            Bal.AutoConnect = checkBoxAuto.Checked;
            Program.ClickThrough = checkBoxClickThrough.Checked;
            Program.MainView.ConnectAction();
            Parent.loginStatus.Visible = true;
        }

        private void Cancel(object sender, EventArgs e)
        {
            Parent.loginStatus.Visible = true;
        }
    }
}
