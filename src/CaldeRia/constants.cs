/*
 * Holds shared read-only values for the UI: three opaque brushes for Wi-Fi status icons, string
 * mnemonics for UI events, two aliases for captcha answer types, and page-view and control-use
 * event names. Many event names are built by joining a prefix to a suffix. Static readonly fields
 * are initialized in declaration order, so each prefix must be declared above every name built
 * from it.
 */
using System.Windows.Media;

namespace CaldeRia
{
    /// <summary>
    /// As a static class it cannot be instantiated, and its fields are all initialized once, before
    /// any of them is first read.
    /// </summary>
    static class Constants
    {
        // Icon colors
        public static readonly SolidColorBrush WiFiStatusOnlineBrush = new SolidColorBrush(Color.FromArgb(0xff, 0x27, 0xb2, 0xdb));
        /// <summary>
        /// All three brushes use alpha 0xff and so are fully opaque. They are not frozen, so they
        /// are tied to the thread that first touches Constants, and every user shares the same
        /// instance: changing the Color of one changes it everywhere.
        /// </summary>
        public static readonly SolidColorBrush WiFiStatusOfflineBrush = new SolidColorBrush(Color.FromArgb(0xff, 0xbb, 0xbc, 0xc0));
        public static readonly SolidColorBrush WiFiStatusAvailableBrush = new SolidColorBrush(Color.FromArgb(0xff, 0xae, 0xaf, 0xb4));

        // Event mnemonics
        public static readonly string UIEventWiFinderStart = "WIFINDER_START";
        /// <summary>
        /// These are static readonly rather than const, so callers read the values at run time from
        /// this assembly instead of having them copied in at compile time.
        /// </summary>
        public static readonly string UIEventException = "EXCEPTION";
        public static readonly string UIEventConnectDraviniaCancel = "CONNECT_DRAVINIA_CANCEL";
        public static readonly string UIEventConnectFreeCancel = "CONNECT_FREE_CANCEL";
        public static readonly string UIEventLogoutStart = "LOGOUT_START";
        public static readonly string UIEventLogoutCancel = "LOGOUT_CANCEL";
        public static readonly string UIEventTrayMenuConnect = "MENU_CONNECT";
        public static readonly string UIEventTrayMenuDisconnect = "MENU_DISCONNECT";
        public static readonly string UIEventTrayMenuOpenApp = "MENU_OPEN_WIFINDER";
        public static readonly string UIEventTrayMenuSearch = "MENU_SEARCH_CONNECTED";
        public static readonly string UIEventTrayMenuAbout = "MENU_ABOUT";
        /// <summary>
        /// The value is an account event although the field says settings. Code comparing events
        /// goes by the string, so keep the value when renaming the field.
        /// </summary>
        public static readonly string UIEventTrayMenuSettings = "MENU_ACCOUNT";        
        public static readonly string UIEventTrayMenuContactUs = "MENU_MORE_INFO";
        /// <summary>
        /// Exit uses the WIFINDER_ form of value, like the start event above, rather than MENU_.
        /// </summary>
        public static readonly string UIEventTrayMenuExit = "WIFINDER_EXIT";
        /// <summary>
        /// The tray icon and the tray menu both open the app but carry distinct values, MANUAL_POP
        /// and MENU_OPEN_WIFINDER, so the two paths can be told apart.
        /// </summary>
        public static readonly string UIEventTrayIconOpenApp = "MANUAL_POP";
        public static readonly string UIEventPopNotifyWindowFadeIn = "POP_NOTIFYWINDOW_FADEIN";
        public static readonly string UIEventPopNotifyWindowFadeOut = "POP_NOTIFYWINDOW_FADEOUT";
        public static readonly string UIEventPopDraviniaAvailable = "ALERT_DRAVINIA_AVAILABLE";
        public static readonly string UIEventPopFreeAvailable = "ALERT_FREE_AVAILABLE";
        public static readonly string UIEventPopWindow = "POP_WINDOW";
        public static readonly string UIEventMainViewMenuFAQ = "MAIN_VIEW_MENU_FAQ";
        public static readonly string UIEventMainViewMenuLogout = "MAIN_VIEW_MENU_LOGOUT";
        /// <summary>
        /// The field says menu, but the value is MAIN_VIEW_SEARCH_CONNECTED. It shares the
        /// SEARCH_CONNECTED ending with the tray search event and has no MENU in it.
        /// </summary>
        public static readonly string UIEventMainViewMenuSearch = "MAIN_VIEW_SEARCH_CONNECTED";
        public static readonly string UIEventMainViewMenuSettings = "MAIN_VIEW_ACCOUNT_SETTINGS";        
        public static readonly string UIEventMainViewSecureOfferLink = "MAIN_VIEW_SECURE_OFFER_LINK";
        public static readonly string UIEventCaptchaImageFailure = "CAPTCHA_IMAGE_FAILURE";
        public static readonly string UIEventCaptchaTextFailure = "CAPTCHA_TEXT_FAILURE";
        public static readonly string UIEventCaptchaCancel = "CAPTCHA_CANCEL";
        public static readonly string UIEventSettingsHelp = "ACCOUNT_MORE_INFO";
        /// <summary>
        /// The prefix is literally the start of the settings events around it. A StartsWith test
        /// against it matches ACCOUNT_MORE_INFO, ACCOUNT_ABOUT and the rest, but not
        /// MAIN_VIEW_ACCOUNT_SETTINGS or MENU_ACCOUNT, where ACCOUNT is not at the start.
        /// </summary>
        public static readonly string UIEventSettingsPrefix = "ACCOUNT_";
        public static readonly string UIEventSettingsEditUsernamePwd = "ACCOUNT_EDIT_USERNAME_PWD";
        public static readonly string UIEventSettingsAbout = "ACCOUNT_ABOUT";
        /// <summary>
        /// ACCOUNT_MORE_INFO is itself a prefix of this value and of the auto-connect one below, so
        /// a prefix match on UIEventSettingsHelp also catches both.
        /// </summary>
        public static readonly string UIEventSettingsMoreInfoTOS = "ACCOUNT_MORE_INFO_TOS";
        public static readonly string UIEventSettingsAutoConnectHelp = "ACCOUNT_MORE_INFO_AUTO_CONNECT_FREE";
        public static readonly string UIEventMiniGUISecureOfferLink = "MINI_GUI_SECURE_OFFER_LINK";

        // Captcha answer types
        public static readonly Bal.CaptchaTypes CaptchaTypeImage = Bal.CaptchaTypes.TYPE_IMAGE;
        /// <summary>
        /// These copy two Bal.CaptchaTypes members into fields so UI code can reach them through
        /// Constants. They are read once, when Constants is initialized.
        /// </summary>
        public static readonly Bal.CaptchaTypes CaptchaTypeText = Bal.CaptchaTypes.TYPE_TEXT;

        // GA event mnemonics
        public static readonly string GAEventPV = "PAGE_VIEW_";
        /// <summary>
        /// PAGE_VIEW_ plus MINI_ gives PAGE_VIEW_MINI_, which ends in an underscore and can serve
        /// as a further prefix. If GAEventPV were declared below this line it would still be null
        /// here, and joining null to a string yields just MINI_.
        /// </summary>
        public static readonly string GAEventPVMini = GAEventPV + "MINI_";
        /// <summary>
        /// This is the control-use prefix: every GAEventCU name below is CONTROL_USE_ followed by
        /// its own suffix.
        /// </summary>
        public static readonly string GAEventCU = "CONTROL_USE_";
        /// <summary>
        /// PAGE_VIEW_ plus SETTINGS gives PAGE_VIEW_SETTINGS. Unlike the mini prefix it has no
        /// trailing underscore, so it is a complete name.
        /// </summary>
        public static readonly string GAEventPVSettings = GAEventPV + "SETTINGS";
        public static readonly string GAEventPVCredentialsDialog = GAEventPV + "CREDENTIALSDIALOG";
        public static readonly string GAEventPVAboutDialog = GAEventPV + "ABOUTDIALOG";
        public static readonly string GAEventPVAskTellDialog = GAEventPV + "ASKTELLDIALOG";
        public static readonly string GAEventCUMainViewMenuButton = GAEventCU + "MAINVIEW_MENU_BUTTON";
        public static readonly string GAEventCUMainViewMenuLogout = GAEventCU + "MAINVIEW_MENU_LOGOUT";
        public static readonly string GAEventCUMainViewMenuFAQ = GAEventCU + "MAINVIEW_MENU_FAQ";
        public static readonly string GAEventCUMainViewMenuSettings = GAEventCU + "MAINVIEW_MENU_SETTINGS";
        public static readonly string GAEventCUMainViewMenuSearch = GAEventCU + "MAINVIEW_MENU_SEARCH";
        /// <summary>
        /// This second-level prefix, CONTROL_USE_SETTINGS_, is extended by the names that follow.
        /// For example, GAEventCUSettingsHelpButton becomes CONTROL_USE_SETTINGS_HELP_BUTTON. It
        /// must stay above them for the same initialization-order reason.
        /// </summary>
        public static readonly string GAEventCUSettings = GAEventCU + "SETTINGS_";
        public static readonly string GAEventCUSettingsHelpButton = GAEventCUSettings + "HELP_BUTTON";
        public static readonly string GAEventCUSettingsUsernameLink = GAEventCUSettings + "USERNAME_LINK";
        public static readonly string GAEventCUSettingsAboutButton = GAEventCUSettings + "ABOUT_BUTTON";
        public static readonly string GAEventCUSettingsTOSHelpButton = GAEventCUSettings + "TOS_HELP_BUTTON";
        public static readonly string GAEventCUSettingsACHelpButton = GAEventCUSettings + "AC_HELP_BUTTON";
        public static readonly string GAEventCUSettingsUpdateSoftwareButton = GAEventCUSettings + "UPDATESOFTWARE_BUTTON";
        public static readonly string GAEventCUSettingsUpdateConfigButton = GAEventCUSettings + "UPDATECONFIG_BUTTON";
        public static readonly string GAEventCUSettingsResetConfigButton = GAEventCUSettings + "RESETCONFIG_BUTTON";
        /// <summary>
        /// From here on the names go back to the plain CONTROL_USE_ prefix, for example
        /// CONTROL_USE_CAPTCHA_TOIMAGE_LINK.
        /// </summary>
        public static readonly string GAEventCUCaptchaToImageLink = GAEventCU + "CAPTCHA_TOIMAGE_LINK";
        public static readonly string GAEventCUCaptchaToTextLink = GAEventCU + "CAPTCHA_TOTEXT_LINK";
        public static readonly string GAEventCUCaptchaRetryDLLink = GAEventCU + "CAPTCHA_RETRYDL_LINK";
        public static readonly string GAEventCUCaptchaCancelButton = GAEventCU + "CAPTCHA_CANCEL_BUTTON";
        public static readonly string GAEventCUCaptchaConnectButton = GAEventCU + "CAPTCHA_CONNECT_BUTTON";
        public static readonly string GAEventCUGoingOfflineCancelButton = GAEventCU + "GOINGOFFLINE_CANCEL_BUTTON";
        public static readonly string GAEventCUGoingOnlineCancelButton = GAEventCU + "GOINGONLINE_CANCEL_BUTTON";
        public static readonly string GAEventCUGoOfflineFailedContactUsButton = GAEventCU + "GOOFFLINEFAILED_CONTACTUS_BUTTON";
        public static readonly string GAEventCUGoOfflineFailedRetryButton = GAEventCU + "GOOFFLINEFAILED_RETRY_BUTTON";
        public static readonly string GAEventCUGoOnlineFailedContactUsButton = GAEventCU + "GOONLINEFAILED_CONTACTUS_BUTTON";
        public static readonly string GAEventCUGoOnlineFailedRetryButton = GAEventCU + "GOONLINEFAILED_RETRY_BUTTON";
        public static readonly string GAEventCUOnlineSecureButton = GAEventCU + "ONLINE_SECURE_BUTTON";
        public static readonly string GAEventCUWiFiAvailableConnectButton = GAEventCU + "WIFIAVAILABLE_CONNECT_BUTTON";
        /// <summary>
        /// The mini variants put MINI_ after the control-use prefix, giving CONTROL_USE_MINI_...,
        /// rather than building on GAEventPVMini, which is a page-view prefix.
        /// </summary>
        public static readonly string GAEventCUMiniWiFiAvailableConnectButton = GAEventCU + "MINI_WIFIAVAILABLE_CONNECT_BUTTON";
        public static readonly string GAEventCUMiniOnlineSecureButton = GAEventCU + "MINI_ONLINE_SECURE_BUTTON";
        public static readonly string GAEventCUTrayIconOpenApp = GAEventCU + "TRAYICON_OPENAPP";
        public static readonly string GAEventCUTrayMenuConnect = GAEventCU + "TRAY_MENU_CONNECT";
        /// <summary>
        /// This is named Logout while the matching tray UI event above is
        /// UIEventTrayMenuDisconnect. The two families are named independently, so match them by
        /// meaning, not by field name.
        /// </summary>
        public static readonly string GAEventCUTrayMenuLogout = GAEventCU + "TRAY_MENU_LOGOUT";
        public static readonly string GAEventCUTrayMenuOpenApp = GAEventCU + "TRAY_MENU_OPENAPP";
        public static readonly string GAEventCUTrayMenuSearch = GAEventCU + "TRAY_MENU_SEARCH";
        public static readonly string GAEventCUTrayMenuAbout = GAEventCU + "TRAY_MENU_ABOUT";
        public static readonly string GAEventCUTrayMenuSettings = GAEventCU + "TRAY_MENU_SETTINGS";
        public static readonly string GAEventCUTrayMenuContactUs = GAEventCU + "TRAY_MENU_CONTACTUS";
        public static readonly string GAEventCUTrayMenuExit = GAEventCU + "TRAY_MENU_EXIT";
    }
}
