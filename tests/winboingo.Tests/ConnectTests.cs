/*
 * Drives the running program through its tray menu, balloon and connect window, then checks the
 * status text, screens and trace output that follow. Each test rewrites the world file the engine
 * reads through the shared ProgramFixture, waits for the status it expects, then clicks as a user
 * would. Clicks and link clicks are posted to the UI thread without waiting, so every check polls
 * with WaitFor. Recorder collects the Trace output written while the test object lives, and tests
 * search it for the engine's results and state changes. Static flags such as Program.ClickThrough
 * and Bal.AutoConnect outlive a test, so tests that set them clear them at the end.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using winboingo.Properties;
using Xunit;
using static winboingo.Tests.ProgramFixture;

namespace winboingo.Tests
{
    // The connect jobs of the started program: tray menu, bubble and the connect window's screens against the engine stand-in.
    [Collection("Program")]
    public class ConnectTests : IDisposable
    {
        readonly ProgramFixture Fixture;
        /// <summary>
        /// xUnit builds a new test object for each test, so each test starts with an empty log; it
        /// is added to Trace in the constructor and removed in Dispose, otherwise Trace would keep
        /// writing into logs of finished tests.
        /// </summary>
        readonly Recorder Log = new Recorder();
        /// <summary>
        /// A free hotspot world with no account lines; tests append lines such as free=refuse to
        /// choose the engine's outcome.
        /// </summary>
        const string Free = "radio=on\nnetwork=free\nssid=Cafe\nbssid=00:11:22:33:44:66\n";

        public ConnectTests(ProgramFixture fixture)
        {
            Fixture = fixture;
            Trace.Listeners.Add(Log);
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(Log);
        }

        /// <summary>
        /// Trace calls come from the program's threads while the test thread reads through Saw,
        /// hence the lock around every use of the buffer.
        /// </summary>
        class Recorder : TraceListener
        {
            readonly StringBuilder Text = new StringBuilder();
            public override void Write(string message) { lock (Text) Text.Append(message); }
            public override void WriteLine(string message) { lock (Text) Text.AppendLine(message); }
            /// <summary>
            /// Matches a substring anywhere in everything recorded so far, so a message traced
            /// earlier in the same test still counts.
            /// </summary>
            public bool Saw(string s) { lock (Text) return Text.ToString().Contains(s); }
        }

        static void ClickLink(LinkLabel label)
        {
            // Calls the protected OnLinkClicked with the label's first link, the path a user click
            // takes, and posts it like ProgramFixture.Click so a form the link opens does not
            // block the test.
            Program.AsyncInvoke(() => typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(label, new object[] { new LinkLabelLinkClickedEventArgs(label.Links[0]) }));
        }

        static ConnectTabControl Tab
        {
            // Looked up on every read rather than kept, because Start closes the connect window
            // between tests.
            get { return Field<ConnectTabControl>(UiForm.Get(), "connectTabControl"); }
        }

        // The screen is the one child of the connect tab shown.
        void Shows(Func<ConnectTabControl, Control> child)
        {
            // The UiForm null check comes first so polling before the window opens just returns
            // false. Example: if whoops is visible while loginStatus still is too, the count is 2
            // and polling goes on until one remains or 8000 ms pass.
            Assert.True(ProgramFixture.WaitFor(() => Fixture.OnUi(() => UiForm.Get() != null && child(Tab).Visible
                && Tab.Controls.Cast<Control>().Count(c => c.Visible) == 1)), "the screen is not shown alone");
        }

        void Status(string status)
        {
            // StatusLabel is read on the UI thread and compared exactly with the resource text.
            Assert.True(ProgramFixture.WaitFor(() => Fixture.OnUi(() => Program.MainView.StatusLabel) == status), "status is not " + status);
        }

        void Type(Control screen, string answer)
        {
            // Sets the answer box on the UI thread and returns only after that, so the next line
            // sees any button state the text change causes.
            Fixture.OnUi(() => Field<TextBox>(screen, "textBoxAnswer").Text = answer);
        }

        // Closes the connect window, leaves any hotspot, then enters the world.
        void Start(string world, string status)
        {
            // Closes any connect window left by an earlier test so Shows sees only screens this
            // test opens; OnUi needs a result, hence the 0.
            Fixture.OnUi(() => { UiForm.Get()?.Close(); return 0; });
            // Passing through a world with no hotspot first means the next status must actually be
            // reached; if the earlier test left the same world, the status could already match and
            // the wait would pass before the engine reacted.
            Fixture.World("radio=on\nnetwork=none\n", () => Fixture.OnUi(() => Program.MainView.StatusLabel) == Resources.MVS_NO_DRAVINIA_STATUS);
            Fixture.World(world, () => Fixture.OnUi(() => Program.MainView.StatusLabel) == status);
        }

        void StartDravinia(string extra = "")
        {
            // For example, StartDravinia("captcha=7\n") enters DraviniaWorld followed by captcha=7
            // and waits for the Dravinia available status.
            Start(ProgramFixture.DraviniaWorld + extra, Resources.MVS_DRAVINIA_AVAILABLE_STATUS);
        }

        void ConnectFromWindow()
        {
            Tray("openDraviniaWiFiToolStripMenuItem");
            Shows(t => t.loginStatus);
            Click(Field<Control>(Tab.loginStatus, "buttonConnect"));
        }

        [Fact]
        public void HotspotBubbleConnectsWithTheAcceptedAccount()
        {
            StartDravinia();
            var bubble = Program.MainForm;
            // The balloon lives on the main form; its title is polled because the engine's report
            // reaches the UI later.
            Assert.True(ProgramFixture.WaitFor(() => Fixture.OnUi(() => Field<Label>(bubble, "BalloonTitle").Text) == Resources.NS_DRAVINIA_AVAILABLE_BUBBLE_TITLE));
            Assert.Equal(Resources.NS_DRAVINIA_AVAILABLE_BUBBLE, Fixture.OnUi(() => Field<Button>(bubble, "buttonBalloon").Text));
            Click(Field<Button>(bubble, "buttonBalloon"));
            Status(Resources.MVS_DRAVINIA_OPEN_STATUS);
            Assert.True(ProgramFixture.WaitFor(() => Fixture.OnUi(() => Field<Label>(bubble, "BalloonTitle").Text) == Resources.NS_OPEN_BUBBLE_TITLE));
        }

        [Fact]
        public void WrongAccountOpensTheLoginServersPageWithTheCredentials()
        {
            StartDravinia("account=other@example.com\nbms_url=http://login.hotspot.example/bms\n");
            ConnectFromWindow();
            Shows(t => t.webBrowser);
            Assert.True(ProgramFixture.WaitFor(() => Log.Saw("doing a POST with URL http://login.hotspot.example/bms")));
            Status(Resources.MVS_DRAVINIA_AVAILABLE_STATUS);
        }

        [Fact]
        public void WrongAccountWithoutAnAnswerShowsWhoopsAndRetryConnects()
        {
            StartDravinia("account=other@example.com\n");
            ConnectFromWindow();
            Shows(t => t.whoops);
            Assert.Equal(Resources.WHOOPS_LOGIN_TEXT, Fixture.OnUi(() => Tab.whoops.BodyMessage));
            // Restores the matching account; the condition is true at once because nothing visible
            // changes until Retry is pressed.
            Fixture.World(ProgramFixture.DraviniaWorld, () => true);
            Click(Field<Control>(Tab.whoops, "buttonRetry"));
            Shows(t => t.loginStatus);
            Status(Resources.MVS_DRAVINIA_OPEN_STATUS);
        }

        [Fact]
        public void CancelWhileConnecting()
        {
            StartDravinia();
            // The same tray item connects, cancels, logs out or cancels logging out, depending on
            // the state; here the second click lands while connecting.
            Tray("logoutToolStripMenuItem");
            Status(Resources.MVS_CONNECTING_DRAVINIA_STATUS);
            Tray("logoutToolStripMenuItem");
            Assert.True(ProgramFixture.WaitFor(() => Log.Saw("Connect operation completed with CANCELLED")));
            Status(Resources.MVS_DRAVINIA_AVAILABLE_STATUS);
        }

        [Fact]
        public void LogOutAndCancelLoggingOut()
        {
            StartDravinia();
            Tray("logoutToolStripMenuItem");
            Status(Resources.MVS_DRAVINIA_OPEN_STATUS);
            Tray("logoutToolStripMenuItem");
            Status(Resources.MVS_LOGGING_OUT_STATUS);
            // This third click, made while logging out, cancels it, which the trace shows as the
            // step from the canceling state back to open; the fourth click then logs out.
            Tray("logoutToolStripMenuItem");
            Assert.True(ProgramFixture.WaitFor(() => Log.Saw("MVS_LOGOUT_CANCELING->MVS_DRAVINIA_OPEN")));
            Tray("logoutToolStripMenuItem");
            Status(Resources.MVS_DRAVINIA_AVAILABLE_STATUS);
        }

        [Fact]
        public void FreeHotspotShowsTheTermsUntilAccepted()
        {
            // With click-through off, the terms screen comes first and the status stays at open
            // available until Continue is pressed.
            Program.ClickThrough = false;
            Start(Free, Resources.MVS_OPEN_AVAILABLE_STATUS);
            ConnectFromWindow();
            Shows(t => t.justChecking);
            Status(Resources.MVS_OPEN_AVAILABLE_STATUS);
            // The terms link opens the help page in an EulaForm, which is closed on the UI thread
            // before going on; the trace names help.html.
            ClickLink(Field<LinkLabel>(Tab.justChecking, "linkLabel1"));
            EulaForm help = null;
            Assert.True(ProgramFixture.WaitFor(() => (help = Fixture.OnUi(() => Application.OpenForms.OfType<EulaForm>().FirstOrDefault())) != null));
            Fixture.OnUi(() => { help.Close(); return 0; });
            Assert.True(Log.Saw("help.html"));
            Click(Field<Control>(Tab.justChecking, "buttonContinue"));
            Status(Resources.MVS_OPEN_SUCCESS_STATUS);
            // Accepting the terms sets Program.ClickThrough, which is cleared again for later
            // tests.
            Assert.True(Program.ClickThrough);
            Program.ClickThrough = false;
        }

        [Fact]
        public void RefusedFreeConnectionShowsOpenFailed()
        {
            // Click-through on skips the terms screen, so the tray click connects at once and the
            // refusal shows as the open-failed status and message.
            Program.ClickThrough = true;
            Start(Free + "free=refuse\n", Resources.MVS_OPEN_AVAILABLE_STATUS);
            Tray("logoutToolStripMenuItem");
            Status(Resources.MVS_OPEN_FAILED_STATUS);
            Assert.Equal(Resources.MVS_OPEN_FAILED_MESSAGE, Fixture.OnUi(() => Program.MainView.MessageLabel));
            Program.ClickThrough = false;
        }

        [Fact]
        public void ProbeFailureShowsWhoopsWithContactUs()
        {
            Program.ClickThrough = true;
            Start(Free + "free=probe-fail\n", Resources.MVS_OPEN_AVAILABLE_STATUS);
            Tray("logoutToolStripMenuItem");
            Shows(t => t.whoops);
            Assert.Equal(Resources.WHOOPS_PROBE_TEXT, Fixture.OnUi(() => Tab.whoops.BodyMessage));
            // The contact link switches the window to its browser screen on the help page's
            // contactus anchor.
            ClickLink(Field<LinkLabel>(Tab.whoops, "linkContact"));
            Shows(t => t.webBrowser);
            Assert.True(ProgramFixture.WaitFor(() => Log.Saw("help.html#contactus")));
            Program.ClickThrough = false;
        }

        [Fact]
        public void CaptchaRightAnswerConnects()
        {
            StartDravinia("captcha=7\n");
            Tray("logoutToolStripMenuItem");
            Shows(t => t.captcha);
            Type(Tab.captcha, "7");
            Click(Field<Control>(Tab.captcha, "buttonOk"));
            Shows(t => t.loginStatus);
            Status(Resources.MVS_DRAVINIA_OPEN_STATUS);
        }

        [Fact]
        public void CaptchaEmptyAnswerCannotBeSentAndWrongOneIsRefused()
        {
            StartDravinia("captcha=7\n");
            Tray("logoutToolStripMenuItem");
            Shows(t => t.captcha);
            // The switch link swaps to the text captcha screen.
            ClickLink(Field<LinkLabel>(Tab.captcha, "linkSwitch"));
            Shows(t => t.textCaptcha);
            // A single space leaves OK disabled, so whitespace counts as no answer; 5 then differs
            // from the world's 7, so the program returns to the first captcha screen with its
            // error label and does not connect.
            Type(Tab.textCaptcha, " ");
            Assert.False(Fixture.OnUi(() => Field<Control>(Tab.textCaptcha, "buttonOk").Enabled));
            Type(Tab.textCaptcha, "5");
            Click(Field<Control>(Tab.textCaptcha, "buttonOk"));
            Shows(t => t.captcha);
            Assert.True(Fixture.OnUi(() => Field<Control>(Tab.captcha, "labelError").Visible));
            Status(Resources.MVS_DRAVINIA_AVAILABLE_STATUS);
        }

        [Fact]
        public void EnginesQuestionGetsTheAnswer()
        {
            StartDravinia("ask=1234\n");
            Tray("logoutToolStripMenuItem");
            Shows(t => t.askTell);
            // The typed 1234 matches the world's ask line, and OK passes it on, which connects.
            Type(Tab.askTell, "1234");
            Click(Field<Control>(Tab.askTell, "buttonOk"));
            Status(Resources.MVS_DRAVINIA_OPEN_STATUS);
        }

        [Fact]
        public void EnginesQuestionCancelledGetsNull()
        {
            StartDravinia("ask=1234\n");
            Tray("logoutToolStripMenuItem");
            Shows(t => t.askTell);
            Type(Tab.askTell, "1234");
            // Cancel discards the typed text; the engine reports invalid credentials and the
            // whoops screen follows.
            Click(Field<Control>(Tab.askTell, "buttonCancel"));
            Assert.True(ProgramFixture.WaitFor(() => Log.Saw("Connect operation completed with INVALID_CREDENTIALS")));
            Shows(t => t.whoops);
            Status(Resources.MVS_DRAVINIA_AVAILABLE_STATUS);
        }

        [Fact]
        public void VpnConnectsDisconnectsAndShowsTheEnginesError()
        {
            StartDravinia("vpn=available\n");
            Tray("logoutToolStripMenuItem");
            // The VPN action label appears only once connected; the first VPN click connects and
            // the second disconnects, restoring the label.
            Assert.True(ProgramFixture.WaitFor(() => Fixture.OnUi(() => Program.MainView.VPNActionLabel) == Resources.VPN_BUTTON_AVAILABLE));
            Tray("vpnActionToolStripMenuItem");
            Assert.True(ProgramFixture.WaitFor(() => Fixture.OnUi(() => Program.MainView.MessageLabel) == Resources.VPN_SUCCESS));
            Tray("vpnActionToolStripMenuItem");
            Assert.True(ProgramFixture.WaitFor(() => Fixture.OnUi(() => Program.MainView.VPNActionLabel) == Resources.VPN_BUTTON_AVAILABLE));
            // The condition is true at once because the error shows only on the next VPN click.
            Fixture.World(ProgramFixture.DraviniaWorld + "vpn=error\n", () => true);
            Tray("vpnActionToolStripMenuItem");
            Assert.True(ProgramFixture.WaitFor(() => Fixture.OnUi(() => Program.MainView.MessageLabel) == Resources.VPN_ERROR_THIRD_PARTY_VPN_CONNECTED));
        }

        [Fact]
        public void PostLoginMessageAndUrl()
        {
            StartDravinia("post_text=Welcome aboard\npost_seconds=7\npost_url=http://127.0.0.1:9/welcome\n");
            Tray("logoutToolStripMenuItem");
            Status(Resources.MVS_DRAVINIA_OPEN_STATUS);
            // The world's post_seconds=7 stays under WaitFor's 8000 ms default, which bounds how
            // long the last wait allows for the message to go back.
            Assert.True(ProgramFixture.WaitFor(() => Log.Saw("PostAuthCallback with url = http://127.0.0.1:9/welcome")));
            Assert.True(ProgramFixture.WaitFor(() => Fixture.OnUi(() => Program.MainView.MessageLabel) == "Welcome aboard"));
            // its display time ends on the UI thread's timer
            Assert.True(ProgramFixture.WaitFor(() => Fixture.OnUi(() => Program.MainView.MessageLabel) == Resources.MVS_DRAVINIA_OPEN_MESSAGE));
        }

        [Fact]
        public void EngineStartsAutoConnect()
        {
            // With Bal.AutoConnect on, the program connects to the free hotspot without a click,
            // so Start waits directly for open success; finally clears the flag even when an
            // assertion fails, since later tests expect a click to connect.
            Bal.AutoConnect = true;
            try {
                Start(Free, Resources.MVS_OPEN_SUCCESS_STATUS);
                Assert.True(Log.Saw("->MVS_CONNECTING_OPEN"));
            } finally {
                Bal.AutoConnect = false;
            }
        }
    }
}
