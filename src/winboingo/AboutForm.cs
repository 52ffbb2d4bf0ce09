/*
 * A borderless, screen-centred about box with a logo, title, text and version line, laid out in
 * code and filled in by the constructor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using winboingo.Properties;

namespace winboingo
{
	public class AboutForm : DraviniaForm
	{
		private IContainer components;
		private PictureBox logo;
		private Label labelTitle;
		private Label labelText;
		private Label labelVersion;

		[System.Diagnostics.DebuggerStepThrough]
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		[System.Diagnostics.DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.logo = new System.Windows.Forms.PictureBox();
			this.labelTitle = new System.Windows.Forms.Label();
			this.labelText = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.logo)).BeginInit();
			this.SuspendLayout();
			// 
			// Exit
			// 
			this.Exit.Location = new System.Drawing.Point(310, 8);
			// 
			// logo
			// 
			this.logo.Image = global::winboingo.Properties.Resources.AboutLogo;
			this.logo.Location = new System.Drawing.Point(75, 44);
			this.logo.Name = "logo";
			this.logo.Size = new System.Drawing.Size(200, 60);
			this.logo.TabIndex = 0;
			this.logo.TabStop = false;
			// 
			// labelTitle
			// 
			this.labelTitle.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold);
			this.labelTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
			this.labelTitle.Location = new System.Drawing.Point(12, 12);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(290, 24);
			this.labelTitle.TabIndex = 1;
			this.labelTitle.Text = "ABOUT_BOX_TITLE";
			// 
			// labelText
			// 
			this.labelText.Font = new System.Drawing.Font("Verdana", 8.25F);
			this.labelText.Location = new System.Drawing.Point(12, 116);
			this.labelText.Name = "labelText";
			this.labelText.Size = new System.Drawing.Size(326, 80);
			this.labelText.TabIndex = 2;
			this.labelText.Text = "ABOUT_BOX_TEXT";
			this.labelText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// labelVersion
			// 
			this.labelVersion.Font = new System.Drawing.Font("Verdana", 8.25F);
			this.labelVersion.Location = new System.Drawing.Point(12, 204);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(326, 20);
			this.labelVersion.TabIndex = 3;
			this.labelVersion.Text = "VERSION_SUB";
			this.labelVersion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// AboutForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(350, 236);
			this.Controls.Add(this.logo);
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.labelText);
			this.Controls.Add(this.labelVersion);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = global::winboingo.Properties.Resources.Dravinia;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ABOUT_BOX_TITLE";
			this.Controls.SetChildIndex(this.Exit, 0);
			((System.ComponentModel.ISupportInitialize)(this.logo)).EndInit();
			this.ResumeLayout(false);
		}

		public AboutForm()
		{
			this.InitializeComponent();
			Program.Localize(this);
			// Runs after Localize, so the version fills the {0} of the localized text.
			labelVersion.Text = String.Format(labelVersion.Text, Version.VersionNumber);
		}
	}
}
