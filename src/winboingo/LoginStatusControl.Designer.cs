using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using winboingo.Properties;

namespace winboingo {
    public partial class LoginStatusControl {
        private IContainer components;
        private WebBrowser2 webBrowserConnectMessage;
        private Label labelConnectMessage;
        private DraviniaButton buttonConnect;
        private PictureBox Spinner;
        private DraviniaButton buttonVpn;
        private FlowLayoutPanel buttonsPanel;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.labelConnectMessage = new System.Windows.Forms.Label();
            this.webBrowserConnectMessage = new winboingo.WebBrowser2();
            this.Spinner = new System.Windows.Forms.PictureBox();
            this.buttonConnect = new winboingo.DraviniaButton();
            this.buttonVpn = new winboingo.DraviniaButton();
            this.buttonsPanel = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.Spinner)).BeginInit();
            this.buttonsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelConnectMessage
            // 
            this.labelConnectMessage.Font = new System.Drawing.Font("Verdana", 12F);
            this.labelConnectMessage.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.labelConnectMessage.Location = new System.Drawing.Point(40, 33);
            this.labelConnectMessage.Name = "labelConnectMessage";
            this.labelConnectMessage.Size = new System.Drawing.Size(313, 118);
            this.labelConnectMessage.TabIndex = 0;
            this.labelConnectMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // webBrowserConnectMessage
            // 
            this.webBrowserConnectMessage.AllowWebBrowserDrop = false;
            this.webBrowserConnectMessage.IsWebBrowserContextMenuEnabled = false;
            this.webBrowserConnectMessage.Location = new System.Drawing.Point(40, 33);
            this.webBrowserConnectMessage.Name = "webBrowserConnectMessage";
            this.webBrowserConnectMessage.ScriptErrorsSuppressed = true;
            this.webBrowserConnectMessage.Size = new System.Drawing.Size(313, 118);
            this.webBrowserConnectMessage.TabIndex = 2;
            this.webBrowserConnectMessage.Visible = false;
            this.webBrowserConnectMessage.WebBrowserShortcutsEnabled = false;
            // 
            // Spinner
            // 
            this.Spinner.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.Spinner.Image = global::winboingo.Properties.Resources.Spinner2;
            this.Spinner.Location = new System.Drawing.Point(280, 291);
            this.Spinner.Name = "Spinner";
            this.Spinner.Size = new System.Drawing.Size(30, 30);
            this.Spinner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.Spinner.TabIndex = 3;
            this.Spinner.TabStop = false;
            // 
            // buttonConnect
            // 
            this.buttonConnect.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.buttonConnect.FlatAppearance.BorderSize = 0;
            this.buttonConnect.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.buttonConnect.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.buttonConnect.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonConnect.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonConnect.ForeColor = System.Drawing.Color.White;
            this.buttonConnect.Location = new System.Drawing.Point(192, 4);
            this.buttonConnect.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(164, 42);
            this.buttonConnect.TabIndex = 1;
            this.buttonConnect.UseVisualStyleBackColor = true;
            this.buttonConnect.Click += new System.EventHandler(this.MainViewConnectAction);
            // 
            // buttonVpn
            // 
            this.buttonVpn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.buttonVpn.FlatAppearance.BorderSize = 0;
            this.buttonVpn.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.buttonVpn.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.buttonVpn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonVpn.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold);
            this.buttonVpn.ForeColor = System.Drawing.Color.White;
            this.buttonVpn.Location = new System.Drawing.Point(20, 4);
            this.buttonVpn.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.buttonVpn.Name = "buttonVpn";
            this.buttonVpn.Size = new System.Drawing.Size(164, 42);
            this.buttonVpn.TabIndex = 4;
            this.buttonVpn.UseVisualStyleBackColor = true;
            this.buttonVpn.Visible = false;
            this.buttonVpn.Click += new System.EventHandler(this.MainViewVpnAction);
            // 
            // buttonsPanel
            // 
            this.buttonsPanel.Controls.Add(this.buttonConnect);
            this.buttonsPanel.Controls.Add(this.buttonVpn);
            this.buttonsPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.buttonsPanel.Location = new System.Drawing.Point(12, 344);
            this.buttonsPanel.Name = "buttonsPanel";
            this.buttonsPanel.Size = new System.Drawing.Size(360, 50);
            this.buttonsPanel.TabIndex = 5;
            // 
            // LoginStatusControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Transparent;
            this.BackgroundImage = global::winboingo.Properties.Resources.connect_backdrop;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.Controls.Add(this.buttonsPanel);
            this.Controls.Add(this.labelConnectMessage);
            this.Controls.Add(this.Spinner);
            this.Controls.Add(this.webBrowserConnectMessage);
            this.Name = "LoginStatusControl";
            this.Size = new System.Drawing.Size(396, 413);
            ((System.ComponentModel.ISupportInitialize)(this.Spinner)).EndInit();
            this.buttonsPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
