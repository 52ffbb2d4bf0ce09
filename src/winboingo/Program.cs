/*
 * Starts the tray application and holds the helpers the rest of the process shares. Main attaches
 * a first-chance exception logger by reflection. It then takes a named semaphore so that a second
 * launch signals the first one and exits. Next it makes sure a data folder path is recorded in the
 * machine registry and moves credentials left in older stores into the user registry. Only after
 * that does it build the tray icon and main view and run the message loop. Settings live under one
 * machine key and one user key, each opened on first use and cached. Invoke and AsyncInvoke
 * marshal work onto MainForm's thread, so MainForm must be set before they are used.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using winboingo.Properties;

namespace winboingo
{
	static class Program
	{
		/// <summary>
		/// The tray icon form; every UI-thread marshal in Invoke goes through it.
		/// </summary>
		internal static Form MainForm;
		internal static MainView MainView;

		[STAThread]
		static void Main()
		{
			Trace.TraceInformation(".Net: {0}", Environment.Version.Major);

			// try to hook up firstchance exception tracing if available
			try {
				// Looked up by reflection so the program still runs on runtimes without this
				// event; if either lookup is null, nothing is attached.
				EventInfo evt = typeof(AppDomain).GetEvent("FirstChanceException");
				// The handler takes plain EventArgs, which CreateDelegate accepts for the event's
				// more specific argument type through parameter contravariance.
				MethodInfo method = typeof(Program).GetMethod("CurrentDomain_FirstChanceException", BindingFlags.Static | BindingFlags.Public);
				if (evt != null && method != null)
					evt.AddEventHandler(AppDomain.CurrentDomain, Delegate.CreateDelegate(evt.EventHandlerType, null, method));
			}
			catch {
				Trace.TraceInformation("First-Chance Exception logging not available");
			}

			bool createdNew;
			// Initial count 0 and maximum 1: only the first process creates it, and later
			// processes open the same named object with createdNew false.
			Semaphore runningSemaphore = new Semaphore(0, 1, "CaldeRiaSemaphore", out createdNew);

			if (!createdNew) {
				// Raises the shared count from 0 to 1, which the first instance can observe
				// through the semaphore it hands to MainView below.
				runningSemaphore.Release();
				return; // another WiFinder was already running, so let it continue and exit
			}

			// UI-thread exceptions are not routed to a ThreadException handler; they propagate out
			// of Application.Run.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);

			// Each trace line reaches the listeners at once, so nothing is lost if the process
			// ends abruptly.
			Trace.AutoFlush = true;

			// the installer sets DataPath; without it, use the data folder shipped beside the program
			if (LMKey == null || LMKey.GetValue("DataPath") == null) {
				try {
					// The trailing separator matters because callers append file names directly,
					// for example DataPath + "update.exe". LMKey retries its open while it is
					// null, so DataPath sees this value afterwards.
					using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\" + Resources.REG_NAME + @"\" + Resources.UI_BRAND))
						key.SetValue("DataPath", Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "data") + Path.DirectorySeparatorChar);
				} catch (UnauthorizedAccessException) {
					// not an administrator: DataPath stays the default
				}
			}

			// Migration runs only while not activated, and each source file is deleted after it is
			// read, so it happens at most once per source.
			if (!Activated)
			{
				try {
					// Expects UTF-16 text holding "username password" separated by one space. With
					// any other number of parts nothing is taken, but the file is still deleted. A
					// missing file throws and is skipped.
					string tokens = File.ReadAllText(DataPath + "tokens.bldata", Encoding.Unicode);
					string[] parts = tokens.Split(' ');
					if (parts.Length == 2) {
						Username = parts[0].Trim();
						Password = parts[1].Trim();
						if(Username != "" && Password != "")
							Activated = true;
					}
					File.Delete(DataPath + "tokens.bldata");
				} catch { }
				try {
					// Read after tokens.bldata, so when both files hold credentials these
					// overwrite the earlier ones.
					string tokens = File.ReadAllText(DataPath + "creds2.0.dat", Encoding.Unicode);
					string[] parts = tokens.Split(' ');
					if (parts.Length == 2) {
						Username = parts[0].Trim();
						Password = parts[1].Trim();
						if (Username != "" && Password != "")
							Activated = true;
					}
					File.Delete(DataPath + "creds2.0.dat");
				} catch { }

				//Read and convert account details into the CUKey Registry
				try {
					// UN and PWD hold Base64 of UTF-16 bytes; the setters re-store them encrypted.
					// A missing value makes the decode throw, so the deletes below are skipped.
					string un = (string)CUKey.GetValue("UN");
					string pwd = (string)CUKey.GetValue("PWD");
					if (un != "" && pwd != "") {
						byte[] unDecode = Convert.FromBase64String(un);
						byte[] pwdDecode = Convert.FromBase64String(pwd);
						Username = Encoding.Unicode.GetString(unDecode);
						Password = Encoding.Unicode.GetString(pwdDecode);
						if (Username != "" && Password != "")
							Activated = true;
					}
					CUKey.DeleteValue("UN");
					CUKey.DeleteValue("PWD");
				} catch { }
			}
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			var icon = new MainNotifyIcon();
			string[] args = Environment.GetCommandLineArgs();
			Trace.TraceInformation("Args: {0}", string.Join(",", args));
			// args[0] is the program path, so the first user argument is args[1]; "Show" or
			// "-about" sets the view's second argument to true.
			MainView = new MainView(icon, args.Length >=2 && (args[1] == "Show" || args[1] == "-about"), runningSemaphore);
			MainForm = icon;
			Application.Run(icon);
		}
		
		//########################  UTILITY FUNCTIONS #####################################
		// this is only even called if the current runtime environment is new enough to have this event
		public static void CurrentDomain_FirstChanceException(object sender, EventArgs e)
		{
			// The argument type is not named at compile time, so the Exception property is read by
			// reflection.
			PropertyInfo prop = e.GetType().GetProperty("Exception");
			if (prop != null) {
				Trace.TraceInformation("First-chance exception: {0}", prop.GetValue(e, null) as Exception);
			}
		}

		/// <summary>
		/// Report failures are swallowed so that a caller's rethrow is not replaced by a reporting
		/// error.
		/// </summary>
		public static void Unhandled(Exception e) {
			Trace.TraceError("explicitly unhandled exception: {0}", e.ToString());
			try {
				Bal.ReportUiReasonSync("EXCEPTION");
			} catch {
				Trace.TraceError("Couldn't report exception to UER.");
			}
		}

		public static string DataPath {
			get {
				try {
					// Falls back to the current directory when the value is absent; the catch also
					// covers LMKey being null.
					return (string)LMKey.GetValue("DataPath", @".\");
				} catch {
					Trace.TraceError("Can't read data path!");
					return @".\";
				}
			}
		}

		/// <summary>
		/// Values are Base64 of UTF-8 text protected for the current user. A missing value, bad
		/// Base64 or data protected by another account all yield "", so callers never see null.
		/// </summary>
		private static string GetEncoded(string key)
		{
			var utf8 = new UTF8Encoding(false);
			try {
				string enc = (string)CUKey.GetValue(key);
				return utf8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(enc), null, DataProtectionScope.CurrentUser));
			} catch {
				return "";
			}
		}

		/// <summary>
		/// Null or empty is stored as "", which GetEncoded reads back as empty.
		/// </summary>
		private static void SetEncoded(string key, string value)
		{
			var utf8 = new UTF8Encoding(false);
			if (!String.IsNullOrEmpty(value))
			{
				string enc = Convert.ToBase64String(ProtectedData.Protect(utf8.GetBytes(value), null, DataProtectionScope.CurrentUser), Base64FormattingOptions.None);
				CUKey.SetValue(key, enc);
			} else
				CUKey.SetValue(key, "");
		}

		public static string Username
		{
			get { return GetEncoded("username"); }
			set { SetEncoded("username", value); }
		}

		public static string Password
		{
			get { return GetEncoded("password"); }
			set { SetEncoded("password", value); }
		}

		// each key is opened once and stays open while the program runs
		static RegistryKey LocalMachineKey, CurrentUserKey;

		/// <summary>
		/// Opened read-only and cached. If the key is absent the result is null and the next call
		/// tries again. CUKey instead creates its key and opens it writable.
		/// </summary>
		static RegistryKey LMKey { get { return LocalMachineKey ?? (LocalMachineKey = Registry.LocalMachine.OpenSubKey(@"Software\" + Resources.REG_NAME + @"\" + Resources.UI_BRAND)); } }

		public static RegistryKey CUKey { get { return CurrentUserKey ?? (CurrentUserKey = Registry.CurrentUser.CreateSubKey(@"Software\" + Resources.REG_NAME + @"\" + Resources.UI_BRAND)); } }

		public static bool GetBoolSetting(string name, bool def)
		{
			try {
				// Stored as DWORD 1 or 0. A missing value yields def through the default argument.
				// A value of another type fails the int cast and also yields def.
				return (int)CUKey.GetValue(name, def?1:0) == 1;
			} catch {
				return def;
			}
		}

		internal static bool Activated {
			// True only when the flag is set and both credentials decrypt to non-empty text; the
			// setter writes just the flag.
			get { return GetBoolSetting("Activated", false) && Username != "" && Password != ""; }
			set { CUKey.SetValue("Activated", value ? 1 : 0); }
		}

		public static bool KillFree {
			// Only an exact, case-sensitive "Disable" turns the feature off; a missing setting
			// counts as enabled.
			get { return ((Bal.GetServerSetting("/client/free-login/") ?? "") == "Disable");}
		}
		public static bool KillAuto {
			get { return ((Bal.GetServerSetting("/client/free-login/auto/") ?? "") == "Disable");}
		}

		public static string SignupUrl {
			// Precedence is a per-user registry override, then the server setting, then the
			// built-in default; the other URL properties follow the same order.
			get { return (string)CUKey.GetValue("SIGNUP_URL") ?? Bal.GetServerSetting("/client/signup/url/") ?? @"https://service.example/shared/membership/?"; }
		}

		public static readonly SoftwareUpdater SoftwareUpdater = new SoftwareUpdater();

		public static string SoftwareUpdateUrl {
			get { return (string)CUKey.GetValue("SOFTWARE_UPDATE_URL") ?? Bal.GetServerSetting("/SoftwareUpdate/URL2") ?? @"https://service.example/?proxy=BW_CLIENTUPDATE"; }
		}

		public static string PricingUrl {
			get { return (string)CUKey.GetValue("PRICING_URL") ?? Bal.GetServerSetting("/inflight/pricing/url/") ?? @"https://service.example/shared/additional_charges/?type=inflight"; }
		}

		public static string HelpUrl {
			get { return (string)CUKey.GetValue("CONTACT_URL") ?? Bal.GetServerSetting("/client/help/url/") ?? @"https://service.example/shared/membership/offline/help.html"; }
		}

		public static string MapUrl {
			get { return (string)CUKey.GetValue("MAP_URL") ?? Bal.GetServerSetting("/client/ld3-search/url/") ?? @"http://maps.example/wireless-internet-hotspots/"; }
		}

		public static string Lang {
			get { return "en-US"; }
		}

		public delegate void ZeroAction();

		/// <summary>
		/// After logging and reporting, the exception is rethrown on the pool thread, where an
		/// unhandled exception ends the process.
		/// </summary>
		public static void Async(ZeroAction func) {
			ThreadPool.QueueUserWorkItem(o =>
			{
				try {
					func();
				} catch (Exception e) {
					Unhandled(e);
					throw;
				}
			});
		}

		public static void Localize(Form f)
		{
			Localize(f as Control);
		}

		/// <summary>
		/// The text is first used as a resource key. Each {n:label} marker becomes the localized
		/// label plus a link named n. For example, "Go {0:HOME}" with HOME mapped to "our site"
		/// becomes "Go our site", with a link at 3 of length 8. The search resumes at the
		/// replacement, so earlier link offsets are never shifted.
		/// </summary>
		private static void Localize(LinkLabel ll)
		{
			String s = Resources.ResourceManager.GetString(ll.Text);
			if(s == null) s = ll.Text;
			// enable links in a LinkControl with a {0:text} syntax
			Regex r = new Regex(@"{(\d):([^}]*)}");
			Match m = r.Match(s, 0);
			while (m.Success) {
				String slabel = Resources.ResourceManager.GetString(m.Groups[2].Value) ?? m.Groups[2].Value;
				s = s.Remove(m.Index, m.Length);
				s = s.Insert(m.Index, slabel);
				ll.Links.Add(new LinkLabel.Link(m.Index, slabel.Length) { Name = m.Groups[1].Value });
				m = r.Match(s, m.Index);
			}
			ll.Text = s;
		}

		/// <summary>
		/// LinkLabels are handled alone and their children are not visited; other controls keep
		/// their text when no resource matches.
		/// </summary>
		private static void Localize(Control c)
		{
			//recursively localize controls on form c
			var ll = c as LinkLabel;
			if (ll !=null) {
				Localize(ll);
				return;
			}

			try {
				string s = Resources.ResourceManager.GetString(c.Text);
				if (s != null) c.Text = s;
			} catch {}

			foreach (Control child in c.Controls) {
				Localize(child);
			}
		}

		private static void Invoke(ZeroAction func, bool async)
		{
			// Captured on the calling thread, because inside the delegate the stack belongs to the
			// UI thread.
			var strace = Environment.StackTrace;
			var sw = new Action(() =>
			{
				var hiResTimer = new Stopwatch();
				try {
					hiResTimer.Start();
					func();
				} catch (Exception e) {
					Unhandled(e);
					throw;
				} finally {
					hiResTimer.Stop();
					// Logs UI-thread calls slower than half a second, with the caller's stack, to
					// locate work that freezes the interface.
					if (hiResTimer.ElapsedMilliseconds > 500)
						Trace.TraceInformation("Invoke call took excessive time ({0}ms)\n {1}", hiResTimer.ElapsedMilliseconds, strace);
				}
			});
			// BeginInvoke returns at once and an exception surfaces on the UI thread; Invoke
			// blocks and passes the exception back to the caller.
			if (async)
				MainForm.BeginInvoke(sw);
			else
				MainForm.Invoke(sw);
		}

		internal static void Invoke(ZeroAction func)
		{
			Invoke(func, false);
		}

		internal static void AsyncInvoke(ZeroAction func)
		{
			Invoke(func, true);
		}

		internal static bool Notify
		{
			get { return GetBoolSetting("Notify", true); }
			set { CUKey.SetValue("Notify", value ? 1 : 0); }
		}

		internal static bool ClickThrough
		{
			get { return GetBoolSetting("ClickThrough", false); }
			set { CUKey.SetValue("ClickThrough", value ? 1 : 0); }
		}

		internal static bool PlaySounds
		{
			get { return GetBoolSetting("PlaySounds", true); }
			set { CUKey.SetValue("PlaySounds", value ? 1 : 0); }
		}



		/// <summary>
		/// With no URL, the default browser's command from the registry is started; otherwise the
		/// shell opens the URL with its registered handler. Failures are only logged.
		/// </summary>
		public static void SpawnBrowser(string url) {
			ProcessStartInfo psi;
			if (String.IsNullOrEmpty(url))
				psi = new ProcessStartInfo { FileName = GetDefaultBrowserPath() };
			else
				psi = new ProcessStartInfo {FileName = url, UseShellExecute = true};

			try {
				using (var process = new Process { StartInfo = psi })
					process.Start();
			} catch (Exception e) {
				Trace.TraceInformation("Failure spawning browser: {0} ", e);
			}
		}

		public static bool DesignMode
		{
			// True when the process is named devenv, that is, when hosted by the development
			// environment's designer.
			get { return 0 ==String.CompareOrdinal("devenv", Process.GetCurrentProcess().ProcessName); }
		}

		/// <summary>
		/// Reads the user's default browser name, then the machine's open command for it. Any
		/// missing key throws, and the catch falls back to iexplore.exe.
		/// </summary>
		static string GetDefaultBrowserPath()
		{
			try {
				using (RegistryKey clients = Registry.CurrentUser.OpenSubKey(@"Software\Clients\StartMenuInternet", false)) {
					string defhandler = (string)clients.GetValue(null, null);
					using (RegistryKey command = Registry.LocalMachine.OpenSubKey(@"Software\Clients\StartMenuInternet\" + defhandler + @"\shell\open\command"))
						return (string)command.GetValue(null, null);
				}
			} catch {
				return "iexplore.exe";
			}
		}
	}
}
