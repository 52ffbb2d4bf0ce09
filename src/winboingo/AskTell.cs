/*
 * A page asking for one typed answer: OK stays disabled until the box holds non-blank text, each
 * showing clears the earlier answer, and either button then shows the parent's loginStatus page.
 */
using System;
using System.Windows.Forms;

namespace winboingo
{
    /// <summary>
    /// The engine's question (UiForm.ModalAsk): OK or cancel hides it, leaving the answer, or null, in Answer.
    /// </summary>
    public class AskTell : ConnectTabChild
    {
        private Label labelHeader;
        private Label labelExplanation;
        private TextBox textBoxAnswer;
        private DraviniaButton buttonCancel;
        private DraviniaButton buttonOk;

        internal string Answer;

        public AskTell()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.labelHeader = new System.Windows.Forms.Label();
            this.labelExplanation = new System.Windows.Forms.Label();
            this.textBoxAnswer = new System.Windows.Forms.TextBox();
            this.buttonCancel = new DraviniaButton();
            this.buttonOk = new DraviniaButton();
            this.SuspendLayout();
            // 
            // labelHeader
            // 
            this.labelHeader.BackColor = System.Drawing.Color.Transparent;
            this.labelHeader.Font = new System.Drawing.Font("Arial", 15F);
            this.labelHeader.ForeColor = System.Drawing.Color.FromArgb(213, 43, 30);
            this.labelHeader.Location = new System.Drawing.Point(25, 20);
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.Size = new System.Drawing.Size(346, 53);
            this.labelHeader.Text = "FREE_CODE_TITLE";
            this.labelHeader.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelExplanation
            // 
            this.labelExplanation.Font = new System.Drawing.Font("Verdana", 9F);
            this.labelExplanation.ForeColor = System.Drawing.Color.FromArgb(102, 102, 102);
            this.labelExplanation.Location = new System.Drawing.Point(25, 80);
            this.labelExplanation.Name = "labelExplanation";
            this.labelExplanation.Size = new System.Drawing.Size(346, 100);
            this.labelExplanation.Text = "FREE_CODE_EXPLANATION";
            this.labelExplanation.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // textBoxAnswer
            // 
            this.textBoxAnswer.Font = new System.Drawing.Font("Verdana", 12F);
            this.textBoxAnswer.Location = new System.Drawing.Point(73, 200);
            this.textBoxAnswer.Name = "textBoxAnswer";
            this.textBoxAnswer.Size = new System.Drawing.Size(250, 27);
            this.textBoxAnswer.TabIndex = 0;
            this.textBoxAnswer.TextChanged += new System.EventHandler(this.AnswerChanged);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold);
            this.buttonCancel.Location = new System.Drawing.Point(27, 355);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(164, 42);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "FREE_CODE_CANCEL";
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
            this.buttonOk.Text = "FREE_CODE_OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.Ok);
            // 
            // AskTell
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.labelHeader);
            this.Controls.Add(this.labelExplanation);
            this.Controls.Add(this.textBoxAnswer);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Name = "AskTell";
            this.Size = new System.Drawing.Size(396, 415);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void SetVisibleCore(bool value)
        {
            if (value)
            {
                // Reset on every showing, so an answer to an earlier question is never read as
                // this one's.
                Answer = null;
                textBoxAnswer.Text = "";
            }
            base.SetVisibleCore(value);
        }

        private void AnswerChanged(object sender, EventArgs e)
        {
            // Whitespace-only input, such as three spaces, trims to empty and keeps OK disabled.
            buttonOk.Enabled = textBoxAnswer.Text.Trim() != "";
        }

        private void Ok(object sender, EventArgs e)
        {
            Answer = textBoxAnswer.Text.Trim();
            Parent.loginStatus.Visible = true;
        }

        private void Cancel(object sender, EventArgs e)
        {
            Answer = null;
            Parent.loginStatus.Visible = true;
        }
    }
}
