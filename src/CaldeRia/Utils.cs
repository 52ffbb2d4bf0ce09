using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Threading;
using System.Globalization;

namespace CaldeRia
{
    /// <summary>
    /// misellaneous utility functio used by the application
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// GetClientRect RECT equivalent
        /// </summary>
        [Serializable]
        public struct RECT
        {
            /// <summary>
            /// Field order and int size match the Win32 RECT that GetClientRect fills, so the
            /// fields must not be reordered, retyped or added to.
            /// </summary>
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public RECT(int left_, int top_, int right_, int bottom_)
            {
                Left = left_;
                Top = top_;
                Right = right_;
                Bottom = bottom_;
            }

            /// <summary>
            /// Right and Bottom are exclusive edges: Left 10 and Right 110 give a Width of 100.
            /// </summary>
            public int Height { get { return Bottom - Top; } }
            public int Width { get { return Right - Left; } }
            public System.Windows.Size Size { get { return new System.Windows.Size(Width, Height); } }
            public System.Windows.Point Location { get { return new Point(Left, Top); } }

            // Handy method for converting to a System.Windows.Rect
            public System.Windows.Rect ToRectangle()
            {
                return new System.Windows.Rect(Left, Top, Width, Height);
            }
            public static RECT FromRectangle(System.Windows.Rect rectangle)
            {
                // The casts truncate toward zero, so 10.9 becomes 10 and -0.5 becomes 0. A RECT
                // converted to Rect and back is unchanged.
                return new RECT(
                    (int)rectangle.Left,
                    (int)rectangle.Top,
                    (int)rectangle.Right,
                    (int)rectangle.Bottom);
            }
            public override int GetHashCode()
            {
                // Each field is rotated by a different amount (Top by 13 bits, Width by 26, Height
                // by 7), so equal values in different fields don't cancel out under XOR.
                return Left ^ ((Top << 13) | (Top >> 19)) ^ ((Width << 26) | (Width >> 6)) ^ ((Height << 7) | (Height >> 25));
            }

            public static implicit operator System.Windows.Rect(RECT rect)
            {
                return rect.ToRectangle();
            }

            /// <summary>
            /// This conversion truncates the same way FromRectangle does, so converting a Rect can
            /// silently drop fractions.
            /// </summary>
            public static implicit operator RECT(System.Windows.Rect rect)
            {
                return FromRectangle(rect);
            }
        }
        /// <summary>
        /// Shared by every window that SetupWebControl prepares, so it holds only the most recent
        /// host, and the back button collapses that one.
        /// </summary>
        private static FrameworkElement _webHost;

        #region dlls

        // GetClientRect to go from the native 
        // prairie dog method to more useful c# types
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        #endregion

        public static void CurrentDomain_FirstChanceException(object sender, EventArgs e)
        {
            // the eventargs is an extra-special type per the docs so reflection is needed to get the exception
            // out of it.
            PropertyInfo pi = e.GetType().GetProperty("Exception");
            // An argument type without an Exception property is ignored and nothing is logged.
            if (null != pi)
            {
                Trace.TraceInformation("First-chance exception: {0}", pi.GetValue(e, null) as Exception);
            }
        }

        /// <summary>
        /// used to print out unhandled exceptions to the diagnostic log 
        /// and report back to the UER
        /// </summary>
        /// <param name="e">the exception</param>
        public static void Unhandled(Exception e)
        {
            // Logged first so the trace exists even if the report below hangs or throws.
            Trace.TraceError("explicitly unhandled exception: {0}", e.ToString());
            try
            {
                // Any reporting failure is swallowed, so this method doesn't throw from the report
                // and can be called from catch blocks.
                Bal.ReportUiReasonSync(Constants.UIEventException);
            }
            catch
            {
                Trace.TraceError("Couldn't report exception to UER.");
            }
        }

        /// <summary>
        /// used to asynchronously execute a delegate code block in the threadpool .
        /// </summary>
        /// <param name="func">the delegate</param>
        public static void Async(ZeroAction func)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    func();
                }
                catch (Exception e)
                {
                    Unhandled(e);
                    // Rethrowing leaves the exception unhandled on a pool thread, which ends the
                    // process; it has already been logged and reported by then.
                    throw;
                }
            });
        }

        /// <summary>
        /// private function shared by the sync and async invoke delegates
        /// </summary>
        /// <param name="func">function to invoke</param>
        /// <param name="async">true to invoke without waiting for completion</param>
        static void Invoke(ZeroAction func, bool async)
        {
            // Both need MainView.Current. Invoke blocks until func has run on the UI thread;
            // BeginInvoke returns at once, and the caller sees no exception from func.
            if (async)
                MainView.Current.Dispatcher.BeginInvoke(func);
            else
                MainView.Current.Dispatcher.Invoke(func);
        }

        /// <summary>
        /// used to synchronously execute a delegate code block on the ui thread
        /// </summary>
        /// <param name="func">the delegate</param>
        internal static void Invoke(ZeroAction func)
        {
            Invoke(func, false);
        }

        /// <summary>
        /// used to asynchronously execute a delegate code block on the ui thread
        /// </summary>
        /// <param name="func">the delegate</param>
        internal static void AsyncInvoke(ZeroAction func)
        {
            Invoke(func, true);
        }

        /// <summary>
        /// Sets the application visibility and state
        /// </summary>
        /// <param name="show">true to show and activate the window, false to minimize it</param>
        public static void SetMainWindowState(bool show)
        {
            // Hiding only minimises the window and takes it off the taskbar; it is never closed.
            // ShowActivated only affects a later Show, so an already shown window needs the
            // Activate call.
            MainView.Current.WindowState = show ? WindowState.Normal : WindowState.Minimized;
            MainView.Current.ShowInTaskbar = show;
            MainView.Current.ShowActivated = show;
            if (show)
                MainView.Current.Activate();
        }

        /// <summary>
        /// spawns a browser process at the specified URL
        /// </summary>
        /// <param name="url">the location to open</param>
        public static void SpawnBrowser(string url)
        {
            ProcessStartInfo processStartInfo;

            // If the URL is not defined, we'll use the default browser path
            if (String.IsNullOrEmpty(url))
            {
                // With no URL, the browser executable itself is started and opens on its own start
                // page.
                processStartInfo = new ProcessStartInfo
                {
                    FileName = GetDefaultBrowserPath()
                };
            }
            else
            {
                // Shell execution hands the URL to its registered handler instead of treating it
                // as a program path.
                processStartInfo = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                };
            }

            // Launch the browser process
            try
            {
                // Disposing releases only the process handle, so the browser keeps running. A
                // failed start is traced, not thrown.
                using (Process process = new Process())
                {
                    process.StartInfo = processStartInfo;
                    process.Start();
                }
            }
            catch (Exception e)
            {
                Trace.TraceInformation("Failure spawning browser: {0} ", e);
            }
        }

        // in flight pricing startup
        public static void ShowInFlightPricingPage(FSM fsm, int cookie)
        {
            //need the links to display
            Bal.BalBmsButtonOption buttonOption1 = new Bal.BalBmsButtonOption() { Label = Properties.Resources.CancelButtonLabel, Action = Bal.BalBmsAction.Cancel, Url = null, UrlPostData = null };
            // Cancel and Confirm map to the Cancel and Login actions; neither button carries a
            // URL.
            Bal.BalBmsButtonOption buttonOption2 = new Bal.BalBmsButtonOption() { Label = Properties.Resources.ConfirmButtonLabel, Action = Bal.BalBmsAction.Login, Url = null, UrlPostData = null };

            // The chart link points to the localized local pricing.html file.
            Bal.BalBmsLinkOption linkOption1 = new Bal.BalBmsLinkOption() { Label = Properties.Resources.InflightPricingChartLinkLabel, Url = GetLocalizedFilePath(Config.DataPath, "pricing.html") };

            BmsSpec bmsCredentialsInflightPricing = new BmsSpec()
            {
                _title = Properties.Resources.InflightBMSTitle,
                _message = Properties.Resources.InflightBMSMessage,
                _buttons = new Bal.BalBmsButtonOption[] { buttonOption1, buttonOption2 },
                _cookie = cookie,
                _links = new Bal.BalBmsLinkOption[] { linkOption1 }
            };

            // The spec reaches the UI through the state machine as a BMS response, with the cookie
            // passed through unchanged.
            fsm.GoToNext(FSMEvent.BMSResponseAvailable, bmsCredentialsInflightPricing);
        }

        public static void ShowCredentialsDialog(Window owner, FSM fsm)
        {
            CredentialsDialog credentialsDialog = new CredentialsDialog();
            credentialsDialog.Owner = owner;
            // Modal: returns only after the dialog closes.
            credentialsDialog.ShowDialog();
        }

        public static void ShowAboutDialog(Window owner)
        {
            AboutDialog aboutDialog = new AboutDialog();
            aboutDialog.Owner = owner;
            aboutDialog.ShowDialog();
        }

        public static string ShowAskTellDialog(Window owner, int timeout)
        {
            string phoneNumber = null;
            AskTellDialog atDialog = new AskTellDialog(timeout);
            atDialog.Owner = owner;
            atDialog.ShowDialog();
            // A phone number is returned only when the dialog result is true; any other close
            // returns null.
            if (atDialog.DialogResult.Value)
                phoneNumber = atDialog.TellValue;
            return phoneNumber;
        }

        public static void ShowFAQs()
        {
            ShowLocalWebPage(GetLocalizedFilePath(Config.DataPath, Config.FaqsFile));
        }

        public static void ShowContactUs()
        {
            // The fragment is appended to the file name. The locale lookup only chooses the
            // directory, so "#contactus" stays at the end of the returned path.
            ShowLocalWebPage(GetLocalizedFilePath(Config.DataPath, Config.FaqsFile + "#contactus"));
        }

        public static void ShowLocalWebPage(string url)
        {
            // Restores the window from minimised so the page is visible once the host appears.
            MainView.Current.WindowState = WindowState.Normal;
            MainView.Current.localWebHost.Visibility = Visibility.Visible;
            MainView.Current.localBrowser.NavigateGet(url);
        }

        public static void ShowWebPage(Window window, FSM fsm, string url, string fallbackUrl, bool scripted, bool backAvailable)
        {
            WebBrowser2 browser = SetupWebControl(window, fsm, url, fallbackUrl, scripted, backAvailable);
            // SetupWebControl has already navigated to the splash page, so this page lands after
            // it and backing up onto the splash replays this request.
            browser.NavigateGet(url);
        }

        public static void ShowWebPage(Window window, FSM fsm, string url, string fallbackUrl, bool scripted, bool backAvailable, Dictionary<string, string> formData)
        {
            WebBrowser2 browser = SetupWebControl(window, fsm, url, fallbackUrl, scripted, backAvailable);
            browser.NavigatePost(url, formData);
        }

        public static void ShowWebPage(Window window, FSM fsm, string url, string fallbackUrl, bool scripted, bool backAvailable, string formData)
        {
            WebBrowser2 browser = SetupWebControl(window, fsm, url, fallbackUrl, scripted, backAvailable);
            browser.NavigatePost(url, formData);
        }

        public static string GetTempFilePathWithExtension(string extension)
        {
            string path = Path.GetTempPath();
            // ChangeExtension treats "txt" and ".txt" alike, both giving "<guid>.txt". The file
            // isn't created; uniqueness rests on the GUID.
            string fileName = Path.ChangeExtension(Guid.NewGuid().ToString(), extension);
            return Path.Combine(path, fileName);
        }

        #region private functions

        //
        // Returns the coordinates of the area inside window's border.
        //
        public static Utils.RECT GetClientRect(Window window)
        {
            // Client coordinates: Left and Top are 0, and Right and Bottom give the size in device
            // pixels, not WPF units.
            IntPtr hWnd = new WindowInteropHelper(window).Handle;
            RECT p = new RECT();
            GetClientRect(hWnd, out p);
            return p;
        }

        /// <summary>
        /// Given a base directory and file name, return the file path inside the subdirectory
        /// named after the current UI culture, or inside the en-us subdirectory if there is none.
        /// </summary>
        /// <param name="baseDir">the directory holding the locale subdirectories</param>
        /// <param name="fileName">the file name to look for</param>
        /// <returns>a path with directory and fileName</returns>
        public static string GetLocalizedFilePath(string baseDir, string fileName)
        {
            // note that CurrentCultureEtc doesn't seem to work in Win7
            string curLoc = CultureInfo.CurrentUICulture.Name.ToLower();

            // The pattern has no wildcards, so only a directory named exactly after the culture
            // matches, for example "fr-fr" for fr-FR. This throws if baseDir doesn't exist.
            string[] dirs = Directory.GetDirectories(baseDir, curLoc, System.IO.SearchOption.TopDirectoryOnly);

            string locDir;

            // The en-us fallback is used without checking that it exists.
            if (1 == dirs.Length)
                locDir = dirs[0];
            else
                locDir = Path.Combine(baseDir, "en-us");
            return Path.Combine(locDir, fileName);
        }

        private static string FindLocDirMatch(string[] dirs, Regex expression)
        {
            // Returns the first directory in array order whose name matches, or null if none does.
            string locDir = null;

            foreach (string d in dirs)
            {
                string filename = Path.GetFileNameWithoutExtension(d);
                Match m = expression.Match(filename);
                if (m.Success)
                {
                    locDir = d;
                    break;
                }
            }

            return locDir;
        }

        private static WebBrowser2 SetupWebControl(Window window, FSM fsm, string url, string fallbackUrl, bool scripted, bool backAvailable)
        {
            window.WindowState = WindowState.Normal;

            // The window must define webHost, commandPanel, backButton and webBrowser; if one is
            // missing, a cast or member access below throws.
            _webHost = (FrameworkElement)window.FindName("webHost");
            _webHost.Visibility = Visibility.Visible;

            FrameworkElement commandPanel = (FrameworkElement)window.FindName("commandPanel");
            commandPanel.Visibility = (backAvailable) ? Visibility.Visible : Visibility.Collapsed;

            Button backButton = (Button)window.FindName("backButton");
            // Remove the handler explicitly to avoid possibly attaching it twice.
            backButton.Click -= backButton_Click;
            backButton.Click += backButton_Click;

            WebBrowser2 browser = (WebBrowser2)window.FindName("webBrowser");

            Utils.RECT clientRect = GetClientRect(window);
            // Example: client height 600, caption height 23 and a visible 40-unit panel give 537;
            // with the panel collapsed the result is 577.
            browser.Height = clientRect.Height - (int)SystemParameters.CaptionHeight - (int)(((commandPanel.Visibility == Visibility.Visible) ? commandPanel.Height : 0));
            browser.Width = clientRect.Width;

            // Set before the splash navigation so that every page loaded afterwards sees this
            // object as window.external; null gives none.
            browser.ScriptingObject = scripted ? new WindowExternal(MainView.Current, _webHost, fsm) : null;
            // ShowSplash clears the browser's remembered request, so callers navigate only after
            // this method returns.
            browser.ShowSplash(Path.Combine(Config.DataPath, "splash.html"));
            browser.FallbackUrl = fallbackUrl;
            return browser;
        }

        private static void backButton_Click(object sender, RoutedEventArgs e)
        {
            // Collapses whichever host SetupWebControl set up most recently.
            _webHost.Visibility = Visibility.Collapsed;
        }

        static string GetDefaultBrowserPath()
        {
            try
            {
                using (RegistryKey clients = Registry.CurrentUser.OpenSubKey(@"Software\Clients\StartMenuInternet", false))
                {
                    // The browser name is read from the current user and its command from the
                    // local machine. A missing key yields null, and the resulting exception falls
                    // through to the catch.
                    string browserName = (string)clients.GetValue(null, null);
                    using (RegistryKey command = Registry.LocalMachine.OpenSubKey(@"Software\Clients\StartMenuInternet\" + browserName + @"\shell\open\command"))
                    {
                        return (string)command.GetValue(null, null);
                    }
                }
            }
            catch
            {
                return "iexplore.exe";  // take our chances we have iexplore in the path
            }
        }
        #endregion
    }
}
