/*
 * Checks the FSM's transitions by recording every state notification as "event>state" and
 * answering some states from the handler the way the real state classes do. Each test drives the
 * FSM with calls on the test thread, from a separate thread standing for the BAL, or both. It then
 * pumps the UI dispatcher and compares the recorded sequence. Expect also fails if any
 * notification arrived off the dispatcher thread the test runs on.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using CaldeRia;
using Xunit;

namespace CaldeRia.Tests
{
    // The FSM's transitions, driven the way MainView's state classes, the pages and the BAL callbacks drive it.
    public class FSMTests
    {
        readonly FSM _fsm = new FSM();
        /// <summary>
        /// Captured while the test object is built, so it is the dispatcher of the thread running
        /// the test; every notification is expected to arrive there.
        /// </summary>
        readonly Dispatcher _ui = Dispatcher.CurrentDispatcher;
        readonly List<string> _seen = new List<string>();
        /// <summary>
        /// Chooses the handler's answer to GoOnlineStart: false sends AcceptTACRequired, which the
        /// tests expect to end in JustChecking, and true sends GoingOnline.
        /// </summary>
        bool _clickThrough;
        /// <summary>
        /// Sticky: one notification off the UI thread is enough to fail the next Expect, even if
        /// later ones arrive correctly.
        /// </summary>
        bool _offUiThread;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a fresh FSM and
        /// with the startup notifications already in _seen.
        /// </summary>
        public FSMTests()
        {
            // no account stored yet
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Dravinia\Wi-Finder", false);
            // what MainView's state classes hand on
            _fsm.FSMStateChanged += (s, e) =>
            {
                _offUiThread |= !_ui.CheckAccess();
                _seen.Add(e._event + ">" + e._newState);
                switch (e._newState)
                {
                case FSMState.Initial:
                case FSMState.Activate:
                    // Calling GoToNext from inside the handler is re-entrant; the listener-order
                    // test checks that it is deferred until all listeners have seen the current
                    // state.
                    _fsm.GoToNext(FSMEvent.Discover);
                    break;
                case FSMState.Discover:
                    _fsm.GoToNext(FSMEvent.WiFiAvailable);
                    break;
                case FSMState.GoOnlineStart:
                    _fsm.GoToNext(_clickThrough ? FSMEvent.GoingOnline : FSMEvent.AcceptTACRequired);
                    break;
                case FSMState.GoOfflineStart:
                    _fsm.GoToNext(FSMEvent.GoingOffline);
                    break;
                }
            };
            // Delivers the startup notifications; with no account they run Initial, Activate,
            // Discover, WiFiAvailable, as StartsWithTheCredentialsDialogWhenThereAreNone expects.
            Pump();
        }

        // Runs the UI dispatcher until what was handed to it is done.
        void Pump()
        {
            var frame = new DispatcherFrame();
            // Background is below the dispatcher's normal priority, so everything queued at normal
            // priority runs before the frame is ended.
            _ui.BeginInvoke(DispatcherPriority.Background, new System.Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }

        // Events from the BAL's thread.
        void FromBal(params FSMEvent[] events)
        {
            var bal = new Thread(() => { foreach (FSMEvent e in events) _fsm.GoToNext(e); });
            bal.Start();
            // Joining first means every event has been handed on before the pump, so the pump
            // delivers all notifications they caused.
            bal.Join();
            Pump();
        }

        void Expect(params string[] seen)
        {
            // Compares in order, so a notification that is missing, extra or out of place fails.
            Assert.Equal(seen, _seen);
            Assert.False(_offUiThread);
            _seen.Clear();
        }

        [Fact]
        public void StartsWithTheCredentialsDialogWhenThereAreNone()
        {
            Expect("AnyOther>Initial", "Discover>Activate", "Discover>Discover", "WiFiAvailable>WiFiAvailable");
        }

        [Fact]
        public void GoesOnlineThroughTermsAndCaptcha()
        {
            // Drops the startup sequence so only this test's notifications are compared.
            _seen.Clear();
            _fsm.GoToNext(FSMEvent.GoOnline);
            _clickThrough = true;
            _fsm.GoToNext(FSMEvent.GoOnline);
            // While going online, WiFiAvailable from the BAL is expected to produce no
            // notification; only progress and the captcha request do.
            FromBal(FSMEvent.GoingOnlineProgress, FSMEvent.WiFiAvailable, FSMEvent.CaptchaRequired);
            _fsm.GoToNext(FSMEvent.GoOnline);
            // Online after OperationSuccess adds nothing, since the FSM is already in Online.
            FromBal(FSMEvent.OperationSuccess, FSMEvent.Online);
            Expect("GoOnline>GoOnlineStart", "AcceptTACRequired>JustChecking", "GoOnline>GoOnlineStart", "GoingOnline>GoingOnline",
                "GoingOnlineProgress>GoingOnline", "CaptchaRequired>Captcha", "GoOnline>GoOnlineStart", "GoingOnline>GoingOnline",
                "OperationSuccess>Online");
        }

        [Fact]
        public void FailedConnectRetriesAndCancelEndsWithTheBalStatus()
        {
            _clickThrough = true;
            _fsm.GoToNext(FSMEvent.GoOnline);
            // The failure's own notifications are cleared next; the test only checks that GoOnline
            // afterwards starts again.
            FromBal(FSMEvent.GoOnlineFailed);
            _seen.Clear();
            _fsm.GoToNext(FSMEvent.GoOnline);
            _fsm.GoToNext(FSMEvent.GoingOnlineCanceling);
            // A BAL status during cancelling ends it: WiFiAvailable leads to the WiFiAvailable
            // state.
            FromBal(FSMEvent.WiFiAvailable);
            Expect("GoOnline>GoOnlineStart", "GoingOnline>GoingOnline", "GoingOnlineCanceling>GoingOnlineCanceling", "WiFiAvailable>WiFiAvailable");
        }

        [Fact]
        public void GoesOfflineAndBackToWhatTheBalSees()
        {
            FromBal(FSMEvent.Online);
            _seen.Clear();
            _fsm.GoToNext(FSMEvent.GoOffline);
            // Online from the BAL is expected to be ignored while going offline; OperationSuccess
            // leads to Discover, which the handler answers with WiFiAvailable.
            FromBal(FSMEvent.Online, FSMEvent.OperationSuccess);
            Expect("GoOffline>GoOfflineStart", "GoingOffline>GoingOffline", "OperationSuccess>Discover", "WiFiAvailable>WiFiAvailable");
        }

        [Fact]
        public void BalStatusLeavesAnyPageButTheOperationsUnderWay()
        {
            _clickThrough = true;
            _fsm.GoToNext(FSMEvent.GoOnline);
            _seen.Clear();
            // Of these five BAL events, only WiFiOff and NoWiFiAvailable are expected to show.
            // WiFiAvailable, GoOnlineFailed and GoOnline produce no notification here.
            FromBal(FSMEvent.WiFiAvailable, FSMEvent.WiFiOff, FSMEvent.GoOnlineFailed, FSMEvent.GoOnline, FSMEvent.NoWiFiAvailable);
            Expect("WiFiOff>WiFiOff", "NoWiFiAvailable>NoWiFiAvailable");
        }

        [Fact]
        public void GoToNextFromAHandlerWaitsUntilEveryListenerHasSeenTheState()
        {
            var second = new List<string>();
            // Added after the constructor's handler, so it runs second and records both the
            // announced state and the FSM's current state at that moment.
            _fsm.FSMStateChanged += (s, e) => second.Add(e._newState + "/" + _fsm.CurrentState);
            _clickThrough = true;
            _fsm.GoToNext(FSMEvent.GoOnline);
            // If the first handler's GoToNext ran at once, this listener would see GoingOnline
            // before GoOnlineStart or a mismatched CurrentState.
            Assert.Equal(new[] { "GoOnlineStart/GoOnlineStart", "GoingOnline/GoingOnline" }, second);
        }

        [Fact]
        public void HomeDiscoversAndRefreshTellsTheStateAgain()
        {
            FromBal(FSMEvent.Online);
            _seen.Clear();
            _fsm.GoToNext(FSMEvent.ActiveDiscover);
            _fsm.Refresh();
            _fsm.Shutdown();
            // After Shutdown the FSM is expected to stay silent, so this call adds nothing to the
            // recorded sequence.
            _fsm.GoToNext(FSMEvent.ActiveDiscover);
            Expect("ActiveDiscover>Discover", "WiFiAvailable>WiFiAvailable", "Refresh>WiFiAvailable");
        }
    }
}
