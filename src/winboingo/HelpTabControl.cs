/*
 * A user control filled by a WebBrowser2 that, outside design mode, loads the help page from the
 * data directory, choosing ks_help.html when Program.KillFree is set. ContactUs jumps to the
 * contactus anchor in help.html, whatever page was loaded first.
 */
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace winboingo
{
	public class HelpTabControl : UserControl
	{
		private IContainer components;
		private WebBrowser2 Help;

		public HelpTabControl()
		{
			this.InitializeComponent();
			if (!Program.DesignMode)
				Help.NavigateGet(Path.Combine(Program.DataPath, Program.KillFree ? "ks_help.html" : "help.html"));
		}
		
		public void ContactUs()
		{
			Help.NavigateGet(Path.Combine(Program.DataPath, "help.html#contactus"));
		}
		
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
			this.Help = new WebBrowser2();
			this.SuspendLayout();
			// 
			// Help
			// 
			this.Help.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Help.Location = new System.Drawing.Point(0, 0);
			this.Help.MinimumSize = new System.Drawing.Size(20, 20);
			this.Help.Name = "Help";
			this.Help.Size = new System.Drawing.Size(150, 150);
			this.Help.TabIndex = 0;
			// 
			// HelpTabControl
			// 
			this.Controls.Add(this.Help);
			this.Name = "HelpTabControl";
			this.ResumeLayout(false);
		}
	}
}
