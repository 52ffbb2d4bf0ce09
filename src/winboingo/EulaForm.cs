/*
 * Shows web content in WebBrowser2, a browser subclass that can repeat its last request, fall back
 * to another page and block Backspace navigation. EulaForm is a fixed dialog; Pop loads a page
 * from the data directory into it and shows it modally. WebBrowser2 keeps its last GET or POST in
 * LastOp. It repeats that request when the user goes back to the splash page, or when an https
 * load finishes as a local file. Failed loads go to FallbackUrl. Navigation errors come from a COM
 * sink that CreateSink connects to the browser's DWebBrowserEvents2 events and DetachSink
 * disconnects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace winboingo
{
	public class EulaForm : Form
	{
		private IContainer components;
		private Panel panel1;
		private WebBrowser2 webBrowser;

		[System.Diagnostics.DebuggerStepThrough]
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		[System.Diagnostics.DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.webBrowser = new WebBrowser2();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.webBrowser);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(393, 452);
			this.panel1.TabIndex = 1;
			this.panel1.TabStop = true;
			// 
			// webBrowser
			// 
			this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser.Location = new System.Drawing.Point(0, 0);
			this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser.Name = "webBrowser";
			this.webBrowser.Size = new System.Drawing.Size(398, 452);
			this.webBrowser.TabIndex = 0;
			// 
			// EulaForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(393, 452);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EulaForm";
			this.Text = "HELP_DIALOG_TITLE";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		public EulaForm()
		{
			this.InitializeComponent();
			Program.Localize(this);
		}
		
		/// <summary>
		/// Setting Page starts the navigation before ShowDialog runs, and the using block disposes
		/// the form when the dialog closes.
		/// </summary>
		internal static void Pop(String page)
		{
			using (var help = new EulaForm {
				Page = page
			})
				help.ShowDialog();
		}

		private String Page
		{
			set
			{
				webBrowser.NavigateGet(Path.Combine(Program.DataPath, value));
			}
		}
	}
	
	public class WebBrowser2 : WebBrowser
	{
		private bool backPressed;
		private string ForceHtmlValue;

		/// <summary>
		/// Holds the last request so it can be run again. It starts as a no-op and goes back to one
		/// after ShowSplash, so a replay before any GET or POST does nothing.
		/// </summary>
		private Program.ZeroAction LastOp = () => {};
		public WebBrowser2()
		{
			// Unless the WebContext setting is true (default false), the browser has no context
			// menu, no shortcuts and no drag-and-drop, and script errors are not shown.
			if (!Program.GetBoolSetting("WebContext", false))
			{
				IsWebBrowserContextMenuEnabled = false;
				WebBrowserShortcutsEnabled = false;
				AllowWebBrowserDrop = false;
				ScriptErrorsSuppressed = true;
			}
		}
		
		protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
		{
			// Set on every key preview, so it is true only when Backspace was the last key;
			// OnNavigating then cancels the navigation that follows.
			backPressed = e.KeyCode == Keys.Back;
		}
		
		public String ForceHtml
		{
			set
			{
				// Navigating to about:blank triggers OnDocumentCompleted, which writes this HTML
				// into the empty document; setting null only clears the stored value.
				ForceHtmlValue = value;
				if (value != null)
				{
					Navigate("about:blank");
				}
			}
		}
		
		public void NavigateGet(String url)
		{
			LastOp = () => {
				System.Diagnostics.Trace.TraceInformation("browser instance {0} doing a GET with URL {1}", Name, url);
				Navigate(url);
			};
			LastOp();
		}
		
		public void NavigatePost(String url, Dictionary<String, String> formdata)
		{
			LastOp = () => {
				System.Diagnostics.Trace.TraceInformation("browser instance {0} doing a POST with URL {1}", Name, url);
				// Builds key=value pairs joined by '&', escaping only the values. For example,
				// {a:"x y", b:"1"} gives "a=x%20y&b=1", and an empty dictionary sends an empty
				// body.
				var query = "";
				foreach (var data in formdata) {
					if (query != "") query += '&';
					query += data.Key + "=" + Uri.EscapeDataString(data.Value);
				}
				// Need content-type because of .NET bug
				Navigate(url, "", System.Text.Encoding.ASCII.GetBytes(query), "Content-Type: application/x-www-form-urlencoded");
			};
			LastOp();
		}
		
		private Uri SplashPage = new Uri("about:blank");
		public void ShowSplash(String splashurl)
		{
			LastOp = () => {};
			// The splash page does not go into LastOp; instead, a later navigation back to this
			// URI replays whatever GET or POST ran after it.
			SplashPage = new Uri(splashurl);
			Navigate(SplashPage);
		}

		public String FallbackUrl = "";
		protected virtual void OnNavigateError(String url, int statuscode)
		{
			System.Diagnostics.Trace.TraceInformation("couldn't load url: {0} reason: {1}", url, statuscode);
			// Skips the fallback when the fallback URL itself is the one that failed, so a missing
			// fallback page does not loop.
			if (url != FallbackUrl)
				NavigateGet(FallbackUrl);
		}
		
		protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
		{
			if (backPressed) {
				e.Cancel = true;
				backPressed = false;
			} else if (e.Url == SplashPage) {
				System.Diagnostics.Trace.TraceInformation("backed up to splash page: restart");
				LastOp();
			}
			base.OnNavigating(e);
		}
		
		private bool LoadedSomething;
		protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
		{
			System.Diagnostics.Trace.TraceInformation("browser instance {0} completed doc {1}", Name, e.Url.ToString());
			// While ForceHtml is set, every completed document, whatever page was loaded, is
			// overwritten with that HTML.
			if (ForceHtmlValue != null) {
				Document.Write(ForceHtmlValue);
			} else {
				Document.Click += (sender, e1) => backPressed = false;
				// An https URL that completes as a document of type File is treated as a failed
				// load.
				if (e.Url.Scheme == "https" && DocumentType == "File")
				{
					// could be an error: try falling back to a worse state
					System.Diagnostics.Trace.TraceInformation("completed to error");
					// LoadedSomething is cleared before the retry, so a second failure in a row
					// goes to FallbackUrl instead of retrying again.
					if (LoadedSomething) {
						// once: if it fails again, fall back
						LoadedSomething = false;
						LastOp();
					} else {
						NavigateGet(FallbackUrl);
					}
				}
				else
				{
					LoadedSomething = true;
				}
			}
			base.OnDocumentCompleted(e);
		}
		
		private AxHost.ConnectionPointCookie Cookie;
		private WebBrowserEventHelper Helper;
		
		protected override void CreateSink()
		{
			base.CreateSink();
			Helper = new WebBrowserEventHelper(this);
			// Connects Helper to the browser's DWebBrowserEvents2 connection point so that
			// NavigateError events reach OnNavigateError.
			Cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, Helper, typeof(DWebBrowserEvents2));
		}

		protected override void DetachSink()
		{
			if (Cookie != null) {
				Cookie.Disconnect();
				Cookie = null;
			}
			base.DetachSink();
		}
		
		[
			ComImport(),
			TypeLibType(TypeLibTypeFlags.FHidden),
			Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"),
			InterfaceType(ComInterfaceType.InterfaceIsIDispatch)
		]
		public interface DWebBrowserEvents2
		{
			[DispId(271)]
			void NavigateError(
				[In,MarshalAs(UnmanagedType.IDispatch)] object pDisp,
				[In] ref object URL,
				[In] ref object frame,
				[In] ref object statusCode,
				[In, Out] ref bool cancel);
		}
		
		private class WebBrowserEventHelper : StandardOleMarshalObject, DWebBrowserEvents2
		{
			private readonly WebBrowser2 Parent;
			
			public WebBrowserEventHelper(WebBrowser2 parent)
			{
				this.Parent = parent;
			}
			
			public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
			{
				// Casts the COM arguments to a string URL and an int status code before passing
				// them to the browser.
				Parent.OnNavigateError((String)url, (int)statusCode);
			}
		}
	}
}
