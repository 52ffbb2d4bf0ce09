/*
 * Reads and writes program settings, mostly under a per-user registry key created on first use,
 * plus a data path read from a machine-wide key. Boolean settings are stored as DWORD 1 or 0 and
 * fall back to a default when missing or unreadable. The username and password are stored as
 * Base64 text of data encrypted for the current user with the Windows data protection API. Each
 * URL property checks a registry override first, then a server setting from Bal, then a built-in
 * default.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics;
using Microsoft.Win32;
using CaldeRia.Properties;

namespace CaldeRia
{
    class Config
    {
        public static string DataPath
        {
            get {
                // This is the default when the machine key or its DataPath value is missing. A
                // missing key leaves LMKey null, reading through it throws, and the catch returns
                // this value.
                string r = ".\\";
                try
                {
                    r = (string)LMKey.GetValue("DataPath", r);
                }
                catch {
                    Trace.TraceError("Can't read data path, returning default!");
                }
                return r;
            }
        }

        public static string Lang
        {
            get { return "en-US"; }
        }
        
        public static bool Activated
        {
            // This needs the stored flag and both credentials. For example, a flag of 1 with an
            // empty password still reads false. Each read decrypts both values.
            get { return GetBoolSetting("Activated", false) && (Username != "") && (Password!="");}
            set { CUKey.SetValue("Activated", value ? 1 : 0); }
        }   
        
        public static string Username
        {
            // The name is stored and returned in lowercase, so Alice reads back as alice. The set
            // value must not be null, because ToLowerInvariant is called on it.
            get { return GetEncoded("username").ToLowerInvariant(); }
            set { SetEncoded("username", value.ToLowerInvariant()); }
        }
        
        public static string Password
        {
            get { return GetEncoded("password"); }
            set { SetEncoded("password", value); }
        }

        public static bool Notify
        {
            get { return GetBoolSetting("Notify", true); }
            set { CUKey.SetValue("Notify", value ? 1 : 0); }
        }

        public static bool ClickThrough
        {
            get { return GetBoolSetting("ClickThrough", false); }
            set { CUKey.SetValue("ClickThrough", value ? 1 : 0); }
        }

        public static bool PlaySounds
        {
            get { return GetBoolSetting("PlaySounds", true); }
            set { CUKey.SetValue("PlaySounds", value ? 1 : 0); }
        }

        public static bool CaptchaJustAnswered
        {
            get { return GetBoolSetting("CaptchaJustAnswered", false); }
            set { CUKey.SetValue("CaptchaJustAnswered", value ? 1 : 0); }
        }

        // each key is opened once and stays open while the program runs
        private static RegistryKey _cuKey;
        private static RegistryKey _lmKey;

        public static RegistryKey CUKey
        {
            // CreateSubKey opens the key writable if it exists and creates it otherwise. The
            // result is cached in _cuKey.
            get { return _cuKey ?? (_cuKey = Registry.CurrentUser.CreateSubKey("Software\\" + Resources.RegName + "\\" + Resources.UiBrand)); }
        }

        public static bool KillFree
        {
            // A missing server setting counts as an empty string. Only the exact text Disable
            // turns the feature off; disable or DISABLE do not.
            get { return (Bal.GetServerSetting("/client/free-login/") ?? "") == "Disable"; }
        }

        public static bool KillAuto
        {
            get { return (Bal.GetServerSetting("/client/free-login/auto/") ?? "") == "Disable"; }
        }

        public static string FaqsFile
        {
            get { return Bal.FreeNetworks ? "faqs.html" : "faqs_nofree.html"; }
        }

        public static string SignupUrl
        {
            get
            {
              // A registry value wins, then the server setting, then the built-in address. An
              // empty registry string is not null, so it still wins. A non-string registry value
              // makes the cast throw.
              return (string)CUKey.GetValue("SIGNUP_URL") ?? Bal.GetServerSetting("/client/signup/url/") ?? "https://c01.client.example/shared/membership/?";
            }
        }

        public static string SoftwareUpdateUrl
        {
            get
            {
              return (string)CUKey.GetValue("SOFTWARE_UPDATE_URL") ?? Bal.GetServerSetting("/SoftwareUpdate/URL2") ?? "https://c01.client.example/?proxy=BW_CLIENTUPDATE";
            }
        }

        public static string PricingUrl
        {
            get
            {
              return (string)CUKey.GetValue("PRICING_URL") ?? Bal.GetServerSetting("/inflight/pricing/url/") ?? "https://c01.client.example/shared/additional_charges/?type=inflight";
            }
        }

        public static string HelpUrl
        {
            get
            {
              return (string)CUKey.GetValue("CONTACT_URL") ?? Bal.GetServerSetting("/client/help/url/") ?? "https://c01.client.example/shared/membership/offline/help.html";
            }
        }

        public static string MapUrl
        {
            get
            {
              return (string)CUKey.GetValue("MAP_URL") ?? Bal.GetServerSetting("/client/ld3-search/url/") ?? "http://wifi.example/wireless-internet-hotspots/";
            }
        }

        public static string HS2SecurityOfferUrl
        {
            get
            {
              return (string)CUKey.GetValue("HS2_SECURITY_OFFER_URL") ?? Bal.GetServerSetting("/client/hs2-security-offer/url/") ?? "https://passpoint.example/validate";
            }
        }

        #region Private Properties

        private static RegistryKey LMKey
        {
            // OpenSubKey opens the key read-only and returns null when it is absent, so callers
            // must allow for null. DataPath does this through its catch.
            get { return _lmKey ?? (_lmKey = Registry.LocalMachine.OpenSubKey("Software\\" + Resources.RegName + "\\" + Resources.UiBrand)); }
        }


        #endregion

        public static bool GetBoolSetting(string name, bool def)
        {
            try
            {
            // The value is unboxed as int, so only a DWORD works. A string or QWORD value throws,
            // and the default is returned. Any DWORD other than 1, such as 2, reads false.
            return (int)CUKey.GetValue(name, def ? 1 : 0) == 1;
            }
            catch
            {
                return def;
            }
        }

        #region Private methods

        private static string GetEncoded(string key)
        {
            var encoding = new UTF8Encoding(false /* don't output byte order marker */);
            try
            {
                // A missing value gives null, which makes FromBase64String throw, and the catch
                // returns an empty string. The same happens when decryption fails, for example for
                // data protected under another Windows user.
                var val = (string)CUKey.GetValue(key);
                var unencryptedType = ProtectedData.Unprotect(Convert.FromBase64String(val), 
                  null /* optional entropy */, DataProtectionScope.CurrentUser);
                return encoding.GetString(unencryptedType);
            }
            catch
            {
                return "";
            }
        }

        private static void SetEncoded(string key, string value)
        {
            var encoding = new UTF8Encoding(false /* don't output byte order marker */);
            
            // A null or empty value is stored as an empty string instead of being encrypted, and
            // GetEncoded reads that back as an empty string.
            if (!string.IsNullOrEmpty(value))
            {
                byte[] encryptedType = ProtectedData.Protect(encoding.GetBytes(value), null, 
                  DataProtectionScope.CurrentUser);
                // Base64 turns the encrypted bytes into text so they fit in a registry string
                // value.
                var sEncrypted = Convert.ToBase64String(encryptedType, Base64FormattingOptions.None);
                CUKey.SetValue(key, sEncrypted);
            } else
                CUKey.SetValue(key, "");
        }

        #endregion
    }
}
