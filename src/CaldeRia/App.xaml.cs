using System;
using System.Threading;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Diagnostics;
using System.Security.Permissions;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Shell;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace CaldeRia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Called with the splash window; AppInitialize, the target set in the constructor, does
        /// not use the parameter.
        /// </summary>
        internal delegate void ApplicationInitializeDelegate(Splash splashWindow);
        internal ApplicationInitializeDelegate ApplicationInitialize;
        string[] _startupArgs;
        FSM _fsm;

        public static new App Current
        {
            get { return Application.Current as App; }
        }

        [STAThread]
        public static void Main()
        {
            // Find the GUID attribute and use it for the application's unique identifier
            System.Reflection.Assembly thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Index 0 throws when the assembly carries no GuidAttribute, so that attribute is
            // required for startup.
            GuidAttribute att = (GuidAttribute)thisAssembly.GetCustomAttributes(typeof(GuidAttribute), true)[0];

            // A later launch fails this test and exits at once; the first instance gets its
            // arguments through SignalExternalCommandLineArgs.
            if (SingleInstance<App>.InitializeAsFirstInstance(att.Value))
            {
                var application = new App();

                application.InitializeComponent();
                // Run blocks until shutdown, so Cleanup runs only after the last window has
                // closed.
                application.Run();

                // allow the single-instance code to do cleanup
                SingleInstance<App>.Cleanup();
            }
        }

        // signalled once the main window is up
        private EventWaitHandle _initializedGate = new EventWaitHandle(false, EventResetMode.ManualReset);

        public App()
        {
            ApplicationInitialize = new ApplicationInitializeDelegate(AppInitialize);
        }

        #region ISingleInstanceApp Members
        /// <summary>
        /// The forwarded arguments are ignored; a second launch only brings the existing window
        /// forward, and the signal is always reported as handled.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // bring the window to the foreground and show it
            Utils.SetMainWindowState(show: true);

            return true;
        }
        #endregion

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // this makes sure wrapped controls that don't set their language will inherit Windows language
            FrameworkElement.LanguageProperty.OverrideMetadata(
                  typeof(FrameworkElement),
                        new FrameworkPropertyMetadata(
                              XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag)));

            // Kept for the deferred window setup in AppInitialize, which reads them after Startup
            // has returned.
            _startupArgs = e.Args;

            SetupEnvironment();
        }

        private void AppInitialize(Splash splashWindow)
        {
            // Every trace line is flushed as it is written, so output is not lost if the process
            // ends abruptly.
            Trace.AutoFlush = true;

            // the installer sets DataPath; without it, use the data folder shipped beside the program
            string lmKeyName = "Software\\" + CaldeRia.Properties.Resources.RegName + "\\" + CaldeRia.Properties.Resources.UiBrand;
            // OpenSubKey returns null for a missing key, so a missing key and a missing value both
            // lead to the default below.
            using (RegistryKey lmKey = Registry.LocalMachine.OpenSubKey(lmKeyName))
            {
                if (lmKey == null || lmKey.GetValue("DataPath") == null)
                {
                    try
                    {
                        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(lmKeyName))
                        {
                            // The trailing separator lets names be joined by plain concatenation,
                            // e.g. "<program folder>\data\" + "tokens.bldata".
                            key.SetValue("DataPath", Path.Combine(Path.GetDirectoryName(typeof(App).Assembly.Location), "data") + Path.DirectorySeparatorChar);
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // not an administrator: DataPath stays the default
                    }
                }
            }

            // Grab any remaining credentials if none are available and we've never done so before
            // If there are credential remnants waiting to be consumed, do that here.
            CheckActivation();

            // kick off the initialization of the BAL; this will be completed in BalStatusChanged
            InitializeBal();

            Config.CaptchaJustAnswered = false;

            // initialize FSM
            _fsm = new FSM();

            // Show the main window after it is loaded
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Invoker(
                    delegate()
                    {
                        Bal.ReportUiReason( Constants.UIEventWiFinderStart );
                        // MainView gets the same FSM instance that the pages use to post their
                        // events.
                        MainWindow = new MainView(_fsm);

                        // display the argument values
                        Trace.TraceInformation("AppInitialize() - _startupArgs.Length = " + _startupArgs.Length);
                        // Never null: StartupEventArgs gives an empty array when there are no
                        // arguments.
                        foreach (string arg in _startupArgs)
                        {
                            Trace.TraceInformation("AppInitialize() - arg = " + arg);
                        }

                        // always start the message window as minimized so we don't see the white window
                        MainWindow.WindowState = WindowState.Minimized;
                        // Only an exact, case-sensitive "Show" as the first argument passes show:
                        // true below; any other start passes false.
                        MainWindow.Show();

                        // Display based on the startup arguments
                        Utils.SetMainWindowState(show: _startupArgs.Length >= 1 && _startupArgs[0] == "Show");

                        // set the completion event
                        _initializedGate.Set();
                    }
                )
            );
        }


        private void SetupEnvironment()
        {
            // Only the major number is logged, e.g. 4 on any .NET 4.x runtime.
            Trace.TraceInformation(".Net: {0}", Environment.Version.Major);

            // 4.0 feature used if available
            try
            {
                // locate the First Chance Exception event
                var fi = typeof(AppDomain).GetEvent("FirstChanceException");

                // locate the handler method
                var method = typeof(Utils).GetMethod(
                    "CurrentDomain_FirstChanceException",
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public
                );

                // Looked up by name so the same code still loads where the event does not exist
                // (before .NET 4.0); either lookup returning null skips the hook.
                if ((fi != null) && (method != null))
                {
                    // add a delegate bound to the event (for .Net 4.0 only)
                    fi.AddEventHandler(AppDomain.CurrentDomain, Delegate.CreateDelegate(fi.EventHandlerType, null, method));
                }
            }
            catch {
                // Also reached when the handler's signature does not fit the event's delegate type
                // and CreateDelegate throws.
                Trace.TraceInformation("First-Chance Exception logging not available"); 
            }
        }

        /// <summary>
        /// CheckActivation
        /// </summary>
        private void CheckActivation() {
            // The three sources are tried in order, and a later source with a valid pair
            // overwrites the credentials taken from an earlier one.
            if (Config.Activated == false) {
                // tokens.bldata
                try {
                    // A missing file throws into the empty catch, so absence is the normal case.
                    // The text is read as UTF-16LE.
                    string fileContents = File.ReadAllText(Config.DataPath+"tokens.bldata", Encoding.Unicode);
                    string[] elems = fileContents.Split(' ');

                    // Exactly one space must separate the two parts; a name or password that
                    // contains a space gives more than two parts, and the file is skipped.
                    if (elems.Length == 2) {
                        // Trim runs after the split, so "user pass\r\n" gives "user" and "pass".
                        Config.Username = elems[0].Trim();
                        Config.Password = elems[1].Trim();

                        if ((Config.Username != "") && (Config.Password != "")) {
                            Config.Activated = true;
                        }
                    }
                    // Deleted whether or not it parsed, so each file is used at most once.
                    File.Delete(Config.DataPath+"tokens.bldata");
                } catch {;}

                // creds2.0.dat
                try
                {
                    // Same format and handling as tokens.bldata.
                    string fileContents = File.ReadAllText(Config.DataPath + "creds2.0.dat", Encoding.Unicode);
                    string[] elems = fileContents.Split(' ');

                    if (elems.Length == 2)
                    {
                        Config.Username = elems[0].Trim();
                        Config.Password = elems[1].Trim();

                        if ((Config.Username != "") && (Config.Password != ""))
                        {
                            Config.Activated = true;
                        }
                    }
                    File.Delete(Config.DataPath + "creds2.0.dat");
                }
                catch { ;}

                // Windows Registry Storage Field
                try {
                     // Each value is Base64 of UTF-16LE text; e.g. "user" is stored as
                     // "dQBzAGUAcgA=".
                     string b64UnEncoded = (string) Config.CUKey.GetValue("UN");
                     string b64PwdEncoded = (string) Config.CUKey.GetValue("PWD");

                     // A missing value reads as null and passes this test. FromBase64String then
                     // throws into the catch, and both deletes are skipped.
                     if (b64UnEncoded != "" && b64PwdEncoded != "" ) {

                        byte[] unarrayDecoded = Convert.FromBase64String(b64UnEncoded);
                        byte[] pwdarrayDecoded = Convert.FromBase64String(b64PwdEncoded);

                        string UnDecoded = Encoding.Unicode.GetString(unarrayDecoded);
                        string PwdDecoded = Encoding.Unicode.GetString(pwdarrayDecoded);

                        Config.Username = UnDecoded;
                        Config.Password = PwdDecoded;

                        if ((Config.Username != "") && (Config.Password != "")) {
                            Config.Activated = true;
                        }
                    }
                    // DeleteValue throws when the value is absent, so PWD is kept if UN has
                    // already gone.
                    Config.CUKey.DeleteValue("UN");
                    Config.CUKey.DeleteValue("PWD");
                } catch { ;}
            }
        }

        /// <summary>
        /// InitializeBal
        /// </summary>
        private void InitializeBal()
        {
            // Handlers are attached before Initialize, so events raised during initialization
            // reach them.
            Bal.StatusChanged += new Bal.StatusChangedCallback(BalStatusChanged);
            Bal.Bms += new Bal.BmsCallback(BmsCallback);
            Bal.Captcha += new Bal.CaptchaCallback(Captcha);
            Bal.PostBms += new Bal.PostAuthTextCallback(PostAuthTextCallback);
            Bal.PostAuthUrl += new Bal.PostAuthUrlCallback(PostAuthUrlCallback);
            Bal.AutoConnectStart += new Bal.StartCallback(AutoConnectStart);
            Bal.AutoConnectCompleted += new Bal.ConnectCompletedCallback(ConnectCompletion);
            Bal.Progress += new Bal.ProgressCallback(BalProgress);
            Bal.Ask += new Bal.AskCallback(ModalAsk);

            // A failure is only traced and startup goes on. The listener is added afterwards, so
            // trace output from inside Initialize does not reach BalTraceListener.
            Bal.Errors err = Bal.Initialize();

            // send trace output here
            Trace.Listeners.Add(new BalTraceListener());

            if (err != Bal.Errors.Ok) {
                Trace.TraceError("Failed to initialize BAL.");
            }
        }

        /// <summary>
        /// StatusChanged callback
        /// </summary>
        private void BalStatusChanged(bool pop)
        {
            // wait until the UI is initialized
            _initializedGate.WaitOne();

            // Delegate to the UI thread
            MainView.Current.BalStatusChanged(pop);
        }


        /// <summary>
        /// BmsCallback 
        /// </summary>
        private void BmsCallback(bool serverAvailable, bool loginErrorResponse, string title, string msg, Bal.BalBmsButtonOption[] buttonOptions, Bal.BalBmsLinkOption[] linkOptions, int cookie)
        {
            // wait until the UI is initialized
            _initializedGate.WaitOne();

            // whoosh it into the UI thread
            MainView.Current.BmsCallback(serverAvailable, loginErrorResponse, title, msg, buttonOptions, linkOptions, cookie);
        }


        /// <summary>
        /// Captcha callback
        /// </summary>
        private void Captcha(string image, string imageRefresh, string text, string textRefresh, int cookie)
        {
            // wait until the UI is initialized
            _initializedGate.WaitOne();

            // Whoosh it into the UI thread
            MainView.Current.Captcha(image, imageRefresh, text, textRefresh, cookie);
        }

        /// <summary>
        /// PostAuthTextCallback callback
        /// </summary>
        void PostAuthTextCallback(TimeSpan displayTime, String content, Boolean isHTML, string url)
        {
            // wait until the UI is initialized
            _initializedGate.WaitOne();

            // Every BAL callback here waits on the gate first. Because it is ManualReset it stays
            // open once set, so only calls made before the window exists wait. A callback arriving
            // on the UI thread before then would block the dispatcher that sets the gate.
            MainView.Current.PostAuthTextCallback(displayTime, content, isHTML, url);
        }

        /// <summary>
        /// PostAuthUrlCallback callback
        /// </summary>
        void PostAuthUrlCallback(String postAuthUrl)
        {
            // wait until the UI is initialized
            _initializedGate.WaitOne();

            MainView.Current.PostAuthUrlCallback(postAuthUrl);
        }

        /// <summary>
        /// AutoConnect Start callback
        /// </summary>
        void AutoConnectStart()
        {
            // wait until the UI is initialized
            _initializedGate.WaitOne();

            // Automatically enter the setting page
            MainView.Current.AutoConnectStart();
        }

        private void ConnectCompletion(Bal.Errors err, Bal.NetworkTypes nt)
        {
            // wait until the UI is initialized
            _initializedGate.WaitOne();

            // The result and network type are passed on unchanged; MainView decides how to present
            // them.
            MainView.Current.ConnectCompletion(err, nt);
        }

        /// <summary>
        /// BalProgress callback
        /// </summary>
        void BalProgress(int n, int d)
        {
            // wait until the UI is initialized
            _initializedGate.WaitOne();

            MainView.Current.BalProgress(n, d);
        }

        /// <summary>
        /// ModalAsk callback
        /// </summary>
        string ModalAsk(int timeout)
        {
            // wait until the UI is initialized
            _initializedGate.WaitOne();

            // whoosh it into the UI thread
            return MainView.Current.ModalAsk(timeout);
        }

    }
}
