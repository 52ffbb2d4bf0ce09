/*
 * Hosts the main pop-up window as one shared instance. Static entry points such as Captcha,
 * ModalAsk, Bms and AccountTab call ShowForm, which creates or reuses the form inside
 * Program.Invoke. ShowForm then runs a callback that picks the visible child screen, places the
 * form near the bottom-right corner and can animate it in from the tray. Until Program.Activated
 * is set, a lockout browser covers the window with the signup page, and page script calls back
 * through WindowExternal. UpdateData merges repeated refresh requests and copies MainView state
 * into the status panel.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Media;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using winboingo.Properties;
using Timer = System.Windows.Forms.Timer;

namespace winboingo {
    public class UiForm : DraviniaForm {
        /// <summary>
        /// Exposes callback methods for JavaScript code to notify us that a button was clicked.
        /// </summary>
        [ComVisible(true)]
        public class WindowExternal {
            /// <summary>
            /// Outermost UiForm containing this external.
            /// </summary>
            private readonly UiForm Outer;

            /// <summary>
            /// Whether this is the post-login (BMS) WindowExternal.
            /// </summary>
            private readonly bool Bms;

            /// <summary>
            /// bms tells which browser this object serves. OnLoad creates one with false for the
            /// lockout browser and one with true for the login-flow browser. Only the true one
            /// reports PREBMS_CANCEL from hide or close.
            /// </summary>
            internal WindowExternal(UiForm outer, bool bms) {
                Outer = outer;
                Bms = bms;
            }

            /// <summary>
            /// Closes the whole window. By contrast, close only swaps back to the login status
            /// screen.
            /// </summary>
            public void hide() {
                Trace.TraceInformation("WindowExternal.Hide");
                if (Bms)
                    Bal.ReportUiReason("PREBMS_CANCEL");

                Outer.Close();
            }

            public void login() {
                Trace.TraceInformation("WindowExternal.Login");

                // Page script may call login before activate. Such calls are logged and dropped,
                // so no login starts while the client is not activated.
                if (!Program.Activated) {
                    Trace.TraceInformation("bug in JS: attempted Login while not Activated");
                    return;
                }

                Program.MainView.ScriptedLogin();
                Outer.connectTabControl.loginStatus.Visible = true;
                Outer.browserLockout.Visible = false;
            }

            public void connect() {
                Trace.TraceInformation("WindowExternal.Connect");

                if (!Program.Activated) {
                    Trace.TraceInformation("bug in JS: attempted Connect while not Activated");
                    return;
                }

                // Runs MainView.Retry instead of a scripted login, then uncovers the status panel
                // the same way login does.
                Program.MainView.Retry();
                Outer.connectTabControl.loginStatus.Visible = true;
                Outer.browserLockout.Visible = false;
            }

            public void close() {
                Trace.TraceInformation("WindowExternal.Close");

                if (Bms)
                    Bal.ReportUiReason("PREBMS_CANCEL");

                // Leaves the form open and returns to the login status screen by hiding the
                // lockout browser.
                Outer.connectTabControl.loginStatus.Visible = true;
                Outer.browserLockout.Visible = false;
            }

            public void setCredentials(string user, string pass) {
                // This trace records only the lengths of the two strings, with null counted as
                // zero.
                Trace.TraceInformation(
                    "WindowExternal.SetCredentials({0} chars, {1} chars)",
                    (user ?? "").Length,
                    (pass ?? "").Length);

                Program.Username = user;
                Program.Password = pass;
            }

            public void CredentialBox() {
                Trace.TraceInformation("WindowExternal.CredentialBox");
                Program.MainView.ChangeCredential();
                // close runs only once activated, because close hides the lockout browser.
                // UpdateData and OnLoad keep that browser up while not activated.
                if (Program.Activated)
                    close();
            }

            public void activate() {
                Trace.TraceInformation("WindowExternal.activate()");
                // Unlocks login and connect. The lockout browser is hidden later, by the next
                // UpdateData or by login, connect or close.
                Program.Activated = true;
            }

            /// <summary>
            /// Shared by all instances and filled by LoadSupportInfo. The getters below read it, so
            /// Signup and BmsImpl load it before their pages are shown.
            /// </summary>
            private static Bal.SupportInfo Info;

            public string getIP() {
                Trace.TraceInformation("WindowExternal.GetIP");
                return Info.IpAddress;
            }

            public string getSSID() {
                Trace.TraceInformation("WindowExternal.getSSID");
                return Info.Ssid;
            }

            public string getBSSID() {
                Trace.TraceInformation("WindowExternal.GetBSSID");
                return Info.ApMacAddress;
            }

            public string getLastError() {
                Trace.TraceInformation("WindowExternal.getLastError");
                return Info.LastError.ToString();
            }

            public string getSoftwareVersion() {
                Trace.TraceInformation("WindowExternal.getSoftwareVersion");
                return Version.VersionNumber;
            }

            public string getClientMac() {
                Trace.TraceInformation("WindowEsxternal.getClientMac");
                return Info.ClientMacAddress;
            }

            public string getDirectoryVersion() {
                Trace.TraceInformation("WindowExternal.getDirectoryVersion");
                return Info.ConfigVersion;
            }

            internal static void LoadSupportInfo() {
                Info = Bal.Support;
            }
        }
        
        private IContainer components;
        private DraviniaButton MapButton;
        private DraviniaButton AccountButton;
        private ConnectTabControl connectTabControl;
        private WebBrowser2 browserLockout;

        /// <summary>
        /// If non-null, the UiForm that is currently being displayed.  Note that this access is unsynchronized.
        /// </summary>
        private static UiForm Active;
        
        /// <summary>
        /// If true, this thread is in the process of creating the UiForm.
        /// Other threads should not attempt to create it.
        /// </summary>
        private static bool Creating;

        /// <summary>
        /// Delegate for initializing form before showing.
        /// </summary>
        /// <param name="form">Form to initialize.</param>
        private delegate void ShowFormCompletion(UiForm form);

        /// <summary>
        /// Started only by the Disposed handler set up in the constructor. Its tick stops it again,
        /// so each start runs one compaction.
        /// </summary>
        private readonly Timer IdleCompact = new Timer();

        /// <summary>
        /// Holds the pending callback while the form is being created. A nested ShowForm replaces
        /// it instead of creating a second form.
        /// </summary>
        private static ShowFormCompletion AfterShowForm;

        /// <summary>
        /// Show the UI form and execute a callback before displaying.
        /// </summary>
        /// <param name="swoopIn">Whether to animate the form in from the system tray.</param>
        /// <param name="completion">Callback that prepares the form before it is displayed.</param>
        private static void ShowForm(bool swoopIn, ShowFormCompletion completion) {
            Program.Invoke(() => {
                if (Creating) {
                    // The splash form will end up calling back to us; arrange for us to move to the loading form itself.
                    AfterShowForm = completion;
                    return;
                }

                UiForm form = Get();
                if (form == null) {
                    try {
                        Creating = true;
                        AfterShowForm = completion;
                        Bal.ReportUiReason("POP_WINDOW");
                        form = new UiForm();
                        Active = form;
                        ShowFormCompletion afterOne;
                        // Runs callbacks until none replaces AfterShowForm. If callback A triggers
                        // ShowForm with B during creation, B is stored and the loop runs B on the
                        // same form. The loop stops once B leaves AfterShowForm unchanged.
                        do {
                            afterOne = AfterShowForm;
                            afterOne(form);
                        } while (AfterShowForm != afterOne);
                    } finally {
                        // Cleared in finally, so a throwing callback cannot leave Get returning
                        // null and block every later creation.
                        Creating = false;
                    }

                    // Only a new form gets a full UpdateData here. An existing form keeps its
                    // state and just receives the callback.
                    form.UpdateData();
                } else {
                    completion(form);
                }

                if (!form.Visible) {
                    // Only a hidden form is moved, so an open window stays where it is. The form's
                    // bottom-right corner lands 300 px left of and 40 px above the working area's
                    // bottom-right corner.
                    form.Location = Screen.PrimaryScreen.WorkingArea.Location + Screen.PrimaryScreen.WorkingArea.Size - form.Size
                                    // move a little way from the corner
                                    - new Size(300, 40);
                }
                if (Program.MainForm.Opacity > 0 && swoopIn) {
                    Timer t = new Timer();
                    int frame = 0;

                    // The dummy form is our swoop FROM the system tray, not this from the screen corner.  To do that, we have to
                    // create a disposable clone of the system tray icon that swoops in from the correct location.
                    Form dummyForm = new Form();
                    dummyForm.BackgroundImage = Resources.template_bg2;
                    dummyForm.FormBorderStyle = FormBorderStyle.None;

                    Rectangle start = new Rectangle();
                    // The animated clone starts as a 260x160 rectangle whose right and bottom
                    // edges sit 20 px inside the working area's bottom-right corner.
                    start.Location = Screen.PrimaryScreen.WorkingArea.Location + (Screen.PrimaryScreen.WorkingArea.Size - new Size(280, 180));
                    start.Size = new Size(260, 160);
                    Rectangle end = form.Bounds;

                    t.Tick += (s, e) => {
                        // Frames 1 to 4 blend from start to end in fifths. At frame 2, X =
                        // (start.X*3 + end.X*2)/5 and opacity is 0.6. Frame 5 disposes the timer
                        // and clone and shows the real form, so at 40 ms per tick the swoop lasts
                        // about 200 ms.
                        frame++;
                        if (frame == 5) {
                            t.Dispose();
                            dummyForm.Dispose();
                            form.Visible = true;
                            form.BringToFront();
                        } else {
                            dummyForm.Bounds = new Rectangle {
                                X = (start.X * (5 - frame) + end.X * frame) / 5,
                                Y = (start.Y * (5 - frame) + end.Y * frame) / 5,
                                Width = (start.Width * (5 - frame) + end.Width * frame) / 5,
                                Height = (start.Height * (5 - frame) + end.Height * frame) / 5
                            };
                            dummyForm.Opacity = (5 - frame) / 5.0;
                            dummyForm.Visible = true;
                        }
                    };
                    t.Interval = 40;
                    form.WindowState = FormWindowState.Normal;
                    t.Enabled = true;
                    // PlaySync blocks until the sound ends, so it is handed to Program.Async
                    // instead of running on this thread.
                    if (Program.PlaySounds)
                        Program.Async(() => {
                            using (var woosh = Resources.woosh)
                            using (var player = new SoundPlayer(woosh))
                                player.PlaySync();
                        });
                } else {
                    // if the opacity is zero, you get no events, so you kind of have to ignore the swooping - hence this test
                    form.WindowState = FormWindowState.Normal;
                    form.Visible = true;
                    form.BringToFront();
                }
            });
        }

        /// <summary>
        /// Asks Windows to trim this process's working set. Only idleCompact_Tick calls it.
        /// </summary>
        [DllImport("psapi", EntryPoint = "EmptyWorkingSet")]
        private static extern int EmptyWorkingSet(IntPtr handle);

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.AccountButton = new DraviniaButton();
            this.MapButton = new DraviniaButton();
            this.connectTabControl = new ConnectTabControl();
            this.browserLockout = new WebBrowser2();
            ((System.ComponentModel.ISupportInitialize)(this.Exit)).BeginInit();
            this.SuspendLayout();
            // 
            // Exit
            // 
            this.Exit.Location = new System.Drawing.Point(352, 9);
            // 
            // AccountButton
            // 
            this.AccountButton.BackColor = System.Drawing.Color.Transparent;
            this.AccountButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.AccountButton.Font = new System.Drawing.Font("Arial", 10.5F, System.Drawing.FontStyle.Bold);
            this.AccountButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.AccountButton.Location = new System.Drawing.Point(352, 56);
            this.AccountButton.Name = "AccountButton";
            this.AccountButton.Size = new System.Drawing.Size(35, 28);
            this.AccountButton.TabIndex = 4;
            this.AccountButton.UseVisualStyleBackColor = false;
            this.AccountButton.Click += new System.EventHandler(this.accountButton_Click);
            this.AccountButton.Selectable = false;
            // 
            // MapButton
            // 
            this.MapButton.BackColor = System.Drawing.Color.Transparent;
            this.MapButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.MapButton.Font = new System.Drawing.Font("Arial", 10.5F, System.Drawing.FontStyle.Bold);
            this.MapButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.MapButton.Location = new System.Drawing.Point(314, 56);
            this.MapButton.Name = "MapButton";
            this.MapButton.Size = new System.Drawing.Size(32, 28);
            this.MapButton.TabIndex = 3;
            this.MapButton.UseVisualStyleBackColor = false;
            this.MapButton.Click += new System.EventHandler(this.mapButton_Click);
            this.MapButton.Selectable = false;
            // 
            // connectTabControl
            // 
            this.connectTabControl.BackColor = System.Drawing.SystemColors.Window;
            this.connectTabControl.Location = new System.Drawing.Point(1, 86);
            this.connectTabControl.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.connectTabControl.Name = "connectTabControl";
            this.connectTabControl.Size = new System.Drawing.Size(396, 415);
            this.connectTabControl.TabIndex = 7;
            // 
            // browserLockout
            // 
            this.browserLockout.AllowWebBrowserDrop = false;
            this.browserLockout.IsWebBrowserContextMenuEnabled = false;
            this.browserLockout.Location = new System.Drawing.Point(1, 56);
            this.browserLockout.Name = "browserLockout";
            this.browserLockout.ScriptErrorsSuppressed = true;
            this.browserLockout.Size = new System.Drawing.Size(396, 445);
            this.browserLockout.TabIndex = 10;
            this.browserLockout.WebBrowserShortcutsEnabled = false;
            // 
            // UiForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = global::winboingo.Properties.Resources.template_bg2;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(399, 533);
            this.Controls.Add(this.browserLockout);
            this.Controls.Add(this.MapButton);
            this.Controls.Add(this.AccountButton);
            this.Controls.Add(this.connectTabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = global::winboingo.Properties.Resources.Dravinia;
            this.Location = new System.Drawing.Point(0, 0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UiForm";
            this.Text = "APP_WINDOW_TITLE";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ReportCancel);
            this.Load += new System.EventHandler(this.OnLoad);
            this.Controls.SetChildIndex(this.connectTabControl, 0);
            this.Controls.SetChildIndex(this.AccountButton, 0);
            this.Controls.SetChildIndex(this.MapButton, 0);
            this.Controls.SetChildIndex(this.Exit, 0);
            this.Controls.SetChildIndex(this.browserLockout, 0);
            ((System.ComponentModel.ISupportInitialize)(this.Exit)).EndInit();
            this.ResumeLayout(false);
        }

        private UiForm() {
            InitializeComponent();

            Program.Localize(this);

            this.MapButton.DepressedImage = Resources.SearchDepressed;
            this.MapButton.BaseImage = Resources.SearchNormal;
            this.MapButton.MouseOverImage = Resources.SearchMouseover;

            this.AccountButton.DepressedImage = Resources.AccountDepressed;
            this.AccountButton.BaseImage = Resources.AccountNormal;
            this.AccountButton.MouseOverImage = Resources.AccountMouseover;

            connectTabControl.loginStatus.Visible = true;

            IdleCompact.Tick += idleCompact_Tick;
            IdleCompact.Interval = 5 * 1000; // milliseconds
            // The timer starts when this form is disposed, so memory is compacted about five
            // seconds after the window goes away.
            Disposed += (s, e) => {
                IdleCompact.Enabled = true;
            };
        }

        private void idleCompact_Tick(object sender, EventArgs e) {
            // The timer is stopped first so that each start compacts once. The first collect, the
            // finalizer wait and the second collect together also free objects whose finalizers
            // ran in between.
            IdleCompact.Enabled = false;
            GC.Collect(GC.MaxGeneration);
            GC.WaitForPendingFinalizers();
            GC.Collect(GC.MaxGeneration);
            try {
                EmptyWorkingSet(Process.GetCurrentProcess().Handle);
            } catch (DllNotFoundException) {
                // no psapi outside Windows
            }
        }

        /// <summary>
        /// Keep the form inside the desktop working area.
        /// </summary>
        protected override void OnShown(EventArgs e) {
            Rectangle desktop = Screen.PrimaryScreen.WorkingArea;
            if (!desktop.Contains(new Rectangle(Location, Size))) {
                // Right and bottom are clamped first, then left and top. On a desktop smaller than
                // the form, the top-left corner therefore stays visible.
                Location = new Point(
                    Math.Min(Location.X, desktop.Right - Size.Width),
                    Math.Min(Location.Y, desktop.Bottom - Size.Height));
                Location = new Point(Math.Max(Location.X, desktop.Left), Math.Max(Location.Y, desktop.Top));
            }

            base.OnShown(e);
        }

        /// <summary>
        /// Show the signup screen.
        /// </summary>
        private void Signup() {
            WindowExternal.LoadSupportInfo();
            browserLockout.ShowSplash(Path.Combine(Program.DataPath, "splash.html"));
            browserLockout.FallbackUrl = Path.Combine(Program.DataPath, "signup.html");
            // Parameters are appended directly after SignupUrl, so it must already end where a
            // query parameter can start. Only ssid, bssid and username are escaped.
            string url = Program.SignupUrl;
            url += "SCC=";
            url += Bal.Support.SCCCode;
            url += "&brand=";
            url += Bal.Support.Brand;
            url += "&version=";
            url += Bal.Support.ConfigVersion;
            url += "&platform=win";
            url += "&lang=";
            url += Program.Lang;
            url += "&ssid=";
            url += Uri.EscapeDataString(Bal.Support.Ssid);
            url += "&bssid=";
            url += Uri.EscapeDataString(Bal.Support.ApMacAddress);
            url += "&username=";
            url += Uri.EscapeDataString(Program.Username);

            if (Program.KillFree)
                url += "&state=c"; // killfree's second wind

            browserLockout.NavigateGet(url);
            browserLockout.Visible = true;
        }

        /// <summary>
        /// Show the UI form, with its MainView displaying the "captcha required" screen.
        /// </summary>
        internal static void Captcha() {
            ShowForm(true, form => {
                form.connectTabControl.captcha.Visible = true;
            });
        }

        /// <summary>
        /// Open the UI form and ask a question, wait until new answer is received.
        /// </summary>
        /// <param name="timeout">Timeout in seconds.</param>
        /// <returns>Answer or null on timeout.</returns>
        internal static string ModalAsk(int timeout) {
            ShowForm(true, form => {
                form.connectTabControl.askTell.Visible = true;
            });
            // Blocks the calling thread and checks once a second through Program.Invoke. A missing
            // form ends the wait with null. Once askTell is hidden, its Answer is returned. After
            // timeout seconds the login status screen replaces the question and null is returned.
            Stopwatch sw = Stopwatch.StartNew();
            TimeSpan donetime = new TimeSpan(0, 0, timeout);
            bool done = false;
            string ret = null;
            while (!done) {
                Thread.Sleep(1000);
                Program.Invoke(() => {
                    UiForm form = Get();
                    if (form == null) {
                        done = true;
                        return;
                    }
                    if (form.connectTabControl.askTell.Visible) {
                        if (sw.Elapsed > donetime) {
                            done = true;
                            form.connectTabControl.loginStatus.Visible = true;
                            return;
                        }
                    } else {
                        done = true;
                        ret = form.connectTabControl.askTell.Answer;
                    }
                });
            }
            return ret;
        }

        /// <summary>
        /// Show the UI form, with its MainView displaying the "justChecking" screen.
        /// </summary>
        internal static void JustChecking() {
            ShowForm(true, form => {
                form.connectTabControl.justChecking.Visible = true;
            });
        }

        /// <summary>
        /// Show the UI form, with its MainView displaying "could not retrieve..."
        /// </summary>
        internal static void ProbeFailure() {
            ShowForm(true, form => {
                form.connectTabControl.whoops.BodyMessage = Resources.WHOOPS_PROBE_TEXT;
                form.connectTabControl.whoops.Visible = true;
            });
        }

        /// <summary>
        /// Instruct the UI form webBrowser to display a URL.
        /// </summary>
        /// <param name="serverAvailable">Whether the server is reachable.</param>
        /// <param name="url">URL to display.</param>
        /// <param name="postPassword">Whether or not to POST our password to the URL.</param>
        /// <param name="loginFailure">Whether the login failed.</param>
        internal static void Bms(bool serverAvailable, string url, bool postPassword, bool loginFailure) {
            ShowForm(true, form => {
                form.BmsImpl(serverAvailable, url, postPassword, loginFailure);
            });
        }

        /// <summary>
        /// Do the real BMS, once the form is shown.
        /// </summary>
        void BmsImpl(bool serverAvailable, string url, bool postPassword, bool loginFailure) {
            // Only a failed login with the server unreachable gets the whoops screen. Every other
            // case, including an unreachable server without a login failure, goes to the
            // login-flow browser.
            if (serverAvailable == false) {
                if (loginFailure) {
                    connectTabControl.whoops.BodyMessage = Resources.WHOOPS_LOGIN_TEXT;
                    connectTabControl.whoops.Visible = true;
                    return;
                }
            }

            // Refreshed so the page's WindowExternal getters report current values.
            WindowExternal.LoadSupportInfo();
            connectTabControl.webBrowser.Bms(serverAvailable, loginFailure, url, postPassword);
        }

        internal static void ConnectTab() {
            // An empty callback just brings up the form on whatever screen it already shows.
            ShowForm(true, x => { });
        }

        internal static bool IsConnectUp() {
            UiForm form = Get();
            // Counts as up only if the form exists and holds focus. A visible but unfocused form
            // gives false.
            return form != null && form.ContainsFocus;
        }

        private void mapButton_Click(object sender, EventArgs e) {
            UiForm.MapTab("MAIN_VIEW_SEARCH");
        }

        private void accountButton_Click(object sender, EventArgs e) {
            UiForm.AccountTab("MAIN_VIEW_ACCOUNT_SETTINGS");
        }

        internal static void MapTab(string source) {
            // The caller's reason is reported only when the map opens. Without internet,
            // MAP_NO_INTERNET is reported instead and a message box is shown.
            if (Program.MainView.HasInternet) {
                Bal.ReportUiReason(source);
                Program.SpawnBrowser(Program.MapUrl);
            } else {
                Bal.ReportUiReason("MAP_NO_INTERNET");
                MessageBox.Show(Resources.SEARCH_NO_INTERNET, Resources.APP_WINDOW_TITLE);
            }
        }

        internal static void AccountTab(string source, bool moreInfo = false) {
            Bal.ReportUiReason(source);

            Program.Invoke(() => {
                // Shows the form without the swoop so the dialog has an owner. Get returns null
                // while the form is still being created, and in that case the dialog is never
                // shown.
                ShowForm(false, (ff) => { });

                using (AccountDialog accountSettingsDialog = new AccountDialog()) {
                    if (moreInfo)
                        accountSettingsDialog.ContactUs();

                    UiForm form = Get();
                    if (form == null)
                        return;

                    accountSettingsDialog.ShowDialog(form);
                }
            });
        }

        /// <summary>
        /// Copy colors and stuff to the UI form(s).  If it's in the process of starting up, let it finish starting up.
        /// </summary>
        internal void UpdateData() {
            // Don't want to invoke for every single one if one is already in progress.  And also need to avoid loops.
            // These are cheap and internal; no need to do things asynchronously.
            Dirty = true;
            Program.AsyncInvoke(() => {
                if (!Dirty) { // let the idle thing update "Dirty"
                    return;
                }

                Dirty = false;

                connectTabControl.loginStatus.UpdateData();
                Icon = Program.MainView.VPNState == MainView.VPN.CONNECTED ? Resources.vpn : Resources.Dravinia;

                if (Program.Activated) {
                    browserLockout.Visible = false;
                } else if (!this.browserLockout.Visible) {
                    // Signup loads only when the lockout is not already up, so repeated updates do
                    // not reload the signup page.
                    Signup();
                }

                // If the form was marked dirty again during this pass, another pass is queued so
                // that change is shown too.
                if (Dirty) {
                    UpdateData();
                }
            });
        }

        /// <summary>
        /// Set by every UpdateData call and cleared by the first queued pass that runs. Later
        /// queued passes see false and return.
        /// </summary>
        bool Dirty;

        private void ReportCancel(object sender, FormClosingEventArgs e) {
            // Closing during the login flow or during a captcha is reported as a cancel. Both
            // reasons can be reported on one close.
            if (this.connectTabControl.webBrowser.Visible)
                Bal.ReportUiReason("PREBMS_CANCEL");

            if (this.connectTabControl.captcha.Visible || this.connectTabControl.textCaptcha.Visible)
                Bal.ReportUiReason("CAPTCHA_CANCEL");
        }

        private void OnLoad(object sender, EventArgs e) {
            Program.AsyncInvoke(() => {
                browserLockout.ObjectForScripting = new WindowExternal(this, false);

                connectTabControl.webBrowser.External = new WindowExternal(this, true);

                if (Program.Activated) {
                    browserLockout.Visible = false;
                } else {
                    this.Signup();
                }

                // A pending VPN connection is cancelled as soon as the window has loaded.
                if (Program.MainView.VpnCancelAvailable)
                    Program.MainView.VpnCancel();
            });
        }

        internal static UiForm Get() {
            // Returns null while a form is being created or after it is disposed, so callers get
            // either a usable form or none.
            return Creating || Active == null || Active.IsDisposed ? null : Active;
        }
    }
}
