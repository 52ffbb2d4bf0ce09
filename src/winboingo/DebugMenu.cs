/*
 * A debug window that shows client build details and engine status in two read-only key/value
 * grids, shows the data directory, and has buttons to open that directory, reset engine data
 * files, switch logging on or off, erase the log and open it. The constructor fills both grids
 * once, from Version and Bal.Support, so the values are a snapshot taken when the form is created.
 * On Load, SizeToFit shrinks each grid to fit its rows. A flow panel lays out the controls, and
 * flow breaks put each control on its own line, except the two pairs of buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Xml.XPath; using System.Xml;
using System.Net; using System.Net.NetworkInformation;
using winboingo.Properties;

namespace winboingo
{

	public class DebugMenu : Form
	{
		private IContainer components;
		private Label label1;
		private DataGridView clientData;
		private Label label2;
		private Label label3;
		private Button openDir;
		private Button reloadDir;
		private CheckBox toggleLog;
		private Button eraseLog;
		private Button openLog;
		private DataGridViewTextBoxColumn Key;
		private DataGridViewTextBoxColumn Value;
		private DataGridView engineData;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		private FlowLayoutPanel flowLayoutPanel1;
		private Label directoryLabel;
		/// <summary>
		/// Panels with zero size and zero margin that sit in the flow panel ahead of some rows and
		/// take up no visible space.
		/// </summary>
		private Panel hackpanel;
		private Panel hackpanel2;
		private Panel hackpanel3;

		[System.Diagnostics.DebuggerStepThrough]
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.clientData = new System.Windows.Forms.DataGridView();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.openDir = new System.Windows.Forms.Button();
			this.reloadDir = new System.Windows.Forms.Button();
			this.toggleLog = new System.Windows.Forms.CheckBox();
			this.eraseLog = new System.Windows.Forms.Button();
			this.openLog = new System.Windows.Forms.Button();
			this.Key = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Value = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.engineData = new System.Windows.Forms.DataGridView();
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.hackpanel = new System.Windows.Forms.Panel();
			this.hackpanel2 = new System.Windows.Forms.Panel();
			this.hackpanel3 = new System.Windows.Forms.Panel();
			this.directoryLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.clientData)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.engineData)).BeginInit();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.flowLayoutPanel1.SetFlowBreak(this.label1, true);
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(135, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(57, 24);
			this.label1.TabIndex = 1;
			this.label1.Text = "Client";
			// 
			// clientData
			// 
			this.clientData.AllowUserToAddRows = false;
			this.clientData.AllowUserToDeleteRows = false;
			this.clientData.AllowUserToResizeColumns = false;
			this.clientData.AllowUserToResizeRows = false;
			this.clientData.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.clientData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.clientData.ColumnHeadersVisible = false;
			this.clientData.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Key,
            this.Value});
			this.clientData.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.flowLayoutPanel1.SetFlowBreak(this.clientData, true);
			this.clientData.Location = new System.Drawing.Point(135, 39);
			this.clientData.Name = "clientData";
			this.clientData.ReadOnly = true;
			this.clientData.RowHeadersVisible = false;
			this.clientData.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
			this.clientData.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.clientData.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this.clientData.ShowEditingIcon = false;
			this.clientData.Size = new System.Drawing.Size(631, 138);
			this.clientData.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.BackColor = System.Drawing.Color.White;
			this.flowLayoutPanel1.SetFlowBreak(this.label2, true);
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label2.Location = new System.Drawing.Point(135, 180);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(71, 24);
			this.label2.TabIndex = 3;
			this.label2.Text = "Engine";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.BackColor = System.Drawing.Color.White;
			this.flowLayoutPanel1.SetFlowBreak(this.label3, true);
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label3.Location = new System.Drawing.Point(135, 475);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(126, 24);
			this.label3.TabIndex = 5;
			this.label3.Text = "Data Directory";
			// 
			// openDir
			// 
			this.openDir.AutoSize = true;
			this.openDir.Location = new System.Drawing.Point(135, 515);
			this.openDir.Name = "openDir";
			this.openDir.Size = new System.Drawing.Size(137, 30);
			this.openDir.TabIndex = 2;
			this.openDir.Text = "Open In Explorer";
			this.openDir.UseVisualStyleBackColor = true;
			this.openDir.Click += new System.EventHandler(this.OpenDataDir);
			// 
			// reloadDir
			// 
			this.reloadDir.AutoSize = true;
			this.flowLayoutPanel1.SetFlowBreak(this.reloadDir, true);
			this.reloadDir.Location = new System.Drawing.Point(278, 515);
			this.reloadDir.Name = "reloadDir";
			this.reloadDir.Size = new System.Drawing.Size(137, 30);
			this.reloadDir.TabIndex = 3;
			this.reloadDir.Text = "Reload";
			this.reloadDir.UseVisualStyleBackColor = true;
			this.reloadDir.Click += new System.EventHandler(this.ReloadConfig);
			// 
			// toggleLog
			// 
			this.toggleLog.AutoSize = true;
			this.flowLayoutPanel1.SetFlowBreak(this.toggleLog, true);
			this.toggleLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.toggleLog.Location = new System.Drawing.Point(135, 551);
			this.toggleLog.Name = "toggleLog";
			this.toggleLog.Size = new System.Drawing.Size(174, 28);
			this.toggleLog.TabIndex = 0;
			this.toggleLog.Text = "Logging Enabled";
			this.toggleLog.UseVisualStyleBackColor = true;
			this.toggleLog.CheckedChanged += new System.EventHandler(this.UpdateLogging);
			// 
			// eraseLog
			// 
			this.eraseLog.AutoSize = true;
			this.eraseLog.Location = new System.Drawing.Point(135, 587);
			this.eraseLog.Name = "eraseLog";
			this.eraseLog.Size = new System.Drawing.Size(137, 30);
			this.eraseLog.TabIndex = 3;
			this.eraseLog.Text = "Erase";
			this.eraseLog.UseVisualStyleBackColor = true;
			this.eraseLog.Click += new System.EventHandler(this.EraseLog);
			// 
			// openLog
			// 
			this.openLog.AutoSize = true;
			this.openLog.Location = new System.Drawing.Point(278, 587);
			this.openLog.Name = "openLog";
			this.openLog.Size = new System.Drawing.Size(137, 30);
			this.openLog.TabIndex = 5;
			this.openLog.Text = "Open";
			this.openLog.UseVisualStyleBackColor = true;
			this.openLog.Click += new System.EventHandler(this.OpenLog);
			// 
			// Key
			// 
			this.Key.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.Key.HeaderText = "Column1";
			this.Key.Name = "Key";
			this.Key.ReadOnly = true;
			this.Key.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.Key.Width = 5;
			// 
			// Value
			// 
			this.Value.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.Value.HeaderText = "Column1";
			this.Value.Name = "Value";
			this.Value.ReadOnly = true;
			this.Value.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			// 
			// engineData
			// 
			this.engineData.AllowUserToAddRows = false;
			this.engineData.AllowUserToDeleteRows = false;
			this.engineData.AllowUserToResizeColumns = false;
			this.engineData.AllowUserToResizeRows = false;
			this.engineData.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.engineData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.engineData.ColumnHeadersVisible = false;
			this.engineData.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2});
			this.engineData.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.flowLayoutPanel1.SetFlowBreak(this.engineData, true);
			this.engineData.Location = new System.Drawing.Point(135, 207);
			this.engineData.Name = "engineData";
			this.engineData.ReadOnly = true;
			this.engineData.RowHeadersVisible = false;
			this.engineData.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
			this.engineData.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.engineData.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this.engineData.ShowEditingIcon = false;
			this.engineData.Size = new System.Drawing.Size(631, 265);
			this.engineData.TabIndex = 9;
			// 
			// dataGridViewTextBoxColumn1
			// 
			this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.dataGridViewTextBoxColumn1.HeaderText = "Column1";
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.ReadOnly = true;
			this.dataGridViewTextBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridViewTextBoxColumn1.Width = 5;
			// 
			// dataGridViewTextBoxColumn2
			// 
			this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.dataGridViewTextBoxColumn2.HeaderText = "Column1";
			this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
			this.dataGridViewTextBoxColumn2.ReadOnly = true;
			this.dataGridViewTextBoxColumn2.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.AutoSize = true;
			this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.flowLayoutPanel1.Controls.Add(this.hackpanel);
			this.flowLayoutPanel1.Controls.Add(this.label1);
			this.flowLayoutPanel1.Controls.Add(this.clientData);
			this.flowLayoutPanel1.Controls.Add(this.hackpanel2);
			this.flowLayoutPanel1.Controls.Add(this.label2);
			this.flowLayoutPanel1.Controls.Add(this.engineData);
			this.flowLayoutPanel1.Controls.Add(this.label3);
			this.flowLayoutPanel1.Controls.Add(this.hackpanel3);
			this.flowLayoutPanel1.Controls.Add(this.directoryLabel);
			this.flowLayoutPanel1.Controls.Add(this.openDir);
			this.flowLayoutPanel1.Controls.Add(this.reloadDir);
			this.flowLayoutPanel1.Controls.Add(this.toggleLog);
			this.flowLayoutPanel1.Controls.Add(this.eraseLog);
			this.flowLayoutPanel1.Controls.Add(this.openLog);
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(132, 12, 12, 12);
			this.flowLayoutPanel1.Size = new System.Drawing.Size(913, 632);
			this.flowLayoutPanel1.TabIndex = 10;
			// 
			// hackpanel
			// 
			this.hackpanel.Location = new System.Drawing.Point(132, 12);
			this.hackpanel.Margin = new System.Windows.Forms.Padding(0);
			this.hackpanel.Name = "hackpanel";
			this.hackpanel.Size = new System.Drawing.Size(0, 0);
			this.hackpanel.TabIndex = 11;
			// 
			// hackpanel2
			// 
			this.hackpanel2.Location = new System.Drawing.Point(132, 180);
			this.hackpanel2.Margin = new System.Windows.Forms.Padding(0);
			this.hackpanel2.Name = "hackpanel2";
			this.hackpanel2.Size = new System.Drawing.Size(0, 0);
			this.hackpanel2.TabIndex = 12;
			// 
			// hackpanel3
			// 
			this.hackpanel3.Location = new System.Drawing.Point(132, 499);
			this.hackpanel3.Margin = new System.Windows.Forms.Padding(0);
			this.hackpanel3.Name = "hackpanel3";
			this.hackpanel3.Size = new System.Drawing.Size(0, 0);
			this.hackpanel3.TabIndex = 13;
			// 
			// directoryLabel
			// 
			this.directoryLabel.AutoSize = true;
			this.flowLayoutPanel1.SetFlowBreak(this.directoryLabel, true);
			this.directoryLabel.Location = new System.Drawing.Point(135, 499);
			this.directoryLabel.Name = "directoryLabel";
			this.directoryLabel.Size = new System.Drawing.Size(71, 13);
			this.directoryLabel.TabIndex = 10;
			this.directoryLabel.Text = "data directory";
			// 
			// DebugMenu
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(859, 647);
			this.Controls.Add(this.flowLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DebugMenu";
			this.Text = "Dravinia Debug Window";
			this.Load += new System.EventHandler(this.SizeToFit);
			((System.ComponentModel.ISupportInitialize)(this.clientData)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.engineData)).EndInit();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		public DebugMenu()
		{
			InitializeComponent();
			
			// In design mode the constructor stops once the controls exist, so the grids stay
			// empty and the labels keep their design text.
			if (Program.DesignMode) return;
			
			clientData.Rows.Add(new Object[] {
				"Version", Version.VersionNumber });

			clientData.Rows.Add(new Object[] {
				"Build Date", Version.Date });

			clientData.Rows.Add(new Object[] {
				"Build Revision", Version.Revision });

			clientData.Rows.Add(new Object[] {
				"Build Branch", "$HeadURL: https://svn.vendor.example/svn/clientdev/trunk/cpp/boingowifi/win/project/Version.cs $" });

			// Each row is a two-cell array for the key column and the value column; the values are
			// read only here.
			var support = Bal.Support;
			engineData.Rows.Add(new Object[] {
				"Version", support.EngineVersion });
			
			engineData.Rows.Add(new Object[] {
				"SCC", support.SCCCode });
			
			engineData.Rows.Add(new Object[] {
				"Group", support.GroupId });

			engineData.Rows.Add(new Object[] {
				"Registration", support.RegistrationNo });

			engineData.Rows.Add(new Object[] {
				"Brand", support.Brand });

			engineData.Rows.Add(new Object[] {
				"Config Ver", support.ConfigVersion });

			engineData.Rows.Add(new Object[] {
				"User Agent", support.UserAgentString });

			engineData.Rows.Add(new Object[] {
				"SSID", support.Ssid });

			engineData.Rows.Add(new Object[] {
				"BSSID", support.ApMacAddress });
			
			engineData.Rows.Add(new Object[] {
				"IP Address", support.IpAddress });
				
			engineData.Rows.Add(new Object[] {
				"Gateway IP", support.GatewayIpAddress });
			
			engineData.Rows.Add(new Object[] {
				"Client MAC", support.ClientMacAddress });

			directoryLabel.Text = Program.DataPath;
			// When Bal.Logging is true, this raises CheckedChanged, and UpdateLogging writes the
			// same value back; when it is false, the box is already unchecked and no event fires.
			toggleLog.Checked = Bal.Logging;
		}

		void SizeToFit(object sender, EventArgs e)
		{
			if (Program.DesignMode) return;
			// The height runs from the top of row 0 to the bottom of the last row. For example,
			// four rows of 22 pixels starting at 0 give a height of 88, so the grid shows its rows
			// with no blank space below them.
			clientData.Height = clientData.GetRowDisplayRectangle(clientData.Rows.Count - 1, false).Bottom - clientData.GetRowDisplayRectangle(0, false).Top;
			engineData.Height = engineData.GetRowDisplayRectangle(engineData.Rows.Count - 1, false).Bottom - engineData.GetRowDisplayRectangle(0, false).Top;
		}
		
		void UpdateLogging(object sender, EventArgs e)
		{
			Bal.Logging = toggleLog.Checked;
		}
		
		void OpenDataDir(object sender, EventArgs e)
		{
			// Process.Start with a folder path opens that folder in the shell's file browser.
			Process.Start(Program.DataPath);
		}
		
		void ReloadConfig(object sender, EventArgs e)
		{
			// The engine is shut down before its data files are deleted and started again
			// afterward, so it does not run while they are being removed.
			Bal.Uninitialize();
			String[] files = { "nurext.dat.bak", "bssidratings.dat", "config.dat", "nurext.dat", "nwkexclusion.dat", "probecache.dat", "ssidratings.dat", "config.datbak" };
			// File.Delete does nothing for a file that does not exist, so names missing from the
			// directory do no harm.
			foreach (var name in files)
				File.Delete(Path.Combine(Program.DataPath, name));
			Bal.Initialize();
		}
		
		void EraseLog(object sender, EventArgs e)
		{
			// Saves the current logging state, switches logging off while both log files are
			// deleted, then restores the saved state.
			var logging = Bal.Logging;
			Bal.Logging = false;
			File.Delete(Path.Combine(Program.DataPath, "boingolog.txt"));
			File.Delete(Path.Combine(Program.DataPath, "boingolog1.txt"));
			Bal.Logging = logging;
		}
		
		void OpenLog(object sender, EventArgs e)
		{
			// Only boingolog.txt is opened here, not boingolog1.txt, which EraseLog also deletes.
			string log = Path.Combine(Program.DataPath, "boingolog.txt");
			// no log after Erase, or before the first line is logged
			if (File.Exists(log))
				Process.Start(log);
		}
	}
}
