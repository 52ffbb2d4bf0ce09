/*
 * Builds the account dialog from a designer layout and fills it from Program and Bal. Checkbox
 * changes are written back at once through SettingChanged. The buttons call into Program.MainView
 * or the software updater and then refresh the shown values through UpdateData. The two update
 * buttons stay disabled until their work calls back, and the callbacks check IsDisposed because
 * the dialog may be closed by then.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using winboingo.Properties;

namespace winboingo
{
	public class AccountDialog : DraviniaForm
	{
		private IContainer components;
		private Label labelDialogTitle;
		private TabControl tabs;
		private TabPage accountTab;
		private TabPage moreInfoTab;
		private HelpTabControl helpTabControl;
		private Label labelTitle;
		private Label labelUsername;
		private Label username;
		private DraviniaButton buttonChangeAccount;
		private Label labelSettings;
		private CheckBox checkBoxNotify;
		private CheckBox checkBoxSound;
		private CheckBox checkBoxTerms;
		private CheckBox checkBoxAuto;
		private Label labelSoftwareVersion;
		private Label softwareVersion;
		private DraviniaButton buttonUpdateSoftware;
		private Label labelDirectoryVersion;
		private Label directoryVersion;
		private DraviniaButton buttonUpdateDirectory;
		private DraviniaButton buttonReset;
		private Label labelSsid;
		private Label ssid;
		private Label labelDebug;

		[System.Diagnostics.DebuggerStepThrough]
		protected override void Dispose(bool disposing)
		{
			// components is disposed only when the dialog is disposed explicitly and the container
			// exists.
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		[System.Diagnostics.DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.labelDialogTitle = new System.Windows.Forms.Label();
			this.tabs = new System.Windows.Forms.TabControl();
			this.accountTab = new System.Windows.Forms.TabPage();
			this.moreInfoTab = new System.Windows.Forms.TabPage();
			this.helpTabControl = new winboingo.HelpTabControl();
			this.labelTitle = new System.Windows.Forms.Label();
			this.labelUsername = new System.Windows.Forms.Label();
			this.username = new System.Windows.Forms.Label();
			this.buttonChangeAccount = new winboingo.DraviniaButton();
			this.labelSettings = new System.Windows.Forms.Label();
			this.checkBoxNotify = new System.Windows.Forms.CheckBox();
			this.checkBoxSound = new System.Windows.Forms.CheckBox();
			this.checkBoxTerms = new System.Windows.Forms.CheckBox();
			this.checkBoxAuto = new System.Windows.Forms.CheckBox();
			this.labelSoftwareVersion = new System.Windows.Forms.Label();
			this.softwareVersion = new System.Windows.Forms.Label();
			this.buttonUpdateSoftware = new winboingo.DraviniaButton();
			this.labelDirectoryVersion = new System.Windows.Forms.Label();
			this.directoryVersion = new System.Windows.Forms.Label();
			this.buttonUpdateDirectory = new winboingo.DraviniaButton();
			this.buttonReset = new winboingo.DraviniaButton();
			this.labelSsid = new System.Windows.Forms.Label();
			this.ssid = new System.Windows.Forms.Label();
			this.labelDebug = new System.Windows.Forms.Label();
			this.tabs.SuspendLayout();
			this.accountTab.SuspendLayout();
			this.moreInfoTab.SuspendLayout();
			this.SuspendLayout();
			// 
			// Exit
			// 
			this.Exit.Location = new System.Drawing.Point(380, 8);
			// 
			// labelDialogTitle
			// 
			this.labelDialogTitle.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold);
			this.labelDialogTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
			this.labelDialogTitle.Location = new System.Drawing.Point(12, 12);
			this.labelDialogTitle.Name = "labelDialogTitle";
			this.labelDialogTitle.Size = new System.Drawing.Size(360, 24);
			this.labelDialogTitle.TabIndex = 0;
			this.labelDialogTitle.Text = "ACCOUNT_DIALOG_TITLE";
			// 
			// tabs
			// 
			this.tabs.Controls.Add(this.accountTab);
			this.tabs.Controls.Add(this.moreInfoTab);
			this.tabs.Location = new System.Drawing.Point(8, 44);
			this.tabs.Name = "tabs";
			this.tabs.SelectedIndex = 0;
			this.tabs.Size = new System.Drawing.Size(404, 432);
			this.tabs.TabIndex = 1;
			// 
			// accountTab
			// 
			this.accountTab.BackColor = System.Drawing.SystemColors.Window;
			this.accountTab.Controls.Add(this.labelTitle);
			this.accountTab.Controls.Add(this.labelUsername);
			this.accountTab.Controls.Add(this.username);
			this.accountTab.Controls.Add(this.buttonChangeAccount);
			this.accountTab.Controls.Add(this.labelSettings);
			this.accountTab.Controls.Add(this.checkBoxNotify);
			this.accountTab.Controls.Add(this.checkBoxSound);
			this.accountTab.Controls.Add(this.checkBoxTerms);
			this.accountTab.Controls.Add(this.checkBoxAuto);
			this.accountTab.Controls.Add(this.labelSoftwareVersion);
			this.accountTab.Controls.Add(this.softwareVersion);
			this.accountTab.Controls.Add(this.buttonUpdateSoftware);
			this.accountTab.Controls.Add(this.labelDirectoryVersion);
			this.accountTab.Controls.Add(this.directoryVersion);
			this.accountTab.Controls.Add(this.buttonUpdateDirectory);
			this.accountTab.Controls.Add(this.buttonReset);
			this.accountTab.Controls.Add(this.labelSsid);
			this.accountTab.Controls.Add(this.ssid);
			this.accountTab.Controls.Add(this.labelDebug);
			this.accountTab.Location = new System.Drawing.Point(4, 22);
			this.accountTab.Name = "accountTab";
			this.accountTab.Size = new System.Drawing.Size(396, 406);
			this.accountTab.TabIndex = 0;
			this.accountTab.Text = "ACCOUNT_TAB";
			// 
			// moreInfoTab
			// 
			this.moreInfoTab.Controls.Add(this.helpTabControl);
			this.moreInfoTab.Location = new System.Drawing.Point(4, 22);
			this.moreInfoTab.Name = "moreInfoTab";
			this.moreInfoTab.Size = new System.Drawing.Size(396, 406);
			this.moreInfoTab.TabIndex = 1;
			this.moreInfoTab.Text = "ACCOUNT_TAB_MORE_INFO";
			// 
			// helpTabControl
			// 
			this.helpTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.helpTabControl.Location = new System.Drawing.Point(0, 0);
			this.helpTabControl.Name = "helpTabControl";
			this.helpTabControl.Size = new System.Drawing.Size(396, 406);
			this.helpTabControl.TabIndex = 0;
			// 
			// labelTitle
			// 
			this.labelTitle.Font = new System.Drawing.Font("Verdana", 11F, System.Drawing.FontStyle.Bold);
			this.labelTitle.Location = new System.Drawing.Point(12, 10);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(370, 20);
			this.labelTitle.TabIndex = 0;
			this.labelTitle.Text = "ACCOUNT_TAB_TITLE_LABEL";
			// 
			// labelUsername
			// 
			this.labelUsername.Font = new System.Drawing.Font("Verdana", 8.25F);
			this.labelUsername.Location = new System.Drawing.Point(12, 40);
			this.labelUsername.Name = "labelUsername";
			this.labelUsername.Size = new System.Drawing.Size(140, 17);
			this.labelUsername.TabIndex = 1;
			this.labelUsername.Text = "ACCOUNT_TAB_USERNAME_LABEL";
			// 
			// username
			// 
			this.username.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold);
			this.username.Location = new System.Drawing.Point(156, 40);
			this.username.Name = "username";
			this.username.Size = new System.Drawing.Size(226, 17);
			this.username.TabIndex = 2;
			// 
			// buttonChangeAccount
			// 
			this.buttonChangeAccount.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold);
			this.buttonChangeAccount.Location = new System.Drawing.Point(156, 62);
			this.buttonChangeAccount.Name = "buttonChangeAccount";
			this.buttonChangeAccount.Size = new System.Drawing.Size(164, 30);
			this.buttonChangeAccount.TabIndex = 3;
			this.buttonChangeAccount.Text = "ACCOUNT_TAB_CHANGE_ACCOUNT_BUTTON";
			this.buttonChangeAccount.Click += new System.EventHandler(this.ChangeAccount);
			// 
			// labelSettings
			// 
			this.labelSettings.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold);
			this.labelSettings.Location = new System.Drawing.Point(12, 106);
			this.labelSettings.Name = "labelSettings";
			this.labelSettings.Size = new System.Drawing.Size(370, 18);
			this.labelSettings.TabIndex = 4;
			this.labelSettings.Text = "ACCOUNT_TAB_CLIENT_SETTINGS_LABEL";
			// 
			// checkBoxNotify
			// 
			this.checkBoxNotify.Font = new System.Drawing.Font("Verdana", 8.25F);
			this.checkBoxNotify.Location = new System.Drawing.Point(24, 128);
			this.checkBoxNotify.Name = "checkBoxNotify";
			this.checkBoxNotify.Size = new System.Drawing.Size(358, 22);
			this.checkBoxNotify.TabIndex = 5;
			this.checkBoxNotify.Text = "ACCOUNT_TAB_DISPLAY_NOTIFICATIONS_CHECKBOX";
			this.checkBoxNotify.CheckedChanged += new System.EventHandler(this.SettingChanged);
			// 
			// checkBoxSound
			// 
			this.checkBoxSound.Font = new System.Drawing.Font("Verdana", 8.25F);
			this.checkBoxSound.Location = new System.Drawing.Point(24, 152);
			this.checkBoxSound.Name = "checkBoxSound";
			this.checkBoxSound.Size = new System.Drawing.Size(358, 22);
			this.checkBoxSound.TabIndex = 6;
			this.checkBoxSound.Text = "ACCOUNT_TAB_SOUND";
			this.checkBoxSound.CheckedChanged += new System.EventHandler(this.SettingChanged);
			// 
			// checkBoxTerms
			// 
			this.checkBoxTerms.Font = new System.Drawing.Font("Verdana", 8.25F);
			this.checkBoxTerms.Location = new System.Drawing.Point(24, 176);
			this.checkBoxTerms.Name = "checkBoxTerms";
			this.checkBoxTerms.Size = new System.Drawing.Size(358, 22);
			this.checkBoxTerms.TabIndex = 7;
			this.checkBoxTerms.Text = "ACCOUNT_TAB_TERMS_CHECKBOX";
			this.checkBoxTerms.CheckedChanged += new System.EventHandler(this.SettingChanged);
			// 
			// checkBoxAuto
			// 
			this.checkBoxAuto.Font = new System.Drawing.Font("Verdana", 8.25F);
			this.checkBoxAuto.Location = new System.Drawing.Point(24, 200);
			this.checkBoxAuto.Name = "checkBoxAuto";
			this.checkBoxAuto.Size = new System.Drawing.Size(358, 22);
			this.checkBoxAuto.TabIndex = 8;
			this.checkBoxAuto.Text = "ACCOUNT_TAB_AUTO_CONNECT_CHECKBOX";
			this.checkBoxAuto.CheckedChanged += new System.EventHandler(this.SettingChanged);
			// 
			// labelSoftwareVersion
			// 
			this.labelSoftwareVersion.Font = new System.Drawing.Font("Verdana", 8.25F);
			this.labelSoftwareVersion.Location = new System.Drawing.Point(12, 240);
			this.labelSoftwareVersion.Name = "labelSoftwareVersion";
			this.labelSoftwareVersion.Size = new System.Drawing.Size(140, 17);
			this.labelSoftwareVersion.TabIndex = 9;
			this.labelSoftwareVersion.Text = "ACCOUNT_TAB_SOFTWARE_VERSION_LABEL";
			// 
			// softwareVersion
			// 
			this.softwareVersion.Font = new System.Drawing.Font("Verdana", 8.25F);
			this.softwareVersion.Location = new System.Drawing.Point(156, 240);
			this.softwareVersion.Name = "softwareVersion";
			this.softwareVersion.Size = new System.Drawing.Size(84, 17);
			this.softwareVersion.TabIndex = 10;
			// 
			// buttonUpdateSoftware
			// 
			this.buttonUpdateSoftware.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.buttonUpdateSoftware.Location = new System.Drawing.Point(244, 233);
			this.buttonUpdateSoftware.Name = "buttonUpdateSoftware";
			this.buttonUpdateSoftware.Size = new System.Drawing.Size(138, 30);
			this.buttonUpdateSoftware.TabIndex = 11;
			this.buttonUpdateSoftware.Text = "ACCOUNT_TAB_UPDATE_SOFTWARE_BUTTON";
			this.buttonUpdateSoftware.Click += new System.EventHandler(this.UpdateSoftware);
			// 
			// labelDirectoryVersion
			// 
			this.labelDirectoryVersion.Font = new System.Drawing.Font("Verdana", 8.25F);
			this.labelDirectoryVersion.Location = new System.Drawing.Point(12, 280);
			this.labelDirectoryVersion.Name = "labelDirectoryVersion";
			this.labelDirectoryVersion.Size = new System.Drawing.Size(140, 17);
			this.labelDirectoryVersion.TabIndex = 12;
			this.labelDirectoryVersion.Text = "ACCOUNT_TAB_DIRECTORY_VERSION_LABEL";
			// 
			// directoryVersion
			// 
			this.directoryVersion.Font = new System.Drawing.Font("Verdana", 8.25F);
			this.directoryVersion.Location = new System.Drawing.Point(156, 280);
			this.directoryVersion.Name = "directoryVersion";
			this.directoryVersion.Size = new System.Drawing.Size(84, 17);
			this.directoryVersion.TabIndex = 13;
			// 
			// buttonUpdateDirectory
			// 
			this.buttonUpdateDirectory.BackColor = System.Drawing.Color.Transparent;
			this.buttonUpdateDirectory.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.buttonUpdateDirectory.Location = new System.Drawing.Point(244, 272);
			this.buttonUpdateDirectory.Name = "buttonUpdateDirectory";
			this.buttonUpdateDirectory.Size = new System.Drawing.Size(32, 32);
			this.buttonUpdateDirectory.TabIndex = 14;
			this.buttonUpdateDirectory.UseVisualStyleBackColor = false;
			this.buttonUpdateDirectory.Click += new System.EventHandler(this.UpdateDirectory);
			// 
			// buttonReset
			// 
			this.buttonReset.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.buttonReset.Location = new System.Drawing.Point(156, 312);
			this.buttonReset.Name = "buttonReset";
			this.buttonReset.Size = new System.Drawing.Size(164, 30);
			this.buttonReset.TabIndex = 15;
			this.buttonReset.Text = "ACCOUNT_TAB_RESET_HOTSPOTS_BUTTON";
			this.buttonReset.Click += new System.EventHandler(this.ResetHotspots);
			// 
			// labelSsid
			// 
			this.labelSsid.Font = new System.Drawing.Font("Verdana", 8.25F);
			this.labelSsid.Location = new System.Drawing.Point(12, 356);
			this.labelSsid.Name = "labelSsid";
			this.labelSsid.Size = new System.Drawing.Size(140, 17);
			this.labelSsid.TabIndex = 16;
			this.labelSsid.Text = "ACCOUNT_TAB_SSID_LABEL";
			// 
			// ssid
			// 
			this.ssid.Font = new System.Drawing.Font("Verdana", 8.25F);
			this.ssid.Location = new System.Drawing.Point(156, 356);
			this.ssid.Name = "ssid";
			this.ssid.Size = new System.Drawing.Size(226, 17);
			this.ssid.TabIndex = 17;
			// 
			// labelDebug
			// 
			this.labelDebug.Cursor = System.Windows.Forms.Cursors.Hand;
			this.labelDebug.Font = new System.Drawing.Font("Verdana", 7F);
			this.labelDebug.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(132)))), ((int)(((byte)(132)))), ((int)(((byte)(132)))));
			this.labelDebug.Location = new System.Drawing.Point(12, 384);
			this.labelDebug.Name = "labelDebug";
			this.labelDebug.Size = new System.Drawing.Size(140, 14);
			this.labelDebug.TabIndex = 18;
			this.labelDebug.Text = "ACCOUNT_TAB_DEBUG_STUFF_LABEL";
			this.labelDebug.Click += new System.EventHandler(this.ShowDebugMenu);
			// 
			// AccountDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(420, 484);
			this.Controls.Add(this.labelDialogTitle);
			this.Controls.Add(this.tabs);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = global::winboingo.Properties.Resources.Dravinia;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AccountDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ACCOUNT_DIALOG_TITLE";
			this.Controls.SetChildIndex(this.Exit, 0);
			this.tabs.ResumeLayout(false);
			this.accountTab.ResumeLayout(false);
			this.moreInfoTab.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Setting a checkbox to true fires SettingChanged, which writes the value just read back
		/// to the same setting.
		/// </summary>
		public AccountDialog()
		{
			this.InitializeComponent();
			Program.Localize(this);

			this.buttonUpdateDirectory.DepressedImage = Resources.ManualUpdateDepressed;
			this.buttonUpdateDirectory.BaseImage = Resources.ManualUpdateNormal;
			this.buttonUpdateDirectory.MouseOverImage = Resources.ManualUpdateMouseover;

			softwareVersion.Text = Version.VersionNumber;
			checkBoxNotify.Checked = Program.Notify;
			checkBoxSound.Checked = Program.PlaySounds;
			checkBoxTerms.Checked = Program.ClickThrough;
			checkBoxAuto.Checked = Bal.AutoConnect;
			// Username, configuration version and SSID come from UpdateData, not from the
			// designer.
			UpdateData();
		}

		internal void ContactUs()
		{
			// The More Info tab is selected before the help control is asked to show its contact
			// page.
			tabs.SelectedTab = moreInfoTab;
			helpTabControl.ContactUs();
		}

		private void UpdateData()
		{
			// Reads Bal.Support once, so the version and SSID shown come from the same snapshot.
			var support = Bal.Support;
			username.Text = Program.Username;
			directoryVersion.Text = support.ConfigVersion;
			ssid.Text = support.Ssid;
		}

		private void SettingChanged(object sender, EventArgs e)
		{
			// Compares by reference to find the sender; each checkbox writes exactly one setting.
			if (sender == checkBoxNotify)
				Program.Notify = checkBoxNotify.Checked;
			else if (sender == checkBoxSound)
				Program.PlaySounds = checkBoxSound.Checked;
			else if (sender == checkBoxTerms)
				Program.ClickThrough = checkBoxTerms.Checked;
			else if (sender == checkBoxAuto)
				Bal.AutoConnect = checkBoxAuto.Checked;
		}

		private void ChangeAccount(object sender, EventArgs e)
		{
			Program.MainView.ChangeCredential();
			// Refreshes after the credential change so the new username appears.
			UpdateData();
		}

		private void UpdateSoftware(object sender, EventArgs e)
		{
			// the check waits on the update server: keep the window responsive meanwhile
			buttonUpdateSoftware.Enabled = false;
			// The update runs on another thread; re-enabling the button is marshalled back through
			// Program.Invoke.
			Program.Async(() => {
				Program.SoftwareUpdater.UpdateSoftware();
				Program.Invoke(() => {
					if (!IsDisposed)
						buttonUpdateSoftware.Enabled = true;
				});
			});
		}

		private void UpdateDirectory(object sender, EventArgs e)
		{
			buttonUpdateDirectory.Enabled = false;
			// The callback may run after the dialog has closed; it then returns before touching
			// any control.
			Program.MainView.ManualConfigUpdate(() => Program.Invoke(() => {
				if (IsDisposed) return;
				buttonUpdateDirectory.Enabled = true;
				UpdateData();
			}));
		}

		private void ResetHotspots(object sender, EventArgs e)
		{
			// Only a Yes answer resets anything.
			if (MessageBox.Show(this, Resources.RESET_CONFIRMATION, Resources.RESET_CONFIRMATION_TITLE, MessageBoxButtons.YesNo) != DialogResult.Yes)
				return;
			Program.MainView.ManualReset();
			UpdateData();
		}

		private void ShowDebugMenu(object sender, EventArgs e)
		{
			// The debug menu is modal and is disposed when it closes.
			using (var debugMenu = new DebugMenu())
				debugMenu.ShowDialog(this);
		}
	}
}
