/*
 * Runs the connection UI as a state machine over MainViewState. Bal raises status, BMS, captcha,
 * post-auth, auto-connect, progress and VPN events, and the handlers marshal them through
 * Program.Invoke or AsyncInvoke before touching mvs. SetState records the new state, refreshes the
 * tray icon and the form, and turns each *_START state into its in-progress state plus a Bal call.
 * It also sets ConnectActionState, which ConnectAction replays when the user presses the connect
 * button. Bal reports results through ConnectCompletion, which either picks a state or falls back
 * to SetStateForNetworkStatus. Nothing reaches Bal until the tray icon raises Load.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

namespace winboingo {
  public class MainView {
    /// <summary>
    /// Reconnects only from a resting "available" state. In those states ConnectActionState is
    /// MVS_CONNECT_OPEN_START or MVS_CONNECT_DRAVINIA_START, so other states ignore the call.
    /// </summary>
    internal void Retry() {
      Program.Invoke(() => {
        if (mvs == MainViewState.MVS_OPEN_AVAILABLE || mvs == MainViewState.MVS_DRAVINIA_AVAILABLE) {
          ConnectAction();
        }
      });
    }

    internal void ScriptedLogin() {
      Program.Invoke(() => {
        // Entering MVS_CONNECTING_DRAVINIA makes Spinner true, so ConnectCompletion will apply the
        // login result instead of ignoring it.
        SetState(MainViewState.MVS_CONNECTING_DRAVINIA);
      });
      // Sends back the Cookie kept from the last BMS or captcha callback, which is -1 if neither
      // has arrived yet.
      Bal.Login(Cookie, ConnectCompletion);
    }

    // Called from Bal in BAL main thread
    private void BmsCallback(bool serverAvailable, bool loginFailure, string url, bool postPassword, int cookie) {
      // Stored before marshalling so a later ScriptedLogin or AnswerCaptcha sends this cookie
      // back. ConnectCompletion also calls this method with -1 for a failed Dravinia attempt,
      // which clears the cookie.
      Cookie = cookie;
      Program.Invoke(() => {
        // Push a task dialog in the UiForm class.
        UiForm.Bms(serverAvailable, url, postPassword, loginFailure);
        NotifyIcon.DismissNotification(true);
        // MVS_DRAVINIA_AVAILABLE stops the spinner and makes the next ConnectAction start a fresh
        // Dravinia connect.
        SetState(MainViewState.MVS_DRAVINIA_AVAILABLE);
      });
    }

    internal void AnswerCaptcha(string answer, bool image) {
      // Cleared on every answer and set back to true only when a new connect enters
      // MVS_CONNECT_DRAVINIA_START. It is therefore true only until the first answer of each
      // attempt.
      FirstCaptcha = false;
      Program.Invoke(() => {
        SetState(MainViewState.MVS_CONNECTING_DRAVINIA);
      });
      // The answer goes to Bal with the same cookie the captcha arrived with; the result comes
      // back through ConnectCompletion.
      Bal.CaptchaResponse(Cookie, answer, image ? Bal.CaptchaTypes.TYPE_IMAGE : Bal.CaptchaTypes.TYPE_TEXT, ConnectCompletion);
    }

    // Called from Bal in BAL main thread
    private void Captcha(string image, string text, int cookie) {
       // All three fields are written on the BAL thread before the dialog is pushed on the UI
       // thread.
       Cookie = cookie;
       ImageUrl = image;
       TextUrl = text;
       Program.Invoke( ()=> {
         // Push a captcha task dialog in the UiForm class.
         UiForm.Captcha();
         NotifyIcon.DismissNotification(true);
         SetState(MainViewState.MVS_DRAVINIA_AVAILABLE);
       } );
    }


    /// <summary>
    /// The *_START members are transient: SetState moves straight on to the matching -ING member
    /// and starts the Bal work. Member names also form resource keys (name + "_BUTTON", "_STATUS",
    /// "_TOOLTIP", "_MESSAGE"), so renaming a member means renaming those resources too.
    /// </summary>
    private enum MainViewState {
      MVS_WIFI_OFF,
      MVS_CHECKING_WIFI,
      MVS_NO_DRAVINIA,
      MVS_ONLINE,
      MVS_OPEN_AVAILABLE,
      MVS_DRAVINIA_AVAILABLE,
      MVS_DRAVINIA_OPEN,

      MVS_CONNECT_DRAVINIA_START,
      MVS_CONNECTING_DRAVINIA,
      MVS_CONNECT_DRAVINIA_CANCEL_START,
      MVS_CONNECT_DRAVINIA_CANCELING,

      MVS_LOGOUT_START,
      MVS_LOGGING_OUT,
      MVS_LOGOUT_CANCEL_START,
      MVS_LOGOUT_CANCELING,

      MVS_CONNECT_OPEN_START,
      MVS_CONNECTING_OPEN,
      MVS_CONNECT_OPEN_CANCEL_START,
      MVS_CONNECT_OPEN_CANCELING,

      MVS_OPEN_FAILED,
      MVS_OPEN_SUCCESS,

      MVS_VPN_CONNECTING,
      MVS_VPN_DISCONNECTING,
    }

    /// <summary>
    /// VPN status is tracked apart from mvs in VPNState and only affects labels while the machine
    /// is online.
    /// </summary>
    internal enum VPN {
      NOT_AVAILABLE,
      AVAILABLE,
      CONNECTED,
      LOST,
      ERROR,
    }

    internal string ConnectActionLabel {
      get {
        // Reads a resource such as "MVS_DRAVINIA_AVAILABLE_BUTTON". Unlike GetStateLabel there is
        // no fallback, so a state with no such resource yields null.
        return Properties.Resources.ResourceManager.GetString(mvs + "_BUTTON");
      }
    }

    internal string VPNActionLabel {
      get {
        // The VPN control shows only in the three states HasInternet counts as online.
        if ((mvs != MainViewState.MVS_DRAVINIA_OPEN && mvs != MainViewState.MVS_ONLINE && mvs != MainViewState.MVS_OPEN_SUCCESS)
          || VPNState == VPN.NOT_AVAILABLE) {
          // Wrong state to display the VPN control or the system has determined there is no VPN interface available.
          return null;
        }
        // Falls back to the member name; for example, VPN.ERROR with no "VPN_BUTTON_ERROR"
        // resource shows "ERROR".
        return Properties.Resources.ResourceManager.GetString("VPN_BUTTON_" + VPNState) ?? VPNState.ToString();
      }
    }

    internal bool Spinner {
      get {
        // Spinner also acts as a gate. ConnectCompletion changes state only while it is true,
        // BalStatusChanged recomputes state only while it is false (or in MVS_CHECKING_WIFI), and
        // the title timer stops once it turns false. The VPN transition states are not included.
        return mvs == MainViewState.MVS_CHECKING_WIFI ||
          mvs == MainViewState.MVS_CONNECT_DRAVINIA_CANCELING ||
          mvs == MainViewState.MVS_CONNECT_OPEN_CANCELING ||
          mvs == MainViewState.MVS_CONNECTING_DRAVINIA ||
          mvs == MainViewState.MVS_CONNECTING_OPEN ||
          mvs == MainViewState.MVS_LOGGING_OUT ||
          mvs == MainViewState.MVS_LOGOUT_CANCELING;
      }
    }

    private string GetStateLabel(string type) {
      // With mvs = MVS_ONLINE and type "TOOLTIP" the key is "MVS_ONLINE_TOOLTIP"; if that resource
      // is absent the label is "MVS_ONLINE".
      return Properties.Resources.ResourceManager.GetString(mvs + "_" + type) ?? mvs.ToString();
    }

    internal string TooltipLabel {
      get {
        return GetStateLabel("TOOLTIP");
      }
    }

    internal string StatusLabel {
      get {
        return GetStateLabel("STATUS");
      }
    }

    private bool PostBmsActive {
      get {
        // PostBmsTimein is started on a successful connect and disables itself after five seconds.
        // The post-BMS text replaces the normal message only once that delay has passed.
        return mvs == MainViewState.MVS_DRAVINIA_OPEN && !PostBmsTimein.Enabled;
      }
    }

    internal string CycleMessage {
      get {
        if (mvs != MainViewState.MVS_CONNECTING_DRAVINIA && mvs != MainViewState.MVS_CONNECTING_OPEN) {
          return null;
        }
        // TitleIndex stays 0 until the first 20-second tick, so no wait message shows at first.
        if (TitleIndex == 0) {
          return null;
        }

        // The index wraps with the count resource, which int.Parse reads on every call. If the
        // count were 3, TitleIndex 4 gives key "SPINNER_WAIT_MESSAGE_1", and TitleIndex 3 gives
        // "SPINNER_WAIT_MESSAGE_0".
        return Properties.Resources.ResourceManager.GetString(
          string.Format("SPINNER_WAIT_MESSAGE_{0}", TitleIndex % int.Parse(Properties.Resources.SPINNER_WAIT_MESSAGE_COUNT))
        );
      }
    }

    internal string MessageLabel {
      get {
        // Precedence while online: VPN connected, error or lost text first, then any post-BMS
        // text, then the per-state message.
        if (mvs == MainViewState.MVS_DRAVINIA_OPEN || mvs == MainViewState.MVS_ONLINE || mvs == MainViewState.MVS_OPEN_SUCCESS) {
          switch (VPNState) {
            case VPN.CONNECTED:
              return Properties.Resources.VPN_SUCCESS;
            case VPN.ERROR:
              // The key ends with the Bal.Errors member name recorded in VPNLastError. Errors
              // without their own resource share VPN_UNKNOWN_ERROR.
              return Properties.Resources.ResourceManager.GetString("VPN_ERROR_" + VPNLastError) ?? Properties.Resources.VPN_UNKNOWN_ERROR;
            case VPN.LOST:
              return Properties.Resources.VPN_LOST;
          }
        }

        if (PostBmsActive) {
          return PostBmsLabel;
        }

        return GetStateLabel("MESSAGE");
      }
    }

    internal bool MessageLabelIsHtml {
      get {
        // Only post-BMS content can be HTML; every other message is plain text.
        return PostBmsActive && PostBmsHtml;
      }
    }

    /// <summary>
    /// A single dialog instance is reused; ChangeCredential checks its Modal flag to avoid opening
    /// it twice.
    /// </summary>
    private readonly CredentialDialog CredentialDialog = new CredentialDialog();

    private readonly MainNotifyIcon NotifyIcon;

    /// <summary>
    /// -1 until Bal first supplies a cookie through a BMS or captcha callback.
    /// </summary>
    private int Cookie = -1;

    internal bool FirstCaptcha = false;

    internal string ImageUrl;
    internal string TextUrl;

    /// <summary>
    /// Starts at the enum's first member, MVS_WIFI_OFF. A SetState(MVS_WIFI_OFF) before any other
    /// state change would therefore return early without refreshing labels.
    /// </summary>
    MainViewState mvs;

    /// <summary>
    /// Read and cleared once by SetStateForNetworkStatus, so the form opens at most once at
    /// startup.
    /// </summary>
    bool StartOpen;
    private readonly TimeSpan TitleTimerInterval = new TimeSpan( 0,0,0,20);
    private readonly System.Windows.Forms.Timer TitleTimer = new System.Windows.Forms.Timer();
    /// <summary>
    /// Set by BalProgress; ConnectCompletion zeroes ProgressMax when an operation ends.
    /// </summary>
    internal int ProgressMax = 0;
    internal int ProgressValue = 0;
    private int TitleIndex = 0;

    /// <summary>
    /// Reset to this default when the post-BMS display time runs out or when a post-auth URL is
    /// opened.
    /// </summary>
    private string PostBmsLabel = Properties.Resources.MVS_DRAVINIA_OPEN_MESSAGE;
    private bool PostBmsHtml = false;
    private readonly TimeSpan PostBmsTimeinDuration = new TimeSpan(0,0,5);
    /// <summary>
    /// Windows Forms timers raise Tick on the UI thread, which is why PostAuthTextCallback starts
    /// PostBmsTimeout inside Program.Invoke.
    /// </summary>
    private readonly System.Windows.Forms.Timer PostBmsTimein = new System.Windows.Forms.Timer();
    private readonly System.Windows.Forms.Timer PostBmsTimeout = new System.Windows.Forms.Timer();

    private void PostBmsTimeout_Tick(Object sender, EventArgs e) {
      // One-shot: disabled on its first tick, then the label reverts to the default.
      PostBmsTimeout.Enabled = false;
      PostBmsLabel = Properties.Resources.MVS_DRAVINIA_OPEN_MESSAGE;
      PostBmsHtml = false;
      Program.Invoke(UpdateLabels);
    }

    private void PostBmsTimein_Tick(Object sender, EventArgs e) {
      // allow the message to display
      PostBmsTimein.Enabled = false;

      Program.Invoke(UpdateLabels);
    }

    // Raised after authentication has completed for the session, with the
    // latest postauth message.
    private void PostAuthTextCallback(TimeSpan displayTime, string content, bool isHTML, string url) {
      // A URL takes priority over content. An empty content string without a URL is ignored, and
      // the current label is kept.
      if ((null != url) && (url.Length > 0)) {
        // launch the URL
        Trace.TraceInformation("BMS PostAuthCallback with url = {0}", url);
        Program.SpawnBrowser(url);

        // revert the message and update
        PostBmsLabel = Properties.Resources.MVS_DRAVINIA_OPEN_MESSAGE;
        Program.Invoke(UpdateLabels);
      } else if (string.IsNullOrEmpty(content)) {
        Trace.TraceInformation("ignoring obsolete postBMS");
      } else {
        // have content
        PostBmsHtml = isHTML;
        PostBmsLabel = content;
        Trace.TraceInformation("PostAuthCallback with" + (isHTML ? "formattedcontent" : "text"));
        Program.Invoke(UpdateLabels);

        // handle the timer if there is one (on the UI thread, which runs its ticks)
        if (displayTime > TimeSpan.Zero && displayTime < TimeSpan.FromDays(1)) {
          Program.Invoke(() => {
            PostBmsTimeout.Interval = (int)displayTime.TotalMilliseconds;
            PostBmsTimeout.Enabled = true;
          });
        }
      }
    }

    // Raised when authentication has completed for the session, with the latest
    // postauth url. NON-BMS SERVERS. This is slightly different from the older
    // callback, since this information can be sent prior to the actual user login.
    private static void PostAuthUrlCallback(string postAuthUrl) {
      // Static and not marshalled, so the browser opens from whichever thread Bal raises this on.
      Trace.TraceInformation("Non-BMS PostAuthCallback with url = {0}", postAuthUrl);
      Program.SpawnBrowser(postAuthUrl);
    }

    // Progress from the BAL thread
    private void BalProgress(int n, int d) {
      // For example, n = 3 and d = 10 becomes ProgressValue 3 of ProgressMax 10.
      Program.AsyncInvoke( () => {
        ProgressMax = d;
        ProgressValue = n;
        UpdateLabels();
      });
    }

    private void InitializeBal()
    {
      // Handlers are attached before Bal.Initialize, so any event Initialize raises already
      // reaches them.
      Bal.StatusChanged += BalStatusChanged;
      Bal.Bms += BmsCallback;
      Bal.Captcha += Captcha;
      Bal.PostBms += PostAuthTextCallback;
      Bal.PostAuthUrl += PostAuthUrlCallback;
      Bal.AutoConnectStart += bal_AutoConnectStart;
      Bal.AutoConnectCompleted += ConnectCompletion;
      Bal.Progress += BalProgress;
      Bal.VpnStatus += VpnStatusChanged;
      Bal.Ask += UiForm.ModalAsk;

      // A failed initialization is only traced; the state machine carries on from
      // BalStatusChanged.
      Bal.Errors err = Bal.Initialize();
      Trace.Listeners.Add(new BalTraceListener());
      if (err != Bal.Errors.SUCCESS)
        System.Diagnostics.Trace.TraceError("Failed to initialize BAL.");
    }

    private void VpnStatusChanged(Bal.Errors be, Bal.VpnStatusReason reason) {
      // An error with the default reason is re-raised as UI_RESERVED_VPN_LOST with POST_CONNECT.
      // That call lands in the POST_CONNECT branch unless the VPN reports connected, so the error
      // gets a message and opens the connect tab.
      if (reason == default(Bal.VpnStatusReason) && be != Bal.Errors.SUCCESS) {
        // Enabling IPsec is the very last action we take before reporting success to the UI, so if IPsec
        // is good then we can provide a complete, user-consumable error message.
        VpnStatusChanged(Bal.Errors.UI_RESERVED_VPN_LOST, Bal.VpnStatusReason.POST_CONNECT);
      } else {
        Program.AsyncInvoke(() => {
          // Checked first, so a connected VPN wins over any reason or error code passed in.
          if (Bal.IsVPNConnected == true) {
            VPNState = VPN.CONNECTED;
            NotifyIcon.Pop(Properties.Resources.NS_POST_VPN_BUBBLE_TITLE,
              Properties.Resources.NS_POST_VPN_BUBBLE,
              null,
              () => {
                Program.SpawnBrowser("");
                NotifyIcon.DismissNotification(true);
              },
              true);
          } else if (reason == Bal.VpnStatusReason.POST_DISCONNECT) {
            VPNState = VPN.AVAILABLE;
            // The VPN is down, so continue logging out.
            if (mvs == MainViewState.MVS_LOGGING_OUT) {
              StartLogout();
            }
          } else if (reason == Bal.VpnStatusReason.POST_CONNECT) {
            VPNLastError = be;
            VPNState = VPN.ERROR;
            UpdateLabels();
            Program.Invoke(() => {
              UiForm.ConnectTab();
              NotifyIcon.DismissNotification(true);
            });
          } else if (be == Bal.Errors.SUCCESS) {
            VPNState = VPN.AVAILABLE;
          } else {
            VPNState = VPN.LOST;
          }
          UpdateLabels();
          // The VPN transition states are left here, or in StartConnectVPN on failure, by
          // recomputing state from the network.
          if (mvs == MainViewState.MVS_VPN_CONNECTING || mvs == MainViewState.MVS_VPN_DISCONNECTING) {
            SetStateForNetworkStatus();
          }
        });
      }
    }

    internal void VpnAction() {
      // Ignored while a VPN connect or disconnect is in flight, because those states wait for
      // VpnStatusChanged.
      if (mvs == MainViewState.MVS_VPN_CONNECTING || mvs == MainViewState.MVS_VPN_DISCONNECTING) {
        return;
      }
      if (VPNState == VPN.NOT_AVAILABLE) {
        return;
      }
      // AVAILABLE, LOST and ERROR all try to connect.
      if (VPNState != VPN.CONNECTED) {
        SetState(MainViewState.MVS_VPN_CONNECTING);
      } else {
        var err = Bal.DisconnectVPN();
        // If the disconnect cannot even start, VPNState becomes NOT_AVAILABLE, which hides the VPN
        // control through VPNActionLabel.
        if (err == Bal.Errors.SUCCESS)
          SetState(MainViewState.MVS_VPN_DISCONNECTING);
        else
          VPNState = VPN.NOT_AVAILABLE;
      }
    }

    internal void VpnCancel() {
      if (mvs == MainViewState.MVS_VPN_CONNECTING || mvs == MainViewState.MVS_VPN_DISCONNECTING) {
        return;
      }
      if (VPNState == VPN.NOT_AVAILABLE) {
        return;
      }
      // Clears an error or lost display by reading the real connection state back from Bal.
      VPNState = Bal.IsVPNConnected == true ? VPN.CONNECTED : VPN.AVAILABLE;
      UpdateLabels();
    }

    internal bool VpnCancelAvailable {
      get {
        return this.VPNState == VPN.ERROR;
      }
    }

    /// <summary>
    /// Leaves NOT_AVAILABLE only through VpnStatusChanged. BalStatusChanged turns ERROR or LOST
    /// back into AVAILABLE on every network change.
    /// </summary>
    internal VPN VPNState = VPN.NOT_AVAILABLE;
    Bal.Errors VPNLastError = Bal.Errors.SUCCESS;

    // BAL AutoConnection wants to start.
    private void bal_AutoConnectStart() {
      Program.Invoke(() => {
        // Goes directly to MVS_CONNECTING_OPEN, not through MVS_CONNECT_OPEN_START, so
        // StartConnectOpen is not called. Bal runs the connect itself and reports it through
        // AutoConnectCompleted to ConnectCompletion.
        SetState(MainViewState.MVS_CONNECTING_OPEN);
        StartMessageCycle();
        NotifyIcon.Spin();
      });
    }

    private void StartMessageCycle() {
      TitleTimer.Enabled = true;
      // Resetting the index hides the wait message until the next tick.
      TitleIndex = 0;
    }

    private void CycleTitleMessage(Object sender, EventArgs e) {
      // After stopping, the tick still bumps the index and refreshes once.
      if (!Spinner) {
        TitleTimer.Enabled = false;
      }
      TitleIndex++;
      UpdateLabels();
    }

    /// <summary>
    /// Starts as MVS_WIFI_OFF. States such as MVS_ONLINE or MVS_OPEN_SUCCESS leave it unchanged, so
    /// it keeps the action set by the previous state.
    /// </summary>
    MainViewState ConnectActionState;

    /// <summary>
    /// The popUp semaphore is waited on later. No Bal work happens here; it starts from
    /// notifyIcon_Load.
    /// </summary>
    internal MainView(MainNotifyIcon ni, bool show, Semaphore popUp) {
      NotifyIcon = ni;

      PostBmsTimeout.Tick += PostBmsTimeout_Tick;
      PostBmsTimein.Tick += PostBmsTimein_Tick;
      PostBmsTimein.Interval = (int)PostBmsTimeinDuration.TotalMilliseconds;

      TitleTimer.Tick += CycleTitleMessage;
      TitleTimer.Interval = (int)TitleTimerInterval.TotalMilliseconds;

      StartOpen = show;

      PopUp = popUp;
      NotifyIcon.Load += notifyIcon_Load;
   }

    private void notifyIcon_Load(object sender, EventArgs e) {
      // Enters a spinning state first, so the next BalStatusChanged recomputes state even though
      // Bal is not yet initialized.
      SetState(MainViewState.MVS_CHECKING_WIFI);

      BalStatusChanged(false);

      Program.AsyncInvoke(() => {
        InitializeBal();

        BalStatusChanged(false);
        // Compared with false rather than negated, so a null reading does not force MVS_WIFI_OFF.
        if (Bal.RadioPower == false) {
          SetState(MainViewState.MVS_WIFI_OFF);
        }

        Bal.ReportUiReason("WIFINDER_START");

        // Single thread just to wait for requests to open this up.
        Program.Async(() => {
          try {
            // Each release of the semaphore opens the connect tab. An InvalidOperationException
            // ends the loop and is only traced.
            while (PopUp.WaitOne()) {
              Program.Invoke(UiForm.ConnectTab);
            }
          } catch (InvalidOperationException ex) {
            Trace.TraceInformation("hack, not popping up when our popup was signaled: {0}", ex);
          }
        });

      });
    }

    private readonly Semaphore PopUp;

    internal void ChangeCredential() {
      Program.Invoke( ()=> {
        // A dialog that is already showing is brought forward instead of opened twice.
        if(!CredentialDialog.Modal) {
          var uiform = UiForm.Get();
          if(null != uiform) {
            // ShowDialog blocks until the dialog closes, so UpdateData then shows the changed
            // credentials.
            CredentialDialog.ShowDialog(uiform);
            uiform.UpdateData();
          } else {
            CredentialDialog.ShowDialog();
          }
        } else {
          CredentialDialog.Activate();
        }
      } );
    }

    private void InvalidateDirectoryVersion() {
      // Called after both manual factory reset and online update.
      Program.Invoke( () => {
        // The form may not exist; the tray icon needs no refresh here.
        var myform = UiForm.Get();
        if (null != myform) {
          myform.UpdateData();
        }
      } );
    }

    internal void ManualConfigUpdate(Program.ZeroAction completion) {
      // The completion runs inside Bal's callback after the user dismisses the message box.
      Bal.Update(delegate(Bal.Errors err) {
        InvalidateDirectoryVersion();
        MessageBox.Show(err == Bal.Errors.SUCCESS ? Properties.Resources.UPDATE_HOTSPOTS_COMPLETE : Properties.Resources.UPDATE_HOTSPOTS_FAILED,
          Properties.Resources.UPDATE_HOTSPOTS_TITLE);
        completion();
      });
    }

    internal void ManualReset() {
      // RestoreDefaults runs synchronously before the result box is shown; the form refreshes
      // after the box closes.
      MessageBox.Show(Bal.RestoreDefaults() == Bal.Errors.SUCCESS ? Properties.Resources.RESET_HOTSPOTS_COMPLETE : Properties.Resources.RESET_HOTSPOTS_FAILED,
        Properties.Resources.RESET_HOTSPOTS_TITLE);
      InvalidateDirectoryVersion();
    }

    internal void ConnectAction() {
      // Replays whatever action the current state stored: start, cancel or log out.
      NotifyIcon.DismissNotification(true);
      Program.Invoke( ()=> {
        SetState(ConnectActionState);
      });
    }

    private void BubbleConnectAction() {
      Program.Invoke( () => {
        // With the app active, the bubble click starts the stored action and spins the icon.
        // Otherwise it only opens the connect tab.
        if(Program.Activated) {
          NotifyIcon.Spin();
          Program.Invoke(()=> {
            SetState(ConnectActionState);
          });
        } else {
          UiForm.ConnectTab();
          NotifyIcon.DismissNotification(true);
        }
      });
    }

    /// <summary>
    /// Diagnostic only. Lookup failures are swallowed and logged as "False", and the elapsed time
    /// is logged either way.
    /// </summary>
    private static void LogResolve(string addr) {
      System.Net.IPAddress[] hosts = null;
      var sw = new Stopwatch();
      sw.Start();
      try {
        hosts = System.Net.Dns.GetHostAddresses(addr);
      } catch { }
      sw.Stop();

      string result = "";
      if (hosts != null && hosts.Length > 0)
      {
          foreach (var h in hosts)
          {
              // Each address is followed by a space; two addresses log as "a b " with a trailing
              // space.
              result += h.ToString();
              result += ' ';
          }
      }
      else
      {
          result = "False";
      }

      Trace.TraceInformation("Can resolve {0}: {1} {2}ms", addr, result, sw.ElapsedMilliseconds);
    }

    /// <summary>
    /// Static, so it is shared by every instance. It stops a new batch of lookups from starting
    /// while one is running.
    /// </summary>
    private static bool DnsBusy;

    // Called from BAL status change event and also, when the form loads, manually
    private void BalStatusChanged(bool pop) {
      Trace.TraceInformation("StatusChanged with networkType = {0}; networkStatus = {1}; Pop = {2}",
        Bal.AvailableNetwork,
        Bal.NetworkStatus, pop);


      // Any network change clears a VPN error or lost display.
      if (VPNState == VPN.ERROR || VPNState == VPN.LOST)
        VPNState = VPN.AVAILABLE;

      // Check dns
      if (!DnsBusy) { // Avoid overlap.
        DnsBusy = true;
        Program.Async(() => {
          try {
            Trace.TraceInformation("Testing DNS...");
            LogResolve("alive.wifi-service.example");
            // The random suffix, 0 to 999999, gives a different name on each run.
            LogResolve(String.Format("check{0}.check.wifi-service.example", new Random().Next(1000000)));
            LogResolve("www.google.com");
            LogResolve("example.com");
            // The format pads the random number to six digits; for example, 42 becomes "000042".
            LogResolve(String.Format("www.xn--zalgo{0:000000}-sjgb60aighl2i8jc3b0a2a97ftbll0cza.com", new Random().Next(1000000)));
          } finally {
            DnsBusy = false;
          }
        });
      }

      Program.AsyncInvoke(() => {
        switch (Bal.NetworkStatus) {
          case Bal.NetworkStatuses.OFFLINE:
          case Bal.NetworkStatuses.DRAVINIA_OFFLINE:
            switch (Bal.AvailableNetwork) {
              // Matches only when both flags are set together; no bubble is shown for that mix.
              case Bal.NetworkTypes.DRAVINIA | Bal.NetworkTypes.DRAVINIA_PROBE:
                break;
              case Bal.NetworkTypes.UNKNOWN:
                break;
              case Bal.NetworkTypes.DRAVINIA:
              case Bal.NetworkTypes.DRAVINIA_PROBE:
                if (pop) {
                  NotifyIcon.Pop(Properties.Resources.NS_DRAVINIA_AVAILABLE_BUBBLE_TITLE,
                    Properties.Resources.NS_DRAVINIA_AVAILABLE_BUBBLE,
                    "ALERT_DRAVINIA_AVAILABLE",
                    BubbleConnectAction,
                    false);
                }
                break;
              case Bal.NetworkTypes.FREE:
                // No bubble for open networks while Bal auto-connect is on.
                if (pop && !Bal.AutoConnect) { // Sad path: we don't bubble because we're already connecting.
                  NotifyIcon.Pop(Properties.Resources.NS_OPEN_AVAILABLE_BUBBLE_TITLE,
                    Properties.Resources.NS_OPEN_AVAILABLE_BUBBLE,
                    "ALERT_FREE_AVAILABLE",
                    BubbleConnectAction,
                    false);
                }
                break;
              case Bal.NetworkTypes.NONE:
                NotifyIcon.DismissNotification(false);
                break;
            }
            break;
          case Bal.NetworkStatuses.UNKNOWN:
          case Bal.NetworkStatuses.ONLINE:
          case Bal.NetworkStatuses.WIFI_OFF:
            NotifyIcon.DismissNotification(false);
            break;
        }

        // In-progress states are kept, except MVS_CHECKING_WIFI, which is only waiting for this
        // status.
        if (!Spinner || mvs == MainViewState.MVS_CHECKING_WIFI) {
          SetStateForNetworkStatus();
        }
      });
    }

    /// <summary>
    /// Maps Bal's network status and type to a resting state. The combined Dravinia type, and any
    /// type or status not listed, leave mvs unchanged.
    /// </summary>
    private void SetStateForNetworkStatus() {
      Program.Invoke(() => {
        switch (Bal.NetworkStatus) {
          case Bal.NetworkStatuses.OFFLINE:
          case Bal.NetworkStatuses.DRAVINIA_OFFLINE:
            switch (Bal.AvailableNetwork) {
              case Bal.NetworkTypes.DRAVINIA | Bal.NetworkTypes.DRAVINIA_PROBE:
                // Multiple networks available.
                break;
              case Bal.NetworkTypes.DRAVINIA:
              case Bal.NetworkTypes.DRAVINIA_PROBE:
                SetState(MainViewState.MVS_DRAVINIA_AVAILABLE);
                break;
              case Bal.NetworkTypes.FREE:
              // An unknown network type is offered as an open network.
              case Bal.NetworkTypes.UNKNOWN:
                SetState(MainViewState.MVS_OPEN_AVAILABLE);
                break;
              case Bal.NetworkTypes.NONE:
                SetState(MainViewState.MVS_NO_DRAVINIA);
                break;
            }
            break;
          case Bal.NetworkStatuses.DRAVINIA_ONLINE:
            SetState(MainViewState.MVS_DRAVINIA_OPEN);
            break;
          case Bal.NetworkStatuses.ONLINE:
            SetState(MainViewState.MVS_ONLINE);
            break;
          case Bal.NetworkStatuses.WIFI_OFF:
            SetState(MainViewState.MVS_WIFI_OFF);
            break;
          case Bal.NetworkStatuses.UNKNOWN:
            SetState(MainViewState.MVS_CHECKING_WIFI);
            break;
        }

        // Open the UI on start, unless we are offline.
        if (StartOpen && Bal.NetworkStatus != default(Bal.NetworkStatuses)) {
          StartOpen = false;

          if (Bal.NetworkStatus != Bal.NetworkStatuses.DRAVINIA_OFFLINE && Bal.NetworkStatus != Bal.NetworkStatuses.OFFLINE) {
            UiForm.ConnectTab();
          }
        }
      });
    }

    private void UpdateLabels() {
      // The form may be closed, so only the tray icon is refreshed unconditionally.
      NotifyIcon.UpdateData();
      UiForm ui = UiForm.Get();
      if (null != ui) {
        ui.UpdateData();
      }
    }

    private void SetState(MainViewState newstate) {
      // Re-entering the current state does nothing, including its side effects, so a *_START state
      // already current does not restart its operation.
      if (mvs == newstate) {
        return;
      }

      Trace.TraceInformation("state change: {0}->{1}", mvs, newstate);

      mvs = newstate;
      UpdateLabels();

      switch (mvs) {
        case MainViewState.MVS_WIFI_OFF:
        case MainViewState.MVS_CHECKING_WIFI:
        case MainViewState.MVS_NO_DRAVINIA:
        case MainViewState.MVS_ONLINE:
          break;
        // The inner SetState runs first and sets ConnectActionState to the cancel action before
        // the connect starts. FirstCaptcha is set after it.
        case MainViewState.MVS_CONNECT_DRAVINIA_START:
          SetState(MainViewState.MVS_CONNECTING_DRAVINIA);
          FirstCaptcha = true;
          StartConnectDravinia();
          break;
        case MainViewState.MVS_CONNECT_OPEN_START:
          SetState(MainViewState.MVS_CONNECTING_OPEN);
          StartConnectOpen();
          break;
        case MainViewState.MVS_LOGOUT_START:
          SetState(MainViewState.MVS_LOGGING_OUT);
          StartLogout();
          break;
        case MainViewState.MVS_CONNECT_DRAVINIA_CANCEL_START:
          SetState(MainViewState.MVS_CONNECT_DRAVINIA_CANCELING);
          Bal.ReportUiReason("CONNECT_DRAVINIA_CANCEL");
          StartCancel();
          break;
        case MainViewState.MVS_CONNECT_OPEN_CANCEL_START:
          SetState(MainViewState.MVS_CONNECT_OPEN_CANCELING);
          Bal.ReportUiReason("CONNECT_FREE_CANCEL");
          StartCancel();
          break;
        case MainViewState.MVS_LOGOUT_CANCEL_START:
          SetState(MainViewState.MVS_LOGOUT_CANCELING);
          Bal.ReportUiReason("LOGOUT_CANCEL");
          StartCancel();
          break;
        // These wait for the CANCELLED completion, which ConnectCompletion turns into
        // SetStateForNetworkStatus while Spinner is true.
        case MainViewState.MVS_CONNECT_DRAVINIA_CANCELING:
        case MainViewState.MVS_LOGOUT_CANCELING:
        case MainViewState.MVS_CONNECT_OPEN_CANCELING:
          // Noop, wait for notifications
          break;
        case MainViewState.MVS_LOGGING_OUT:
          ConnectActionState = MainViewState.MVS_LOGOUT_CANCEL_START;
          break;
        case MainViewState.MVS_CONNECTING_DRAVINIA:
          ConnectActionState = MainViewState.MVS_CONNECT_DRAVINIA_CANCEL_START;
          break;
        case MainViewState.MVS_CONNECTING_OPEN:
          ConnectActionState = MainViewState.MVS_CONNECT_OPEN_CANCEL_START;
          break;
        case MainViewState.MVS_DRAVINIA_AVAILABLE:
          ConnectActionState = MainViewState.MVS_CONNECT_DRAVINIA_START;
          break;
        case MainViewState.MVS_DRAVINIA_OPEN:
          ConnectActionState = MainViewState.MVS_LOGOUT_START;
          break;
        case MainViewState.MVS_OPEN_AVAILABLE:
          ConnectActionState = MainViewState.MVS_CONNECT_OPEN_START;
          break;
        case MainViewState.MVS_OPEN_FAILED:
          ConnectActionState = MainViewState.MVS_CONNECT_OPEN_START;
          break;
        case MainViewState.MVS_OPEN_SUCCESS:
          break;
        case MainViewState.MVS_VPN_CONNECTING:
          StartConnectVPN();
          break;
        case MainViewState.MVS_VPN_DISCONNECTING:
          // Noop, wait for callback.
          break;
        // Every member is listed above, so this is reached only for a value with no case, such as
        // a newly added member.
        default:
          throw new InvalidOperationException(string.Format("Bad MVS state value: {0}", mvs));
      }
    }

    private void StartConnectVPN() {
      // On success the state stays MVS_VPN_CONNECTING until VpnStatusChanged recomputes it.
      var err = Bal.ConnectVPN();
      if (err != Bal.Errors.SUCCESS) {
        VPNLastError = err;
        VPNState = VPN.ERROR;
        SetStateForNetworkStatus();
      }
    }

    private void StartCancel() {
      NotifyIcon.DismissNotification(true);
      TitleIndex = 0;

      // A successful cancel produces a CANCELLED completion and needs no state change here.
      if (Bal.CancelConnect() != Bal.Errors.SUCCESS) {
        // We won't receive a notification; just revert back to state we were in.
        SetStateForNetworkStatus();
      }
    }

    private void StartLogout() {
      // wait for the VPN to go down, unless it can't be taken down
      if (VPNState == VPN.CONNECTED && Bal.DisconnectVPN() == Bal.Errors.SUCCESS) {
        return;
      }

      Bal.ReportUiReason("LOGOUT_START");

      NotifyIcon.DismissNotification(true);
      TitleIndex = 0;

      // Start a disconnect. Once it has been received, update our mvs state.
      Bal.Disconnect(delegate(Bal.Errors err) {
        SetStateForNetworkStatus();
      });
    }

    private void StartConnectOpen() {
      // click-through not possible. take the user to the Connection tab.
      if (!Program.ClickThrough) {
        UiForm.JustChecking();
        NotifyIcon.DismissNotification(true);
        SetStateForNetworkStatus();
        return;
      } else {
        StartMessageCycle();
        Bal.Connect(Bal.NetworkTypes.FREE | Bal.NetworkTypes.UNKNOWN, ConnectCompletion);
      }
    }

    private void ConnectCompletion(Bal.Errors err, Bal.NetworkTypes nt) {
      // Only an exact single Dravinia type counts; a combined flags value is treated as an open
      // network.
      bool isDravinia = nt == Bal.NetworkTypes.DRAVINIA || nt == Bal.NetworkTypes.DRAVINIA_PROBE;

      Program.Invoke( () => {
        System.Diagnostics.Trace.TraceInformation("Connect operation completed with {0}", err);

        // Success effects (sound, bubble, post-BMS delay) happen even if the state has already
        // moved on.
        ProgressMax = 0;

        if (err == Bal.Errors.SUCCESS) {
          if (Program.PlaySounds) {
            Program.Async(() => {
              new System.Media.SoundPlayer(Properties.Resources.Connect).PlaySync();
            });
          }

          NotifyIcon.Pop(Properties.Resources.NS_OPEN_BUBBLE_TITLE,
            Properties.Resources.NS_OPEN_BUBBLE,
            null,
            () => {
              VpnAction();
              NotifyIcon.Spin();
            },
            true);

          PostBmsTimein.Start();
        }

        // Only update the state while we are still waiting for the operation.
        if (!Spinner) {
          return;
        }

        bool failed = false;

        // SERVER_UNAVAILABLE and BMS_RESPONSE_AVAILABLE keep the spinner, because BmsCallback or
        // Captcha changes the state next. NETWORK_TYPE_UNAVAILABLE while already online also
        // leaves the state as it is.
        switch (err) {
          case Bal.Errors.SUCCESS:
            SetState(isDravinia ? MainViewState.MVS_DRAVINIA_OPEN : MainViewState.MVS_OPEN_SUCCESS);
            break;
          case Bal.Errors.CANCELLED:
            NotifyIcon.DismissNotification(true);

            SetStateForNetworkStatus();
            break;
          case Bal.Errors.USER_INPUT_REQUIRED:
            Program.SpawnBrowser(Properties.Resources.ALIVE_CHECK_FOR_HUMANS);

            SetStateForNetworkStatus();
            break;
          case Bal.Errors.NETWORK_FAILED_PROBE:
            UiForm.ProbeFailure();

            SetStateForNetworkStatus();
            break;
          case Bal.Errors.NETWORK_TYPE_UNAVAILABLE:
            if (Bal.NetworkStatus == Bal.NetworkStatuses.ONLINE) {
              // No use in popping open connection progress.
            } else if (Bal.NetworkStatus == Bal.NetworkStatuses.DRAVINIA_ONLINE) {
              // Was already connected. No use in tearing our window off under our feet.
            } else {
              // Our network vanished while we were trying. Drop the progress.
              failed = true;
            }
            break;
          case Bal.Errors.SERVER_UNAVAILABLE:
          case Bal.Errors.BMS_RESPONSE_AVAILABLE:
            // noop. response packet comes in next.
            break;
          default:
            failed = true;
            break;
        }

        if (failed) {
          // For Dravinia, the call BmsCallback(false, true, "", false, -1) shows a login failure,
          // resets Cookie to -1 and moves to MVS_DRAVINIA_AVAILABLE.
          if (isDravinia) {
            // premature error-out. fake a bms packet.
            BmsCallback(false, true, "", false, -1);
          } else {
            // MVS_OPEN_FAILED sets ConnectActionState to MVS_CONNECT_OPEN_START, so the button
            // retries.
            SetState(MainViewState.MVS_OPEN_FAILED);

            // Take user to the Connection tab so he sees the failure message on bottom.
            UiForm.ConnectTab();
            NotifyIcon.DismissNotification(true);
          }
        }
      });
    }

    private void StartConnectDravinia() {
      StartMessageCycle();

      // Both Dravinia types are requested as one flags value; the result arrives in
      // ConnectCompletion.
      Bal.Connect(Bal.NetworkTypes.DRAVINIA | Bal.NetworkTypes.DRAVINIA_PROBE, ConnectCompletion);
    }

    public bool HasInternet {
      get {
        // These are the same three states in which the VPN control and VPN messages are shown.
        return mvs == MainViewState.MVS_DRAVINIA_OPEN || mvs == MainViewState.MVS_ONLINE
          || mvs == MainViewState.MVS_OPEN_SUCCESS;
      }
    }
  }
}
