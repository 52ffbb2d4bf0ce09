/*
 * Builds seven screens, each a ConnectTabChild filling the tab and added hidden; showing any one
 * of them later hides the others.
 */
using System.Windows.Forms;

namespace winboingo
{
    /// <summary>
    /// The connect tab of the UiForm: the status panel and the screens that take its place.
    /// </summary>
    public class ConnectTabControl : UserControl
    {
        internal LoginStatusControl loginStatus;
        internal JustChecking justChecking;
        internal EmbeddedBrowser webBrowser;
        internal CaptchaControl captcha;
        /// <summary>
        /// Same type as captcha, but constructed with false instead of true.
        /// </summary>
        internal CaptchaControl textCaptcha;
        internal AskTell askTell;
        internal Whoops whoops;

        public ConnectTabControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.loginStatus = new LoginStatusControl();
            this.justChecking = new JustChecking();
            this.webBrowser = new EmbeddedBrowser();
            this.captcha = new CaptchaControl(true);
            this.textCaptcha = new CaptchaControl(false);
            this.askTell = new AskTell();
            this.whoops = new Whoops();
            this.SuspendLayout();
            // 
            // the children fill the tab; the UiForm shows one of them
            // 
            this.loginStatus.Name = "loginStatus";
            this.justChecking.Name = "justChecking";
            this.webBrowser.Name = "webBrowser";
            this.captcha.Name = "captcha";
            this.textCaptcha.Name = "textCaptcha";
            this.askTell.Name = "askTell";
            this.whoops.Name = "whoops";
            foreach (ConnectTabChild child in new ConnectTabChild[] { loginStatus, justChecking, webBrowser, captcha, textCaptcha, askTell, whoops })
            {
                child.Dock = DockStyle.Fill;
                child.Location = new System.Drawing.Point(0, 0);
                child.Margin = new Padding(0);
                child.Size = new System.Drawing.Size(396, 415);
                child.Visible = false;
                this.Controls.Add(child);
            }
            // 
            // ConnectTabControl
            // 
            this.Name = "ConnectTabControl";
            this.Size = new System.Drawing.Size(396, 415);
            this.ResumeLayout(false);
        }
    }
}
