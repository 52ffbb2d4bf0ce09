/*
 * Runs the tray icon, its context menu and a borderless popup window that fades in at the
 * bottom-right of the primary screen, holds, then fades out. Pop and Spin set the popup's text,
 * button and spinner, then start a thread-pool timer whose callback marshals each 50 ms tick onto
 * the UI thread through Program.Invoke. The tick reads the shared fields Dismissing,
 * CurrentPopFullyShown, LastPopOperation, HasMouse and Success, and writes opacity through
 * OpacityHack. Menu items forward to Program.MainView or UiForm, log a reason through Bal and
 * usually force a dismissal. UpdateData copies MainView's labels, progress and VPN state into the
 * menu, tooltip, popup and icon.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using winboingo.Properties;
using System.Diagnostics;
using Microsoft.Win32;
using System.Drawing;

namespace winboingo {
    /// <summary>
    /// Subclasses DraviniaForm, whose Exit control is wired in InitializeComponent to a forced
    /// dismissal of the popup.
    /// </summary>
    class MainNotifyIcon : DraviniaForm {

        IContainer components;
        NotifyIcon notifyIcon;
        ContextMenuStrip notifyContextMenu;
        ToolStripMenuItem statusToolStripMenuItem;
        ToolStripMenuItem logoutToolStripMenuItem;
        ToolStripSeparator toolStripSeparator1;
        ToolStripMenuItem openDraviniaWiFiToolStripMenuItem;
        ToolStripSeparator toolStripSeparator2;
        ToolStripMenuItem exitToolStripMenuItem;
        ToolStripMenuItem mapsToolStripMenuItem;
        ToolStripSeparator toolStripSeparator3;
        ToolStripMenuItem aboutBoxToolStripMenuItem;
        ToolStripMenuItem helpToolStripMenuItem;
        PictureBox Spinner;
        DraviniaButton buttonBalloon;
        Label BalloonTitle;
        Label BalloonMessage;
        ToolStripMenuItem accountToolStripMenuItem;
        ToolStripMenuItem vpnActionToolStripMenuItem;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // From Designer:

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.notifyContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.statusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.logoutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.vpnActionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.openDraviniaWiFiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mapsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.accountToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutBoxToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.BalloonTitle = new System.Windows.Forms.Label();
            this.Spinner = new System.Windows.Forms.PictureBox();
            this.buttonBalloon = new winboingo.DraviniaButton();
            this.BalloonMessage = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.Exit)).BeginInit();
            this.notifyContextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Spinner)).BeginInit();
            this.SuspendLayout();
            // 
            // Exit
            // 
            this.Exit.Location = new System.Drawing.Point(213, 8);
            this.Exit.Click += new System.EventHandler(this.DismissNotification);
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.notifyContextMenu;
            this.notifyIcon.Icon = global::winboingo.Properties.Resources.Dravinia;
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseDown += new System.Windows.Forms.MouseEventHandler(this.NotifyMouseDown);
            // 
            // notifyContextMenu
            // 
            this.notifyContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusToolStripMenuItem,
            this.toolStripSeparator1,
            this.logoutToolStripMenuItem,
            this.vpnActionToolStripMenuItem,
            this.toolStripSeparator2,
            this.openDraviniaWiFiToolStripMenuItem,
            this.mapsToolStripMenuItem,
            this.toolStripSeparator3,
            this.accountToolStripMenuItem,
            this.aboutBoxToolStripMenuItem,
            this.helpToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.notifyContextMenu.Name = "notifyContextMenu";
            this.notifyContextMenu.Size = new System.Drawing.Size(200, 242);
            this.notifyContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.CheckContextMenuItems);
            // 
            // statusToolStripMenuItem
            // 
            this.statusToolStripMenuItem.Enabled = false;
            this.statusToolStripMenuItem.Name = "statusToolStripMenuItem";
            this.statusToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(196, 6);
            // 
            // logoutToolStripMenuItem
            // 
            this.logoutToolStripMenuItem.Name = "logoutToolStripMenuItem";
            this.logoutToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.logoutToolStripMenuItem.Click += new System.EventHandler(this.MainViewConnectAction);
            // 
            // vpnActionToolStripMenuItem
            // 
            this.vpnActionToolStripMenuItem.Name = "vpnActionToolStripMenuItem";
            this.vpnActionToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.vpnActionToolStripMenuItem.Click += new System.EventHandler(this.MainViewVPNAction);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(196, 6);
            // 
            // openDraviniaWiFiToolStripMenuItem
            // 
            this.openDraviniaWiFiToolStripMenuItem.Name = "openDraviniaWiFiToolStripMenuItem";
            this.openDraviniaWiFiToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.openDraviniaWiFiToolStripMenuItem.Text = global::winboingo.Properties.Resources.ICON_MENU_OPEN_APP;
            this.openDraviniaWiFiToolStripMenuItem.Click += new System.EventHandler(this.ManualShowConnectTab);
            // 
            // mapsToolStripMenuItem
            // 
            this.mapsToolStripMenuItem.Name = "mapsToolStripMenuItem";
            this.mapsToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.mapsToolStripMenuItem.Text = "Search for Hotspots";
            this.mapsToolStripMenuItem.Click += new System.EventHandler(this.ManualShowMapsTab);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(196, 6);
            // 
            // accountToolStripMenuItem
            // 
            this.accountToolStripMenuItem.Name = "accountToolStripMenuItem";
            this.accountToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.accountToolStripMenuItem.Text = "Account";
            this.accountToolStripMenuItem.Click += new System.EventHandler(this.ManualShowAccountTab);
            // 
            // aboutBoxToolStripMenuItem
            // 
            this.aboutBoxToolStripMenuItem.Name = "aboutBoxToolStripMenuItem";
            this.aboutBoxToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.aboutBoxToolStripMenuItem.Text = global::winboingo.Properties.Resources.ICON_MENU_ABOUT;
            this.aboutBoxToolStripMenuItem.Click += new System.EventHandler(this.ShowAboutBox);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.helpToolStripMenuItem.Text = global::winboingo.Properties.Resources.ICON_MENU_HELP;
            this.helpToolStripMenuItem.Click += new System.EventHandler(this.ManualShowHelpTab);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.exitToolStripMenuItem.Text = global::winboingo.Properties.Resources.ICON_MENU_EXIT;
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.ExitApplication);
            // 
            // BalloonTitle
            // 
            this.BalloonTitle.BackColor = System.Drawing.Color.Transparent;
            this.BalloonTitle.Font = new System.Drawing.Font("Verdana", 17F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.BalloonTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(213)))), ((int)(((byte)(43)))), ((int)(((byte)(30)))));
            this.BalloonTitle.Location = new System.Drawing.Point(12, 65);
            this.BalloonTitle.Name = "BalloonTitle";
            this.BalloonTitle.Size = new System.Drawing.Size(236, 23);
            this.BalloonTitle.TabIndex = 1;
            this.BalloonTitle.Text = "label1";
            this.BalloonTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Spinner
            // 
            this.Spinner.BackColor = System.Drawing.Color.Transparent;
            this.Spinner.Image = global::winboingo.Properties.Resources.Spinner2;
            this.Spinner.Location = new System.Drawing.Point(35, 93);
            this.Spinner.Name = "Spinner";
            this.Spinner.Size = new System.Drawing.Size(190, 22);
            this.Spinner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.Spinner.TabIndex = 5;
            this.Spinner.TabStop = false;
            this.Spinner.Visible = false;
            // 
            // buttonBalloon
            // 
            this.buttonBalloon.BackColor = System.Drawing.Color.Transparent;
            this.buttonBalloon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.buttonBalloon.FlatAppearance.BorderSize = 0;
            this.buttonBalloon.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.buttonBalloon.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.buttonBalloon.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonBalloon.Font = new System.Drawing.Font("Arial", 17F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.buttonBalloon.ForeColor = System.Drawing.Color.White;
            this.buttonBalloon.Location = new System.Drawing.Point(35, 101);
            this.buttonBalloon.Margin = new System.Windows.Forms.Padding(0);
            this.buttonBalloon.Name = "buttonBalloon";
            this.buttonBalloon.Size = new System.Drawing.Size(190, 32);
            this.buttonBalloon.TabIndex = 6;
            this.buttonBalloon.UseVisualStyleBackColor = false;
            this.buttonBalloon.Click += new System.EventHandler(this.RaiseClick);
            // 
            // BalloonMessage
            // 
            this.BalloonMessage.BackColor = System.Drawing.Color.Transparent;
            this.BalloonMessage.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.BalloonMessage.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(132)))), ((int)(((byte)(132)))), ((int)(((byte)(132)))));
            this.BalloonMessage.Location = new System.Drawing.Point(12, 120);
            this.BalloonMessage.Name = "BalloonMessage";
            this.BalloonMessage.Size = new System.Drawing.Size(236, 23);
            this.BalloonMessage.TabIndex = 7;
            this.BalloonMessage.Text = "BUBBLE_PROGRESS";
            this.BalloonMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.BalloonMessage.Visible = false;
            // 
            // MainNotifyIcon
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = global::winboingo.Properties.Resources.NotifyWindow;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(260, 160);
            this.Controls.Add(this.BalloonMessage);
            this.Controls.Add(this.Spinner);
            this.Controls.Add(this.buttonBalloon);
            this.Controls.Add(this.BalloonTitle);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainNotifyIcon";
            this.Opacity = 0D;
            this.ShowInTaskbar = false;
            this.Controls.SetChildIndex(this.Exit, 0);
            this.Controls.SetChildIndex(this.BalloonTitle, 0);
            this.Controls.SetChildIndex(this.buttonBalloon, 0);
            this.Controls.SetChildIndex(this.Spinner, 0);
            this.Controls.SetChildIndex(this.BalloonMessage, 0);
            ((System.ComponentModel.ISupportInitialize)(this.Exit)).EndInit();
            this.notifyContextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Spinner)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Fade-in and fade-out each take 500 ms, and a fully shown popup holds for 15 s before
        /// fading out.
        /// </summary>
        readonly TimeSpan FadeInTime = new TimeSpan(0, 0, 0, 0, 500);
        readonly TimeSpan HoldTime = new TimeSpan(0, 0, 0, 15);
        readonly TimeSpan FadeOutTime = new TimeSpan(0, 0, 0, 0, 500);

        internal MainNotifyIcon()
        {
            this.Moveable = false;
            this.Closeable = false;
            this.InitializeComponent();
            // The timer is created stopped; only Pop and DismissNotification start it.
            this.PopAnimationTimer = new System.Threading.Timer(PopAnimationTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Lets the popup appear without taking focus from the window the user is working in.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams p = base.CreateParams;
                // Adds two extended window-style bits on top of whatever the base form requests,
                // keeping the base flags.
                p.ExStyle |= (0x00000080 | 0x00000008);
                return p;
            }
        }

        /// <summary>
        /// Returns silently when Program.Notify is off or the connect view is already up. The
        /// scan-list reason is reported only after a popup was actually requested, and only when
        /// one is given.
        /// </summary>
        internal void Pop(string balloonTitleText, string balloonButtonText, string balUiReason, Program.ZeroAction onClick, bool isSuccess)
        {
            if (!Program.Notify)
            {
                return;
            }
            if (UiForm.IsConnectUp())
            {
                return;
            }
            Pop(balloonTitleText, balloonButtonText, onClick, isSuccess);
            if (balUiReason != null)
            {
                Bal.ReportUiReasonScanList(balUiReason);
            }
        }

        internal void Spin()
        {
            // A null button text hides the button and shows the spinner, and a visible spinner
            // keeps the hold clock from running out. The spinner popup therefore stays up until it
            // is dismissed or replaced by another Pop.
            Pop(winboingo.Properties.Resources.BUBBLE_SPINNER_TITLE, null, delegate { }, false);
        }

        void Pop(string balloonTitleText, string balloonButtonText, Program.ZeroAction onClick, bool isSuccess)
        {
            Trace.TraceInformation("Popping Notification");
            Program.Invoke(delegate
            {
                this.WindowState = FormWindowState.Normal;
                Rectangle workArea = Screen.PrimaryScreen.WorkingArea;
                // Places the window 20 px in from the work area's bottom-right corner. For
                // example, a 1920x1040 work area at (0,0) and a 260x160 window give (1920-280,
                // 1040-180) = (1640, 860).
                this.Location = Point.Add(workArea.Location, Size.Subtract(workArea.Size, Size.Add(this.Size, new Size(20, 20))));
                BalloonTitle.Text = balloonTitleText;
                buttonBalloon.ClickedCallback = onClick;
                buttonBalloon.Text = balloonButtonText ?? "";
                buttonBalloon.Visible = balloonButtonText != null;
                // The spinner is shown exactly when there is no button, so the two share the same
                // spot.
                Spinner.Visible = !buttonBalloon.Visible;
                // Show
                Dismissing = false;
                // Set before UpdateData, which overwrites the title with MainView's cycle message
                // only for non-success popups.
                Success = isSuccess;
                UpdateData();
                // Fade-in opacity is measured from this moment.
                LastPopOperation = DateTime.Now;
                // Starts immediately and ticks every 50 ms; this also restarts a fade already in
                // progress.
                PopAnimationTimer.Change(new TimeSpan(), new TimeSpan(0, 0, 0, 0, 50));
                Trace.TraceInformation("Notification timer started");
            }
            );
        }

        private void DismissNotification(object sender, EventArgs e)
        {
            DismissNotification(true);
        }

        /// <summary>
        /// A success popup ignores non-forced dismissals; passing true dismisses it anyway.
        /// </summary>
        internal void DismissNotification(bool dismissSuccess)
        {
            if (Success && !dismissSuccess)
            {
                return;
            }
            Trace.TraceInformation("Dismissing Notification");
            Program.Invoke(delegate
            {
                // Hide to zero
                Dismissing = true;
                // The next tick sees Dismissing and drops opacity to zero at once, with no gradual
                // fade.
                PopAnimationTimer.Change(new TimeSpan(), new TimeSpan(0, 0, 0, 0, 50));
            });
        }

        /// <summary>
        /// Opacity writes can throw Win32Exception. The stored value changes only when the write
        /// succeeds, so the getter reports the opacity actually applied. Bugged makes the trace log
        /// only the transitions between failing and working.
        /// </summary>
        double OpacityHack
        {
            get
            {
                return OpacityHackValue;
            }
            set
            {
                try
                {
                    this.Opacity = value;
                    // Only update if it doesn't fail
                    OpacityHackValue = value;
                    if (Bugged)
                    {
                        Bugged = false;
                        Trace.TraceInformation("Opacity got better, set to {0}", value);
                    }
                }
                catch (Win32Exception)
                {
                    if (!Bugged)
                    {
                        Bugged = true;
                        Trace.TraceInformation("Exception setting opacity to {0}", value);
                    }
                }
            }
        }

        /// <summary>
        /// Set by a dismissal; while true, every tick tries to hide the window.
        /// </summary>
        bool Dismissing;
        /// <summary>
        /// True from the end of fade-in until the window is fully hidden.
        /// </summary>
        bool CurrentPopFullyShown;
        /// <summary>
        /// Start of fade-in, then, once fully shown, start of the hold period; the hold checks keep
        /// pushing it forward.
        /// </summary>
        DateTime LastPopOperation;
        bool HasMouse;
        readonly System.Threading.Timer PopAnimationTimer;
        /// <summary>
        /// Whether the current popup reports success, which protects it from non-forced dismissals.
        /// </summary>
        bool Success;
        double OpacityHackValue;
        bool Bugged;

        /// <summary>
        /// Runs on a thread-pool thread. Fade-in sets opacity to elapsed / 500 ms, capped at 1, so
        /// 250 ms in gives 0.5. Reaching 1 resets LastPopOperation so the 15 s hold counts from
        /// there. Mouse hover or a visible spinner keeps resetting the clock. After the hold,
        /// opacity is 1 - (elapsed - 15 s) / 500 ms, so 15.25 s gives 0.5 and 15.5 s gives 0, which
        /// stops the timer.
        /// </summary>
        void PopAnimationTimerCallback(object o)
        {
            try
            {
                Program.Invoke(delegate
                {
                    // Do not lock, just assume that Dismissing, CurrentPopFullyShown cannot change while animating
                    if (Dismissing)
                    {
                        // Fade-out
                        OpacityHack = 0;
                        // Reads back the stored value: if the write failed it is still nonzero,
                        // and the timer keeps running to retry on the next tick.
                        if (OpacityHack == 0)
                        {
                            PopAnimationTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            CurrentPopFullyShown = false;
                        }
                        return;
                    }
                    if (!CurrentPopFullyShown)
                    {
                        // Fade-in
                        OpacityHack = Math.Min((DateTime.Now - LastPopOperation).TotalMilliseconds / FadeInTime.TotalMilliseconds, 1.0);
                        // The Math.Min cap makes exactly 1.0 reachable, so this equality check
                        // does end the fade-in.
                        if (OpacityHack == 1)
                        {
                            // Fade-in complete
                            CurrentPopFullyShown = true;
                            LastPopOperation = DateTime.Now;
                            Trace.TraceInformation("fade-in complete");
                            Bal.ReportUiReason("POP_NOTIFYWINDOW_FADEIN");
                        }
                    }
                    else
                    {
                        if (UserIdle())
                        {
                            // Wait indefinitely if user is idle
                            LastPopOperation = DateTime.Now;
                            return;
                        }
                        if (HasMouse)
                        {
                            // Wait indefinitely while the mouse is over the window
                            LastPopOperation = DateTime.Now;
                            return;
                        }
                        if (Spinner.Visible)
                        {
                            // Wait indefinitely while spinner is visible
                            LastPopOperation = DateTime.Now;
                            return;
                        }
                        if (!Spinner.Visible && DateTime.Now - LastPopOperation >= HoldTime)
                        {
                            // Fade-out
                            OpacityHack = 1.0 - Math.Min((DateTime.Now - LastPopOperation - HoldTime).TotalMilliseconds / FadeOutTime.TotalMilliseconds, 1.0);
                            if (OpacityHack == 0)
                            {
                                // Fade-out complete
                                PopAnimationTimer.Change(Timeout.Infinite, Timeout.Infinite);
                                CurrentPopFullyShown = false;
                                Trace.TraceInformation("fade-out complete");
                                Bal.ReportUiReason("POP_NOTIFYWINDOW_FADEOUT");
                            }
                        }
                    }
                });
            }
            catch (InvalidOperationException x)
            {
                // The marshalled call failed, so the timer is stopped to keep it from firing into
                // the same failure every 50 ms.
                Trace.TraceInformation("(expected) InvalidOperation in PopAnimationTimer: {0}", x);
                PopAnimationTimer.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }
        }

        bool UserIdle()
        {
            return false;
        }

        /// <summary>
        /// Hovering a fully shown popup brings it back to full opacity even mid fade-out and
        /// restarts the hold clock. During fade-in or a dismissal, only HasMouse changes.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            HasMouse = true;
            if (CurrentPopFullyShown && !Dismissing)
            {
                LastPopOperation = DateTime.Now;
                OpacityHack = 1;
            }
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            HasMouse = false;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Called from Pop on the UI thread to copy MainView's state into the tray. A null connect
        /// label hides that menu item and the separator above it. The progress line shows only
        /// alongside the spinner and only when ProgressMax is positive.
        /// </summary>
        internal void UpdateData()
        {
            statusToolStripMenuItem.Text = Program.MainView.StatusLabel;
            logoutToolStripMenuItem.Visible = Program.MainView.ConnectActionLabel != null;
            toolStripSeparator1.Visible = Program.MainView.ConnectActionLabel != null;
            logoutToolStripMenuItem.Text = Program.MainView.ConnectActionLabel ?? "";
            vpnActionToolStripMenuItem.Visible = Program.MainView.VPNActionLabel != null;
            vpnActionToolStripMenuItem.Text = Program.MainView.VPNActionLabel ?? "";
            notifyIcon.Text = Program.MainView.TooltipLabel;
            if (!Success && Program.MainView.CycleMessage != null)
            {
                BalloonTitle.Text = Program.MainView.CycleMessage;
            }
            // BUBBLE_PROGRESS is formatted with the progress value and the maximum as its two
            // arguments.
            BalloonMessage.Text = String.Format(winboingo.Properties.Resources.BUBBLE_PROGRESS, Program.MainView.ProgressValue, Program.MainView.ProgressMax);
            BalloonMessage.Visible = Spinner.Visible && Program.MainView.ProgressMax > 0;
            // each resource read is a new icon: free the one it replaces
            Icon previousIcon = notifyIcon.Icon;
            notifyIcon.Icon = Program.MainView.VPNState == MainView.VPN.CONNECTED ? winboingo.Properties.Resources.vpn : winboingo.Properties.Resources.Dravinia;
            previousIcon.Dispose();
        }

        private void MainViewVPNAction(object sender, EventArgs e)
        {
            Bal.ReportUiReason("MENU_VPN");
            Program.MainView.VpnAction();
            DismissNotification(true);
        }

        private void MainViewConnectAction(object sender, EventArgs e)
        {
            Bal.ReportUiReason("MENU_CONNECT");
            Program.MainView.ConnectAction();
            DismissNotification(true);
        }

        private void ManualShowConnectTab(object sender, EventArgs e)
        {
            Bal.ReportUiReason("MENU_OPEN_WIFINDER");
            Program.Invoke(UiForm.ConnectTab);
            DismissNotification(true);
        }

        private void ManualShowAccountTab(object sender, EventArgs e)
        {
            Program.Invoke(() => UiForm.AccountTab("MENU_ACCOUNT", false));
            DismissNotification(true);
        }

        /// <summary>
        /// Unlike the other menu handlers, this calls UiForm.MapTab directly, without
        /// Program.Invoke and without dismissing the popup.
        /// </summary>
        private void ManualShowMapsTab(object sender, EventArgs e)
        {
            UiForm.MapTab("MENU_SEARCH");
        }

        private void ManualShowHelpTab(object sender, EventArgs e)
        {
            Bal.ReportUiReason("MENU_MORE_INFO");
            Program.Invoke(() => UiForm.AccountTab("MENU_MORE_INFO", true));
            DismissNotification(true);
        }

        private void ShowAboutBox(object sender, EventArgs e)
        {
            Bal.ReportUiReason("MENU_ABOUT");
            new AboutForm().Show();
        }

        /// <summary>
        /// The reason is reported synchronously so it is sent before the process kills itself; a
        /// Win32Exception from Kill is swallowed.
        /// </summary>
        private void ExitApplication(object sender, EventArgs e)
        {
            try
            {
                Bal.ReportUiReasonSync("WIFINDER_EXIT");
                Process.GetCurrentProcess().Kill();
            }
            catch (Win32Exception)
            { }
        }

        /// <summary>
        /// Re-raises a click on the popup's button as the form's own Click event.
        /// </summary>
        private void RaiseClick(object sender, EventArgs e)
        {
            OnClick(e);
        }

        /// <summary>
        /// Runs as the menu opens, so the three items track Program.Activated at that moment; the
        /// event is never cancelled, so the menu always opens.
        /// </summary>
        private void CheckContextMenuItems(object sender, CancelEventArgs e)
        {
            logoutToolStripMenuItem.Enabled = Program.Activated;
            mapsToolStripMenuItem.Enabled = Program.Activated;
            helpToolStripMenuItem.Enabled = Program.Activated;
        }

        /// <summary>
        /// Guards NotifyMouseDown against being entered again while it is already running.
        /// </summary>
        bool reentrancy;
        private void NotifyMouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button acts here; the right button opens the context menu through
            // ContextMenuStrip.
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            if (reentrancy)
            {
                return;
            }
            reentrancy = true;
            Bal.ReportUiReason("MANUAL_POP");
            // If the main UI form already exists it is activated first, and then the connect tab
            // is shown and the popup dismissed on the UI thread.
            Form f = UiForm.Get();
            if (f != null)
            {
                f.Activate();
            }
            Program.Invoke(delegate
            {
                UiForm.ConnectTab();
                DismissNotification(true);
            });
            reentrancy = false;
        }
    } // class
} // ns
