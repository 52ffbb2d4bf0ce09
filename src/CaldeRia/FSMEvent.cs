/*
 * Lists the events that drive the state machine, each with an explicit number so integer values
 * keep mapping to the same event.
 */
namespace CaldeRia
{
    public enum FSMEvent
    {
        /// <summary>
        /// Being zero, this is what a default or uninitialized FSMEvent holds.
        /// </summary>
        AnyOther = 0,
        Activate = 1,
        Deactivate = 2,
        Discover = 3,
        ActiveDiscover = 4,
        Refresh = 5,
        OperationSuccess = 6,
        WiFiOff = 7,
        NoWiFiAvailable = 8,
        WiFiAvailable = 9,
        Online = 10,
        BMSResponseAvailable = 11,
        CaptchaRequired = 12,
        AcceptTACRequired = 13,
        GoOnline = 14,
        GoingOnline = 15,
        GoingOnlineProgress = 16,
        GoOnlineFailed = 17,
        GoingOnlineCanceling = 18,
        GoOffline = 19,
        GoingOffline = 20,
        GoOfflineFailed = 21,
        GoingOfflineCanceling = 22,
        GoSecure = 23
    }
}
