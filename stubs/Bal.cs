// STAND-IN for the native Wi-Fi/hotspot engine "Bal" (a device and hotspot login host, not rebuilt).
// Surface only so far; behaviour is driven by a world file (see README.md).
using System;

public static class Bal
{
    public enum Errors { SUCCESS = 0, Ok = SUCCESS, CANCELLED, USER_INPUT_REQUIRED, NETWORK_FAILED_PROBE, NETWORK_TYPE_UNAVAILABLE, SERVER_UNAVAILABLE, BMS_RESPONSE_AVAILABLE, CAPTCHA_REQUIRED, INVALID_CREDENTIALS, THIRD_PARTY_VPN_CONNECTED, UI_RESERVED_VPN_LOST }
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

    public static Errors Initialize() { return Errors.SUCCESS; }
    public static void Uninitialize() { }
    public static void Login(int cookie, ConnectCompletedCallback cb) { }
    public static void CaptchaResponse(int cookie, string answer, CaptchaTypes type, ConnectCompletedCallback cb) { }
    public static void Connect(NetworkTypes type, ConnectCompletedCallback cb) { }
    public static void BmsContinue(int cookie, string url, string postData, CompletedCallback cb) { }
    public static Errors CancelConnect() { return Errors.SUCCESS; }
    public static void Disconnect(CompletedCallback cb) { }
    public static Errors ConnectVPN() { return Errors.SUCCESS; }
    public static Errors DisconnectVPN() { return Errors.SUCCESS; }
    public static void Update(CompletedCallback cb) { }
    public static Errors RestoreDefaults() { return Errors.SUCCESS; }
    public static void ReportUiReason(string reason) { }
    public static void ReportUiReasonSync(string reason) { }
    public static void ReportUiReasonScanList(string reason) { }
    public static void ReportUpdate(string a, string b, string c, string d, DateTime start, DateTime end) { }
    public static string GetServerSetting(string path) { return null; }
    public static void Trace(string message) { }
    public static void ToggleTrace() { }

    public static bool Logging { get; set; }
    public static bool AutoConnect { get; set; }
    public static bool? RadioPower { get { return null; } }
    public static bool? IsVPNConnected { get { return null; } }
    public static NetworkStatuses NetworkStatus { get { return NetworkStatuses.UNKNOWN; } }
    public static NetworkTypes AvailableNetwork { get { return NetworkTypes.NONE; } }
    public static SupportInfo Support { get { return new SupportInfo(); } }
    public static bool FreeNetworks { get { return true; } }
    public static bool HasLogoutUrl { get { return false; } }
}
