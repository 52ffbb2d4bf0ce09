/*
 * Shows one of two captcha variants, fixed at construction: an image loaded into a picture box, or
 * a text puzzle downloaded as a string. Every showing clears the answer and the puzzle and starts
 * the load again; a failed load is reported and replaced by a fallback text, while the answer can
 * still be typed. OK hands the trimmed answer to MainView, the link opens the other variant's
 * page, and OK and Cancel both end on the parent's loginStatus page.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Windows.Forms;
using winboingo.Properties;

namespace winboingo
{
    /// <summary>
    /// The captcha screen: shows the puzzle at MainView.ImageUrl (image captcha) or MainView.TextUrl (text captcha)
    /// and sends the answer to the engine.
    /// </summary>
    public class CaptchaControl : ConnectTabChild
    {
        private Label labelHeader;
        private Label labelExplanation;
        private PictureBox pictureBoxPuzzle;
        private Label labelPuzzle;
        private TextBox textBoxAnswer;
        private Label labelError;
        private Label labelSwitch;
        private LinkLabel linkSwitch;
        private DraviniaButton buttonCancel;
        private DraviniaButton buttonOk;

        /// <summary>
        /// Whether this is the image captcha (else the text captcha).
        /// </summary>
        private readonly bool IsImage;

        public CaptchaControl(bool image)
        {
            // Set before InitializeComponent, which reads it to pick the texts and which puzzle
            // view is visible.
            IsImage = image;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.labelHeader = new System.Windows.Forms.Label();
            this.labelExplanation = new System.Windows.Forms.Label();
            this.pictureBoxPuzzle = new System.Windows.Forms.PictureBox();
            this.labelPuzzle = new System.Windows.Forms.Label();
            this.textBoxAnswer = new System.Windows.Forms.TextBox();
            this.labelError = new System.Windows.Forms.Label();
            this.labelSwitch = new System.Windows.Forms.Label();
            this.linkSwitch = new System.Windows.Forms.LinkLabel();
            this.buttonCancel = new DraviniaButton();
            this.buttonOk = new DraviniaButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPuzzle)).BeginInit();
            this.SuspendLayout();
            // 
            // labelHeader
            // 
            this.labelHeader.BackColor = System.Drawing.Color.Transparent;
            this.labelHeader.Font = new System.Drawing.Font("Arial", 15F);
            this.labelHeader.ForeColor = System.Drawing.Color.FromArgb(213, 43, 30);
            this.labelHeader.Location = new System.Drawing.Point(25, 20);
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.Size = new System.Drawing.Size(346, 40);
            this.labelHeader.Text = "CAPTCHA_HEADER";
            this.labelHeader.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelExplanation
            // 
            this.labelExplanation.Font = new System.Drawing.Font("Verdana", 9F);
            this.labelExplanation.ForeColor = System.Drawing.Color.FromArgb(102, 102, 102);
            this.labelExplanation.Location = new System.Drawing.Point(25, 65);
            this.labelExplanation.Name = "labelExplanation";
            this.labelExplanation.Size = new System.Drawing.Size(346, 50);
            this.labelExplanation.Text = IsImage ? "CAPTCHA_IMAGE_EXPLANATION" : "CAPTCHA_TEXT_EXPLANATION";
            this.labelExplanation.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBoxPuzzle
            // 
            this.pictureBoxPuzzle.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxPuzzle.Location = new System.Drawing.Point(98, 120);
            this.pictureBoxPuzzle.Name = "pictureBoxPuzzle";
            this.pictureBoxPuzzle.Size = new System.Drawing.Size(200, 70);
            this.pictureBoxPuzzle.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxPuzzle.Visible = IsImage;
            this.pictureBoxPuzzle.LoadCompleted += new System.ComponentModel.AsyncCompletedEventHandler(this.PuzzleLoaded);
            // 
            // labelPuzzle
            // 
            this.labelPuzzle.Font = new System.Drawing.Font("Verdana", 12F);
            this.labelPuzzle.ForeColor = System.Drawing.Color.FromArgb(102, 102, 102);
            this.labelPuzzle.Location = new System.Drawing.Point(25, 120);
            this.labelPuzzle.Name = "labelPuzzle";
            this.labelPuzzle.Size = new System.Drawing.Size(346, 70);
            this.labelPuzzle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelPuzzle.Visible = !IsImage;
            // 
            // textBoxAnswer
            // 
            this.textBoxAnswer.Font = new System.Drawing.Font("Verdana", 12F);
            this.textBoxAnswer.Location = new System.Drawing.Point(98, 200);
            this.textBoxAnswer.Name = "textBoxAnswer";
            this.textBoxAnswer.Size = new System.Drawing.Size(200, 27);
            this.textBoxAnswer.TabIndex = 0;
            this.textBoxAnswer.TextChanged += new System.EventHandler(this.AnswerChanged);
            // 
            // labelError
            // 
            this.labelError.Font = new System.Drawing.Font("Verdana", 9F);
            this.labelError.ForeColor = System.Drawing.Color.FromArgb(213, 43, 30);
            this.labelError.Location = new System.Drawing.Point(25, 235);
            this.labelError.Name = "labelError";
            this.labelError.Size = new System.Drawing.Size(346, 36);
            this.labelError.Text = "CAPTCHA_ERROR";
            this.labelError.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelError.Visible = false;
            // 
            // labelSwitch
            // 
            this.labelSwitch.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold);
            this.labelSwitch.ForeColor = System.Drawing.Color.FromArgb(102, 102, 102);
            this.labelSwitch.Location = new System.Drawing.Point(25, 275);
            this.labelSwitch.Name = "labelSwitch";
            this.labelSwitch.Size = new System.Drawing.Size(346, 20);
            this.labelSwitch.Text = "CAP_SWITCH_P";
            this.labelSwitch.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // linkSwitch
            // 
            this.linkSwitch.Font = new System.Drawing.Font("Verdana", 9F);
            this.linkSwitch.ForeColor = System.Drawing.Color.FromArgb(102, 102, 102);
            this.linkSwitch.LinkColor = System.Drawing.Color.FromArgb(213, 43, 30);
            this.linkSwitch.Location = new System.Drawing.Point(25, 295);
            this.linkSwitch.Name = "linkSwitch";
            this.linkSwitch.Size = new System.Drawing.Size(346, 40);
            this.linkSwitch.TabIndex = 3;
            this.linkSwitch.TabStop = true;
            this.linkSwitch.Text = IsImage ? "CAPTCHA_IMAGE_SWITCH" : "CAPTCHA_TEXT_SWITCH";
            this.linkSwitch.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.SwitchCaptcha);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold);
            this.buttonCancel.Location = new System.Drawing.Point(27, 355);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(164, 42);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "CAPTCHA_CANCEL";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.Cancel);
            // 
            // buttonOk
            // 
            this.buttonOk.Enabled = false;
            this.buttonOk.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold);
            this.buttonOk.Location = new System.Drawing.Point(205, 355);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(164, 42);
            this.buttonOk.TabIndex = 1;
            this.buttonOk.Text = "CAPTCHA_OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.Answer);
            // 
            // CaptchaControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.labelHeader);
            this.Controls.Add(this.labelExplanation);
            this.Controls.Add(this.pictureBoxPuzzle);
            this.Controls.Add(this.labelPuzzle);
            this.Controls.Add(this.textBoxAnswer);
            this.Controls.Add(this.labelError);
            this.Controls.Add(this.labelSwitch);
            this.Controls.Add(this.linkSwitch);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Name = "CaptchaControl";
            this.Size = new System.Drawing.Size(396, 415);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPuzzle)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Fetch the puzzle each time the screen is shown; after a refused answer, say so.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (value)
            {
                textBoxAnswer.Text = "";
                labelError.Visible = !Program.MainView.FirstCaptcha;
                // Both puzzle views are reset because a failure on an earlier showing may have
                // hidden the picture and left the fallback text.
                pictureBoxPuzzle.Image = null;
                pictureBoxPuzzle.Visible = IsImage;
                labelPuzzle.Text = "";
                labelPuzzle.Visible = !IsImage;
                try
                {
                    if (IsImage)
                    {
                        pictureBoxPuzzle.LoadAsync(Program.MainView.ImageUrl);
                    }
                    else
                    {
                        var client = new WebClient();
                        // Result is read only when Error is null, since reading it after a failed
                        // download throws; PuzzleLoaded handles the failure.
                        client.DownloadStringCompleted += (s, e) => {
                            if (e.Error == null)
                                labelPuzzle.Text = e.Result;
                            PuzzleLoaded(s, e);
                        };
                        client.DownloadStringAsync(new Uri(Program.MainView.TextUrl));
                    }
                }
                catch (Exception e)
                {
                    // Synchronous failures, such as a malformed TextUrl rejected by the Uri
                    // constructor, take the same path as a failed download.
                    PuzzleLoaded(this, new AsyncCompletedEventArgs(e, false, null));
                }
            }
            base.SetVisibleCore(value);
        }

        private void PuzzleLoaded(object sender, AsyncCompletedEventArgs e)
        {
            // On success nothing is left to do: the image is in place, or the download handler has
            // set the text.
            if (e.Error == null)
                return;

            // the answer can still be typed; say that the puzzle did not come
            Trace.TraceInformation("Captcha puzzle loading failed: {0}", e.Error.Message);
            Bal.ReportUiReason(IsImage ? "CAPTCHA_IMAGE_FAILURE" : "CAPTCHA_TEXT_FAILURE");
            pictureBoxPuzzle.Visible = false;
            labelPuzzle.Text = Resources.WHOOPS_CAPTCHA_TEXT;
            labelPuzzle.Visible = true;
        }

        private void AnswerChanged(object sender, EventArgs e)
        {
            buttonOk.Enabled = textBoxAnswer.Text.Trim() != "";
        }

        private void SwitchCaptcha(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (IsImage)
                Parent.textCaptcha.Visible = true;
            else
                Parent.captcha.Visible = true;
        }

        private void Answer(object sender, EventArgs e)
        {
            Program.MainView.AnswerCaptcha(textBoxAnswer.Text.Trim(), IsImage);
            Parent.loginStatus.Visible = true;
        }

        private void Cancel(object sender, EventArgs e)
        {
            Bal.ReportUiReason("CAPTCHA_CANCEL");
            Parent.loginStatus.Visible = true;
        }
    }
}
