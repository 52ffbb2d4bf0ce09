using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CaldeRia.Properties;
using Timer = System.Threading.Timer;

namespace CaldeRia
{
    #region SoftwareUpdater

    /// <summary>
    ///     Contains methods for checking and updating the software.
    /// </summary>
    public class SoftwareUpdater
    {
        #region Fields

        /// <summary>
        ///     The time between the periodic software update checks
        /// </summary>
        private static readonly TimeSpan CHECK_INTERVAL = new TimeSpan(7, 0, 0, 0);

        /// <summary>
        ///     The time between failed software update checks
        /// </summary>
        private static readonly TimeSpan FAIL_RETRY_INTERVAL = new TimeSpan(0, 0, 5, 0);

        /// <summary>
        ///     The minimum interval between two software update prompts.
        /// </summary>
        private static readonly TimeSpan PROMPT_INTERVAL = Config.GetBoolSetting("PromptOften", false)
            ? new TimeSpan(0, 10, 0)
            : new TimeSpan(1, 0, 0, 0);

        /// <summary>
        ///     The filename of the update executable
        /// </summary>
        private static readonly string UPDATE_FILE_NAME = Config.DataPath + "update.exe";

        /// <summary>
        ///     The filename of the FAQs file
        /// </summary>
        private static readonly string CONTACT_FILE_NAME = Config.DataPath + Config.FaqsFile;

        /// <summary>
        ///     The filename of the pricing file
        /// </summary>
        private static readonly string PRICING_FILE_NAME = Config.DataPath + "pricing.html";

        /// <summary>
        ///     Used to synhronize access to the other fields of this class
        /// </summary>
        private static readonly object _locker = new object();

        /// <summary>
        ///     Indicates wether an update is ready to install
        /// </summary>
        private bool UpdateReady;

        /// <summary>
        ///     The timer for the next regularly scheduled software update check
        /// </summary>
        private readonly Timer NextCheck;

        #endregion

        #region Constructor-related Stuff

        /// <summary>
        ///     Initializes a new instance of the <see cref="SoftwareUpdater" /> class.
        /// </summary>
        public SoftwareUpdater()
        {
            try
            {
                // Checks any update.exe left from an earlier run. If it passes, UpdateReady is set
                // and a prompt may be queued. If it fails, Validate deletes the file and rethrows.
                TryLockOperation(Validate);
            }
            catch
            {
                // an update file that isn't valid is deleted; the next check downloads it again
            }

            // Example: last check 3 days ago gives 7 - 3 = 4 days until the next check. If there
            // was never a check, LastCheckDate falls back to 2000-01-01, the result is negative
            // and is clamped to zero, so the check runs immediately.
            TimeSpan timetilnext = CHECK_INTERVAL - (DateTime.Now - LastCheckDate);
            // Created stopped: the callback reaches NextCheck, which is only assigned once this
            // constructor call returns.
            NextCheck = new Timer(TimerUpdateSoftware,
                                  null,
                                  Timeout.Infinite,
                                  Timeout.Infinite);
            // started once NextCheck is set: a failed check reschedules through it
            NextCheck.Change(timetilnext > TimeSpan.Zero ? timetilnext : TimeSpan.Zero, CHECK_INTERVAL);
        }

        #endregion

        #region Internal Stuff

        /// <summary>
        ///     Timer event function. Check for software updates.
        /// </summary>
        internal void TimerUpdateSoftware(object sender)
        {
            // Runs on a thread-pool timer thread. If another operation holds the lock, this check
            // is skipped, not delayed. Neither step throws, because both catch their own failures.
            TryLockOperation(() =>
            {
                CheckHtml();
                CheckExe();
            });
        }

        /// <summary>
        ///     Prompts if necessary, prompts to install update, or informs that there is no update.
        /// </summary>
        internal void UpdateSoftware()
        {
            // If a check is already running, this request is dropped and no message box appears.
            TryLockOperation(() =>
            {
                CheckHtml();
                // An update already validated, for example at startup, is offered without asking
                // the server again.
                if (UpdateReady)
                {
                    SoftwareUpdaterPrompt();
                }
                else
                {
                    // CheckExe returns false if anything failed, including a downloaded file that
                    // did not validate.
                    if (CheckExe())
                    {
                        // The server answered, but UpdateReady is only set if the download
                        // validated and its version differs from the running one.
                        if (UpdateReady)
                        {
                            SoftwareUpdaterPrompt();
                        }
                        else
                        {
                            MessageBox.Show(Resources.SoftwareUpdateAppCurrent, Resources.SoftwareUpdateTitle);
                        }
                    }
                    else
                    {
                        MessageBox.Show(Resources.SoftwareUpdateFailed, Resources.SoftwareUpdateTitle);
                    }
                }
            });
        }

        #endregion

        #region Software Update

        /// <summary>
        ///     Installs the software update.
        /// </summary>
        private void Install()
        {
            // Only a file that passed Validate may be started.
            if (!UpdateReady)
            {
                throw new InvalidOperationException();
            }

            // Started through the shell; this process does not wait for it to finish.
            var updateproc = new Process {StartInfo = {FileName = UPDATE_FILE_NAME, UseShellExecute = true}};
            updateproc.Start();
        }

        /// <summary>
        ///     Downloads the update file and validates it.
        /// </summary>
        /// <param name="url">
        ///     The url from which to download.
        /// </param>
        private void Download(string url)
        {
            using (var client = new WebClient())
            {
                Trace.TraceInformation("downloading installer from: {0}", url);
                // Overwrites any earlier update file. Validate deletes an invalid file and throws,
                // so the failure reaches CheckExe's catch.
                client.DownloadFile(new Uri(url), UPDATE_FILE_NAME);
                Validate();
            }
        }

        #endregion

        #region Check and Update Methods

        /// <summary>
        ///     Downloads the pricing html file from the server and sets it up for the
        ///     Pricing document.
        /// </summary>
        private static void CheckHtml()
        {
            // Every failure is ignored and the existing pricing page stays in place.
            try
            {
                using (var client = new WebClient())
                {
                    // Downloaded to a .tmp file, so a partial download never replaces the working
                    // page.
                    client.DownloadFile(new Uri(Config.PricingUrl), PRICING_FILE_NAME + ".tmp");
                }
                if (File.Exists(PRICING_FILE_NAME))
                {
                    // File.Replace needs an existing target, which is why a first download is
                    // moved instead. The previous page is kept as .bak.
                    System.IO.File.Replace(PRICING_FILE_NAME + ".tmp", PRICING_FILE_NAME, PRICING_FILE_NAME + ".bak");
                }
                else
                {
                    File.Move(PRICING_FILE_NAME + ".tmp", PRICING_FILE_NAME);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///     Download the XML file and is to be called periodically.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if the check succeeded, <c>false</c> otherwise.
        /// </returns>
        private bool CheckExe()
        {
            try
            {
                // Get and format BSN version number
                string[] vernum = Version.VersionNumber.Split('.');
                vernum[0] = vernum[0].PadLeft(1, '0');
                vernum[1] = vernum[1].PadLeft(2, '0');
                vernum[2] = vernum[2].PadLeft(4, '0');
                vernum[3] = vernum[3].PadLeft(2, '0');

                // Build the url to get the software update
                string requestUrl = Config.SoftwareUpdateUrl;
                // Config.SoftwareUpdateUrl must already carry a query string, since every
                // parameter is appended with '&'.
                requestUrl += "&brand=" + Bal.Support.Brand;
                requestUrl += "&VERSION=" + String.Join("", vernum);
                requestUrl += "&reg=" + Bal.Support.RegistrationNo;
                requestUrl += "&PRODUCT=bsn";
                requestUrl += "&SCC=" + Bal.Support.SCCCode;
                requestUrl += "&OS=win";
                Trace.TraceInformation("Trying to get a software update from: {0}", requestUrl);

                // Attempt to get data from Dravinia
                var webRequest = (HttpWebRequest) WebRequest.Create(requestUrl);
                // Every check reaches the server and never gets a cached answer.
                webRequest.CachePolicy =
                    new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                webRequest.Credentials =
                    new NetworkCredential("<update-username>", "<update-password>");
                webRequest.UserAgent = Bal.Support.UserAgentString;
                var doc = new XmlDocument();

                using (var webResponse = (HttpWebResponse) webRequest.GetResponse())
                using (var strm = new StreamReader(webResponse.GetResponseStream()))
                {
                    doc.Load(strm);

                    // Only "true" and "false" are accepted. Any other text throws below. A missing
                    // node makes SelectSingleNode return null, which throws on InnerText. Both
                    // cases land in the catch as a failed check.
                    switch (doc.SelectSingleNode("update/available").InnerText)
                    {
                        case "true":
                            // If the download does not validate, this throws, so Report and
                            // LastCheckDate are skipped.
                            Download(doc.SelectSingleNode("update/url").InnerText);
                            // Called before LastCheckDate changes, so the report carries the
                            // previous check time.
                            Report(requestUrl, true);
                            // Saved only after a successful check. The constructor uses it to
                            // schedule the next check after a restart.
                            LastCheckDate = DateTime.Now;
                            return true;
                        case "false":
                            Report(requestUrl, false);
                            LastCheckDate = DateTime.Now;
                            return true;
                    }
                    throw new XmlException("unexpected value of update/available");
                }
            } 
            catch (Exception ex)
            {
                Trace.TraceInformation("Exception in Software Update: {0}", ex);
                // Retries after 5 minutes, then every 7 days counted from that retry.
                NextCheck.Change(FAIL_RETRY_INTERVAL, CHECK_INTERVAL);
            }
            return false;
        }

        /// <summary>
        ///     Call BalReportUpdate.
        /// </summary>
        /// <param name="url">
        ///     URL to report in BalReportUpdate.
        /// </param>
        /// <param name="success">
        ///     false, if there was a failure during the update.
        /// </param>
        private static void Report(string url, bool success)
        {
            DateTime last = LastCheckDate;
            // The 2000-01-01 fallback for a missing date falls before this cutoff, so a first
            // report sends the current time.
            if (last < new DateTime(2001, 01, 01))
            {
                last = DateTime.Now;
            }
            // "SUCCESS" means an update was found and downloaded; "UPTODATE" means there was none.
            // The next check is announced one CHECK_INTERVAL ahead.
            Bal.ReportUpdate(
                "SOFTWAREUPDATE",
                url,
                success
                    ? "SUCCESS"
                    : "UPTODATE",
                "",
                last,
                DateTime.Now + CHECK_INTERVAL);
        }

        /// <summary>
        ///     Verify digital signature of the update file.
        /// </summary>
        /// <remarks>
        ///     Note: This code is heavily cribbed from http://msdn.microsoft.com/en-us/library/ff537011(VS.95).aspx
        /// </remarks>
        private void Validate()
        {
            // Cleared first, so a missing or rejected file never leaves an earlier true behind.
            UpdateReady = false;
            if (!File.Exists(UPDATE_FILE_NAME))
            {
                return;
            }
            try
            {
                // Throws if the file carries no signature certificate; the catch then deletes the
                // file.
                var certToValidate = new X509Certificate2(X509Certificate.CreateFromSignedFile(UPDATE_FILE_NAME));

                // The signature must match the file's content, and the publisher must be this program's.
                if (!WinTrust.Verify(UPDATE_FILE_NAME))
                {
                    throw new CryptographicException("update is not signed by this program's publisher");
                }

                // Revocation is only checked against locally available data. Expired times and
                // unknown revocation status do not fail the chain.
                var chain = new X509Chain
                                    {ChainPolicy =
                                     {
                                         RevocationMode = X509RevocationMode.Offline,
                                         RevocationFlag = X509RevocationFlag.ExcludeRoot,
                                         VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid |
                                                             X509VerificationFlags.IgnoreCtlNotTimeValid |
                                                             X509VerificationFlags.IgnoreEndRevocationUnknown |
                                                             X509VerificationFlags.IgnoreCtlSignerRevocationUnknown |
                                                             X509VerificationFlags.
                                                             IgnoreCertificateAuthorityRevocationUnknown |
                                                             X509VerificationFlags.IgnoreRootRevocationUnknown
                                     }};

                // If the chain fails or the version equals the running one, the file is kept and
                // UpdateReady stays false without an exception.
                if (chain.Build(certToValidate)
                    && FileVersionInfo.GetVersionInfo(UPDATE_FILE_NAME).FileVersion != Version.VersionNumber)
                {
                    Trace.TraceInformation("update ready");
                    UpdateReady = true;
                    // Prompts automatically at most once per PROMPT_INTERVAL: one day, or ten
                    // minutes with PromptOften.
                    if (DateTime.Now - LastPromptDate > PROMPT_INTERVAL)
                    {
                        Utils.AsyncInvoke(SoftwareUpdaterPrompt);
                    }
                }
            } 
            catch (Exception ex)
            {
                Trace.TraceInformation("No update ready: {0}", ex.ToString());
                try
                {
                    // A file that is already gone is ignored. Any other delete failure is only
                    // logged.
                    File.Delete(UPDATE_FILE_NAME);
                } 
                catch (FileNotFoundException) {}
                catch (Exception exx)
                {
                    Trace.TraceInformation("Couldn't delete update file: {0}", exx.ToString());
                }

                // Rethrown so CheckExe treats the check as failed and reschedules. The constructor
                // swallows it.
                throw;
            }
        }

        #endregion

        #region Prompting

        /// <summary>
        ///     Gets or sets the last prompt date.
        /// </summary>
        private static DateTime LastPromptDate
        {
            get
            {
                try
                {
                    // Stored in the current-user key in the "r" format. A missing or unparsable
                    // value falls back to 2000-01-01, so the interval always counts as elapsed.
                    return DateTime.ParseExact((string) Config.CUKey.GetValue("LastSoftwareUpdatePrompt"), "r", CultureInfo.InvariantCulture);
                } 
                catch
                {
                    return new DateTime(2000, 1, 1);
                }
            }
            set { Config.CUKey.SetValue("LastSoftwareUpdatePrompt", value.ToString("r", CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        ///     Gets or sets the last check date.
        /// </summary>
        private static DateTime LastCheckDate
        {
            get
            {
                try
                {
                    // Same storage and fallback as LastPromptDate.
                    return DateTime.ParseExact((string) Config.CUKey.GetValue("LastSoftwareUpdateCheck"), "r", CultureInfo.InvariantCulture);
                } 
                catch
                {
                    return new DateTime(2000, 1, 1);
                }
            }
            set { Config.CUKey.SetValue("LastSoftwareUpdateCheck", value.ToString("r", CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        ///     Prompts the user if he would like to install the update if it is available.
        /// </summary>
        private void SoftwareUpdaterPrompt()
        {
            // Saved before the dialog, so a declined prompt still counts toward PROMPT_INTERVAL.
            LastPromptDate = DateTime.Now;

            // Blocks until answered. When reached from UpdateSoftware the lock stays held
            // meanwhile, so timer checks are skipped.
            DialogResult result = MessageBox.Show(Resources.SoftwareUpdatePrompt, Resources.SoftwareUpdateTitle,
                                                  MessageBoxButtons.YesNo);

            if (result == DialogResult.Yes)
            {
                Install();
            }
        }

        #endregion

        #region Lock

        /// <summary>
        ///     Lock the operation. This guarantees that only one operation is done at the same time.
        ///     Further operations waiting for the lock are discarded.
        /// </summary>
        /// <param name="operation">
        ///     The operation to run (if the lock cannot be gotten, the operation is skipped).
        /// </param>
        private void TryLockOperation(ZeroAction operation)
        {
            // Tracked so Exit only runs when TryEnter actually succeeded.
            bool acquired = false;

            try
            {
                // Enter the lock if possible
                acquired = Monitor.TryEnter(_locker);
                // TryEnter without a timeout returns at once. _locker is static, so every instance
                // shares this one lock.
                if (acquired)
                {
                    // Exceptions propagate after the finally releases the lock.
                    operation();
                }
            } 
            finally
            {
                if (acquired)
                {
                    Monitor.Exit(_locker);
                }
            }
        } //TryLockOperation() 

        #endregion
    } //class SoftwareUpdater
    #endregion
} // namespace CaldeRia
