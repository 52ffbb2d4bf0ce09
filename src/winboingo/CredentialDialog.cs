/*
 * Collects a username and password: on load it fills both boxes from Program.Username and
 * Program.Password, and OK writes them back and sets Program.Activated. An empty field on OK
 * clears all three and closes with DialogResult.No. Cancel or Escape closes with Cancel and leaves
 * the stored values untouched.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace winboingo
{
    public class CredentialDialog : Form
    {
        IContainer components;
        Label staticUsername;
        Label staticPassword;
        TextBox textBoxUsername;
        TextBox textBoxPassword;
        Button buttonCancel;
        Button buttonOK;
        Label staticCredentialText;
        Label staticUsernameHint;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.staticUsername = new System.Windows.Forms.Label();
            this.staticPassword = new System.Windows.Forms.Label();
            this.textBoxUsername = new System.Windows.Forms.TextBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.staticCredentialText = new System.Windows.Forms.Label();
            this.staticUsernameHint = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // staticUsername
            // 
            this.staticUsername.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.staticUsername.Location = new System.Drawing.Point(27, 73);
            this.staticUsername.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.staticUsername.Name = "staticUsername";
            this.staticUsername.Size = new System.Drawing.Size(91, 17);
            this.staticUsername.TabIndex = 0;
            this.staticUsername.Text = "CREDENTIAL_POPUP_USERNAME_LABEL";
            // 
            // staticPassword
            // 
            this.staticPassword.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.staticPassword.Location = new System.Drawing.Point(27, 133);
            this.staticPassword.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.staticPassword.Name = "staticPassword";
            this.staticPassword.Size = new System.Drawing.Size(91, 17);
            this.staticPassword.TabIndex = 1;
            this.staticPassword.Text = "CREDENTIAL_POPUP_PASSWORD_LABEL";
            // 
            // textBoxUsername
            // 
            this.textBoxUsername.Location = new System.Drawing.Point(122, 70);
            this.textBoxUsername.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxUsername.MaxLength = 254;
            this.textBoxUsername.Name = "textBoxUsername";
            this.textBoxUsername.Size = new System.Drawing.Size(265, 20);
            this.textBoxUsername.TabIndex = 2;
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(122, 130);
            this.textBoxPassword.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxPassword.MaxLength = 254;
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new System.Drawing.Size(265, 20);
            this.textBoxPassword.TabIndex = 3;
            this.textBoxPassword.UseSystemPasswordChar = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(327, 179);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(2);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(84, 25);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "CREDENTIAL_POPUP_CANCEL";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.onCancel);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(231, 179);
            this.buttonOK.Margin = new System.Windows.Forms.Padding(2);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(84, 25);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "CREDENTIAL_POPUP_OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.onOK);
            // 
            // staticCredentialText
            // 
            this.staticCredentialText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.staticCredentialText.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.staticCredentialText.Location = new System.Drawing.Point(7, 15);
            this.staticCredentialText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.staticCredentialText.Name = "staticCredentialText";
            this.staticCredentialText.Size = new System.Drawing.Size(404, 42);
            this.staticCredentialText.TabIndex = 6;
            this.staticCredentialText.Text = "CREDENTIAL_POPUP_TEXT";
            this.staticCredentialText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // staticUsernameHint
            // 
            this.staticUsernameHint.AutoSize = true;
            this.staticUsernameHint.Font = new System.Drawing.Font("Verdana", 7.5F, System.Drawing.FontStyle.Italic);
            this.staticUsernameHint.Location = new System.Drawing.Point(120, 92);
            this.staticUsernameHint.Name = "staticUsernameHint";
            this.staticUsernameHint.Size = new System.Drawing.Size(202, 12);
            this.staticUsernameHint.TabIndex = 7;
            this.staticUsernameHint.Text = "CREDENTIAL_POPUP_USERNAME_HINT";
            // 
            // CredentialDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(422, 215);
            this.Controls.Add(this.staticUsernameHint);
            this.Controls.Add(this.staticCredentialText);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.textBoxUsername);
            this.Controls.Add(this.staticPassword);
            this.Controls.Add(this.staticUsername);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CredentialDialog";
            this.Text = "CREDENTIAL_POPUP_TITLE";
            this.Load += new System.EventHandler(this.onLoad);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        internal CredentialDialog()
        {
            InitializeComponent();
            // Runs after InitializeComponent so every control already exists when the form is
            // handed to Program.Localize.
            Program.Localize(this);
        }

        private void onOK(object sender, EventArgs e)
        {
            // Either box empty counts as no credentials, so the stored pair is wiped rather than
            // half updated; No lets the caller tell this apart from Cancel.
            if (textBoxUsername.Text == "" || textBoxPassword.Text == "")
            {
                Program.Username = null;
                Program.Password = null;
                Program.Activated = false;
                DialogResult = DialogResult.No;
            }
            else
            {
                Program.Username = textBoxUsername.Text;
                Program.Password = textBoxPassword.Text;
                Program.Activated = true;
                DialogResult = DialogResult.OK;
            }
            Close();
        }

        private void onCancel(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void onLoad(object sender, EventArgs e)
        {
            textBoxUsername.Text = Program.Username;
            textBoxPassword.Text = Program.Password;
        }
    }
}
