using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;

namespace CaldeRia
{
    /// <summary>
    /// The state machine behind the pages: the pages, the tray icon, the notifier and the BAL callbacks
    /// hand it events, and it tells its listeners (MainView, Notifier, TrayIcon) the new state on the UI thread.
    /// </summary>
    public class FSM
    {
        private readonly object _lock = new object();
        private readonly Queue<FSMEventArgs> _pending = new Queue<FSMEventArgs>();
        private FSMStateChangedEventHandler _stateChanged;
        private Dispatcher _dispatcher;
        private volatile FSMState _currentState = FSMState.Initial;
        private bool _raising;
        private bool _shutdown;

        public FSM()
        {
            // the first listener is told that we are in the Initial state
            _pending.Enqueue(new FSMEventArgs { _event = FSMEvent.AnyOther });
        }

        /// <summary>
        /// Raised on the dispatcher of the thread that subscribed first (the UI thread), one state at a time.
        /// </summary>
        public event FSMStateChangedEventHandler FSMStateChanged
        {
            add
            {
                lock (_lock)
                {
                    _stateChanged += value;
                    if (_dispatcher == null)
                    {
                        // start once the window and its companions have all subscribed
                        _dispatcher = Dispatcher.CurrentDispatcher;
                        _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Invoker(Run));
                    }
                }
            }
            remove
            {
                lock (_lock)
                {
                    _stateChanged -= value;
                }
            }
        }

        public FSMState CurrentState
        {
            get { return _currentState; }
        }

        public void GoToNext(FSMEvent fsmEvent)
        {
            GoToNext(fsmEvent, false, null);
        }

        public void GoToNext(FSMEvent fsmEvent, bool suppressPop)
        {
            GoToNext(fsmEvent, suppressPop, null);
        }

        public void GoToNext(FSMEvent fsmEvent, object data)
        {
            GoToNext(fsmEvent, false, data);
        }

        /// <summary>
        /// Tells the listeners the current state again.
        /// </summary>
        public void Refresh()
        {
            GoToNext(FSMEvent.Refresh, true, null);
        }

        /// <summary>
        /// No more state changes (the application is exiting).
        /// </summary>
        public void Shutdown()
        {
            lock (_lock)
            {
                _shutdown = true;
                _pending.Clear();
            }
        }

        // Can be called from any thread, and from inside a FSMStateChanged handler.
        private void GoToNext(FSMEvent fsmEvent, bool suppressPop, object data)
        {
            Dispatcher dispatcher;
            lock (_lock)
            {
                if (_shutdown)
                {
                    return;
                }
                _pending.Enqueue(new FSMEventArgs { _event = fsmEvent, _suppressPop = suppressPop, _data = data });
                dispatcher = _dispatcher;
            }

            if (dispatcher == null)
            {
                // nobody listens yet; the first listener starts the machine
                return;
            }

            if (dispatcher.CheckAccess())
            {
                Run();
            }
            else
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Invoker(Run));
            }
        }

        // Works through the pending events on the UI thread. An event handed over from inside a handler
        // (or while a handler shows a modal dialog) waits until every listener has seen the current state.
        private void Run()
        {
            lock (_lock)
            {
                if (_raising)
                {
                    return;
                }
                _raising = true;
            }

            try
            {
                while (true)
                {
                    FSMEventArgs args;
                    FSMStateChangedEventHandler handler;
                    lock (_lock)
                    {
                        if (_shutdown || _pending.Count == 0)
                        {
                            return;
                        }
                        args = _pending.Dequeue();
                        handler = _stateChanged;
                    }

                    FSMState state = _currentState;
                    FSMState next;
                    if (!Next(state, args._event, out next))
                    {
                        Trace.TraceInformation("FSM.Run() - ignored event " + args._event + " in state " + state);
                        continue;
                    }

                    Trace.TraceInformation("FSM.Run() - " + state + " --" + args._event + "--> " + next);
                    _currentState = next;
                    args._newState = next;
                    if (handler != null)
                    {
                        handler(this, args);
                    }
                }
            }
            finally
            {
                lock (_lock)
                {
                    _raising = false;
                }
            }
        }

        // The transitions. Returns false for an event that does not apply in the state.
        private static bool Next(FSMState state, FSMEvent fsmEvent, out FSMState next)
        {
            next = state;
            switch (fsmEvent)
            {
            case FSMEvent.AnyOther:
                // the start
                return state == FSMState.Initial;

            case FSMEvent.Refresh:
                // not where the handler would start a dialog or an operation again, or cancel it again
                return !IsPassing(state) && !IsCanceling(state);

            case FSMEvent.Discover:
                if (state == FSMState.Initial)
                {
                    // the credentials dialog first if the user has none
                    next = Config.Activated ? FSMState.Discover : FSMState.Activate;
                    return true;
                }
                // after the dialog, a declined page or cancelled BMS/captcha, and the BAL's answer without a BMS server
                next = FSMState.Discover;
                return state == FSMState.Activate || state == FSMState.GoingOnline
                    || state == FSMState.GoingOnlineCanceling || IsSettled(state);

            case FSMEvent.ActiveDiscover:
                // the user: home, retry
                next = FSMState.Discover;
                return IsSettled(state);

            // BAL status, from any state but the passing ones (Discover or the handler's event decides there),
            // unless the state already stands for it
            case FSMEvent.WiFiOff:
            case FSMEvent.NoWiFiAvailable:
            case FSMEvent.WiFiAvailable:
            case FSMEvent.Online:
                next = StatusState(fsmEvent);
                if (IsPassing(state))
                {
                    return false;
                }
                switch (next)
                {
                case FSMState.WiFiAvailable:
                    // still offline with a hotspot in range: the pages of a connection attempt stay;
                    // WiFiAvailable again (a hotspot may have come in range)
                    return state != FSMState.GoingOnline && state != FSMState.JustChecking && state != FSMState.Bms
                        && state != FSMState.Captcha && state != FSMState.GoOnlineFailed;
                case FSMState.Online:
                    // still online
                    return state != FSMState.Online && state != FSMState.GoingOffline && state != FSMState.GoOfflineFailed;
                default:
                    return state != next;
                }

            // going online
            case FSMEvent.GoOnline:
                next = FSMState.GoOnlineStart;
                return CanGoOnline(state);

            case FSMEvent.AcceptTACRequired:
                next = FSMState.JustChecking;
                return state == FSMState.GoOnlineStart;

            case FSMEvent.GoingOnline:
                // from GoOnlineStart, or the BAL's auto-connect
                next = FSMState.GoingOnline;
                return state == FSMState.GoOnlineStart || CanGoOnline(state);

            case FSMEvent.GoingOnlineProgress:
                next = FSMState.GoingOnline;
                return state == FSMState.GoingOnline;

            case FSMEvent.GoingOnlineCanceling:
                next = FSMState.GoingOnlineCanceling;
                return state == FSMState.GoingOnline;

            // the answers of going online (also when they come after a cancel)
            case FSMEvent.CaptchaRequired:
                next = FSMState.Captcha;
                return state == FSMState.GoingOnline || state == FSMState.GoingOnlineCanceling;

            case FSMEvent.BMSResponseAvailable:
                // also after the Discover that comes before the in-flight pricing page
                next = FSMState.Bms;
                return state == FSMState.GoingOnline || state == FSMState.GoingOnlineCanceling
                    || state == FSMState.Discover || state == FSMState.WiFiOff || state == FSMState.NoWiFiAvailable
                    || state == FSMState.WiFiAvailable || state == FSMState.Online || state == FSMState.Bms;

            case FSMEvent.GoOnlineFailed:
                next = FSMState.GoOnlineFailed;
                return state == FSMState.GoingOnline || state == FSMState.GoingOnlineCanceling;

            // going offline
            case FSMEvent.GoOffline:
                next = FSMState.GoOfflineStart;
                return state == FSMState.Online || state == FSMState.GoOfflineFailed;

            case FSMEvent.GoingOffline:
                next = FSMState.GoingOffline;
                return state == FSMState.GoOfflineStart;

            case FSMEvent.GoingOfflineCanceling:
                next = FSMState.GoingOfflineCanceling;
                return state == FSMState.GoingOffline;

            case FSMEvent.GoOfflineFailed:
                next = FSMState.GoOfflineFailed;
                return state == FSMState.GoingOffline || state == FSMState.GoingOfflineCanceling;

            case FSMEvent.OperationSuccess:
                switch (state)
                {
                case FSMState.GoingOnline:
                case FSMState.GoingOnlineCanceling:
                    next = FSMState.Online;
                    return true;
                case FSMState.GoingOffline:
                case FSMState.GoingOfflineCanceling:
                    // the page for what the BAL sees now
                    next = FSMState.Discover;
                    return true;
                }
                return false;
            }

            return false;
        }

        private static FSMState StatusState(FSMEvent fsmEvent)
        {
            switch (fsmEvent)
            {
            case FSMEvent.WiFiOff:
                return FSMState.WiFiOff;
            case FSMEvent.NoWiFiAvailable:
                return FSMState.NoWiFiAvailable;
            case FSMEvent.WiFiAvailable:
                return FSMState.WiFiAvailable;
            default:
                return FSMState.Online;
            }
        }

        // States whose handler hands the next event itself.
        private static bool IsPassing(FSMState state)
        {
            return state == FSMState.Initial || state == FSMState.Activate
                || state == FSMState.GoOnlineStart || state == FSMState.GoOfflineStart;
        }

        // Cancelling an operation: the operation's answer, or the BAL's status after it, ends them.
        private static bool IsCanceling(FSMState state)
        {
            return state == FSMState.GoingOnlineCanceling || state == FSMState.GoingOfflineCanceling;
        }

        // States that wait for the user or the BAL, with no operation in progress.
        private static bool IsSettled(FSMState state)
        {
            switch (state)
            {
            case FSMState.Discover:
            case FSMState.WiFiOff:
            case FSMState.NoWiFiAvailable:
            case FSMState.WiFiAvailable:
            case FSMState.JustChecking:
            case FSMState.Bms:
            case FSMState.Captcha:
            case FSMState.Online:
            case FSMState.GoOnlineFailed:
            case FSMState.GoOfflineFailed:
                return true;
            }
            return false;
        }

        // Settled with the radio on and offline.
        private static bool CanGoOnline(FSMState state)
        {
            return IsSettled(state) && state != FSMState.WiFiOff && state != FSMState.Online && state != FSMState.GoOfflineFailed;
        }
    }
}
