/*
 * Turns network-layer (Bal) status reports and callbacks into events on an FSM, and reacts to each
 * FSMStateChanged by running the matching nested state object, which usually swaps the page in
 * homePageFrame and sometimes starts a Bal connect, login or disconnect. The constructor sets
 * _fsm, subscribes and fills the state table before the tray icon, notifier or Bal can drive
 * transitions. Connection work is bracketed by StartProgress and StopProgress, which share a
 * spinner and a title-message timer. Bound properties are recomputed from Bal on every get and
 * refreshed by raising PropertyChanged. A slide-out menu hides the web hosts while it is open and
 * restores them on close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Media;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Resource = CaldeRia.Properties.Resources;

namespace CaldeRia
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by the constructor to the window being built. ShowSettings, ShowHome and
        /// toggleListView reach localWebHost through it rather than through this.
        /// </summary>
        public static MainView Current;

        /// <summary>
        /// Assigned only once, as the last step of the constructor.
        /// </summary>
        public readonly SoftwareUpdater SoftwareUpdater;

        /// <summary>
        /// Shared with the notifier, the tray icon, every page and every state object, which all
        /// drive transitions on this same instance.
        /// </summary>
        private FSM _fsm;
        private TrayIcon _trayIcon;
        private Notifier _notifier;

        /// <summary>
        /// Order matters here: InitializeComponent must run before any named control is used, and
        /// _fsm must be set before CreateStates, because the page getters it calls pass _fsm to the
        /// page constructors.
        /// </summary>
        public MainView(FSM fsm)
        {
            InitializeComponent();

            Current = this;

            _fsm = fsm;
            // Subscribed before anything can raise a transition, so no state change is missed by
            // OnFSMStateChanged.
            _fsm.FSMStateChanged += new FSMStateChangedEventHandler(this.OnFSMStateChanged);

            // Builds the state table and wires the title timer. It also creates the WiFiOff,
            // NoWiFiAvailable, WiFiAvailable and GoOfflineFailed pages now, since their states
            // hold the page instance.
            CreateStates();

            _notifier    = new Notifier(_fsm);
            // TrayIcon receives the notifier, so the notifier has to be created first.
            _trayIcon    = new TrayIcon(_fsm, this, _notifier);
            // The first page shown is NoWiFiAvailable whatever Bal reports, until the first FSM
            // transition replaces it.
            homePageFrame.Content     = NoWiFiAvailablePage;

            SoftwareUpdater = new SoftwareUpdater();
        }

        /////////////////////////////////////////////////////////////////////////////////
        // Window overrides
        /////////////////////////////////////////////////////////////////////////////////

        protected override void OnActivated(EventArgs e)
        {
            // Every activation, not only the first, reports UIEventPopWindow to Bal after the base
            // handling has run.
            base.OnActivated(e);

            // do not remove!
            Bal.ReportUiReason(Constants.UIEventPopWindow);
        }

        /////////////////////////////////////////////////////////////////////////////////
        // Bindings
        /////////////////////////////////////////////////////////////////////////////////

        public ImageSource WiFiIcon
        {
            get
            {
                // Both online statuses get the online icon. Every other status, including UNKNOWN
                // and WIFI_OFF, gets the available icon.
                return (Bal.NetworkStatus == Bal.NetworkStatuses.ONLINE ||
                        Bal.NetworkStatus == Bal.NetworkStatuses.DRAVINIA_ONLINE) ? _wifiOnlineIcon : _wifiAvailableIcon;
            }
        }

        /// <summary>
        /// Precedence: an in-progress GoingOnline or GoingOffline FSM state wins over Bal's status,
        /// so the text shows the transition even while Bal still reports the old status. For
        /// example, Bal OFFLINE with FSM in GoingOnline yields GoingOnline's DisplayString, not the
        /// offline text.
        /// </summary>
        public string WiFiStatus
        {
            get
            {
                string status;
                // _fsm is null until the constructor assigns it after InitializeComponent; a get
                // before that falls through to the Bal checks.
                if (_fsm != null && (_fsm.CurrentState == FSMState.GoingOnline || _fsm.CurrentState == FSMState.GoingOffline))
                {
                    status = _fsm.CurrentState.DisplayString();
                }
                else if (Bal.NetworkStatus == Bal.NetworkStatuses.OFFLINE ||
                Bal.NetworkStatus == Bal.NetworkStatuses.DRAVINIA_OFFLINE)
                {
                    // Offline with no network at all shows the offline text. Any other network
                    // type, including the combined flag value, shows the Wi-Fi-available text.
                    status = (Bal.AvailableNetwork == Bal.NetworkTypes.NONE) ? Resource.WiFiStatusOffline : Resource.WiFiStatusWiFiAvailable;
                }
                else if (Bal.NetworkStatus == Bal.NetworkStatuses.ONLINE ||
                    Bal.NetworkStatus == Bal.NetworkStatuses.DRAVINIA_ONLINE)
                {
                    status = Resource.WiFiStatusOnline;
                }
                else
                {
                    // UNKNOWN and WIFI_OFF land here.
                    status = Resource.WiFiStatusOffline;
                }

                return status;
            }
        }

        /// <summary>
        /// Same mapping as WiFiStatus but without the FSM progress check, so during GoingOnline the
        /// colour still follows Bal's status.
        /// </summary>
        public SolidColorBrush WiFiStatusColor
        {
            get
            {
                SolidColorBrush brush;
                if (Bal.NetworkStatus == Bal.NetworkStatuses.OFFLINE ||
                    Bal.NetworkStatus == Bal.NetworkStatuses.DRAVINIA_OFFLINE)
                {
                    brush = (Bal.AvailableNetwork == Bal.NetworkTypes.NONE) ? Constants.WiFiStatusOfflineBrush : Constants.WiFiStatusAvailableBrush;
                }
                else if (Bal.NetworkStatus == Bal.NetworkStatuses.ONLINE ||
                    Bal.NetworkStatus == Bal.NetworkStatuses.DRAVINIA_ONLINE)
                {
                    brush = Constants.WiFiStatusOnlineBrush;
                }
                else
                {
                    brush = Constants.WiFiStatusOfflineBrush;
                }

                return brush;
            }
        }

        /// <summary>
        /// Returns an empty string rather than null when there is no SSID. For example, SSID "Cafe"
        /// is passed as argument {0} to SSIDSubtitleFormat.
        /// </summary>
        public string CurrentSSIDSubtitle
        {
            get
            {
                string subtitle = "";
                string ssid = Bal.Support.Ssid;
                if (null != ssid && 0 < ssid.Length)
                {
                    subtitle = string.Format(Resource.SSIDSubtitleFormat, ssid);
                }

                return subtitle;
            }
        }

        /////////////////////////////////////////////////////////////////////////////////
        // BAL Events
        /////////////////////////////////////////////////////////////////////////////////

        public void WiFiStatusChanged()
        {
            // Only these three properties are raised. CurrentSSIDSubtitle is refreshed separately,
            // by BalStatusChanged.
            OnPropertyChanged("WiFiIcon");
            OnPropertyChanged("WiFiStatus");
            OnPropertyChanged("WiFiStatusColor");
        }

        /// <summary>
        /// Leaves the FSM state unchanged; ShowHome reverses these steps. SettingsPage builds a new
        /// Settings page on each get, so each call shows a fresh instance.
        /// </summary>
        public void ShowSettings()
        {
            Current.localWebHost.Visibility = Visibility.Collapsed;
            SetViewButtonsVisibility(false);
            nonHomePageFrame.Visibility = Visibility.Visible;
            nonHomePageFrame.Content = SettingsPage;
        }

        /// <summary>
        /// Maps Bal's status onto FSM events with the same table as DiscoverState. The difference
        /// is that WiFiAvailable also carries !popOK to GoToNext.
        /// </summary>
        public void BalStatusChanged(bool popOK)
        {
            Trace.TraceInformation("BalStatusChanged() - Entered, suppressPop = " + popOK);
            switch (Bal.NetworkStatus)
            {
            case Bal.NetworkStatuses.UNKNOWN:
            case Bal.NetworkStatuses.OFFLINE:
            case Bal.NetworkStatuses.DRAVINIA_OFFLINE:
                switch (Bal.AvailableNetwork)
                {
                case Bal.NetworkTypes.FREE:
                case Bal.NetworkTypes.DRAVINIA:
                case Bal.NetworkTypes.DRAVINIA_PROBE:
                case Bal.NetworkTypes.UNKNOWN:
                    _fsm.GoToNext(FSMEvent.WiFiAvailable, !popOK);
                    break;
                // Matches only the exact combined flag value. Either flag on its own hits the
                // cases above.
                case Bal.NetworkTypes.DRAVINIA | Bal.NetworkTypes.DRAVINIA_PROBE:
                    // sometimes we get a spurious signal with this color before offline
                    break;
                case Bal.NetworkTypes.NONE:
                    _fsm.GoToNext(FSMEvent.NoWiFiAvailable);
                    break;
                }
                break;
            case Bal.NetworkStatuses.ONLINE:
            case Bal.NetworkStatuses.DRAVINIA_ONLINE:
                _fsm.GoToNext(FSMEvent.Online);
                break;
            // Any status not listed raises no event.
            case Bal.NetworkStatuses.WIFI_OFF:
                _fsm.GoToNext(FSMEvent.WiFiOff);
                break;
            }

            // Raised on every call, whichever branch ran.
            OnPropertyChanged("CurrentSSIDSubtitle");

            Trace.TraceInformation("BalStatusChanged() - Exiting.");
        }

        /// <summary>
        /// Compared by exact string equality in BmsCallback. A reply with no title, buttons or
        /// links and this exact text is replaced by the locally built device-limit message.
        /// </summary>
        private static readonly string DeviceLimitReplyMessage = @"Maximum number of devices has been reached for this account";

        /// <summary>
        /// The checks run in this order: the device-limit match, then serverAvailable, then
        /// loginErrorResponse. For example, serverAvailable false with loginErrorResponse false
        /// goes to Discover and then opens the in-flight pricing page for the same cookie.
        /// </summary>
        public void BmsCallback(bool serverAvailable, bool loginErrorResponse, string title, string msg, Bal.BalBmsButtonOption[] buttonOptions, Bal.BalBmsLinkOption[] linkOptions, int cookie)
        {
            Trace.TraceInformation("BmsCallback() - Entered.");
            Utils.Invoke(delegate
            {
                // Special check for testing purposes for the device limit exceeded case.
                if (null == title &&
                    null == buttonOptions &&
                    null == linkOptions &&
                    null != msg &&
                    DeviceLimitReplyMessage == msg)
                {
                    // Uses the spec from CreateDeviceLimitExceededBMS, whose cookie is 0, instead
                    // of the callback's arguments.
                    _fsm.GoToNext(FSMEvent.BMSResponseAvailable, CreateDeviceLimitExceededBMS());
                    return;
                }

                if (serverAvailable)
                {
                    // The callback's values are carried unchanged; BmsState later hands this spec
                    // to a fresh Bms page.
                    BmsSpec bms = new BmsSpec {
                        _title = title,
                        _message = msg,
                        _buttons = buttonOptions,
                        _links = linkOptions,
                        _cookie = cookie
                    };
                    _fsm.GoToNext(FSMEvent.BMSResponseAvailable, bms);
                }
                else
                {
                    if (loginErrorResponse)
                    {
                        // A failed login takes the event without string data, so
                        // GoOnlineFailedState shows the default description.
                        _fsm.GoToNext(FSMEvent.GoOnlineFailed);
                    }
                    else
                    {
                        _fsm.GoToNext(FSMEvent.Discover);
                        Utils.ShowInFlightPricingPage(_fsm, cookie);
                    }
                }
            });
            Trace.TraceInformation("BmsCallback() - Exiting.");
        }

        /// <summary>
        /// Packs the URLs and cookie into a CaptchaInput. CaptchaState copies them onto a new
        /// Captcha page.
        /// </summary>
        public void Captcha(string imageUrl, string imageRefreshUrl, string textUrl, string textRefreshUrl, int cookie)
        {
            Trace.TraceInformation("Captcha() - Entered/exiting.");
            _fsm.GoToNext(FSMEvent.CaptchaRequired,
                new CaptchaInput {
                    _cookie = cookie,
                    _imageUrl = imageUrl,
                    _imageRefreshUrl = imageRefreshUrl,
                    _textUrl = textUrl,
                    _textRefreshUrl = textRefreshUrl
                }
            );
        }

        /// <summary>
        /// Precedence: a non-empty url opens a browser and the content is ignored. Otherwise empty
        /// content is dropped, and only non-empty content reaches the message browser.
        /// </summary>
        public void PostAuthTextCallback(TimeSpan displayTime, string content, bool isHTML, string url)
        {
            Trace.TraceInformation("PostAuthTextCallback() - Entered.");
            Utils.Invoke(delegate
            {
                if (null != url && url.Length > 0)
                {
                    Utils.SpawnBrowser(url);
                }
                else if (String.IsNullOrEmpty(content))
                {
                    // The HS2 BAL becomes scheduled on a number of different triggers so we
                    // have to ignore obsolete calls to this (caused by Your Location moves)
                    Trace.TraceInformation("ignoring obsolete postBMS");
                }
                else
                {
                    // Shares _messageWebHostLock with messageCloseButton_Click and toggleListView,
                    // which also change messageWebHost's visibility.
                    lock (_messageWebHostLock)
                    {
                        // Plain text is HTML-encoded before it is placed in the format, so text
                        // such as "<b>" is shown literally. HTML content is used as is.
                        messageBrowser.DocumentText = isHTML ? content : String.Format(Resource.PostAuthTextHtmlFormat, WebUtility.HtmlEncode(content));
                        messageWebHost.Visibility = Visibility.Visible;
                    }
                }
            });

            Trace.TraceInformation("PostAuthTextCallback() - Exiting.");
        }

        /// <summary>
        /// Guards messageWebHost visibility changes in PostAuthTextCallback,
        /// messageCloseButton_Click and toggleListView.
        /// </summary>
        private object _messageWebHostLock = new object();

        private void messageCloseButton_Click(object sender, RoutedEventArgs e)
        {
            Online page = OnlinePage;    // make sure it exists so we can control the grid
            lock (_messageWebHostLock)
            {
                messageWebHost.Visibility = Visibility.Collapsed;
            };
        }

        /// <summary>
        /// Opens the URL exactly as received from Bal.
        /// </summary>
        public void PostAuthUrlCallback(string postAuthUrl)
        {
            Trace.TraceInformation("PostAuthUrlCallback() - Entered, url = " + postAuthUrl);
            Utils.SpawnBrowser(postAuthUrl);
            Trace.TraceInformation("PostAuthUrlCallback() - Exiting.");
        }

        /// <summary>
        /// Starts the spinner and the title timer before raising GoingOnline, matching what
        /// GoOnlineStartState does on its connect path.
        /// </summary>
        public void AutoConnectStart()
        {
            Trace.TraceInformation("AutoConnectStart() - Entered/exiting.");
            Utils.Invoke(delegate
            {
                StartProgress(wifiButtonIcon, wifiSpinner);
                _fsm.GoToNext(FSMEvent.GoingOnline);
            });
        }

        /// <summary>
        /// Used as the completion for Bal.Connect, Login and CaptchaResponse through
        /// ConnectComplete. Progress is stopped and status bindings refreshed before the switch, so
        /// the spinner stops whatever error comes back.
        /// </summary>
        public void ConnectCompletion(Bal.Errors err, Bal.NetworkTypes nt)
        {
            Trace.TraceInformation("ConnectCompletion() - Entered.");
            Utils.Invoke(delegate
            {
                StopProgress(wifiButtonIcon, wifiSpinner);
                WiFiStatusChanged();
                switch (err)
                {
                case Bal.Errors.SUCCESS:
                    if (Config.PlaySounds)
                    {
                        // PlaySync blocks until the sound ends, so it is run inside a Utils.Async
                        // delegate rather than inline.
                        Utils.Async(delegate
                        {
                            SoundPlayer player = new SoundPlayer(Resource.Connect);
                            player.PlaySync();
                        });
                    }
                    // Cleared on each successful connect.
                    Config.CaptchaJustAnswered = false;
                    _fsm.GoToNext(FSMEvent.OperationSuccess);
                    break;
                case Bal.Errors.USER_INPUT_REQUIRED:
                    // Opens a browser on the AliveCheckForHumans resource and still treats the
                    // connect as a success.
                    Utils.SpawnBrowser(Resource.AliveCheckForHumans);
                    _fsm.GoToNext(FSMEvent.OperationSuccess);
                    break;
                case Bal.Errors.NETWORK_FAILED_PROBE:
                    // Couldn't get an IP address from the access point via DHCP. Perhaps this is a reflexive device.
                    _fsm.GoToNext(FSMEvent.GoOnlineFailed, Resource.GoOnlineFailureProbeText);
                    break;
                case Bal.Errors.CANCELLED:
                case Bal.Errors.SERVER_UNAVAILABLE:
                case Bal.Errors.BMS_RESPONSE_AVAILABLE:
                case Bal.Errors.CAPTCHA_REQUIRED:
                    // Do nothing because a state transition happens from the cancel click handler 
                    // or from the BmsCallback.
                    break;
                // Any other error code, including ones not listed, fails without string data, so
                // the default failure text is shown.
                default:
                    _fsm.GoToNext(FSMEvent.GoOnlineFailed);
                    break;
                }
            });
            Trace.TraceInformation("ConnectCompletion() - Exiting.");
        }

        /// <summary>
        /// The d &gt; 0 check drops reports with a zero or negative denominator. For example, n=2
        /// and d=5 pass 2 and 5 into ConnectProgressFormat, and GoingOnlineState shows the result
        /// in networkProgressText.
        /// </summary>
        public void BalProgress(int n, int d)
        {
            Trace.TraceInformation("BalProgress() - Entered/exiting.");
            if (d > 0)
            {
                string s = string.Format(Resource.ConnectProgressFormat, n, d);
                _fsm.GoToNext(FSMEvent.GoingOnlineProgress, s);
            }
        }

        /// <summary>
        /// Returns whatever the delegate has written to result by the time Utils.Invoke returns; it
        /// stays null if the delegate has not yet written it.
        /// </summary>
        public string ModalAsk(int timeout)
        {
            Trace.TraceInformation("ModalAsk() - Entered/exiting.");
            string result = null;
            Utils.Invoke(delegate
            {
                result = Utils.ShowAskTellDialog(this, timeout);
            });
            return result;
        }

        /////////////////////////////////////////////////////////////////////////////////
        // PropertyChanged code
        /////////////////////////////////////////////////////////////////////////////////

        public event PropertyChangedEventHandler PropertyChanged;

        /////////////////////////////////////////////////////////////////////////////////
        // FSM code
        /////////////////////////////////////////////////////////////////////////////////

        private void ShowHome()
        {
            // Undoes ShowSettings, then raises ActiveDiscover so the FSM re-evaluates and
            // redisplays a home page.
            Current.localWebHost.Visibility = Visibility.Collapsed;
            nonHomePageFrame.Visibility = Visibility.Collapsed;
            SetViewButtonsVisibility(true);
            _fsm.GoToNext(FSMEvent.ActiveDiscover);
        }

        /// <summary>
        /// Dispatches each new state to its handler from _states. A state with no entry is only
        /// traced; the wifiButton reset below still runs.
        /// </summary>
        private void OnFSMStateChanged(Object sender, FSMEventArgs e)
        {
            Trace.TraceInformation("MainView.OnFSMStateChanged() - newState = " + e._newState + ", event = " + e._event);

            BaseState state;
            if (_states.TryGetValue(e._newState, out state) == false)
            {
                Trace.TraceError("Unknown state: " + e._newState);
            }
            else
            {
                // The menu button is disabled while the new state is a progress state.
                listButton.IsEnabled = !e._newState.IsProgress();
                state.Execute(e);
                // Bindings are refreshed after Execute, so they reflect any FSM or Bal change that
                // Execute started.
                WiFiStatusChanged();
            }

            // Pairs with wifiButton_Checked, which disables the button and asks the FSM to
            // refresh; any state change counts as the refresh finishing.
            if (wifiButton.IsChecked == true)
            {
                // the refresh asked for by the Wi-Fi button is done
                wifiButton.IsChecked = false;
                wifiButton.IsEnabled = true;
            }
        }

        private void listButton_Click(object sender, RoutedEventArgs e)
        {
            toggleListView();
        }

        /// <summary>
        /// Guards against the handler running while the named field is still null.
        /// </summary>
        private void wifiButton_Checked(object sender, RoutedEventArgs e)
        {
            if (wifiButton != null)
            {
                wifiButton.IsEnabled = false;
                _fsm.Refresh();
            }
        }

        /// <summary>
        /// Setting SelectedItem to null at the end raises this handler again with no item, and the
        /// early return ends that second call.
        /// </summary>
        private void viewList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            ListBoxItem item = lb.SelectedItem as ListBoxItem;

            if (null == item)
            {
                return;
            }
            // The menu is closed first, so toggleListView restores the hidden web hosts before
            // ShowSettings or ShowHome sets their final visibility.
            toggleListView();
            listButton.IsChecked = false;

            // Items are told apart by their Tag string. An unknown tag does nothing, but the menu
            // has already been closed.
            switch (item.Tag as string)
            {
            case "homePage":
                ShowHome();
                break;
            case "faqPage":
                Bal.ReportUiReason(Constants.UIEventMainViewMenuFAQ);
                Utils.ShowFAQs();
                break;
            case "settingsPage":
                Bal.ReportUiReason(Constants.UIEventMainViewMenuSettings);
                ShowSettings();
                break;
            case "mapCommand":
                Bal.ReportUiReason(Constants.UIEventMainViewMenuSearch);
                Utils.SpawnBrowser(Config.MapUrl);
                break;
            case "secureMeCommand":
                Bal.ReportUiReason(Constants.UIEventMainViewSecureOfferLink);
                Utils.SpawnBrowser(Config.HS2SecurityOfferUrl);
                break;
            case "logoutCommand":
                Bal.ReportUiReason(Constants.UIEventMainViewMenuLogout);
                _fsm.GoToNext(FSMEvent.GoOffline);
                break;
            }

            // Clearing the selection lets the same item be picked again the next time the menu
            // opens.
            lb.SelectedItem = null;
        }

        /// <summary>
        /// Only statusContainer is affected.
        /// </summary>
        private void SetViewButtonsVisibility(bool visible)
        {
            statusContainer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Remembered when the menu opens, so closing it can restore each host to how it was.
        /// </summary>
        private bool _localWebHostShowing;
        private bool _messageWebHostShowing;

        /// <summary>
        /// Opening the menu hides both web hosts and sets which items are visible from the current
        /// state. Closing it restores the hosts from the remembered flags. The menu items and
        /// separator are reached by position, so the list order in the markup must stay fixed.
        /// </summary>
        private void toggleListView()
        {
            bool bShow = (viewList.Visibility == Visibility.Collapsed);
            Online page = OnlinePage;    // make sure it exists so we can control the grid
            if (bShow)
            {
                lock (_messageWebHostLock)
                {
                    _messageWebHostShowing = messageWebHost.Visibility == Visibility.Visible;
                    if (_messageWebHostShowing)
                    {
                        // Hidden rather than Collapsed marks the host as hidden by the menu. If
                        // something else collapses it while the menu is open, such as the close
                        // button, closing the menu leaves it collapsed.
                        messageWebHost.Visibility = Visibility.Hidden;
                    }
                };

                _localWebHostShowing = (Current.localWebHost.Visibility == Visibility.Visible);
                Current.localWebHost.Visibility = Visibility.Collapsed;

                // Item 4 needs both no progress state and an online status. Items 5 and 6 below
                // ignore progress.
                bool connectIsProgress = _fsm.CurrentState.IsProgress();
                bool connectIsOnline   = (Bal.NetworkStatus == Bal.NetworkStatuses.ONLINE || Bal.NetworkStatus == Bal.NetworkStatuses.DRAVINIA_ONLINE);
                bool hasSecondSection  = !connectIsProgress && connectIsOnline;

                ((ListBoxItem)this.viewList.Items.GetItemAt(4)).Visibility = (!connectIsProgress && connectIsOnline) ? Visibility.Visible : Visibility.Collapsed;
                ((ListBoxItem)this.viewList.Items.GetItemAt(5)).Visibility = (Bal.NetworkStatus == Bal.NetworkStatuses.ONLINE || Bal.NetworkStatus == Bal.NetworkStatuses.DRAVINIA_ONLINE) ? Visibility.Visible : Visibility.Collapsed;
                // Item 6 shows only when the status is DRAVINIA_ONLINE and Bal reports a logout
                // URL.
                bool logoutUrlExists = Bal.HasLogoutUrl;
                ((ListBoxItem)this.viewList.Items.GetItemAt(6)).Visibility = Bal.NetworkStatus == Bal.NetworkStatuses.DRAVINIA_ONLINE ?
                    (logoutUrlExists ? Visibility.Visible : Visibility.Collapsed) : Visibility.Collapsed;
                // The separator at position 3 shows only if item 5 or item 6 is visible; item 4
                // does not count. For example, ONLINE gives item 5 visible and item 6 collapsed,
                // so the separator shows.
                hasSecondSection = ((ListBoxItem)this.viewList.Items.GetItemAt(5)).Visibility == Visibility.Visible
                    || ((ListBoxItem)this.viewList.Items.GetItemAt(6)).Visibility == Visibility.Visible;
                ((Separator)this.viewList.Items.GetItemAt(3)).Visibility = hasSecondSection ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                Current.localWebHost.Visibility = _localWebHostShowing ? Visibility.Visible : Visibility.Collapsed;

                // The message host returns only if it was visible when the menu opened and is
                // still in the Hidden state the menu left it in.
                messageWebHost.Visibility = (_messageWebHostShowing && messageWebHost.Visibility == Visibility.Hidden) ? Visibility.Visible : Visibility.Collapsed;
            }

            viewList.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
            // Raised after every toggle, in both directions.
            OnPropertyChanged("ListIcon");
        }

        private void OnPropertyChanged(string name)
        {
            // The handler is copied to a local, so the null check and the call use the same
            // delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Builds a single OK button whose action is Cancel with no URL, one link, and cookie 0.
        /// BmsCallback passes this in place of a plain device-limit reply.
        /// </summary>
        private BmsSpec CreateDeviceLimitExceededBMS()
        {
            Bal.BalBmsButtonOption option = new Bal.BalBmsButtonOption {
                Url = null,
                UrlPostData = null,
                Label = Resource.OK,
                Action = Bal.BalBmsAction.Cancel
            };

            Bal.BalBmsButtonOption[] options = new Bal.BalBmsButtonOption[] { option };

            Bal.BalBmsLinkOption[] linkOptions = new Bal.BalBmsLinkOption[] {
                new Bal.BalBmsLinkOption {
                    Label = Resource.DeviceLimitExceededLinkTitle,
                    Url = @"https://account.example/"
                }
            };

            BmsSpec bms = new BmsSpec {
                _title = Resource.DeviceLimitExceededTitle,
                _message = Resource.DeviceLimitExceededMessage,
                _buttons = options,
                _links = linkOptions,
                _cookie = 0
            };

            return bms;
        }

        /// <summary>
        /// Loaded once per window when the fields are initialised, and shared by every WiFiIcon
        /// get.
        /// </summary>
        private BitmapImage _wifiAvailableIcon = new BitmapImage(new Uri("pack://application:,,,/Dravinia%20Wi-Finder;component/Resources/WiFiAvailableIcon.png"));
        private BitmapImage _wifiOnlineIcon = new BitmapImage(new Uri("pack://application:,,,/Dravinia%20Wi-Finder;component/Resources/WiFiOnlineIcon.png"));

        /////////////////////////////////////////////////////////////////////////////////
        // State pages
        /////////////////////////////////////////////////////////////////////////////////

        public WiFiOff WiFiOffPage
        {
            // Built on first get and cached. CreateStates reads it, so it exists from construction
            // on.
            get
            {
                if (_wifiOffPage == null)
                {
                    _wifiOffPage = new WiFiOff(_fsm);
                }
                return _wifiOffPage;
            }
        }

        /// <summary>
        /// The constructor shows this same instance, which CreateStates has already built and
        /// handed to the NoWiFiAvailable state.
        /// </summary>
        public NoWiFiAvailable NoWiFiAvailablePage
        {
            get
            {
                if (_noWifiAvailablePage == null)
                {
                    _noWifiAvailablePage = new NoWiFiAvailable(_fsm);
                }
                return _noWifiAvailablePage;
            }
        }

        /// <summary>
        /// Built on first get and cached; CreateStates creates it during construction.
        /// </summary>
        public WiFiAvailable WiFiAvailablePage
        {
            get
            {
                if (_wifiAvailablePage == null)
                {
                    _wifiAvailablePage = new WiFiAvailable(_fsm);
                }
                return _wifiAvailablePage;
            }
        }

        /// <summary>
        /// Returns a new page on every get, unlike the cached pages, so each JustChecking entry
        /// shows a fresh one.
        /// </summary>
        public JustChecking  JustCheckingPage
        {
            get
            {
                return new JustChecking(_fsm);
            }
        }

        /// <summary>
        /// Cached. GoingOnlineState reads it several times per entry and needs the same instance
        /// each time.
        /// </summary>
        public GoingOnline GoingOnlinePage
        {
            get
            {
                if (_goingOnlinePage == null)
                {
                    _goingOnlinePage = new GoingOnline(_fsm);
                }
                return _goingOnlinePage;
            }
        }

        /// <summary>
        /// A new page on every get. BmsState reads it once, sets Spec and shows that instance; a
        /// second read would give a different page.
        /// </summary>
        public Bms BmsPage
        {
            get
            {
                return new Bms(_fsm);
            }
        }

        /// <summary>
        /// A new page on every get. CaptchaState sets the cookie and URLs on the single instance it
        /// fetched.
        /// </summary>
        public Captcha CaptchaPage
        {
            get
            {
                return new Captcha(_fsm);
            }
        }

        /// <summary>
        /// Cached. The menu code reads it just to make sure it exists before touching the message
        /// host.
        /// </summary>
        public Online OnlinePage
        {
            get
            {
                if (_onlinePage == null)
                {
                    _onlinePage = new Online(_fsm);
                }
                return _onlinePage;
            }
        }

        /// <summary>
        /// Cached, so GoOnlineFailedState sets the description on the same instance it then
        /// displays.
        /// </summary>
        public GoOnlineFailed GoOnlineFailedPage
        {
            get
            {
                if (_goOnlineFailedPage == null)
                {
                    _goOnlineFailedPage = new GoOnlineFailed(_fsm);
                }
                return _goOnlineFailedPage;
            }
        }

        /// <summary>
        /// Cached and read several times per GoingOffline entry.
        /// </summary>
        public GoingOffline GoingOfflinePage
        {
            get
            {
                if (_goingOfflinePage == null)
                {
                    _goingOfflinePage = new GoingOffline(_fsm);
                }
                return _goingOfflinePage;
            }
        }

        /// <summary>
        /// Cached; CreateStates creates it during construction for the GoOfflineFailed state.
        /// </summary>
        public GoOfflineFailed GoOfflineFailedPage
        {
            get
            {
                if (_goOfflineFailedPage == null)
                {
                    _goOfflineFailedPage = new GoOfflineFailed(_fsm);
                }
                return _goOfflineFailedPage;
            }
        }

        /// <summary>
        /// A new Settings page on every get, so ShowSettings shows a fresh one each time.
        /// </summary>
        public Settings SettingsPage
        {
            get
            {
                return new Settings(_fsm);
            }
        }

        /// <summary>
        /// Backing fields for the cached page getters. They are assigned only in those getters, so
        /// each page lasts as long as the window.
        /// </summary>
        private WiFiOff             _wifiOffPage;
        private NoWiFiAvailable     _noWifiAvailablePage;
        private WiFiAvailable       _wifiAvailablePage;
        private GoingOnline         _goingOnlinePage;
        private Online              _onlinePage;
        private GoOnlineFailed      _goOnlineFailedPage;
        private GoingOffline        _goingOfflinePage;
        private GoOfflineFailed     _goOfflineFailedPage;
        
        /////////////////////////////////////////////////////////////////////////////////
        // State Handling
        /////////////////////////////////////////////////////////////////////////////////

        private void CreateStates()
        {
            _states.Add(FSMState.Initial,                  new           InitialState     (this, _fsm));
            _states.Add(FSMState.Activate,                 new           ActivateState    (this, _fsm));
            _states.Add(FSMState.Discover,                 new           DiscoverState    (this, _fsm));
            // The page constructor passes a null FSM, so these handlers only display their page.
            _states.Add(FSMState.WiFiOff,                  new BaseState (this, WiFiOffPage));
            _states.Add(FSMState.NoWiFiAvailable,          new BaseState (this, NoWiFiAvailablePage));
            _states.Add(FSMState.WiFiAvailable,            new BaseState (this, WiFiAvailablePage));

            _states.Add(FSMState.GoOnlineStart,            new GoOnlineStartState   (this, _fsm));
            _states.Add(FSMState.JustChecking,             new JustCheckingState    (this, _fsm));
            _states.Add(FSMState.GoingOnline,              new GoingOnlineState     (this, _fsm));
            _states.Add(FSMState.Bms,                      new BmsState             (this, _fsm));
            _states.Add(FSMState.Captcha,                  new CaptchaState         (this, _fsm));
            _states.Add(FSMState.Online,                   new OnlineState          (this, _fsm));
            _states.Add(FSMState.GoOnlineFailed,           new GoOnlineFailedState  (this, _fsm));
            _states.Add(FSMState.GoingOnlineCanceling,     new GoOnlineCancelingState(this, _fsm));

            _states.Add(FSMState.GoOfflineStart,               new GoOfflineStartState   (this, _fsm));
            _states.Add(FSMState.GoingOffline,                 new GoingOfflineState     (this, _fsm));
            _states.Add(FSMState.GoOfflineFailed,              new BaseState             (this, GoOfflineFailedPage));
            _states.Add(FSMState.GoingOfflineCanceling,        new GoOfflineCancelingState(this, _fsm));

            // The timer is wired here once. StartProgress and StopProgress only start and stop it.
            _titleTimer.Tick += new EventHandler(CycleTitleMessage);
            _titleTimer.Interval = _titleTimerInterval;
        }

        /// <summary>
        /// A private wrapper passed as the completion callback to Bal.Connect, Login and
        /// CaptchaResponse.
        /// </summary>
        private void ConnectComplete(Bal.Errors err, Bal.NetworkTypes nt)
        {
            ConnectCompletion(err, nt);
        }

        /// <summary>
        /// Completion for Bal.BmsContinue. Only failure is handled: on SUCCESS nothing is done
        /// here, and the spinner and FSM state are left as they are.
        /// </summary>
        private void BmsContinueComplete(Bal.Errors err)
        {
            if (Bal.Errors.SUCCESS != err)
            {
                Utils.Invoke(delegate
                {
                    StopProgress(wifiButtonIcon, wifiSpinner);
                    WiFiStatusChanged();
                    _fsm.GoToNext(FSMEvent.GoOnlineFailed);
                });
            }
        }

        /// <summary>
        /// Completion for Bal.Disconnect. Like ConnectCompletion, it stops progress and refreshes
        /// bindings before looking at the error.
        /// </summary>
        private void DisconnectComplete(Bal.Errors err)
        {
            Utils.Invoke(delegate
            {
                StopProgress(wifiButtonIcon, wifiSpinner);
                WiFiStatusChanged();
                switch (err)
                {
                case Bal.Errors.SUCCESS:
                    if (Config.PlaySounds)
                    {
                        Utils.Async(delegate
                        {
                            SoundPlayer player = new SoundPlayer(Resource.Disconnect);
                            player.PlaySync();
                        });
                    }
                    _fsm.GoToNext(FSMEvent.OperationSuccess);
                    break;
                case Bal.Errors.CANCELLED:
                    // Do nothing because a state transition happens from the cancel click handler
                    break;
                default:
                    _fsm.GoToNext(FSMEvent.GoOfflineFailed);
                    break;
                }
            });
        }

        /// <summary>
        /// popMainUI restores a minimised window. JustChecking, Bms and Captcha pass true; the
        /// other states pass false.
        /// </summary>
        private void DisplayPage(UserControl page, bool popMainUI)
        {
            homePageFrame.Content = page;
            if (popMainUI)
            {
                WindowState = WindowState.Normal;
            }
        }

        /////////////////////////////////////////////////////////////////////////////////
        // Connection UI
        /////////////////////////////////////////////////////////////////////////////////

        private void StartProgress(System.Windows.Controls.Image normalIcon, AnimatedGIFControl spinner)
        {
            normalIcon.Visibility = Visibility.Collapsed;
            spinner.Visibility = Visibility.Visible;
            spinner.StartAnimation();
            _titleIndex = 0;
            _titleTimer.Start();
        }

        /// <summary>
        /// After stopping the spinner and timer, it hides the progressText and networkProgressText
        /// labels on whatever page is in the frame. Pages without those names are skipped by the
        /// null checks.
        /// </summary>
        private void StopProgress(System.Windows.Controls.Image normalIcon, AnimatedGIFControl spinner)
        {
            spinner.StopAnimation();
            spinner.Visibility = Visibility.Collapsed;
            normalIcon.Visibility = Visibility.Visible;
            _titleTimer.Stop();

            // The frame only ever receives UserControl pages, from the constructor and from
            // DisplayPage.
            UserControl uc = (UserControl)this.homePageFrame.Content;

            Label label;
            if (null != (label = uc.FindName("progressText") as Label))
            {
                label.Visibility = Visibility.Hidden;
            }

            if (null != (label = uc.FindName("networkProgressText") as Label))
            {
                label.Visibility = Visibility.Hidden;
            }
        }

        private int _titleIndex;
        /// <summary>
        /// TimeSpan(days, hours, minutes, seconds): one tick every 20 seconds.
        /// </summary>
        private readonly TimeSpan _titleTimerInterval = new TimeSpan(0, 0, 0, 20);
        private readonly DispatcherTimer _titleTimer = new DispatcherTimer();

        /// <summary>
        /// Builds the resource name from the index modulo the count held in resources. For example,
        /// a count of "3" gives ConnectProgressMessage0, 1, 2, 0 and so on. If the current page has
        /// no progressText label, the index does not advance.
        /// </summary>
        private void CycleTitleMessage(object sender, EventArgs e)
        {
            UserControl uc = (UserControl)homePageFrame.Content;
            Label label = uc.FindName("progressText") as Label;
            if (null != label)
            {
                string prop = string.Format("ConnectProgressMessage{0}",
                    _titleIndex % int.Parse(Resource.ConnectProgressMessageCount));
                label.Content = Resource.ResourceManager.GetString(prop);
                _titleIndex++;
                label.Visibility = Visibility.Visible;
            }
        }

        /////////////////////////////////////////////////////////////////////////////////
        // State Handling
        /////////////////////////////////////////////////////////////////////////////////
        
        private class BaseState
        {
            protected MainView _mainView;
            protected FSM _fsm;
            protected UserControl _page;
            protected BaseState(MainView mainView, FSM fsm)
            {
                _mainView = mainView;
                _fsm = fsm;
            }

            public BaseState(MainView mainView, UserControl page)
                : this(mainView, (FSM)null)
            {
                _page = page;
            }

            public virtual void Execute(FSMEventArgs args)
            {
                _mainView.DisplayPage(_page, false);
            }
        }

        /// <summary>
        /// Moves straight on to Discover when entered.
        /// </summary>
        private class InitialState : BaseState
        {
            public InitialState(MainView mainView, FSM fsm) : base(mainView, fsm) { }
            public override void Execute(FSMEventArgs args)
            {
                _fsm.GoToNext(FSMEvent.Discover);
            }
        }

        /// <summary>
        /// Uses the same status-to-event mapping as BalStatusChanged but never passes the extra
        /// argument with WiFiAvailable.
        /// </summary>
        private class DiscoverState : BaseState
        {
            public DiscoverState(MainView mainView, FSM fsm) : base(mainView, fsm) { }
            public override void Execute(FSMEventArgs args)
            {
                switch (Bal.NetworkStatus)
                {
                case Bal.NetworkStatuses.UNKNOWN:
                case Bal.NetworkStatuses.OFFLINE:
                case Bal.NetworkStatuses.DRAVINIA_OFFLINE:
                    switch (Bal.AvailableNetwork)
                    {
                    case Bal.NetworkTypes.DRAVINIA | Bal.NetworkTypes.DRAVINIA_PROBE:
                        // Sometimes we get a spurious signal with this color before offline
                        break;
                    case Bal.NetworkTypes.FREE:
                    case Bal.NetworkTypes.DRAVINIA:
                    case Bal.NetworkTypes.DRAVINIA_PROBE:
                    case Bal.NetworkTypes.UNKNOWN:
                        _fsm.GoToNext(FSMEvent.WiFiAvailable);
                        break;
                    case Bal.NetworkTypes.NONE:
                        _fsm.GoToNext(FSMEvent.NoWiFiAvailable);
                        break;
                    }
                    break;
                case Bal.NetworkStatuses.ONLINE:
                case Bal.NetworkStatuses.DRAVINIA_ONLINE:
                    _fsm.GoToNext(FSMEvent.Online);
                    break;
                case Bal.NetworkStatuses.WIFI_OFF:
                    _fsm.GoToNext(FSMEvent.WiFiOff);
                    break;
                }
            }
        }

        /// <summary>
        /// Restores the window, shows the credentials dialog, then raises Discover.
        /// </summary>
        private class ActivateState : BaseState
        {
            public ActivateState(MainView mainView, FSM fsm) : base(mainView, fsm) { }
            public override void Execute(FSMEventArgs args)
            {
                _mainView.WindowState = WindowState.Normal;
                Utils.ShowCredentialsDialog(this._mainView, this._fsm);
                _fsm.GoToNext(FSMEvent.Discover);
            }
        }

        /// <summary>
        /// When ClickThrough is off, Bal reports free networks, and the network is FREE or UNKNOWN,
        /// it asks for terms acceptance and starts no connect. Otherwise the Bal call is chosen by
        /// the data type: CaptchaResponse answers the captcha, BmsResponse with no URL logs in,
        /// BmsResponse with a URL continues, and anything else connects. For example, a BmsResponse
        /// with a URL ends in BmsContinueComplete rather than ConnectComplete.
        /// </summary>
        private class GoOnlineStartState : BaseState
        {
            public GoOnlineStartState(MainView mainView, FSM fsm) : base(mainView, fsm) { }
            public override void Execute(FSMEventArgs args)
            {
                if (false == Config.ClickThrough
                    && Bal.FreeNetworks
                    && (Bal.AvailableNetwork == Bal.NetworkTypes.FREE
                        || Bal.AvailableNetwork == Bal.NetworkTypes.UNKNOWN))
                {
                    _fsm.GoToNext(FSMEvent.AcceptTACRequired);
                }
                else
                {
                    _mainView.StartProgress(
                        _mainView.wifiButtonIcon, _mainView.wifiSpinner);
                    // GoingOnline is raised before the Bal request is issued.
                    _fsm.GoToNext(FSMEvent.GoingOnline);
                    if (args._data is CaptchaResponse)
                    {
                        CaptchaResponse response = args._data as CaptchaResponse;
                        Bal.CaptchaResponse(
                            response._cookie,
                            response._answerValue, response._answerType,
                            _mainView.ConnectComplete);
                    }
                    else if (args._data is BmsResponse)
                    {
                        BmsResponse response = args._data as BmsResponse;
                        if (null == response._url)
                        {
                            Bal.Login(response._cookie, this._mainView.ConnectComplete);
                        } 
                        else
                        {
                            Bal.BmsContinue(response._cookie, response._url, response._postData,
                                _mainView.BmsContinueComplete);
                        }
                    }
                    else
                    {
                        Bal.Connect(Bal.AvailableNetwork, _mainView.ConnectComplete);
                    }
                }
            }
        }

        private class JustCheckingState : BaseState
        {
            public JustCheckingState(MainView mainView, FSM fsm) : base(mainView, fsm) { }
            public override void Execute(FSMEventArgs args)
            {
                _mainView.DisplayPage(_mainView.JustCheckingPage, true);
            }
        }

        /// <summary>
        /// Each entry resets the title and re-enables cancel, undoing what GoOnlineCancelingState
        /// changed. String data comes from BalProgress and is shown as network progress.
        /// </summary>
        private class GoingOnlineState : BaseState
        {
            public GoingOnlineState(MainView mainView, FSM fsm) : base(mainView, fsm) { }
            public override void Execute(FSMEventArgs args)
            {
                _mainView.DisplayPage(_mainView.GoingOnlinePage, false);
                _mainView.GoingOnlinePage.actionTitle.Content = Resource.ActionTitleGoingOnline;
                _mainView.GoingOnlinePage.cancelButton.IsEnabled = true;

                if (null != args._data && args._data is string)
                {
                    _mainView.GoingOnlinePage.networkProgressText.Visibility = Visibility.Visible;
                    _mainView.GoingOnlinePage.networkProgressText.Content = (string)args._data;

                    _mainView.WiFiStatusChanged();
                }
            }
        }

        /// <summary>
        /// Shows the cached Online page.
        /// </summary>
        private class OnlineState : BaseState
        {
            public OnlineState(MainView mainView, FSM fsm) : base(mainView, fsm) { }
            public override void Execute(FSMEventArgs args)
            {
                _mainView.DisplayPage(_mainView.OnlinePage, false);
            }
        }

        /// <summary>
        /// If the data is not a BmsSpec, nothing is displayed and the frame keeps its previous
        /// page.
        /// </summary>
        private class BmsState : BaseState
        {
            public BmsState(MainView mainView, FSM fsm) : base(mainView, fsm) { }
            public override void Execute(FSMEventArgs args)
            {
                BmsSpec bms = args._data as BmsSpec;
                if (null != bms)
                {
                    Bms page = _mainView.BmsPage;
                    page.Spec = bms;
                    _mainView.DisplayPage(page, true);
                }
            }
        }

        /// <summary>
        /// If the data is not a CaptchaInput, nothing is displayed and the frame keeps its previous
        /// page.
        /// </summary>
        private class CaptchaState : BaseState
        {
            public CaptchaState(MainView mainView, FSM fsm) : base(mainView, fsm) { }
            public override void Execute(FSMEventArgs args)
            {
                CaptchaInput captcha = args._data as CaptchaInput;
                if (null != captcha)
                {
                    Captcha page = _mainView.CaptchaPage;
                    page.Cookie = captcha._cookie;
                    page.ImageUrl = captcha._imageUrl;
                    page.ImageRefreshUrl = captcha._imageRefreshUrl;
                    page.TextUrl = captcha._textUrl;
                    page.TextRefreshUrl = captcha._textRefreshUrl;
                    _mainView.DisplayPage(page, true);
                }
            }
        }

        /// <summary>
        /// String data, such as the probe-failure text from ConnectCompletion, replaces the default
        /// failure description.
        /// </summary>
        private class GoOnlineFailedState : BaseState
        {
            public GoOnlineFailedState(MainView mainView, FSM fsm) : base(mainView, fsm) { }
            public override void Execute(FSMEventArgs args)
            {
                if (args._data is string)
                {
                    _mainView.GoOnlineFailedPage.ActionDescriptionText = (string)args._data;
                }
                else
                {
                    _mainView.GoOnlineFailedPage.ActionDescriptionText = Resource.ActionDescriptionGoOnlineFailed;
                }
                _mainView.DisplayPage(_mainView.GoOnlineFailedPage, false);
            }
        }

        /// <summary>
        /// Reports a free-network or other cancel, then updates the page only if the frame
        /// currently shows a GoingOnline page. The resulting CANCELLED completion is ignored by
        /// ConnectCompletion.
        /// </summary>
        private class GoOnlineCancelingState : BaseState
        {
            public GoOnlineCancelingState(MainView mainView, FSM fsm) : base(mainView, fsm) { }
            public override void Execute(FSMEventArgs args)
            {
                Bal.ReportUiReason(Bal.AvailableNetwork == Bal.NetworkTypes.FREE ? Constants.UIEventConnectFreeCancel : Constants.UIEventConnectDraviniaCancel);
                GoingOnline page = _mainView.homePageFrame.Content as GoingOnline;
                if (null != page)
                {
                    page.actionTitle.Content = Resource.ActionTitleGoingOnlineCanceling;
                    page.cancelButton.IsEnabled = false;
                }
                Bal.CancelConnect();
            }
        }

        /// <summary>
        /// Starts progress, raises GoingOffline, then asks Bal to disconnect, with
        /// DisconnectComplete receiving the result.
        /// </summary>
        private class GoOfflineStartState : BaseState
        {
            public GoOfflineStartState(MainView mainView, FSM fsm) : base(mainView, fsm) { }
            public override void Execute(FSMEventArgs args)
            {
                Bal.ReportUiReason(Constants.UIEventLogoutStart);
                _mainView.StartProgress(_mainView.wifiButtonIcon, _mainView.wifiSpinner);
                this._fsm.GoToNext(FSMEvent.GoingOffline);
                Bal.Disconnect(_mainView.DisconnectComplete);
            }
        }

        /// <summary>
        /// Each entry resets the title and re-enables cancel, undoing what GoOfflineCancelingState
        /// changed.
        /// </summary>
        private class GoingOfflineState : BaseState
        {
            public GoingOfflineState(MainView mainView, FSM fsm) : base(mainView, fsm) { }
            public override void Execute(FSMEventArgs args)
            {
                _mainView.DisplayPage(_mainView.GoingOfflinePage, false);
                _mainView.GoingOfflinePage.actionTitle.Content = Resource.ActionTitleGoingOffline;
                _mainView.GoingOfflinePage.cancelButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Changes the page only when the frame shows a GoingOffline page. DisconnectComplete
        /// ignores the resulting CANCELLED.
        /// </summary>
        private class GoOfflineCancelingState : BaseState
        {
            public GoOfflineCancelingState(MainView mainView, FSM fsm) : base(mainView, fsm) { }
            public override void Execute(FSMEventArgs args)
            {
                Bal.ReportUiReason(Constants.UIEventLogoutCancel);
                GoingOffline page = _mainView.homePageFrame.Content as GoingOffline;
                if (null != page)
                {
                    page.actionTitle.Content = Resource.ActionTitleGoingOfflineCanceling;
                    page.cancelButton.IsEnabled = false;
                }
                Bal.CancelConnect();
            }
        }

        /// <summary>
        /// Filled once by CreateStates and read by OnFSMStateChanged for each new state.
        /// </summary>
        private Dictionary<FSMState, BaseState> _states = new Dictionary<FSMState, BaseState>();
    }
}
