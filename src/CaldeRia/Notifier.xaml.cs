/*
 * Shows a small popup that reacts to FSM state changes by setting its title, action text, spinner
 * and button, and appears only while the main window is minimized. OnFSMStateChanged picks the
 * content for each state and passes it through Show or ActionInvoked into the shared Show
 * overload, which calls Configure and then arms the timers. A 50 ms one-shot timer starts the
 * fade-in storyboard. Its completion starts a 15 second timer whose tick begins the fade-out, and
 * the end of the fade-out hides the window. Hovering cancels a fade-out, and leaving restarts the
 * countdown unless the FSM is in a progress state.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

// Notifier.xaml is a floating window notification.

namespace CaldeRia
{
    public partial class Notifier : Window, INotifyPropertyChanged
    {
        #region Members

        private FSM _fsm;

        private Storyboard _fadeInSB;
        private Storyboard _fadeOutSB;
        /// <summary>
        /// Set once the fade-out storyboard has begun and cleared only by Window_MouseEnter, which
        /// uses it to decide whether that storyboard needs stopping.
        /// </summary>
        private bool _fadingOut = false;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// These are plain auto-properties, so bindings see new values only because Configure
        /// raises PropertyChanged by name after setting them.
        /// </summary>
        public string TitleText { get; set; }
        public string ActionText { get; set; }
        public string ActionButtonText { get; set; }
        public string ProgressText { get; set; }
        private readonly DispatcherTimer _fadeInTimer = new DispatcherTimer();
        private readonly TimeSpan _fadeInStart = new TimeSpan(0, 0, 0, 0, 50);
        private readonly DispatcherTimer _fadeOutTimer = new DispatcherTimer();
        /// <summary>
        /// The arguments are days, hours, minutes and seconds, giving a 15 second delay between a
        /// finished fade-in and the start of the fade-out.
        /// </summary>
        private readonly TimeSpan _fadeOutStart = new TimeSpan(0, 0, 0, 15);

        #endregion Members

        public Notifier(FSM fsm)
        {
            // This must run before FindResource so the window's resources exist; FindResource
            // throws on a missing key, and the as cast yields null for a resource that is not a
            // Storyboard.
            InitializeComponent();
            _fsm = fsm;
            _fsm.FSMStateChanged += OnFSMStateChanged;

            _fadeInSB = FindResource("FadeInStoryboard") as Storyboard;
            Storyboard.SetTarget(_fadeInSB, this);
            _fadeInTimer.Tick += FadeInCallback;
            _fadeInTimer.Interval = _fadeInStart;

            _fadeOutSB = FindResource("FadeOutStoryboard") as Storyboard;
            Storyboard.SetTarget(_fadeOutSB, this);
            _fadeOutTimer.Tick += FadeOutCallback;
            _fadeOutTimer.Interval = _fadeOutStart;
        }

        private void Show(bool suppressPop, FSMState state, string titleText, string actionText, string buttonText, ZeroAction buttonHandler)
        {
            Show(suppressPop, false, state, titleText, actionText, buttonText, buttonHandler);
        }

        /// <summary>
        /// Shows the popup in progress mode: the spinner runs, the button is hidden, and Show
        /// itself arms no fade-out countdown.
        /// </summary>
        private void ActionInvoked(bool suppressPop, FSMState state, string titleText, string actionText, string buttonText, ZeroAction buttonHandler)
        {
            Show(suppressPop, true, state, titleText, actionText, buttonText, buttonHandler);
        }

        /// <summary>
        /// Pops only when not suppressed and the main window is minimized, and hides otherwise,
        /// although Configure has already updated the content. Both timers stop first so each pop
        /// restarts the sequence: a window that is not fully opaque gets a fresh fade-in, and an
        /// opaque one gets a fresh 15 second countdown unless progress is shown.
        /// </summary>
        private void Show(bool suppressPop, bool progressVisible, FSMState state, string titleText, string actionText, string buttonText, ZeroAction buttonHandler)
        {
            Configure(progressVisible, state, titleText, actionText, buttonText, buttonHandler);

            if (!suppressPop && MainView.Current.WindowState == WindowState.Minimized)
            {
                _fadeInTimer.Stop();
                _fadeOutTimer.Stop();

                if (Opacity < 1.0)
                {
                    _fadeInTimer.Start();
                }
                else if (!progressVisible)
                {
                    _fadeOutTimer.Start();
                }

                // base.Show() reaches Window.Show, because this class's own Show overloads all
                // take parameters.
                base.Show();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// The button is Hidden with progress or without a handler, Collapsed when Online, and
        /// otherwise Visible; the text collapses when null; the spinner is Visible with progress,
        /// Collapsed when Online, and otherwise Hidden. For example, WiFiAvailable with a handler
        /// and null text gives button Visible, text Collapsed and spinner Hidden.
        /// </summary>
        private void Configure(bool progressVisible, FSMState state, string titleText, string actionText, string buttonText, ZeroAction buttonHandler)
        {
            actionButton.Visibility =
                (progressVisible || buttonHandler == null ?
                    Visibility.Hidden : (state == FSMState.Online ? Visibility.Collapsed : Visibility.Visible));

            actionTextBlock.Visibility =
                (actionText == null ? Visibility.Collapsed : Visibility.Visible);

            actionSpinner.Visibility =
                (progressVisible ?
                    Visibility.Visible : (state == FSMState.Online ? Visibility.Collapsed : Visibility.Hidden));

            // This is computed after the three controls because it reads their results. Hidden
            // does not count as shown, so the grid collapses only when none of the three is
            // Visible.
            controlsGrid.Visibility =
                (actionButton.Visibility == Visibility.Visible || actionTextBlock.Visibility == Visibility.Visible ||
                    actionSpinner.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed);

            if (progressVisible)
                actionSpinner.StartAnimation();
            else
                actionSpinner.StopAnimation();

            TitleText = titleText;
            ActionButtonText = buttonText;
            ActionText = actionText;
            _actionHandler = buttonHandler;

            OnPropertyChanged("TitleText");
            OnPropertyChanged("ActionText");
            OnPropertyChanged("ActionButtonText");
        }

        // Position: lower right.
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualHeight and ActualWidth are known only after layout, which is why placement
            // happens on Loaded. For example, a 1080-high screen and a 150-high window give Top =
            // 910.
            Top = SystemParameters.PrimaryScreenHeight - this.ActualHeight - 20;
            Left = SystemParameters.PrimaryScreenWidth - this.ActualWidth - 20;
        }

        private ZeroAction _actionHandler;

        /// <summary>
        /// Configure hides the button whenever the stored handler is null, and a hidden button
        /// takes no clicks, so this runs only while a handler is set.
        /// </summary>
        private void actionButton_Click(object sender, RoutedEventArgs e)
        {
            _actionHandler();
        }

        // The FSM raises this on the UI thread, also for events from the BAL thread.

        private void OnFSMStateChanged(object sender, FSMEventArgs e)
        {
            Trace.TraceInformation("Notifier.OnFSMStateChanged() - Entered, state = " + e._newState + " suppressPop = " + e._suppressPop);

            if (e._event == FSMEvent.Refresh)
            {
                return;
            }

            string title = e._newState.DisplayString();

            switch (e._newState)
            {
                case FSMState.WiFiAvailable:
                    // A WiFiAvailable pop is also suppressed when Config.Notify is false. The UI
                    // reason is reported only for a pop that may be shown, and which reason is
                    // sent depends on whether the available network is the free type.
                    bool suppressPop = e._suppressPop || !Config.Notify;
                    if (!suppressPop)
                    {
                        Bal.ReportUiReason(
                            Bal.AvailableNetwork == Bal.NetworkTypes.FREE ?
                            Constants.UIEventPopFreeAvailable : Constants.UIEventPopDraviniaAvailable);
                    }

                    // The button advances the FSM with GoOnline; GoOnlineFailed below reuses the
                    // same handler as a retry.
                    Show(suppressPop, e._newState, title, null, CaldeRia.Properties.Resources.WiFiAvailableButtonLabel, () =>
                        {
                            _fsm.GoToNext(FSMEvent.GoOnline);
                        });
                    break;

                case FSMState.GoOnlineFailed:
                    Show(e._suppressPop, e._newState, title, null, CaldeRia.Properties.Resources.WiFiAvailableButtonLabel, () =>
                        {
                            _fsm.GoToNext(FSMEvent.GoOnline);
                        });
                    break;

                case FSMState.GoOnlineStart:
                    ActionInvoked(false, e._newState, title, null, null, null);
                    _fadeOutTimer.Stop();
                    break;

                case FSMState.JustChecking:
                    Hide();
                    break;

                case FSMState.Captcha:
                    Hide();
                    break;

                case FSMState.Online:
                case FSMState.GoOfflineFailed:

                    // Online and GoOfflineFailed always ask to pop, with the online action text
                    // and no handler, so Configure hides the button.
                    Show(false, e._newState, title, CaldeRia.Properties.Resources.ActionTitleOnline, null, null);
                    break;

                case FSMState.GoOfflineStart:
                    ActionInvoked(false, e._newState, title, null, null, null);
                    _fadeOutTimer.Stop();
                    break;

                case FSMState.Initial:
                case FSMState.Discover:
                case FSMState.Activate:
                case FSMState.WiFiOff:
                case FSMState.NoWiFiAvailable:
                case FSMState.GoingOnline:
                case FSMState.Bms:
                case FSMState.GoingOnlineCanceling:
                case FSMState.GoingOffline:
                case FSMState.GoingOfflineCanceling:
                    break;

                default:
                    Trace.TraceInformation("Notifier.OnFSMStateChanged() - Unhandled state change.");
                    break;
            }
        }

        private void OnPropertyChanged(String name)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot lead to a null invocation.
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs(name));
            }
        }

        private void FadeInCallback(object sender, EventArgs e)
        {
            _fadeInTimer.Stop();

            try
            {
                // BECAUSE THIS TIMER IS WHACKING US AROUND THE UI THREAD, CATCH AND IGNORE FSM TRANSITION ERRORS.
                Utils.Invoke(() => 
                {
                    _fadeInSB.Begin();
                });
            }
            catch (InvalidOperationException ioe)
            {
                // Ignore and continue.
                Trace.TraceInformation("(expected) InvalidOperation in FadeInCallback: " + ioe);
            }
        }

        /// <summary>
        /// Follows the same pattern as FadeInCallback; _fadingOut is set together with Begin so a
        /// later mouse-enter knows to stop this storyboard.
        /// </summary>
        private void FadeOutCallback(object sender, EventArgs e)
        {
            _fadeOutTimer.Stop();

            try
            {
                // BECAUSE THIS TIMER IS WHACKING US AROUND THE UI THREAD, CATCH AND IGNORE FSM TRANSITION ERRORS.
                Utils.Invoke(() => 
                {
                    _fadeOutSB.Begin();
                    _fadingOut = true;
                });
            }
            catch (InvalidOperationException ioe)
            {
                // Ignore and continue.
                Trace.TraceInformation("(expected) InvalidOperation in FadeOutCallback: " + ioe);
            }
        }

        // Handle TrayPop events.
        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering cancels a running fade-out, forces full opacity and drops any pending
            // countdown, so the popup stays while the pointer is over it.
            if (_fadingOut)
            {
                _fadingOut = false;
                _fadeOutSB.Stop();
            }
            Opacity = 1.0;
            _fadeOutTimer.Stop();
            base.OnMouseEnter(e);
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            // No countdown is armed during a progress state. This matches Show, which arms none
            // for an opaque progress pop.
            if (!_fsm.CurrentState.IsProgress())
                _fadeOutTimer.Start();

            base.OnMouseLeave(e);
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            // The 15 second countdown starts only after the fade-in has fully finished.
            _fadeOutTimer.Start();
            Trace.TraceInformation("Fade-in complete.");
            Bal.ReportUiReason(Constants.UIEventPopNotifyWindowFadeIn);
        }

        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            Trace.TraceInformation("Fade-out complete.");
            Hide();
            Bal.ReportUiReason(Constants.UIEventPopNotifyWindowFadeOut);
        }

        // Stop the timers if the window is being shut down.
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _fadeInTimer.Stop();
            _fadeOutTimer.Stop();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void SecureOfferHyperlink_Click(object sender, RoutedEventArgs e)
        {
            Bal.ReportUiReason(Constants.UIEventMiniGUISecureOfferLink);
            Utils.SpawnBrowser(Config.HS2SecurityOfferUrl);
        }
    }
}
