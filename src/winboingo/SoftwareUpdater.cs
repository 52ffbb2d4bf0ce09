/*
 * Keeps a downloaded update installer and a local copy of the pricing page current. The
 * constructor validates any installer already on disk, then starts a timer that is due once a week
 * has passed since the last recorded check. Each tick refreshes the pricing page and asks the
 * update service, downloading and validating a new installer if one is offered. A failed check
 * moves the timer to retry in five minutes. Validation marks an update ready only for a file whose
 * signature and certificate chain pass and whose version differs from the running one.
 * UpdateSoftware is the user-started path through the same steps.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using winboingo.Properties;

namespace winboingo
{
	internal class SoftwareUpdater
	{
		private static readonly TimeSpan CHECK_INTERVAL = new TimeSpan(7, 0, 0, 0);
		private static readonly TimeSpan FAIL_RETRY_INTERVAL = new TimeSpan(0, 0, 5, 0);
		/// <summary>
		/// Read once when the class initializes: ten minutes with PromptOften set, otherwise one
		/// day.
		/// </summary>
		private static readonly TimeSpan PROMPT_INTERVAL = Program.GetBoolSetting("PromptOften", false) ? new TimeSpan(0, 10, 0) : new TimeSpan(1, 0, 0, 0);

		// read when used: the first start sets DataPath after this class is loaded
		private static string UPDATE_FILE_NAME { get { return Program.DataPath + "update.exe"; } }
		private static string CONTACT_FILE_NAME { get { return Program.DataPath + "help.html"; } }
		private static string PRICING_FILE_NAME { get { return Program.DataPath + "pricing.html"; } }

		/// <summary>
		/// Set only by Validate; Install refuses to run unless it is true.
		/// </summary>
		private bool UpdateReady;
		private readonly System.Threading.Timer NextCheck;

		private void Install()
		{
			if(!UpdateReady)
				throw new InvalidOperationException();

			var process = new Process { StartInfo = { FileName = UPDATE_FILE_NAME, UseShellExecute = true } };
			process.Start();
		}

		private void Download(string url)
		{
			using(var wc = new WebClient()) {
				Trace.TraceInformation("downloading installer from: {0}", url);

				// Overwrites any earlier installer. If validation then fails, the file is deleted
				// and the exception reaches CheckExe, which treats it as a failed check.
				wc.DownloadFile(new Uri(url), UPDATE_FILE_NAME);

				Validate();
			}
		}

		/// <summary>
		/// Downloads to a .tmp file first, so a failed download never leaves a partial
		/// pricing.html. File.Replace keeps the previous copy as .bak. All errors are ignored.
		/// </summary>
		private static void CheckHtml()
		{
			try {
				using (var wc = new WebClient())
				{
					wc.DownloadFile(new Uri(Program.PricingUrl), PRICING_FILE_NAME + ".tmp");
				}
				if (File.Exists(PRICING_FILE_NAME))
					File.Replace(PRICING_FILE_NAME + ".tmp", PRICING_FILE_NAME, PRICING_FILE_NAME + ".bak");
				else
					File.Move(PRICING_FILE_NAME + ".tmp", PRICING_FILE_NAME);
			} catch (Exception) {
			}
		}

		// one check at a time: the timer's and the user's would download the same file
		[MethodImpl(MethodImplOptions.Synchronized)]
		private bool CheckExe()
		{
			try {
				string[] versionComponents = Version.VersionNumber.Split('.');
				versionComponents[0] = versionComponents[0].PadLeft(1, '0');
				versionComponents[1] = versionComponents[1].PadLeft(2, '0');
				versionComponents[2] = versionComponents[2].PadLeft(4, '0');
				versionComponents[3] = versionComponents[3].PadLeft(2, '0');

				string url = Program.SoftwareUpdateUrl;
				url += "&brand=" + Bal.Support.Brand;
				url += "&VERSION=" + string.Join("",versionComponents);
				url += "&reg=" + Bal.Support.RegistrationNo;
				url += "&PRODUCT=bsn";
				url += "&SCC=" + Bal.Support.SCCCode;
				url += "&OS=win";

				Trace.TraceInformation("Trying to get a software update from: {0}", url);

				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
				// Bypasses caches so a stale reply cannot hide a new release.
				req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
				req.Credentials = new NetworkCredential("UPDATE_USERNAME_PLACEHOLDER", "UPDATE_PASSWORD_PLACEHOLDER");
				req.UserAgent = Bal.Support.UserAgentString;
				// A null resolver keeps the parser from fetching external DTDs or entities.
				var xdoc = new XmlDocument { XmlResolver = null };

				using (var resp = (HttpWebResponse)req.GetResponse())
				using (var reader = new StreamReader(resp.GetResponseStream())) {
					xdoc.Load(reader);

					// A missing node throws and is handled as a failure. On "true", the download
					// and validation must both succeed before the check is reported and dated.
					switch (xdoc.SelectSingleNode("update/available").InnerText) {
						case "true":
							Download(xdoc.SelectSingleNode("update/url").InnerText);
							Report(url, true);
							LastCheckDate = DateTime.Now;
							return true;
						case "false":
							Report(url, false);
							LastCheckDate = DateTime.Now;
							return true;
						default:
							throw new XmlException("unexpected value of update/available");
					}
				}
			} catch (Exception e) {
				Trace.TraceInformation("Exception in Software Update: {0}", e);
				// The next tick comes in five minutes and weekly after that.
				NextCheck.Change(FAIL_RETRY_INTERVAL, CHECK_INTERVAL);
				return false;
			}
		}

		/// <summary>
		/// Runs before LastCheckDate is updated, so lastCheck is the previous check. The stored
		/// fallback of 2000 means no earlier record, and it is replaced by now.
		/// </summary>
		private static void Report(string url, bool success)
		{
			DateTime lastCheck = LastCheckDate;
			if (lastCheck < new DateTime(2001, 1, 1))
				lastCheck = DateTime.Now;

			Bal.ReportUpdate("SOFTWAREUPDATE", url, success ? "SUCCESS" : "UPTODATE", "", lastCheck, DateTime.Now + CHECK_INTERVAL);
		}

		/// <summary>
		/// Kept in the "r" (RFC 1123) format; a missing or unparsable value gives the year 2000,
		/// which makes the first check due at once.
		/// </summary>
		private static DateTime LastCheckDate
		{
			get
			{
				try {
					return DateTime.ParseExact((string)Program.CUKey.GetValue("LastSoftwareUpdateCheck"), "r", System.Globalization.CultureInfo.InvariantCulture);
				} catch {
					return new DateTime(2000, 1, 1);
				}
			}
			set
			{
				Program.CUKey.SetValue("LastSoftwareUpdateCheck", value.ToString("r", System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		private static DateTime LastPromptDate
		{
			get
			{
				try {
					return DateTime.ParseExact((string)Program.CUKey.GetValue("LastSoftwareUpdatePrompt"), "r", System.Globalization.CultureInfo.InvariantCulture);
				} catch {
					return new DateTime(2000, 1, 1);
				}
			}
			set
			{
				Program.CUKey.SetValue("LastSoftwareUpdatePrompt", value.ToString("r", System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		public SoftwareUpdater()
		{
			try {
				Validate();
			} catch {
			}

			// A check three days ago leaves four days to wait; one ten days ago gives a negative
			// span, clamped below to zero so the timer fires at once.
			TimeSpan untilNextCheck = CHECK_INTERVAL - (DateTime.Now - LastCheckDate);

			NextCheck = new System.Threading.Timer(o =>
			{
				CheckHtml();
				CheckExe();
			}, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			// started once NextCheck is set: a failed check reschedules through it
			NextCheck.Change((untilNextCheck > TimeSpan.Zero) ? untilNextCheck : TimeSpan.Zero, CHECK_INTERVAL);
		}

		/// <summary>
		/// Always clears UpdateReady first. A missing file is not an error, and
		/// CreateFromSignedFile throws for an unsigned one.
		/// </summary>
		private void Validate()
		{
			UpdateReady = false;

			if (!File.Exists(UPDATE_FILE_NAME)) return;
			try {
				var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(UPDATE_FILE_NAME));
				// the signature must match the file's content, and the publisher must be this program's
				if (!WinTrust.Verify(UPDATE_FILE_NAME))
					throw new CryptographicException("update is not signed by this program's publisher");
				// Revocation is checked only against local data, and expired certificates are
				// accepted.
				X509Chain chain = new X509Chain {
					ChainPolicy = {
						RevocationMode = X509RevocationMode.Offline,
						RevocationFlag = X509RevocationFlag.ExcludeRoot,
						VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid |
						                    X509VerificationFlags.IgnoreCtlNotTimeValid |
						                    X509VerificationFlags.IgnoreEndRevocationUnknown |
						                    X509VerificationFlags.IgnoreCtlSignerRevocationUnknown |
						                    X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown |
						                    X509VerificationFlags.IgnoreRootRevocationUnknown
					}
				};
				if (chain.Build(cert))
				{
					// An installer matching the running version is kept but not marked ready.
					if (FileVersionInfo.GetVersionInfo(UPDATE_FILE_NAME).FileVersion != Version.VersionNumber)
					{
						Trace.TraceInformation("update ready");
						UpdateReady = true;

						// Posts the prompt to the UI thread at most once per PROMPT_INTERVAL since
						// the last prompt.
						if (DateTime.Now - LastPromptDate > PROMPT_INTERVAL)
						{
							Program.AsyncInvoke(SoftwareUpdaterPrompt);
						}
					}
				} else {
					throw new CryptographicException("update certificate is not trusted");
				}
			} catch (Exception ex) {
				Trace.TraceInformation("No update ready: {0}", ex);
				try {
					File.Delete(UPDATE_FILE_NAME);
				} catch (FileNotFoundException) {
				} catch (Exception ex2) {
					Trace.TraceInformation("Couldn't delete update file: {0}", ex2);
				}
				throw;
			}
		}

		/// <summary>
		/// Runs on the caller's thread; CheckExe is synchronized, so it waits for any timer check
		/// already running.
		/// </summary>
		internal void UpdateSoftware()
		{
			CheckHtml();
			if (UpdateReady) {
				SoftwareUpdaterPrompt();
			} else {
				if (!CheckExe())
					MessageBox.Show(Resources.SOFTWARE_UPDATE_FAILED_MESSAGE, Resources.SOFTWARE_UPDATE_PROMPT_TITLE);
				else if (UpdateReady)
					SoftwareUpdaterPrompt();
				else
					MessageBox.Show(Resources.SOFTWARE_UPDATE_UP_TO_DATE_MESSAGE, Resources.SOFTWARE_UPDATE_PROMPT_TITLE);
			}
		}

		private void SoftwareUpdaterPrompt()
		{
			// Recorded before the dialog, so declining still counts toward the prompt throttle.
			LastPromptDate = DateTime.Now;
			DialogResult result = MessageBox.Show(Resources.SOFTWARE_UPDATE_PROMPT_MESSAGE, Resources.SOFTWARE_UPDATE_PROMPT_TITLE, MessageBoxButtons.YesNo);
			if (result == DialogResult.Yes)
				Install();
		}
	}
}
