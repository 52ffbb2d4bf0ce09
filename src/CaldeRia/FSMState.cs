/*
 * Lists the state machine's states with explicit numbers; Initial is zero, so an unassigned
 * FSMState value defaults to it.
 */
namespace CaldeRia
{
    public enum FSMState
    {
        Initial = 0,
        Discover = 1,
        Activate = 2,
        WiFiOff = 3,
        NoWiFiAvailable = 4,
        WiFiAvailable = 5,
        GoOnlineStart = 6,
        JustChecking = 7,
        GoingOnline = 8,
        Bms = 9,
        Captcha = 10,
        Online = 11,
        GoingOnlineCanceling = 12,
        GoOnlineFailed = 13,
        GoOfflineStart = 14,
        GoingOffline = 15,
        GoingOfflineCanceling = 16,
        GoOfflineFailed = 17
    }
}
