// STAND-IN for the native Wi-Fi/hotspot engine "Bal". The engine is a device and host of its own (it owns the
// Wi-Fi radio, logs in to hotspot login servers, keeps the hotspot directory, runs the VPN and sends usage
// reports); it is not rebuilt. One source serves both programs: winboingo compiles it with the symbol WINBOINGO
// (which selects its Bms and Captcha callbacks), CaldeRia without.
//
// How it is driven: every answer is computed from a "world file" that describes the surroundings, named by the
// environment variable DRAVINIA_WORLD (no file: the radio is off). Its keys are explained in stubs/world.sample.
// Initialize() reads it and starts a background thread that raises StatusChanged(false) once, then checks the
// file every 200 ms and, when it changed, re-reads it and raises StatusChanged(true) if the status it describes
// changed (going out of range, to another network, or radio off drops the connection). Connect, Login,
// CaptchaResponse, BmsContinue, Disconnect, Update and the VPN calls answer on a background thread after a short
// delay, as the engine does; the connecting ones raise Progress steps (CaldeRia takes every Progress for going
// online). A status change that an operation makes is told by its answer; StatusChanged(false) follows only a
// cancelled one. The engine log (boingolog.txt in the program's data folder) gets the ReportUiReason*,
// ReportUpdate and Trace lines while Logging is on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

public static class Bal
{
    public enum Errors {
        SUCCESS = 0,
#if !WINBOINGO
        Ok = SUCCESS,
#endif
        CANCELLED, USER_INPUT_REQUIRED, NETWORK_FAILED_PROBE, NETWORK_TYPE_UNAVAILABLE, SERVER_UNAVAILABLE, BMS_RESPONSE_AVAILABLE, CAPTCHA_REQUIRED, INVALID_CREDENTIALS, THIRD_PARTY_VPN_CONNECTED, UI_RESERVED_VPN_LOST
    }
    [Flags] public enum NetworkTypes { NONE = 0, UNKNOWN = 1, FREE = 2, DRAVINIA = 4, DRAVINIA_PROBE = 8 }
    public enum NetworkStatuses { UNKNOWN = 0, OFFLINE, DRAVINIA_OFFLINE, ONLINE, DRAVINIA_ONLINE, WIFI_OFF }
    public enum VpnStatusReason { NONE = 0, POST_CONNECT, POST_DISCONNECT }
    public enum CaptchaTypes { TYPE_IMAGE, TYPE_TEXT }
    public enum BalBmsAction { Cancel, Login, Popup, Url }
    public class BalBmsButtonOption { public string Label; public BalBmsAction Action; public string Url; public string UrlPostData; }
    public class BalBmsLinkOption { public string Label; public string Url; }
    public struct SupportInfo
    {
        public string IpAddress, ClientMacAddress, ConfigVersion, Ssid, ApMacAddress, UserAgentString, SCCCode, Brand, RegistrationNo, EngineVersion, GroupId, GatewayIpAddress;
        public Errors LastError;
    }

    public delegate void StatusChangedCallback(bool pop);
#if WINBOINGO
    public delegate void BmsCallback(bool serverAvailable, bool loginFailure, string url, bool postPassword, int cookie);
    public delegate void CaptchaCallback(string imageUrl, string textUrl, int cookie);
#else
    public delegate void BmsCallback(bool serverAvailable, bool loginErrorResponse, string title, string msg, BalBmsButtonOption[] buttons, BalBmsLinkOption[] links, int cookie);
    public delegate void CaptchaCallback(string image, string imageRefresh, string text, string textRefresh, int cookie);
#endif
    public delegate void PostAuthTextCallback(TimeSpan displayTime, string content, bool isHtml, string url);
    public delegate void PostAuthUrlCallback(string url);
    public delegate void StartCallback();
    public delegate void ConnectCompletedCallback(Errors error, NetworkTypes type);
    public delegate void ProgressCallback(int n, int d);
    public delegate void VpnStatusCallback(Errors error, VpnStatusReason reason);
    public delegate string AskCallback(int timeoutSeconds);
    public delegate void CompletedCallback(Errors error);

    public static event StatusChangedCallback StatusChanged;
    public static event BmsCallback Bms;
    public static event CaptchaCallback Captcha;
    public static event PostAuthTextCallback PostBms;
    public static event PostAuthUrlCallback PostAuthUrl;
    public static event StartCallback AutoConnectStart;
    public static event ConnectCompletedCallback AutoConnectCompleted;
    public static event ProgressCallback Progress;
    public static event VpnStatusCallback VpnStatus;
    public static event AskCallback Ask;

    private const int PollTime = 200, StepTime = 250, AskTimeout = 60;
    private const string DeviceLimitMessage = "Maximum number of devices has been reached for this account";

    // Where Login/CaptchaResponse/BmsContinue with the last cookie go on.
    private const int StageCaptcha = 1, StagePricing = 2, StageLogin = 3;

    private static readonly object Lock = new object();
    private static Dictionary<string, string> World = new Dictionary<string, string>();
    private static string WorldStamp;           // path, time and size of the world file last read
    private static bool Initialized;
    private static int Generation;              // changed by Initialize/Uninitialize: ends the old poll thread
    private static string Reported;             // the status the program knows: raised by StatusChanged or told by an answer
    private static NetworkTypes Connected;      // network logged in to; NONE: offline
    private static string ConnectedAp;
    private static bool VpnUp;
    private static int Cookie, CookieStage;
    private static int Operation, Running, CancelledOperation;
    private static int Updates;                 // directory updates since the shipped one
    private static Errors LastError;
    private static readonly object LogLock = new object();
    [ThreadStatic] private static bool InLog;

    public static Errors Initialize()
    {
        int generation;
        bool vpnLost;
        lock (Lock) {
            Initialized = true;
            Reread(out vpnLost);
            Reported = null;
            generation = ++Generation;
        }
        Background(() => {
            if (vpnLost)
                RaiseVpnStatus(Errors.SUCCESS, VpnStatusReason.POST_DISCONNECT);
            Report(false);
            while (true) {
                Thread.Sleep(PollTime);
                if (generation != Generation)
                    return;
                Rescan();
            }
        });
        return Errors.SUCCESS;
    }

    public static void Uninitialize()
    {
        lock (Lock) {
            Initialized = false;
            Generation++;
        }
    }

    public static void Connect(NetworkTypes type, ConnectCompletedCallback cb)
    {
        Start(op => Connecting(op, type, cb));
    }

    public static void Login(int cookie, ConnectCompletedCallback cb)
    {
        Start(op => {
            Errors err = Step(op, 2, 4, NetworkTypes.DRAVINIA);
            if (err == Errors.SUCCESS && !Resumes(cookie, StagePricing, StageLogin))
                err = Errors.NETWORK_TYPE_UNAVAILABLE;
            if (err == Errors.SUCCESS)
                Dravinia(StageLogin, op, cb);
            else
                Finish(cb, err, NetworkTypes.DRAVINIA);
        });
    }

    public static void CaptchaResponse(int cookie, string answer, CaptchaTypes type, ConnectCompletedCallback cb)
    {
        Start(op => {
            Errors err = Step(op, 2, 4, NetworkTypes.DRAVINIA);
            if (err == Errors.SUCCESS && !Resumes(cookie, StageCaptcha, StageCaptcha))
                err = Errors.NETWORK_TYPE_UNAVAILABLE;
            if (err != Errors.SUCCESS) {
                Finish(cb, err, NetworkTypes.DRAVINIA);
            } else if (!Same(answer, W("captcha"))) {
                // The hotspot shows a new captcha.
                RaiseCaptcha(NewCookie(StageCaptcha));
                Finish(cb, Errors.CAPTCHA_REQUIRED, NetworkTypes.DRAVINIA);
            } else {
                Dravinia(StagePricing, op, cb);
            }
        });
    }

    // Goes on with the login through the login server's page at url (a button of its BMS answer).
    public static void BmsContinue(int cookie, string url, string postData, CompletedCallback cb)
    {
        Start(op => {
            Errors err = Step(op, 3, 4, NetworkTypes.DRAVINIA);
            if (err == Errors.SUCCESS && !Resumes(cookie, StageLogin, StageLogin))
                err = Errors.NETWORK_TYPE_UNAVAILABLE;
            else if (err == Errors.SUCCESS && url != W("bms_url"))
                err = Errors.SERVER_UNAVAILABLE;
            else if (err == Errors.SUCCESS && (!Accepted() || W("device_limit") == "on"))
                err = Errors.INVALID_CREDENTIALS;
            if (err == Errors.SUCCESS)
                GoOnline(NetworkTypes.DRAVINIA);
            LastError = err;
            cb(err);
            if (err == Errors.SUCCESS) {
                // The engine carried the login on by itself: it ends like an auto-connect.
                var completed = AutoConnectCompleted;
                if (completed != null)
                    completed(err, NetworkTypes.DRAVINIA);
                AfterLogin();
            }
        });
    }

    public static Errors CancelConnect()
    {
        lock (Lock) {
            if (Running == 0)
                return Errors.CANCELLED; // nothing to cancel
            CancelledOperation = Operation;
            return Errors.SUCCESS;
        }
    }

    public static void Disconnect(CompletedCallback cb)
    {
        Start(op => {
            Errors err = Step(op, 0, 0, NetworkTypes.NONE);
            if (err == Errors.SUCCESS)
                err = Step(op, 0, 0, NetworkTypes.NONE);
            bool vpnLost = false;
            if (err == Errors.SUCCESS) {
                lock (Lock) {
                    Connected = NetworkTypes.NONE;
                    vpnLost = VpnUp;
                    VpnUp = false;
                    Reported = Status;
                }
            }
            if (vpnLost)
                RaiseVpnStatus(Errors.SUCCESS, VpnStatusReason.POST_DISCONNECT);
            LastError = err;
            cb(err);
            if (err == Errors.CANCELLED)
                Report(false, true);
        });
    }

    public static Errors ConnectVPN()
    {
        if (Connected == NetworkTypes.NONE || IsVPNConnected == null)
            return Errors.NETWORK_TYPE_UNAVAILABLE;
        Background(() => {
            Thread.Sleep(2 * StepTime);
            Errors err;
            lock (Lock) {
                err = Connected == NetworkTypes.NONE ? Errors.NETWORK_TYPE_UNAVAILABLE
                    : W("vpn") == "available" ? Errors.SUCCESS : Errors.THIRD_PARTY_VPN_CONNECTED;
                VpnUp = err == Errors.SUCCESS;
            }
            RaiseVpnStatus(err, VpnStatusReason.POST_CONNECT);
        });
        return Errors.SUCCESS;
    }

    public static Errors DisconnectVPN()
    {
        if (!VpnUp)
            return Errors.NETWORK_TYPE_UNAVAILABLE;
        Background(() => {
            Thread.Sleep(StepTime);
            lock (Lock)
                VpnUp = false;
            RaiseVpnStatus(Errors.SUCCESS, VpnStatusReason.POST_DISCONNECT);
        });
        return Errors.SUCCESS;
    }

    // Downloads the hotspot directory: one version newer than the one held.
    public static void Update(CompletedCallback cb)
    {
        Background(() => {
            Thread.Sleep(2 * StepTime);
            Errors err = W("update") == "fail" ? Errors.SERVER_UNAVAILABLE : Errors.SUCCESS;
            if (err == Errors.SUCCESS)
                Interlocked.Increment(ref Updates);
            LastError = err;
            cb(err);
        });
    }

    // Back to the shipped hotspot directory.
    public static Errors RestoreDefaults()
    {
        Updates = 0;
        return Errors.SUCCESS;
    }

    public static void ReportUiReason(string reason) { Log("UI " + reason); }
    public static void ReportUiReasonSync(string reason) { Log("UI " + reason); }
    public static void ReportUiReasonScanList(string reason) { Log("UI SCANLIST " + reason); }

    public static void ReportUpdate(string kind, string url, string result, string detail, DateTime lastCheck, DateTime nextCheck)
    {
        Log(string.Format("UPDATE {0} {1} {2} {3} {4:s} {5:s}", kind, url, result, detail, lastCheck, nextCheck));
    }

    public static string GetServerSetting(string path)
    {
        string value;
        return World.TryGetValue("setting." + path, out value) ? value : null;
    }

    public static void Trace(string message) { Log((message ?? "").TrimEnd()); }
    public static void ToggleTrace() { Logging = !Logging; }

    public static bool Logging { get; set; }
    public static bool AutoConnect { get; set; }

    public static bool? RadioPower {
        get { return Initialized ? W("radio") != "off" : (bool?)null; }
    }

    public static bool? IsVPNConnected {
        get { return W("vpn") == "available" || W("vpn") == "error" ? VpnUp : (bool?)null; }
    }

    public static NetworkStatuses NetworkStatus {
        get {
            if (!Initialized)
                return NetworkStatuses.UNKNOWN;
            if (W("radio") == "off")
                return NetworkStatuses.WIFI_OFF;
            if (Connected != NetworkTypes.NONE)
                return Connected == NetworkTypes.DRAVINIA ? NetworkStatuses.DRAVINIA_ONLINE : NetworkStatuses.ONLINE;
            return AvailableNetwork == NetworkTypes.DRAVINIA ? NetworkStatuses.DRAVINIA_OFFLINE : NetworkStatuses.OFFLINE;
        }
    }

    public static NetworkTypes AvailableNetwork {
        get {
            if (!Initialized || W("radio") == "off")
                return NetworkTypes.NONE;
            switch (W("network")) {
                case "free": return NetworkTypes.FREE;
                case "dravinia": return NetworkTypes.DRAVINIA;
                default: return NetworkTypes.NONE;
            }
        }
    }

    public static SupportInfo Support {
        get {
            bool inRange = AvailableNetwork != NetworkTypes.NONE;
            // Addresses made from the access point's MAC (its last two bytes) and from the machine name.
            string ap = W("bssid"), hex = ap.Replace(":", "").Replace("-", "");
            int x = 0, y = 0, h = 0, version;
            if (hex.Length >= 4) {
                int.TryParse(hex.Substring(hex.Length - 4, 2), NumberStyles.HexNumber, null, out x);
                int.TryParse(hex.Substring(hex.Length - 2), NumberStyles.HexNumber, null, out y);
            }
            foreach (char c in Environment.MachineName)
                h = h * 31 + c;
            int.TryParse(W("config_version"), out version);
            string net = string.Format("10.{0}.{1}.", x, y);
            return new SupportInfo {
                IpAddress = inRange ? net + "23" : "",
                GatewayIpAddress = inRange ? net + "1" : "",
                ClientMacAddress = string.Format("02:00:{0:x2}:{1:x2}:{2:x2}:{3:x2}", (h >> 24) & 255, (h >> 16) & 255, (h >> 8) & 255, h & 255),
                Ssid = inRange ? W("ssid") : "",
                ApMacAddress = inRange ? ap : "",
                ConfigVersion = (version + Updates).ToString(),
                EngineVersion = "1.0 (stand-in)",
                UserAgentString = "DraviniaBal/1.0",
                SCCCode = "DRV",
                Brand = "Dravinia",
                RegistrationNo = "0",
                GroupId = "0",
                LastError = LastError
            };
        }
    }

    public static bool FreeNetworks {
        get { return GetServerSetting("/client/free-login/") != "Disable"; }
    }

    public static bool HasLogoutUrl {
        get { return AvailableNetwork == NetworkTypes.DRAVINIA && W("logout_url") != ""; }
    }

    // ---- the world ----

    private static string W(string key)
    {
        string value;
        return World.TryGetValue(key, out value) ? value : "";
    }

    // A puzzle's address from the world, a file name relative to the world file or a URL; empty when unset.
    private static string PuzzleUrl(string key)
    {
        return W(key) == "" ? "" : new Uri(new Uri(Path.GetFullPath(Environment.GetEnvironmentVariable("DRAVINIA_WORLD"))), W(key)).AbsoluteUri;
    }

    private static string Ap {
        get { return W("ssid") + "|" + W("bssid"); }
    }

    // Reads the world file if it changed (caller holds Lock) and drops a connection to a network no longer there.
    private static bool Reread(out bool vpnLost)
    {
        vpnLost = false;
        string path = Environment.GetEnvironmentVariable("DRAVINIA_WORLD");
        var file = string.IsNullOrEmpty(path) ? null : new FileInfo(path);
        string stamp = file != null && file.Exists ? path + "|" + file.LastWriteTimeUtc.Ticks + "|" + file.Length : "";
        if (stamp == WorldStamp)
            return false;
        var world = new Dictionary<string, string>();
        world["radio"] = stamp == "" ? "off" : "on";
        if (stamp != "") {
            try {
                foreach (string raw in File.ReadAllLines(path)) {
                    string line = raw.Trim();
                    int eq = line.IndexOf('=');
                    if (!line.StartsWith("#") && eq > 0)
                        world[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            } catch (IOException) {
                return false; // being written: read it next time
            }
        }
        WorldStamp = stamp;
        World = world;
        if (Connected != NetworkTypes.NONE && (AvailableNetwork != Connected || Ap != ConnectedAp)) {
            Connected = NetworkTypes.NONE;
            vpnLost = VpnUp;
            VpnUp = false;
        }
        return true;
    }

    private static void Rescan()
    {
        bool vpnLost, autoConnect;
        lock (Lock) {
            NetworkTypes before = AvailableNetwork;
            if (!Reread(out vpnLost))
                return;
            autoConnect = AutoConnect && AvailableNetwork == NetworkTypes.FREE && before != NetworkTypes.FREE && Running == 0;
        }
        if (vpnLost)
            RaiseVpnStatus(Errors.SUCCESS, VpnStatusReason.POST_DISCONNECT);
        Report(true);
        if (autoConnect) {
            Start(op => {
                var start = AutoConnectStart;
                if (start != null)
                    start();
                Connecting(op, NetworkTypes.FREE | NetworkTypes.UNKNOWN, (err, type) => {
                    var completed = AutoConnectCompleted;
                    if (completed != null)
                        completed(err, type);
                });
            });
        }
    }

    // What StatusChanged tells of.
    private static string Status {
        get { return NetworkStatus + "|" + AvailableNetwork + "|" + RadioPower + "|" + Ap; }
    }

    // Raises StatusChanged when the status differs from the one the program knows (or always: after a cancel,
    // which leaves the program waiting for the status).
    private static void Report(bool pop, bool always = false)
    {
        lock (Lock) {
            if (Status == Reported && !always)
                return;
            Reported = Status;
        }
        var h = StatusChanged;
        if (h != null)
            h(pop);
    }

    // ---- operations ----

    private static void Background(ThreadStart work)
    {
        new Thread(work) { IsBackground = true }.Start();
    }

    // Runs a cancellable operation (CancelConnect ends the latest one) on its own thread.
    private static void Start(Action<int> work)
    {
        int op;
        lock (Lock) {
            op = ++Operation;
            Running++;
        }
        Background(() => {
            try {
                work(op);
            } finally {
                lock (Lock)
                    Running--;
            }
        });
    }

    // One step of an operation: waits and shows progress n of d (none when d is 0). CANCELLED when the
    // operation was cancelled, NETWORK_TYPE_UNAVAILABLE when the network it works on (unless NONE) went away.
    private static Errors Step(int op, int n, int d, NetworkTypes network)
    {
        Thread.Sleep(StepTime);
        if (CancelledOperation == op)
            return Errors.CANCELLED;
        if (network != NetworkTypes.NONE && AvailableNetwork != network)
            return Errors.NETWORK_TYPE_UNAVAILABLE;
        var h = Progress;
        if (d > 0 && h != null)
            h(n, d);
        return Errors.SUCCESS;
    }

    private static void Finish(ConnectCompletedCallback cb, Errors err, NetworkTypes type)
    {
        LastError = err;
        cb(err, type);
        if (err == Errors.CANCELLED)
            Report(false, true);
    }

    private static void Connecting(int op, NetworkTypes type, ConnectCompletedCallback cb)
    {
        NetworkTypes network = AvailableNetwork;
        Errors err = Step(op, 1, 4, network);
        if (err == Errors.SUCCESS && ((type & network) == 0 || Connected != NetworkTypes.NONE))
            err = Errors.NETWORK_TYPE_UNAVAILABLE;
        if (err == Errors.SUCCESS)
            err = Step(op, 2, 4, network);
        if (err == Errors.SUCCESS && W("ask") != "") {
            // The hotspot asks a question before it lets us on.
            var ask = Ask;
            string answer = ask != null ? ask(AskTimeout) : null;
            err = Step(op, 0, 0, network);
            if (err == Errors.SUCCESS && !Same(answer, W("ask")))
                err = Errors.INVALID_CREDENTIALS;
        }
        if (err != Errors.SUCCESS) {
            Finish(cb, err, network);
        } else if (network == NetworkTypes.DRAVINIA) {
            Dravinia(StageCaptcha, op, cb);
        } else {
            err = Step(op, 3, 4, network);
            if (err == Errors.SUCCESS)
                err = Step(op, 4, 4, network);
            if (err == Errors.SUCCESS) {
                switch (W("free")) {
                    case "refuse": err = Errors.NETWORK_TYPE_UNAVAILABLE; break;
                    case "probe-fail": err = Errors.NETWORK_FAILED_PROBE; break;
                    case "human": err = Errors.USER_INPUT_REQUIRED; break; // on it; a person has to go on in the browser
                }
            }
            if (err == Errors.SUCCESS || err == Errors.USER_INPUT_REQUIRED)
                GoOnline(network);
            Finish(cb, err, network);
            if (err == Errors.SUCCESS)
                AfterLogin();
        }
    }

    // The Dravinia hotspot from the given stage on: captcha, in-flight charges, login.
    private static void Dravinia(int stage, int op, ConnectCompletedCallback cb)
    {
        const NetworkTypes network = NetworkTypes.DRAVINIA;
        if (stage <= StageCaptcha && W("captcha") != "") {
            RaiseCaptcha(NewCookie(StageCaptcha));
            Finish(cb, Errors.CAPTCHA_REQUIRED, network);
            return;
        }
        if (stage <= StagePricing && W("pricing") == "on") {
            // The user accepts the charges first; Login(cookie) goes on.
            int cookie = NewCookie(StagePricing);
            Finish(cb, Errors.BMS_RESPONSE_AVAILABLE, network);
            RaiseBms(false, false, false, cookie);
            return;
        }
        Errors err = Step(op, 3, 4, network);
        if (err == Errors.SUCCESS)
            err = Step(op, 4, 4, network);
        bool accepted = Accepted(), deviceLimit = W("device_limit") == "on";
        if (err != Errors.SUCCESS) {
            Finish(cb, err, network);
        } else if (accepted && !deviceLimit) {
            GoOnline(network);
            Finish(cb, Errors.SUCCESS, network);
            AfterLogin();
        } else if (W("bms_url") == "") {
            int cookie = NewCookie(StageLogin);
            Finish(cb, Errors.SERVER_UNAVAILABLE, network);
            RaiseBms(false, true, false, cookie);
        } else {
            int cookie = NewCookie(StageLogin);
            Finish(cb, Errors.BMS_RESPONSE_AVAILABLE, network);
            RaiseBms(true, true, accepted, cookie);
        }
    }

    // The login server accepts the credentials the program holds.
    private static bool Accepted()
    {
#if WINBOINGO
        string user = winboingo.Program.Username, password = winboingo.Program.Password;
#else
        string user = CaldeRia.Config.Username, password = CaldeRia.Config.Password;
#endif
        return W("account") != "" && string.Equals(user, W("account"), StringComparison.OrdinalIgnoreCase) && password == W("password");
    }

    private static bool Same(string answer, string expected)
    {
        return answer != null && string.Equals(answer.Trim(), expected, StringComparison.OrdinalIgnoreCase);
    }

    private static int NewCookie(int stage)
    {
        lock (Lock) {
            CookieStage = stage;
            return ++Cookie;
        }
    }

    // The cookie is the last one handed out, at one of the stages, and the Dravinia hotspot is still there, not logged in to.
    private static bool Resumes(int cookie, int first, int last)
    {
        lock (Lock)
            return cookie == Cookie && CookieStage >= first && CookieStage <= last
                && AvailableNetwork == NetworkTypes.DRAVINIA && Connected == NetworkTypes.NONE;
    }

    // Connected; the program learns it from the operation's answer, not from StatusChanged.
    private static void GoOnline(NetworkTypes network)
    {
        lock (Lock) {
            Connected = network;
            ConnectedAp = Ap;
            Reported = Status;
        }
    }

    // What the hotspot sends after a login: post-login message and URL; a VPN it offers.
    private static void AfterLogin()
    {
        string text = W("post_text"), url = W("post_url");
        var postBms = PostBms;
        if (text != "" && postBms != null)
            postBms(TimeSpan.FromSeconds(W("post_seconds") == "" ? 60 : int.Parse(W("post_seconds"))), text, text.StartsWith("<"), null);
        var postAuthUrl = PostAuthUrl;
        if (url != "" && postAuthUrl != null)
            postAuthUrl(url);
        if (IsVPNConnected != null)
            RaiseVpnStatus(Errors.SUCCESS, VpnStatusReason.NONE);
    }

    private static void RaiseCaptcha(int cookie)
    {
        var h = Captcha;
        if (h == null)
            return;
        string image = PuzzleUrl("captcha_image"), text = PuzzleUrl("captcha_text");
#if WINBOINGO
        h(image, text, cookie);
#else
        h(image, image, text, text, cookie);
#endif
    }

    // The login server's answer (serverAvailable false: the engine's own). winboingo shows the page at bms_url;
    // CaldeRia shows a title, message, buttons and links, the "try again" button going on at bms_url (BmsContinue).
    private static void RaiseBms(bool serverAvailable, bool loginFailure, bool deviceLimit, int cookie)
    {
        var h = Bms;
        if (h == null)
            return;
        string url = serverAvailable ? W("bms_url") : "";
#if WINBOINGO
        h(serverAvailable, loginFailure, url, serverAvailable, cookie);
#else
        if (!serverAvailable)
            h(false, loginFailure, null, null, null, null, cookie);
        else if (deviceLimit)
            h(true, loginFailure, null, DeviceLimitMessage, null, null, cookie);
        else
            h(true, loginFailure, "Login failed", "The login server did not accept your user name and password.",
                new[] {
                    new BalBmsButtonOption { Label = "Cancel", Action = BalBmsAction.Cancel },
                    new BalBmsButtonOption { Label = "Try again", Action = BalBmsAction.Url, Url = url }
                },
                new[] { new BalBmsLinkOption { Label = "Account help", Url = url } },
                cookie);
#endif
    }

    private static void RaiseVpnStatus(Errors err, VpnStatusReason reason)
    {
        var h = VpnStatus;
        if (h != null)
            h(err, reason);
    }

    // Appends a line to the engine log while Logging is on. Reading the data path may trace, which comes back here.
    private static void Log(string line)
    {
        if (!Logging || InLog)
            return;
        InLog = true;
        try {
#if WINBOINGO
            string dataPath = winboingo.Program.DataPath;
#else
            string dataPath = CaldeRia.Config.DataPath;
#endif
            if (dataPath != null) {
                lock (LogLock)
                    File.AppendAllText(Path.Combine(dataPath, "boingolog.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + line + Environment.NewLine);
            }
        } catch (IOException) {
        } catch (UnauthorizedAccessException) {
        } finally {
            InLog = false;
        }
    }
}
