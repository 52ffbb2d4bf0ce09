/*
 * Runs the started program through its tray menu and checks the account dialog, the debug window
 * and the about box. The shared ProgramFixture sets up the program and the network world it sees.
 * Every read or write of a control goes through Fixture.OnUi onto the UI thread, and every wait
 * polls through ProgramFixture.WaitFor. Private controls are reached by field name with Field. All
 * tests in the "Program" collection share one running program and run one after another, so tests
 * that change the account, settings or open windows put them back before they end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using winboingo.Properties;
using Xunit;
using static winboingo.Tests.ProgramFixture;

namespace winboingo.Tests
{
    // The account dialog, the debug window and the about box, opened from the tray menu of the started program.
    [Collection("Program")]
    public class AccountTests
    {
        readonly ProgramFixture Fixture;

        /// <summary>
        /// xUnit supplies the single ProgramFixture instance shared by the collection.
        /// </summary>
        public AccountTests(ProgramFixture fixture)
        {
            Fixture = fixture;
        }

        static void Click(object target, string name)
        {
            ProgramFixture.Click(Field<Control>(target, name));
        }

        Form Shown(Func<Form, bool> match)
        {
            Form form = null;
            // The form is looked up on the UI thread because OpenForms and Visible belong to it;
            // the assignment inside the lambda keeps the last match so it can be returned once the
            // wait succeeds.
            Assert.True(ProgramFixture.WaitFor(() => (form = Fixture.OnUi(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f)))) != null), "the window did not open");
            return form;
        }

        T Shown<T>() where T : Form
        {
            return (T)Shown(f => f is T);
        }

        void Close(Form form)
        {
            Fixture.OnUi(() => { form.Close(); return 0; });
            Assert.True(ProgramFixture.WaitFor(() => !Fixture.OnUi(() => form.Visible)));
        }

        // Answers the message box the program shows and returns its text.
        string Answer(DialogResult answer)
        {
            // Matched by type name, since the message box form's type is not referenced here
            // directly.
            Form box = Shown(f => f.GetType().Name == "MessageBoxForm");
            string text = Field<string>(box, "msgbox_text");
            // Setting DialogResult on a modal form closes it, which returns control to the code
            // that showed the box.
            box.Invoke((Action)(() => box.DialogResult = answer));
            Assert.True(ProgramFixture.WaitFor(() => !Fixture.OnUi(() => box.Visible)));
            return text;
        }

        string Text(Control parent, string name)
        {
            var control = Field<Control>(parent, name);
            return Fixture.OnUi(() => control.Text);
        }

        AccountDialog OpenAccount()
        {
            Tray("accountToolStripMenuItem");
            return Shown<AccountDialog>();
        }

        bool TrayItemEnabled(string name)
        {
            // Both the menu and the item are private fields of the main form, looked up by name.
            var menu = Field<ContextMenuStrip>(Program.MainForm, "notifyContextMenu");
            var item = Field<ToolStripMenuItem>(Program.MainForm, name);
            return Fixture.OnUi(() => {
                // The menu is shown and closed before Enabled is read, so the value read is the
                // one the item has after the menu has been opened.
                menu.Show(0, 0);
                menu.Close();
                return item.Enabled;
            });
        }

        void ChangeAccount(AccountDialog dialog, string user, string password)
        {
            Click(dialog, "buttonChangeAccount");
            var credentials = Shown<CredentialDialog>();
            Fixture.OnUi(() => {
                Field<TextBox>(credentials, "textBoxUsername").Text = user;
                Field<TextBox>(credentials, "textBoxPassword").Text = password;
                return 0;
            });
            Click(credentials, "buttonOK");
            // Waiting for the credentials dialog to close lets the account change finish before
            // the test checks its effects.
            Assert.True(ProgramFixture.WaitFor(() => !Fixture.OnUi(() => credentials.Visible)));
        }

        bool SignupShown()
        {
            // The connect window's sign-up browser is visible while no account is activated; this
            // reads its visibility on the UI thread.
            return Fixture.OnUi(() => Field<WebBrowser2>(UiForm.Get(), "browserLockout").Visible);
        }

        [Fact]
        public void ChangeAccountActivates()
        {
            Program.Activated = false;
            // a connect window that an earlier test left open shows the account it was opened with
            Fixture.OnUi(() => { UiForm.Get()?.Close(); return 0; });
            var dialog = OpenAccount();
            Assert.True(ProgramFixture.WaitFor(SignupShown));
            ChangeAccount(dialog, "other@example.com", "secret2");
            Assert.True(Program.Activated);
            Assert.Equal("other@example.com", Program.Username);
            Assert.True(ProgramFixture.WaitFor(() => Text(dialog, "username") == "other@example.com"));
            Assert.True(ProgramFixture.WaitFor(() => !SignupShown()));
            Assert.True(TrayItemEnabled("helpToolStripMenuItem"));
            // Restores the account the other tests in the shared program expect.
            ChangeAccount(dialog, "user@example.com", "secret");
            Close(dialog);
        }

        [Fact]
        public void ChangeAccountWithAnEmptyFieldDeactivates()
        {
            var dialog = OpenAccount();
            // An empty password is enough to leave the program deactivated, blank the shown
            // username and bring back the sign-up page.
            ChangeAccount(dialog, "user@example.com", "");
            Assert.False(Program.Activated);
            Assert.True(ProgramFixture.WaitFor(() => Text(dialog, "username") == ""));
            Assert.True(ProgramFixture.WaitFor(SignupShown));
            Assert.False(TrayItemEnabled("helpToolStripMenuItem"));
            ChangeAccount(dialog, "user@example.com", "secret");
            Close(dialog);
        }

        /// <summary>
        /// Collects all trace output so a test can search it; the lock is needed because trace
        /// writes may come from other threads while Saw reads.
        /// </summary>
        class Recorder : TraceListener
        {
            public readonly StringBuilder Text = new StringBuilder();
            public override void Write(string message) { lock (Text) Text.Append(message); }
            public override void WriteLine(string message) { lock (Text) Text.AppendLine(message); }
            public bool Saw(string s) { lock (Text) return Text.ToString().Contains(s); }
        }

        [Fact]
        public void SettingsPersistAndNotificationsOffShowNoBubble()
        {
            // Waits until the main view shows the status for a world with the radio on and no
            // network, so the later change of world is observable.
            Fixture.World("radio=on\nnetwork=none\n", () => Fixture.OnUi(() => Program.MainView.StatusLabel) == Resources.MVS_NO_DRAVINIA_STATUS);
            var dialog = OpenAccount();
            Fixture.OnUi(() => {
                Field<CheckBox>(dialog, "checkBoxNotify").Checked = false;
                Field<CheckBox>(dialog, "checkBoxSound").Checked = false;
                Field<CheckBox>(dialog, "checkBoxTerms").Checked = true;
                Field<CheckBox>(dialog, "checkBoxAuto").Checked = true;
                return 0;
            });
            // The settings are expected in the registry once the dialog is closed, which is why
            // the values are read only after Close.
            Close(dialog);
            Close(UiForm.Get());
            Assert.Equal(0, Program.CUKey.GetValue("Notify"));
            Assert.Equal(0, Program.CUKey.GetValue("PlaySounds"));
            Assert.Equal(1, Program.CUKey.GetValue("ClickThrough"));
            Assert.True(Bal.AutoConnect);

            var recorder = new Recorder();
            Trace.Listeners.Add(recorder);
            try {
                Fixture.World(ProgramFixture.DraviniaWorld, () => Fixture.OnUi(() => Program.MainView.StatusLabel) == Resources.MVS_DRAVINIA_AVAILABLE_STATUS);
                // Waiting 1500 ms and expecting the wait to fail shows that no notification bubble
                // was raised after the network became available.
                Assert.False(ProgramFixture.WaitFor(() => recorder.Saw("Popping Notification"), 1500));
            } finally {
                Trace.Listeners.Remove(recorder);
            }

            dialog = OpenAccount();
            Assert.False(Fixture.OnUi(() => Field<CheckBox>(dialog, "checkBoxNotify").Checked));
            // Turns notifications and sounds back on and terms and auto-connect back off, as at
            // the start of this test.
            Fixture.OnUi(() => {
                Field<CheckBox>(dialog, "checkBoxNotify").Checked = true;
                Field<CheckBox>(dialog, "checkBoxSound").Checked = true;
                Field<CheckBox>(dialog, "checkBoxTerms").Checked = false;
                Field<CheckBox>(dialog, "checkBoxAuto").Checked = false;
                return 0;
            });
            Close(dialog);
        }

        // Updates the hotspot directory from the account dialog in a world whose directory server answers or fails.
        void UpdateDirectory(string update, string message, Func<int, int, bool> versions)
        {
            // The SSID carries the update outcome, so the wait only ends once this call's world is
            // in place and not a previous one.
            Fixture.World("radio=on\nnetwork=dravinia\nssid=Directory-" + update + "\nconfig_version=100\nupdate=" + update + "\n", () => Bal.Support.Ssid == "Directory-" + update);
            var dialog = OpenAccount();
            int before = int.Parse(Text(dialog, "directoryVersion"));
            Click(dialog, "buttonUpdateDirectory");
            Assert.Equal(message, Answer(DialogResult.OK));
            // The version is polled because it may update after the message is answered; for
            // example 100 before becomes 101 on success and stays 100 on failure.
            Assert.True(ProgramFixture.WaitFor(() => versions(before, int.Parse(Text(dialog, "directoryVersion")))));
            Close(dialog);
        }

        [Fact]
        public void UpdateDirectoryRaisesTheVersion()
        {
            UpdateDirectory("ok", Resources.UPDATE_HOTSPOTS_COMPLETE, (before, after) => after == before + 1);
        }

        [Fact]
        public void UpdateDirectoryFailureIsShown()
        {
            UpdateDirectory("fail", Resources.UPDATE_HOTSPOTS_FAILED, (before, after) => after == before);
        }

        [Fact]
        public void ResetHotspotsAfterConfirmation()
        {
            Fixture.World("radio=on\nnetwork=dravinia\nssid=Reset\nconfig_version=100\n", () => Bal.Support.Ssid == "Reset");
            var dialog = OpenAccount();
            Click(dialog, "buttonReset");
            // Two boxes follow each other: the confirmation, answered Yes, and then the completion
            // message.
            Assert.Equal(Resources.RESET_CONFIRMATION, Answer(DialogResult.Yes));
            Assert.Equal(Resources.RESET_HOTSPOTS_COMPLETE, Answer(DialogResult.OK));
            // After the reset, the directory version is expected to be the world's config_version
            // of 100.
            Assert.True(ProgramFixture.WaitFor(() => Text(dialog, "directoryVersion") == "100"));
            Close(dialog);
        }

        // Runs the update server stand-in on a free loopback port, pointed at by SOFTWARE_UPDATE_URL.
        string UpdateSoftware(bool serverUp, string newest, string installer = null)
        {
            // Binding port 0 lets the system pick a free port; the listener is stopped at once so
            // the update server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Program.CUKey.SetValue("SOFTWARE_UPDATE_URL", "http://127.0.0.1:" + port + "/update?proxy=BW_CLIENTUPDATE");
            Program.CUKey.SetValue("PRICING_URL", "http://127.0.0.1:" + port + "/pricing.html");

            string dir = Path.GetDirectoryName(typeof(AccountTests).Assembly.Location);
            // Walks up from the test assembly's folder until a folder containing "stubs" is found.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir);
            Process server = null;
            if (serverUp) {
                server = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" {1} --newest {2}{3}",
                    Path.Combine(dir, "stubs", "UpdateServer", "update_server.py"), port, newest, installer == null ? "" : " --installer \"" + installer + "\"")) {
                    UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
                });
                // Blocks until the server writes its first line of output, so the dialog's request
                // is not sent before the server is listening.
                server.StandardOutput.ReadLine();
            }
            try {
                // With serverUp false nothing listens on the port, so the update check has to
                // fail.
                var dialog = OpenAccount();
                Click(dialog, "buttonUpdateSoftware");
                string text = Answer(DialogResult.OK);
                Close(dialog);
                return text;
            } finally {
                // Killed in finally so the server does not outlive a failed assertion.
                if (server != null)
                    server.Kill();
            }
        }

        [Fact]
        public void UpdateSoftwareWhenUpToDate()
        {
            // The newest version offered equals the version the about box shows, so the program is
            // expected to report it is up to date.
            Assert.Equal(Resources.SOFTWARE_UPDATE_UP_TO_DATE_MESSAGE, UpdateSoftware(true, "5.1.0071.0"));
        }

        [Fact]
        public void UpdateSoftwareFailsWhenTheServerIsDown()
        {
            Assert.Equal(Resources.SOFTWARE_UPDATE_FAILED_MESSAGE, UpdateSoftware(false, null));
        }

        [Fact]
        public void UnsignedInstallerIsRefused()
        {
            string installer = Path.Combine(Fixture.DataFolder, "unsigned.exe");
            // Starts like an executable but carries no signature, so the download must be refused
            // and never saved as update.exe.
            File.WriteAllText(installer, "MZ not signed");
            Assert.Equal(Resources.SOFTWARE_UPDATE_FAILED_MESSAGE, UpdateSoftware(true, "5.1.0072.0", installer));
            Assert.False(File.Exists(Fixture.DataFolder + "update.exe"));
        }

        static void Run(string tool, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(tool, arguments) { UseShellExecute = false, RedirectStandardOutput = true })) {
                // Output is read to the end before waiting so a full output pipe cannot keep the
                // tool from exiting.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void TamperedInstallerIsRefused()
        {
            // signed by a publisher whose certificate is trusted, then changed
            string dir = Fixture.DataFolder, installer = dir + "tampered.exe";
            // The test assembly is used as a real executable that the signing tool can sign.
            File.Copy(typeof(AccountTests).Assembly.Location, installer, true);
            // The -r switch makes a self-signed certificate; its private key goes to
            // publisher.pvk.
            Run("makecert", "-r -n \"CN=Dravinia Test Publisher\" -sv \"" + dir + "publisher.pvk\" \"" + dir + "publisher.cer\"");
            Run("cert2spc", "\"" + dir + "publisher.cer\" \"" + dir + "publisher.spc\"");
            Run("signcode", "-spc \"" + dir + "publisher.spc\" -v \"" + dir + "publisher.pvk\" \"" + installer + "\"");
            var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            root.Open(OpenFlags.ReadWrite);
            // Trusting the certificate as a root for the current user makes the signature's chain
            // valid, so only the tampering can cause the refusal.
            root.Add(new X509Certificate2(dir + "publisher.cer"));
            root.Close();
            byte[] bytes = File.ReadAllBytes(installer);
            // Inverting one byte after signing makes the file no longer match its signature.
            bytes[0x400] ^= 0xFF;
            File.WriteAllBytes(installer, bytes);
            Assert.Equal(Resources.SOFTWARE_UPDATE_FAILED_MESSAGE, UpdateSoftware(true, "5.1.0072.0", installer));
            Assert.False(File.Exists(Fixture.DataFolder + "update.exe"));
        }

        [Fact]
        public void DebugWindowShowsSupportInfoAndTogglesTheLog()
        {
            Fixture.World(ProgramFixture.DraviniaWorld, () => Bal.Support.Ssid == "Dravinia");
            var dialog = OpenAccount();
            Assert.Equal("Dravinia", Text(dialog, "ssid"));
            Click(dialog, "labelDebug");
            var debug = Shown<DebugMenu>();
            // Each row of the engine data grid is read as name=value for comparison.
            var rows = Fixture.OnUi(() => Field<DataGridView>(debug, "engineData").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + "=" + r.Cells[1].Value).ToList());
            Assert.Contains("SSID=Dravinia", rows);
            Assert.Contains("BSSID=00:11:22:33:44:55", rows);
            var toggle = Field<CheckBox>(debug, "toggleLog");
            string log = Path.Combine(Program.DataPath, "boingolog.txt");
            Fixture.OnUi(() => toggle.Checked = true);
            Assert.True(Bal.Logging);
            Bal.ReportUiReason("LOG_TEST_ON");
            // While logging is on, reported UI reasons are expected in boingolog.txt in the data
            // folder.
            Assert.Contains("LOG_TEST_ON", File.ReadAllText(log));
            // a trace event's header stays on the line of its message
            Trace.TraceInformation("TRACE_TEST_ON");
            Assert.Contains("Information: 0 : TRACE_TEST_ON", File.ReadAllText(log));
            Fixture.OnUi(() => toggle.Checked = false);
            Assert.False(Bal.Logging);
            Bal.ReportUiReason("LOG_TEST_OFF");
            // After the toggle is cleared, nothing more is appended to the log.
            Assert.DoesNotContain("LOG_TEST_OFF", File.ReadAllText(log));
            Close(debug);
            Close(dialog);
        }

        [Fact]
        public void HelpOpensContactUs()
        {
            var recorder = new Recorder();
            Trace.Listeners.Add(recorder);
            try {
                Tray("helpToolStripMenuItem");
                var dialog = Shown<AccountDialog>();
                // Help opens the account dialog on its more-info tab, and the trace is expected to
                // show the contact-us help page being requested.
                Assert.Equal("moreInfoTab", Fixture.OnUi(() => Field<TabControl>(dialog, "tabs").SelectedTab.Name));
                Assert.True(recorder.Saw("help.html#contactus"));
                Close(dialog);
            } finally {
                Trace.Listeners.Remove(recorder);
            }
        }

        [Fact]
        public void AboutBoxShowsTheVersion()
        {
            Tray("aboutBoxToolStripMenuItem");
            var about = Shown<AboutForm>();
            Assert.Equal(Resources.ABOUT_BOX_TITLE, Fixture.OnUi(() => about.Text));
            // The version string must match the one UpdateSoftwareWhenUpToDate offers as newest.
            Assert.Equal(string.Format(Resources.VERSION_SUB, "5.1.0071.0"), Text(about, "labelVersion"));
            Close(about);
        }
    }
}
