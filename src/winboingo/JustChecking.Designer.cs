using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace winboingo
{
    partial class JustChecking
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkBoxAuto = new System.Windows.Forms.CheckBox();
            this.checkBoxClickThrough = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.innerFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.labelHeader = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.buttonAcceptHelp = new DraviniaButton();
            this.buttonAutoconnectHelp = new DraviniaButton();
            this.buttonCancel = new DraviniaButton();
            this.buttonContinue = new DraviniaButton();
            this.flowLayoutPanel2.SuspendLayout();
            this.innerFlowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBoxAuto
            // 
            this.checkBoxAuto.AutoSize = true;
            this.checkBoxAuto.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxAuto.Font = new System.Drawing.Font("Verdana", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.checkBoxAuto.Location = new System.Drawing.Point(3, 309);
            this.checkBoxAuto.Margin = new System.Windows.Forms.Padding(3, 6, 0, 3);
            this.checkBoxAuto.Name = "checkBoxAuto";
            this.checkBoxAuto.Size = new System.Drawing.Size(174, 17);
            this.checkBoxAuto.TabIndex = 1;
            this.checkBoxAuto.Text = "FREE_PERMISSION_AUTO";
            this.checkBoxAuto.UseVisualStyleBackColor = false;
            // 
            // checkBoxClickThrough
            // 
            this.checkBoxClickThrough.AutoSize = true;
            this.checkBoxClickThrough.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxClickThrough.Checked = true;
            this.checkBoxClickThrough.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxClickThrough.Font = new System.Drawing.Font("Verdana", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.checkBoxClickThrough.Location = new System.Drawing.Point(3, 283);
            this.checkBoxClickThrough.Margin = new System.Windows.Forms.Padding(3, 11, 0, 3);
            this.checkBoxClickThrough.Name = "checkBoxClickThrough";
            this.checkBoxClickThrough.Size = new System.Drawing.Size(166, 17);
            this.checkBoxClickThrough.TabIndex = 2;
            this.checkBoxClickThrough.Text = "FREE_PERMISSION_TOS";
            this.checkBoxClickThrough.UseVisualStyleBackColor = false;
            this.checkBoxClickThrough.CheckedChanged += new System.EventHandler(ToggleAccept);
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.innerFlowLayoutPanel);
            this.flowLayoutPanel2.Controls.Add(this.checkBoxClickThrough);
            this.flowLayoutPanel2.Controls.Add(this.buttonAcceptHelp);
            this.flowLayoutPanel2.Controls.Add(this.checkBoxAuto);
            this.flowLayoutPanel2.Controls.Add(this.buttonAutoconnectHelp);
            this.flowLayoutPanel2.Controls.Add(this.buttonCancel);
            this.flowLayoutPanel2.Controls.Add(this.buttonContinue);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(17, 12);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(362, 401);
            this.flowLayoutPanel2.TabIndex = 8;
            // 
            // innerFlowLayoutPanel
            // 
            this.innerFlowLayoutPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.innerFlowLayoutPanel.Controls.Add(this.labelHeader);
            this.innerFlowLayoutPanel.Controls.Add(this.linkLabel1);
            this.innerFlowLayoutPanel.Location = new System.Drawing.Point(8, 17);
            this.innerFlowLayoutPanel.Margin = new System.Windows.Forms.Padding(8,17,8,8);
            this.innerFlowLayoutPanel.Name = "innerFlowLayoutPanel";
            this.innerFlowLayoutPanel.Size = new System.Drawing.Size(351, 247);
            this.innerFlowLayoutPanel.TabIndex = 9;
            // 
            // labelHeader
            // 
            this.labelHeader.AutoSize = true;
            this.labelHeader.BackColor = System.Drawing.Color.Transparent;
            this.labelHeader.Font = new System.Drawing.Font("Arial", 15F);
            this.labelHeader.ForeColor = System.Drawing.Color.FromArgb(213, 43, 30);
            this.labelHeader.Location = new System.Drawing.Point(0, 0);
            this.labelHeader.Margin = new System.Windows.Forms.Padding(0);
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.Padding = new System.Windows.Forms.Padding(8,20,0,10);
            this.labelHeader.Size = new System.Drawing.Size(314, 53);
            this.labelHeader.TabIndex = 5;
            this.labelHeader.Text = "FREE_PERMISSION_MESSAGE";
            this.labelHeader.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Font = new System.Drawing.Font("Verdana", 9F);
            this.linkLabel1.ForeColor = System.Drawing.Color.FromArgb(102, 102, 102);
            this.linkLabel1.LinkColor = System.Drawing.Color.FromArgb(213, 43, 30);
            this.linkLabel1.Location = new System.Drawing.Point(3, 53);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Margin = new System.Windows.Forms.Padding(11,3,7,11);
            this.linkLabel1.Size = new System.Drawing.Size(222, 22);
            this.linkLabel1.TabIndex = 8;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "FREE_PERMISSION_DISCLAIMER";
            this.linkLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(showFaq);
            // 
            // buttonAcceptHelp
            // 
            this.buttonAcceptHelp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.buttonAcceptHelp.FlatAppearance.BorderSize = 0;
            this.buttonAcceptHelp.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.buttonAcceptHelp.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.buttonAcceptHelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.flowLayoutPanel2.SetFlowBreak(this.buttonAcceptHelp, true);
            this.buttonAcceptHelp.ForeColor = System.Drawing.Color.White;
            this.buttonAcceptHelp.Location = new System.Drawing.Point(169, 280);
            this.buttonAcceptHelp.Margin = new System.Windows.Forms.Padding(0,8,0,0);
            this.buttonAcceptHelp.Name = "buttonAcceptHelp";
            this.buttonAcceptHelp.Size = new System.Drawing.Size(20, 20);
            this.buttonAcceptHelp.TabIndex = 3;
            this.buttonAcceptHelp.UseVisualStyleBackColor = true;
            this.buttonAcceptHelp.Click += new System.EventHandler(buttonAcceptHelp_Click);
            // 
            // buttonAutoconnectHelp
            // 
            this.buttonAutoconnectHelp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.buttonAutoconnectHelp.FlatAppearance.BorderSize = 0;
            this.buttonAutoconnectHelp.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.buttonAutoconnectHelp.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.buttonAutoconnectHelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.flowLayoutPanel2.SetFlowBreak(this.buttonAutoconnectHelp, true);
            this.buttonAutoconnectHelp.ForeColor = System.Drawing.Color.White;
            this.buttonAutoconnectHelp.Location = new System.Drawing.Point(177, 306);
            this.buttonAutoconnectHelp.Margin = new System.Windows.Forms.Padding(0,3,0,0);
            this.buttonAutoconnectHelp.Name = "buttonAutoconnectHelp";
            this.buttonAutoconnectHelp.Size = new System.Drawing.Size(20, 20);
            this.buttonAutoconnectHelp.TabIndex = 2;
            this.buttonAutoconnectHelp.UseVisualStyleBackColor = true;
            this.buttonAutoconnectHelp.Click += new System.EventHandler(buttonAutoconnectHelp_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.buttonCancel.FlatAppearance.BorderSize = 0;
            this.buttonCancel.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.buttonCancel.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCancel.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCancel.ForeColor = System.Drawing.Color.White;
            this.buttonCancel.Location = new System.Drawing.Point(10, 343);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(10,14,3,3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(164, 42);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "FREE_PERMISSION_CANCEL";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(Cancel);
            // 
            // buttonContinue
            // 
            this.buttonContinue.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.buttonContinue.FlatAppearance.BorderSize = 0;
            this.buttonContinue.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.buttonContinue.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.buttonContinue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonContinue.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonContinue.ForeColor = System.Drawing.Color.White;
            this.buttonContinue.Location = new System.Drawing.Point(190, 343);
            this.buttonContinue.Margin = new System.Windows.Forms.Padding(13,14,3,3);
            this.buttonContinue.Name = "buttonContinue";
            this.buttonContinue.Size = new System.Drawing.Size(164, 42);
            this.buttonContinue.TabIndex = 4;
            this.buttonContinue.Text = "FREE_PERMISSION_OK";
            this.buttonContinue.UseVisualStyleBackColor = true;
            this.buttonContinue.Click += new System.EventHandler(Continue);
            // 
            // JustChecking
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.flowLayoutPanel2);
            this.Name = "JustChecking";
            this.Size = new System.Drawing.Size(396, 413);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.innerFlowLayoutPanel.ResumeLayout(false);
            this.innerFlowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.CheckBox checkBoxAuto;
        private System.Windows.Forms.CheckBox checkBoxClickThrough;
        private DraviniaButton buttonContinue;
        private DraviniaButton buttonCancel;
        private DraviniaButton buttonAutoconnectHelp;
        private DraviniaButton buttonAcceptHelp;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.FlowLayoutPanel innerFlowLayoutPanel;
        private System.Windows.Forms.Label labelHeader;
        private System.Windows.Forms.LinkLabel linkLabel1;
    }
}
