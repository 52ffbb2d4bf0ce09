/*
 * Wraps the Windows Forms browser so each GET or POST is stored as a replayable closure. When the
 * last operation fails, the browser either repeats it or goes to a fallback address. A navigation
 * back to the splash page replays the stored operation, and a navigation right after Backspace is
 * cancelled. Load errors arrive in two ways: as an https document of type File in
 * OnDocumentCompleted, and through a COM event sink that CreateSink connects and DetachSink
 * removes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace CaldeRia
{
    /// <summary>
    /// The embedded browser of the main window: GET/POST with a trace line each, a splash page
    /// that restarts the last operation when the user backs up to it, and a fallback URL for
    /// pages that fail to load.
    /// </summary>
    public class WebBrowser2 : WebBrowser
    {
        /// <summary>
        /// Set when the last key pressed was Backspace. It cancels the next navigation once and is
        /// cleared by that cancel or by a click in the document.
        /// </summary>
        private bool _backPressed;
        /// <summary>
        /// True after a normal page load. It allows exactly one replay of the last operation when
        /// an error page follows.
        /// </summary>
        private bool _loadedSomething;
        /// <summary>
        /// The last GET or POST as a closure that traces and navigates again; it does nothing until
        /// the first request and after ShowSplash.
        /// </summary>
        private ZeroAction _lastOp = delegate { };
        /// <summary>
        /// Until ShowSplash is called, a navigation to about:blank counts as backing up to the
        /// splash page.
        /// </summary>
        private Uri _splashPage = new Uri("about:blank");
        /// <summary>
        /// Kept so DetachSink can disconnect the NavigateError sink.
        /// </summary>
        private AxHost.ConnectionPointCookie _cookie;

        /// <summary>
        /// An empty value turns the fallback off.
        /// </summary>
        public string FallbackUrl = "";

        public WebBrowser2()
        {
            // With the WebContext setting false or absent, the page gets no context menu, no
            // browser shortcuts, no drag-and-drop and no script error dialogs.
            if (!Config.GetBoolSetting("WebContext", false))
            {
                IsWebBrowserContextMenuEnabled = false;
                WebBrowserShortcutsEnabled = false;
                AllowWebBrowserDrop = false;
                ScriptErrorsSuppressed = true;
            }
        }

        /// <summary>
        /// The object the page reaches as window.external (null for none)
        /// </summary>
        public object ScriptingObject
        {
            get { return ObjectForScripting; }
            set { ObjectForScripting = value; }
        }

        /// <summary>
        /// The request is stored before it runs, so a replay repeats exactly this URL.
        /// </summary>
        public void NavigateGet(string url)
        {
            _lastOp = delegate
            {
                Trace.TraceInformation("browser instance {0} doing a GET with URL {1}", Name, url);
                Navigate(url);
            };
            _lastOp();
        }

        /// <summary>
        /// Values are escaped but keys are not. For example, {a: "x y", b: "1"} gives
        /// "a=x%20y&amp;b=1".
        /// </summary>
        public void NavigatePost(string url, Dictionary<string, string> formData)
        {
            StringBuilder query = new StringBuilder();
            foreach (KeyValuePair<string, string> data in formData)
            {
                if (query.Length > 0)
                    query.Append('&');
                query.Append(data.Key).Append('=').Append(Uri.EscapeDataString(data.Value));
            }
            NavigatePost(url, query.ToString());
        }

        /// <summary>
        /// The body is ASCII-encoded; escaped form data is already ASCII.
        /// </summary>
        public void NavigatePost(string url, string postData)
        {
            _lastOp = delegate
            {
                Trace.TraceInformation("browser instance {0} doing a POST with URL {1}", Name, url);
                // Need content-type because of .NET bug
                Navigate(url, "", Encoding.ASCII.GetBytes(postData), "Content-Type: application/x-www-form-urlencoded");
            };
            _lastOp();
        }

        /// <summary>
        /// _lastOp is cleared first, so the navigation to the splash page below does not replay the
        /// previous request through OnNavigating.
        /// </summary>
        public void ShowSplash(string splashUrl)
        {
            _lastOp = delegate { };
            _splashPage = new Uri(splashUrl);
            Navigate(_splashPage);
        }

        /// <summary>
        /// Every key press overwrites the flag, so only a Backspace that was the last key pressed
        /// counts.
        /// </summary>
        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            _backPressed = e.KeyCode == Keys.Back;
        }

        protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
        {
            // The Backspace check comes first, so a back navigation is cancelled and never reaches
            // the splash replay.
            if (_backPressed)
            {
                e.Cancel = true;
                _backPressed = false;
            }
            else if (e.Url == _splashPage)
            {
                Trace.TraceInformation("backed up to splash page: restart");
                // The splash navigation itself goes on; the replay starts a new navigation on top
                // of it.
                _lastOp();
            }
            base.OnNavigating(e);
        }

        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            Trace.TraceInformation("browser instance {0} completed doc {1}", Name, e.Url);
            // A click clears a pending Backspace, so a link clicked after a Backspace still
            // navigates.
            Document.Click += delegate { _backPressed = false; };
            // Trace of the two cases: a good page sets _loadedSomething; a first error page clears
            // the flag and replays the request; a second error in a row goes to FallbackUrl.
            if (e.Url.Scheme == "https" && DocumentType == "File")
            {
                // could be an error: try falling back to a worse state
                Trace.TraceInformation("completed to error");
                if (_loadedSomething)
                {
                    // once: if it fails again, fall back
                    _loadedSomething = false;
                    _lastOp();
                }
                else
                    NavigateToFallback(e.Url.ToString());
            }
            else
            {
                _loadedSomething = true;
            }
            base.OnDocumentCompleted(e);
        }

        /// <summary>
        /// Called from EventHelper. Unlike the error-page path, it goes to the fallback at once,
        /// without a retry.
        /// </summary>
        private void OnNavigateError(string url, int statusCode)
        {
            Trace.TraceInformation("couldn't load url: {0} reason: {1}", url, statusCode);
            NavigateToFallback(url);
        }

        private void NavigateToFallback(string failedUrl)
        {
            // Nothing happens when the failing URL is the fallback itself, so a broken fallback
            // does not load itself again and again.
            if (!String.IsNullOrEmpty(FallbackUrl) && failedUrl != FallbackUrl)
                NavigateGet(FallbackUrl);
        }

        protected override void CreateSink()
        {
            base.CreateSink();
            // Connects the extra sink after the base sink, so NavigateError events reach
            // OnNavigateError.
            _cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new EventHelper(this), typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            if (_cookie != null)
            {
                _cookie.Disconnect();
                _cookie = null;
            }
            base.DetachSink();
        }

        /// <summary>
        /// Only NavigateError is declared; the sink gets its calls through IDispatch by DispId.
        /// </summary>
        [ComImport, TypeLibType(TypeLibTypeFlags.FHidden), Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"),
         InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        public interface DWebBrowserEvents2
        {
            [DispId(271)]
            void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object url,
                [In] ref object frame, [In] ref object statusCode, [In, Out] ref bool cancel);
        }

        private class EventHelper : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private readonly WebBrowser2 _browser;

            public EventHelper(WebBrowser2 browser)
            {
                _browser = browser;
            }

            public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
            {
                // The url and statusCode values arrive as objects and are cast to string and int;
                // cancel is left unchanged.
                _browser.OnNavigateError((string)url, (int)statusCode);
            }
        }
    }
}
