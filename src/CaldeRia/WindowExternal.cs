/*
 * Exposes methods that a scripted page in the web control can call. Some collapse the web host or
 * minimize the window and drive the state machine. Others store credentials or the activated flag
 * in Config, and the rest return network details read from the support info captured at
 * construction. Each scripted method writes its name to the trace first.
 */
using System.Windows;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CaldeRia;

namespace CaldeRia
{
    /// <summary>
    /// [ComVisible(true)] instance is handed to Web control as external object during page load.
    /// </summary>
    [ComVisible(true)]
    public class WindowExternal
    {
        Window _window;
        FrameworkElement _host;
        FSM _fsm;
        /// <summary>
        /// Set once from Bal.Support in the constructor; the getters below read this field rather
        /// than Bal.Support.
        /// </summary>
        Bal.SupportInfo _info;

        public WindowExternal(Window window, FrameworkElement host, FSM fsm)
        {
            _window = window;
            _host = host;
            _fsm = fsm;
            _info = Bal.Support; // We cache this in case the call to update it is dispatched.
        }

        public void hide()
        {
            Trace.TraceInformation("WindowExternal.Hide");
            // Refreshes the state machine before the window is minimized.
            _fsm.Refresh();
            _window.WindowState = WindowState.Minimized;
        }

        public void login()
        {
            Trace.TraceInformation("WindowExternal.Login");
            _host.Visibility = Visibility.Collapsed;
            _fsm.GoToNext(FSMEvent.GoOnline);
        }

        /// <summary>
        /// Same steps as login: both collapse the web host and raise GoOnline on the state machine.
        /// </summary>
        public void connect()
        {
            Trace.TraceInformation("WindowExternal.Connect");
            _host.Visibility = Visibility.Collapsed;
            _fsm.GoToNext(FSMEvent.GoOnline);
        }

        public void close()
        {
            Trace.TraceInformation("WindowExternal.Close");
            _host.Visibility = Visibility.Collapsed;
        }

        public void setCredentials(string user, string pass)
        {
            // Only the lengths are traced, with null counted as zero, so the credential values are
            // not written to the log.
            Trace.TraceInformation("WindowExternal.SetCredentials({0} chars, {1} chars)", (user ?? "").Length, (pass ?? "").Length);
            Config.Username = user;
            Config.Password = pass;
        }

        public void CredentialBox()
        {
            Trace.TraceInformation("WindowExternal.CredentialBox");
            // The dialog is shown modally, so Config.Activated is checked only after it closes. If
            // the flag is set, the web host is collapsed through close.
            Utils.ShowCredentialsDialog(_window, _fsm);
            if (Config.Activated)
                close();
        }

        public void activate()
        {
            Trace.TraceInformation("WindowExternal.activate()");
            Config.Activated = true;
        }

        public string getIP()
        {
            Trace.TraceInformation("WindowExternal.GetIP");
            return _info.IpAddress;
        }

        public string getSSID()
        {
            Trace.TraceInformation("WindowExternal.getSSID");
            return _info.Ssid;
        }

        public string getBSSID()
        {
            Trace.TraceInformation("WindowExternal.GetBSSID");
            return _info.ApMacAddress;
        }

        public string getLastError()
        {
            Trace.TraceInformation("WindowExternal.getLastError");
            // LastError is turned into a string with ToString so the page receives text.
            return _info.LastError.ToString();
        }

        public string getSoftwareVersion()
        {
            Trace.TraceInformation("WindowExternal.getSoftwareVersion");
            // This value comes from the Version class, not from the support info.
            return Version.VersionNumber;
        }

        public string getClientMac()
        {
            Trace.TraceInformation("WindowEsxternal.getClientMac");
            return _info.ClientMacAddress;
        }

        public string getDirectoryVersion()
        {
            Trace.TraceInformation("WindowExternal.getDirectoryVersion");
            return _info.ConfigVersion;
        }
    }
}
