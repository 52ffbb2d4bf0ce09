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
        static string[] _strings = { /* INITIAL             => */ Resources.ActionTitleInitial,
                                     /* DISCOVER            => */ Resources.ActionTitleDiscover,
                                     /* ACTIVATE            => */ Resources.ActionTitleActivate,
                                     /* NO_WIFI             => */ Resources.ActionTitleWiFiOff,
                                     /* NO_WIFI_AVAILABLE   => */ Resources.ActionTitleNoWiFiAvailable,
                                     /* FREE_WIFI_AVAILABLE => */ Resources.StatusTitleWiFiAvailable,
                                     /* GOING_ONLINE        => */ Resources.StatusTitleGoingOnline,
                                     /* JUST_CHECKING       => */ Resources.ActionTitleJustChecking,
                                     /* GO_ONLINE_SUCCESS   => */ Resources.StatusTitleGoingOnline,
                                     /* GOING_OFFLINE_FREE  => */ Resources.StatusTitleGoingOnline,
                                     /* CAPTCHA             => */ Resources.ActionTitleCaptcha,
                                     /* ONLINE              => */ Resources.StatusTitleOnline,
                                     /* GOING_ONLINE_CANCEL => */ Resources.ActionTitleGoingOnlineCanceling,
                                     /* GO_ONLINE_FAILED    => */ Resources.StatusTitleGoOnlineFailed,
                                     /* GOING_OFFLINE_DRAVINIA=> */ Resources.StatusTitleGoingOffline,
                                     /* GOING_OFFLINE_LOST  => */ Resources.StatusTitleGoingOffline,
                                     /* GOING_OFFLINE_CANCEL=> */ Resources.ActionTitleGoingOfflineCanceling,
                                     /* GO_OFFLINE_FAILED   => */ Resources.StatusTitleGoOfflineFailed };

        static bool[] _progressStates = {  false, //FSMState.INITIAL
                                           false, //FSMState.DISCOVER
                                           false, //FSMState.ACTIVATE
                                           false, //FSMState.NO_WIFI
                                           false, //FSMState.NO_WIFI_AVAILABLE
                                           false, //FSMState.FREE_WIFI_AVAILABLE
                                           true, //FSMState.GOING_ONLINE
                                           false, //FSMState.JUST_CHECKING
                                           true, //FSMState.GO_ONLINE_SUCCESS
                                           false, //FSMState.GOING_OFFLINE_FREE
                                           false, //FSMState.CAPTCHA
                                           false, //FSMState.ONLINE
                                           true, //FSMState.GOING_ONLINE_CANCELING
                                           false, //FSMState.GO_ONLINE_FAILED
                                           true, //FSMState.GOING_OFFLINE_DRAVINIA
                                           true, //FSMState.GOING_OFFLINE_DRAVINIA_LOST
                                           true, //FSMState.GOING_OFFLINE_CANCELING
                                           false, //FSMState.GO_OFFLINE_FAILED
        };

        public static string DisplayString(this FSMState state)
        {
            return _strings[(int)state];
        }

        public static bool IsProgress(this FSMState state)
        {
            return _progressStates[(int)state];
        }
    }

    public class FSMEventArgs : EventArgs
    {
        public FSMEvent _event;
        public FSMState _newState;
        public bool _suppressPop;
        public object _data;
    }
}
