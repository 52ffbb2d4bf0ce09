/*
 * Puts the application in the system tray: a notify icon whose context menu follows FSM state
 * changes and whose clicks are dispatched by each item's Tag. The menu items are created once. On
 * every state change the shared strip is cleared and refilled with only the entries that fit the
 * current network status and progress state. The nested MinimizeToTrayInstance owns the notify
 * icon, blinks it during connect and disconnect, turns a window close into a minimize and drops
 * the window from the taskbar while it is minimized. Exit is the path that tears all of this down.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Threading;

using Resource = CaldeRia.Properties.Resources;
using WF = System.Windows.Forms;

// TrayIcon wraps the system tray functionality into a single convenient class.

namespace CaldeRia
{
    public class TrayIcon
    {
        #region Members

        private FSM _fsm;
        private Window _window;
        private Notifier _notifier;
        /// <summary>
        /// Shared with MinimizeToTrayInstance, which attaches it to the notify icon. It stays empty
        /// until the first state change fills it.
        /// </summary>
        private WF.ContextMenuStrip _notifyIconCMS = new WF.ContextMenuStrip();
        private WF.ToolStripSeparator _separator1TSMI = new WF.ToolStripSeparator();
        private WF.ToolStripSeparator _separator2TSMI = new WF.ToolStripSeparator();
        private WF.ToolStripSeparator _separator3TSMI = new WF.ToolStripSeparator();
        private WF.ToolStripMenuItem _statusTSMI;
        private WF.ToolStripMenuItem _wifiActionTSMI;
        private WF.ToolStripMenuItem _openTSMI;
        private WF.ToolStripMenuItem _searchTSMI;
        private WF.ToolStripMenuItem _settingsTSMI;
        private WF.ToolStripMenuItem _aboutTSMI;
        private WF.ToolStripMenuItem _contactUsTSMI;
        private WF.ToolStripMenuItem _exitTSMI;

        private MinimizeToTrayInstance _mtti;

        #endregion Members

        public TrayIcon(FSM fsm, Window window, Notifier notifier)
        {
            _fsm = fsm;
            _fsm.FSMStateChanged += OnFSMStateChanged;

            _window = window;
            _notifier = notifier;

            // Every item uses the same click handler and is told apart by its ContextMenuId tag.
            // The status item is disabled, so it serves only as a label and never reaches the
            // dispatch.
            _statusTSMI = new WF.ToolStripMenuItem(Resource.StatusContextItem, null, TrayIconEventHandler);
            _statusTSMI.Enabled = false;
            _statusTSMI.Tag = ContextMenuId.Status;

            _wifiActionTSMI = new WF.ToolStripMenuItem(Resource.LogoutContextItem, null, TrayIconEventHandler);
            _wifiActionTSMI.Tag = ContextMenuId.Connect;

            _openTSMI = new WF.ToolStripMenuItem(Resource.OpenAppContextItem, null, TrayIconEventHandler);
            _openTSMI.Tag = ContextMenuId.OpenApp;

            _searchTSMI = new WF.ToolStripMenuItem(Resource.SearchContextItem, null, TrayIconEventHandler);
            _searchTSMI.Tag = ContextMenuId.SearchForHotspots;

            _settingsTSMI = new WF.ToolStripMenuItem(Resource.SettingsContextItem, null, TrayIconEventHandler);
            _settingsTSMI.Tag = ContextMenuId.ShowSettings;

            _aboutTSMI = new WF.ToolStripMenuItem(Resource.AboutContextItem, null, TrayIconEventHandler);
            _aboutTSMI.Tag = ContextMenuId.ShowAbout;

            _contactUsTSMI = new WF.ToolStripMenuItem(Resource.ContactUsContextItem, null, TrayIconEventHandler);
            _contactUsTSMI.Tag = ContextMenuId.ShowContactUs;

            _exitTSMI = new WF.ToolStripMenuItem(Resource.ExitContextItem, null, TrayIconEventHandler);
            _exitTSMI.Tag = ContextMenuId.Exit;

            _mtti = new MinimizeToTrayInstance(_window, _notifier, _notifyIconCMS);
        }

        // The FSM raises this on the UI thread, also for events from the BAL thread.

        private void OnFSMStateChanged(object sender, FSMEventArgs e)
        {
            Trace.TraceInformation("TrayIcon.OnFSMStateChanged() - newState = " + e._newState + ", event = " + e._event);

            // The two online flags test distinct status values, so at most one of them holds. The
            // login offer needs the app to be offline with an available network type other than
            // NONE.
            bool inProgress = e._newState.IsProgress();
            bool isDravinia = (Bal.NetworkStatus == Bal.NetworkStatuses.DRAVINIA_ONLINE);
            bool isFree = (Bal.NetworkStatus == Bal.NetworkStatuses.ONLINE);
            bool isOnline = (isFree || isDravinia);
            bool draviniaAvailable = !isOnline && Bal.AvailableNetwork != Bal.NetworkTypes.NONE;

            // Clearing and re-adding the same item instances rebuilds the menu for each state, so
            // which entries appear depends only on this event.
            _notifyIconCMS.Items.Clear();

            _statusTSMI.Text = e._newState.DisplayString();
            _notifyIconCMS.Items.Add(_statusTSMI);

            // Logout is offered only for the online status that is not the free one, and login
            // only while offline with a network available, so the two never appear together; each
            // is also dropped during its own start and going states. For example, offline with a
            // network available in WiFiAvailable gives login with the Connect tag, while online on
            // the free status gives neither.
            bool showLogoutAction = isOnline && isDravinia &&
                e._newState != FSMState.GoOfflineStart && e._newState != FSMState.GoingOffline;

            bool showLoginAction = draviniaAvailable &&
                e._newState != FSMState.GoOnlineStart && e._newState != FSMState.GoingOnline;

            if (showLogoutAction || showLoginAction)
            {
                _notifyIconCMS.Items.Add(_separator1TSMI);

                if (showLogoutAction || showLoginAction)
                {
                    // The Tag is rewritten together with the text so a click dispatches the action
                    // the item currently shows.
                    _wifiActionTSMI.Tag = (showLoginAction ? ContextMenuId.Connect : ContextMenuId.Disconnect);
                    _wifiActionTSMI.Text = showLoginAction ? Resource.LoginContextItem : Resource.LogoutContextItem;
                    _wifiActionTSMI.Enabled = !inProgress;
                    _notifyIconCMS.Items.Add(_wifiActionTSMI);
                }
            }

            _notifyIconCMS.Items.Add(_separator2TSMI);

            _notifyIconCMS.Items.Add(_openTSMI);

            // Search is offered only while online, on either status.
            if (isOnline)
            {
                _searchTSMI.Enabled = !inProgress;
                _notifyIconCMS.Items.Add(_searchTSMI);
            }

            _notifyIconCMS.Items.Add(_separator3TSMI);

            _settingsTSMI.Enabled = !inProgress;
            _notifyIconCMS.Items.Add(_settingsTSMI);

            _aboutTSMI.Enabled = !inProgress;
            _notifyIconCMS.Items.Add(_aboutTSMI);

            _contactUsTSMI.Enabled = !inProgress;
            _notifyIconCMS.Items.Add(_contactUsTSMI);

            _notifyIconCMS.Items.Add(_exitTSMI);

            // Runs last so the tray icon follows the same state as the rebuilt menu.
            _mtti.Update(e._newState);
        }

        private void TrayIconEventHandler(object sender, EventArgs e)
        {
            WF.ToolStripMenuItem tsmi = sender as WF.ToolStripMenuItem;
            if (tsmi != null)
            {
                switch ((ContextMenuId)tsmi.Tag)
                {
                    case ContextMenuId.Connect:
                        Bal.ReportUiReason(Constants.UIEventTrayMenuConnect);
                        _fsm.GoToNext(FSMEvent.GoOnline);
                        break;

                    case ContextMenuId.Disconnect:
                        Bal.ReportUiReason(Constants.UIEventTrayMenuDisconnect);
                        _fsm.GoToNext(FSMEvent.GoOffline);
                        break;

                    case ContextMenuId.OpenApp:
                        Bal.ReportUiReason(Constants.UIEventTrayMenuOpenApp);
                        Utils.SetMainWindowState(true);
                        break;

                    case ContextMenuId.SearchForHotspots:
                        Bal.ReportUiReason(Constants.UIEventTrayMenuSearch);
                        Utils.SpawnBrowser(Config.MapUrl);
                        break;

                    case ContextMenuId.ShowAbout:
                        Bal.ReportUiReason(Constants.UIEventTrayMenuAbout);
                        Utils.ShowAboutDialog(_window);
                        break;

                    case ContextMenuId.ShowSettings:
                        Bal.ReportUiReason(Constants.UIEventTrayMenuSettings);
                        // Settings and contact us restore the main window first, so their content
                        // opens in a visible window.
                        Utils.SetMainWindowState(true);
                        MainView.Current.ShowSettings();
                        break;

                    case ContextMenuId.ShowContactUs:
                        Bal.ReportUiReason(Constants.UIEventTrayMenuContactUs);
                        Utils.SetMainWindowState(true);
                        Utils.ShowContactUs();
                        break;

                    case ContextMenuId.Exit:
                        // Exit runs in this order: report, close both windows, remove the tray
                        // icon and shut down the FSM, all before Bal.Uninitialize starts.
                        Bal.ReportUiReasonSync(Constants.UIEventTrayMenuExit);
                        MainView.Current.Close();
                        _notifier.Close();
                        _mtti.Remove();
                        _fsm.Shutdown();
                        // Asynchronously call BAL.Uninitialize to ensure that any exit poll requests are flushed.
                        BackgroundWorker bw = new BackgroundWorker();
                        // Uninitialize runs on a worker thread, so the UI thread is not blocked.
                        // Application shutdown waits for it in RunWorkerCompleted, which
                        // BackgroundWorker raises on the synchronization context of the thread
                        // that started it.
                        bw.DoWork += delegate(object s, DoWorkEventArgs a)
                        {
                            Bal.Uninitialize();
                        };
                        bw.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs a)
                        {
                            App.Current.Shutdown();
                        };
                        bw.RunWorkerAsync();
                        break;

                    default:
                        break;
                }
            }
        }

        // Owns the notify icon and keeps the window out of the taskbar while minimized.
        private class MinimizeToTrayInstance
        {
            private Window _window;
            private Notifier _notifier;
            private WF.ContextMenuStrip _contextMenuStrip;
            private WF.NotifyIcon _notifyIcon;
            /// <summary>
            /// Flips on every tick and chooses which of the two icons the next tick shows; it is
            /// not reset when a blink starts.
            /// </summary>
            private bool _animateOn;
            /// <summary>
            /// Ticks once a second after Update starts it.
            /// </summary>
            private DispatcherTimer _animateTimer = new DispatcherTimer();

            public MinimizeToTrayInstance(Window window, Notifier notifier, WF.ContextMenuStrip contextMenuStrip)
            {
                _window = window;
                _notifier = notifier;
                _contextMenuStrip = contextMenuStrip;

                _window.ShowInTaskbar = true;

                _notifyIcon = new WF.NotifyIcon();
                _notifyIcon.Icon = Resource.Dravinia;
                _notifyIcon.MouseClick += HandleMouseClicked;
                // The notify icon opens this strip on right-click; left clicks go to
                // HandleMouseClicked.
                _notifyIcon.ContextMenuStrip = _contextMenuStrip;
                _notifyIcon.Visible = true;

                _window.StateChanged += HandleStateChanged;
                _window.Closing += HandleClosing;

                _animateTimer.Tick += _animateTimer_Tick;
                _animateTimer.Interval = new TimeSpan(0, 0, 0, 1);
            }

            /// <summary>
            /// Maps each FSM state to icon behaviour. The two start states set the Tag to 0 and
            /// start blinking. The going and canceling states leave a running blink alone, so it
            /// continues through the operation. Every other listed state stops the blink, and some
            /// also set a fixed offline or online icon. For example, GoOnlineStart, then
            /// GoingOnline keeps blinking, and Online then stops it and shows the online icon.
            /// </summary>
            public void Update(FSMState state)
            {
                switch (state)
                {
                    case FSMState.Initial:
                    case FSMState.Discover:
                    case FSMState.Activate:
                    case FSMState.WiFiOff:
                    case FSMState.NoWiFiAvailable:
                        _animateTimer.Stop();
                        break;

                    case FSMState.WiFiAvailable:
                        _animateTimer.Stop();
                        _notifyIcon.Icon = Resource.Offline;
                        break;

                    case FSMState.GoOnlineStart:
                        // The Tag is set before every Start, because _animateTimer_Tick casts it
                        // to int and a null Tag would throw when unboxed.
                        _animateTimer.Tag = 0;
                        _animateTimer.Start();
                        break;

                    case FSMState.JustChecking:
                        _animateTimer.Stop();
                        break;

                    case FSMState.Bms:
                        _animateTimer.Stop();
                        break;

                    case FSMState.Captcha:
                        _animateTimer.Stop();
                        break;

                    case FSMState.Online:
                        _animateTimer.Stop();
                        _notifyIcon.Icon = Resource.Dravinia;
                        break;

                    case FSMState.GoOnlineFailed:
                        _animateTimer.Stop();
                        _notifyIcon.Icon = Resource.Offline;
                        break;

                    case FSMState.GoOfflineStart:
                        _animateTimer.Tag = 0;
                        _animateTimer.Start();
                        break;

                    case FSMState.GoOfflineFailed:
                        _animateTimer.Stop();
                        _notifyIcon.Icon = Resource.Dravinia;
                        break;

                    case FSMState.GoingOnline:
                    case FSMState.GoingOnlineCanceling:
                    case FSMState.GoingOffline:
                    case FSMState.GoingOfflineCanceling:
                        break;

                    default:
                        Trace.TraceError("MinimizeToTrayInstance.Update() - Unhandled state change.");
                        break;
                }
            }

            /// <summary>
            /// Used on Exit. The timer stops first so no tick touches the icon after it is
            /// disposed, and the icon is hidden before Dispose so it leaves the tray at once.
            /// </summary>
            public void Remove()
            {
                _animateTimer.Stop();
                _window.ShowInTaskbar = false;
                _notifyIcon.Visible = false;
                _notifyIcon.Icon = null;
                _notifyIcon.Dispose();
            }

            private void _animateTimer_Tick(object sender, EventArgs e)
            {
                // Mode 0 is the only value that changes the icon; any other Tag only flips
                // _animateOn. With _animateOn false, a tick shows the online icon and sets it
                // true, so the next tick shows the offline one.
                int mode = (int)_animateTimer.Tag;
                if (mode == 0)
                {
                    _notifyIcon.Icon = _animateOn ? Resource.Offline : Resource.Dravinia;
                }
                _animateOn = !_animateOn;
            }

            private void HandleClosing(object sender, CancelEventArgs e)
            {
                // Cancelling keeps the window alive. HandleMinimize is called directly because
                // setting Minimized raises no StateChanged when the window is already minimized.
                e.Cancel = true;
                _window.WindowState = WindowState.Minimized;
                HandleMinimize();
            }

            private void HandleStateChanged(object sender, EventArgs e)
            {
                HandleMinimize();
            }

            private void HandleMinimize()
            {
                _notifyIcon.Text = _window.Title;

                bool minimized = (_window.WindowState == WindowState.Minimized);
                // A minimized window leaves the taskbar, so only the tray icon remains to reach
                // it.
                _window.ShowInTaskbar = !minimized;

                if (!minimized)
                {
                    // When the window is restored, the popup notifier is hidden.
                    _notifier.Hide();

                    if (Config.PlaySounds)
                    {
                        Utils.Async(() =>
                        {
                            // The stream and player are disposed only after PlaySync returns,
                            // since PlaySync blocks until playback ends.
                            using (Stream whoosh = Resource.Whoosh)
                            using (SoundPlayer player = new SoundPlayer(whoosh))
                            {
                                player.PlaySync();
                            }
                        });
                    }
                }
            }

            private void HandleMouseClicked(object sender, EventArgs e)
            {
                WF.MouseEventArgs mea = e as WF.MouseEventArgs;
                // Only a left click restores the main window; other buttons are ignored here.
                if (mea != null && mea.Button == WF.MouseButtons.Left)
                {
                    Bal.ReportUiReason(Constants.UIEventTrayIconOpenApp);
                    Utils.SetMainWindowState(true);
                }
            }
        }

        /// <summary>
        /// Tag values for the menu items; Status is set but never dispatched, because its item is
        /// disabled.
        /// </summary>
        private enum ContextMenuId
        {
            Status = 0,
            Connect = 1,
            Disconnect = 2,
            OpenApp = 3,
            SearchForHotspots = 4,
            ShowSettings = 5,
            ShowAbout = 6,
            ShowContactUs = 7,
            Exit = 8,
        }
    }
}
