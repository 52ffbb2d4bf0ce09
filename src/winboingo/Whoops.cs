/*
 * Failure screen of the connect tab: its owner sets BodyMessage, Retry hands off to
 * Program.MainView and returns to the login status screen, and the contact link shows the embedded
 * browser and calls its ContactUs.
 */
using System;
using System.Windows.Forms;

namespace winboingo
{
    /// <summary>
    /// The "whoops" screen: a failure (BodyMessage), Retry, and a link to the contact page.
    /// </summary>
    public class Whoops : ConnectTabChild
    {
        private Label labelHeader;
        private Label labelBody;
        private LinkLabel linkContact;
        private DraviniaButton buttonRetry;

        public Whoops()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.labelHeader = new System.Windows.Forms.Label();
            this.labelBody = new System.Windows.Forms.Label();
            this.linkContact = new System.Windows.Forms.LinkLabel();
            this.buttonRetry = new DraviniaButton();
            this.SuspendLayout();
            // 
            // labelHeader
            // 
            this.labelHeader.BackColor = System.Drawing.Color.Transparent;
            this.labelHeader.Font = new System.Drawing.Font("Arial", 20F, System.Drawing.FontStyle.Bold);
            this.labelHeader.ForeColor = System.Drawing.Color.FromArgb(213, 43, 30);
            this.labelHeader.Location = new System.Drawing.Point(25, 33);
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.Size = new System.Drawing.Size(346, 45);
            this.labelHeader.Text = "WHOOPS_MESSAGE";
            this.labelHeader.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelBody
            // 
            this.labelBody.BackColor = System.Drawing.Color.Transparent;
            this.labelBody.Font = new System.Drawing.Font("Verdana", 12F);
            this.labelBody.ForeColor = System.Drawing.Color.FromArgb(102, 102, 102);
            this.labelBody.Location = new System.Drawing.Point(40, 90);
            this.labelBody.Name = "labelBody";
            this.labelBody.Size = new System.Drawing.Size(313, 160);
            this.labelBody.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // linkContact
            // 
            this.linkContact.BackColor = System.Drawing.Color.Transparent;
            this.linkContact.Font = new System.Drawing.Font("Verdana", 9F);
            this.linkContact.ForeColor = System.Drawing.Color.FromArgb(102, 102, 102);
            this.linkContact.LinkColor = System.Drawing.Color.FromArgb(213, 43, 30);
            this.linkContact.Location = new System.Drawing.Point(40, 270);
            this.linkContact.Name = "linkContact";
            this.linkContact.Size = new System.Drawing.Size(313, 40);
            this.linkContact.TabIndex = 1;
            this.linkContact.TabStop = true;
            this.linkContact.Text = "WHOOPS_CONTACT";
            this.linkContact.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ContactUs);
            // 
            // buttonRetry
            // 
            this.buttonRetry.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold);
            this.buttonRetry.Location = new System.Drawing.Point(34, 348);
            this.buttonRetry.Name = "buttonRetry";
            this.buttonRetry.Size = new System.Drawing.Size(328, 42);
            this.buttonRetry.TabIndex = 0;
            this.buttonRetry.Text = "WHOOPS_RETRY";
            this.buttonRetry.UseVisualStyleBackColor = true;
            this.buttonRetry.Click += new System.EventHandler(this.Retry);
            // 
            // Whoops
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Transparent;
            this.BackgroundImage = global::winboingo.Properties.Resources.whoops_bg;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.Controls.Add(this.labelHeader);
            this.Controls.Add(this.labelBody);
            this.Controls.Add(this.linkContact);
            this.Controls.Add(this.buttonRetry);
            this.Name = "Whoops";
            this.Size = new System.Drawing.Size(396, 415);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Passes straight through to labelBody's text.
        /// </summary>
        internal string BodyMessage
        {
            get { return labelBody.Text; }
            set { labelBody.Text = value; }
        }

        private void Retry(object sender, EventArgs e)
        {
            Program.MainView.Retry();
            // Showing loginStatus hides this screen, because ConnectTabChild hides its sibling
            // screens when one is shown.
            Parent.loginStatus.Visible = true;
        }

        private void ContactUs(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Parent.webBrowser.Visible = true;
            Parent.webBrowser.ContactUs();
        }
    }
}
