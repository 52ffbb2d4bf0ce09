/*
 * Maps each FSMState to a title for display and to a flag for states with an operation in
 * progress, using two static arrays indexed by the enum's integer value. It also declares the
 * argument object that FSM hands to its FSMStateChanged listeners. The arrays are read only
 * through the DisplayString and IsProgress extension methods. Both arrays must therefore have one
 * entry per state, in the enum's declaration order.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Windows;
using CaldeRia.Properties;
using System.Windows.Resources;

using Microsoft.Win32;


namespace CaldeRia
{
    public static class FSMStateExtensions
    {
        /// <summary>
        /// One title per state, read from Resources once, when the class is first used, so the
        /// titles stay in the culture current at that moment. Several states share a title:
        /// GoOnlineStart, GoingOnline and Bms all show the going-online status, and GoOfflineStart
        /// and GoingOffline share one as well. A state added to the enum needs an entry here at the
        /// matching position. Otherwise DisplayString throws or returns a neighbour's title.
        /// </summary>
        static string[] _strings = { /* Initial               => */ Resources.ActionTitleInitial,
                                     /* Discover              => */ Resources.ActionTitleDiscover,
                                     /* Activate              => */ Resources.ActionTitleActivate,
                                     /* WiFiOff               => */ Resources.ActionTitleWiFiOff,
                                     /* NoWiFiAvailable       => */ Resources.ActionTitleNoWiFiAvailable,
                                     /* WiFiAvailable         => */ Resources.StatusTitleWiFiAvailable,
                                     /* GoOnlineStart         => */ Resources.StatusTitleGoingOnline,
                                     /* JustChecking          => */ Resources.ActionTitleJustChecking,
                                     /* GoingOnline           => */ Resources.StatusTitleGoingOnline,
                                     /* Bms                   => */ Resources.StatusTitleGoingOnline,
                                     /* Captcha               => */ Resources.ActionTitleCaptcha,
                                     /* Online                => */ Resources.StatusTitleOnline,
                                     /* GoingOnlineCanceling  => */ Resources.ActionTitleGoingOnlineCanceling,
                                     /* GoOnlineFailed        => */ Resources.StatusTitleGoOnlineFailed,
                                     /* GoOfflineStart        => */ Resources.StatusTitleGoingOffline,
                                     /* GoingOffline          => */ Resources.StatusTitleGoingOffline,
                                     /* GoingOfflineCanceling => */ Resources.ActionTitleGoingOfflineCanceling,
                                     /* GoOfflineFailed       => */ Resources.StatusTitleGoOfflineFailed };

        /// <summary>
        /// True for the six states where FSM waits on an operation or a cancel: both start states,
        /// GoingOnline, GoingOffline and both canceling states. Like the titles, the entries must
        /// follow the enum order exactly.
        /// </summary>
        static bool[] _progressStates = {  false, //FSMState.Initial
                                           false, //FSMState.Discover
                                           false, //FSMState.Activate
                                           false, //FSMState.WiFiOff
                                           false, //FSMState.NoWiFiAvailable
                                           false, //FSMState.WiFiAvailable
                                           true, //FSMState.GoOnlineStart
                                           false, //FSMState.JustChecking
                                           true, //FSMState.GoingOnline
                                           false, //FSMState.Bms
                                           false, //FSMState.Captcha
                                           false, //FSMState.Online
                                           true, //FSMState.GoingOnlineCanceling
                                           false, //FSMState.GoOnlineFailed
                                           true, //FSMState.GoOfflineStart
                                           true, //FSMState.GoingOffline
                                           true, //FSMState.GoingOfflineCanceling
                                           false, //FSMState.GoOfflineFailed
        };

        public static string DisplayString(this FSMState state)
        {
            // The cast gives the zero-based declaration position. For example, Discover is 1 and
            // gets the Discover title.
            return _strings[(int)state];
        }

        public static bool IsProgress(this FSMState state)
        {
            return _progressStates[(int)state];
        }
    }

    public class FSMEventArgs : EventArgs
    {
        /// <summary>
        /// The event handed to FSM.GoToNext that caused this notification.
        /// </summary>
        public FSMEvent _event;
        /// <summary>
        /// Filled in by FSM.Run just before the handlers are called; it is not set by the code that
        /// queues the event.
        /// </summary>
        public FSMState _newState;
        /// <summary>
        /// FSM.Refresh sets this to true; the other GoToNext overloads leave it false unless the
        /// caller passes it.
        /// </summary>
        public bool _suppressPop;
        /// <summary>
        /// An optional payload from the GoToNext overload that takes data; otherwise null.
        /// </summary>
        public object _data;
    }
}
