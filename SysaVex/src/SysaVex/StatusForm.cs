/*
 * Builds a small fixed-size dialog that shows the service's localized status and offers one button
 * to start or stop it. The Shown handler fills in the real label and button texts. The click
 * handler reads the status again and calls Program to start or stop the service, then closes the
 * dialog.
 */
using System;
using System.Windows.Forms;

namespace SysaVex
{
    public class StatusForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button statusButton;
        private System.Windows.Forms.Label statusLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.statusButton = new System.Windows.Forms.Button();
            this.statusLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // statusButton
            // 
            this.statusButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.statusButton.AutoSize = true;
            this.statusButton.Location = new System.Drawing.Point(48, 26);
            this.statusButton.Name = "statusButton";
            this.statusButton.Size = new System.Drawing.Size(125, 23);
            this.statusButton.TabIndex = 1;
            this.statusButton.Text = "button1";
            this.statusButton.UseVisualStyleBackColor = true;
            this.statusButton.Click += new System.EventHandler(this.statusButton_Click);
            // 
            // statusLabel
            // 
            this.statusLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.statusLabel.Location = new System.Drawing.Point(0, 0);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(220, 23);
            this.statusLabel.TabIndex = 2;
            this.statusLabel.Text = "label1";
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // StatusForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(220, 58);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.statusButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StatusForm";
            this.Text = "Service Status";
            this.Shown += new System.EventHandler(this.StatusForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public StatusForm()
        {
            InitializeComponent();
            // Replaces the designer title with the localized one; "button1" and "label1" stay
            // visible until the Shown handler runs.
            this.Text = Resources.Localization.ServiceStatus;
        }

        private void statusButton_Click(object sender, EventArgs e)
        {
            // Only "stopped" leads to a start; every other status, including any unrecognized one,
            // is handled as running and leads to a stop.
            switch (Program.GetServiceStatus())
            {
                case "stopped":
                    // Disabling the button first blocks a second click while the service call runs
                    // on the UI thread.
                    statusButton.Enabled = false;
                    statusLabel.Text = Resources.Localization.Starting;
                    // Refresh repaints the label now, because the UI thread is about to be busy in
                    // the service call and would not repaint until it returns.
                    statusLabel.Refresh();
                    this.UseWaitCursor = true;
                    Program.StartService();
                    this.UseWaitCursor = false;
                    this.Close();
                    break;
                default:
                    statusButton.Enabled = false;
                    statusLabel.Text = Resources.Localization.Stopping;
                    statusLabel.Refresh();
                    this.UseWaitCursor = true;
                    Program.StopService();
                    this.UseWaitCursor = false;
                    this.Close();
                    break;
            }
        }

        private void StatusForm_Shown(object sender, EventArgs e)
        {
            statusLabel.Text = Resources.Localization.ServiceStatus + " " + Program.GetServiceStatusLocalized().ToUpper();
            // Uses the same "stopped" test as the click handler, so the button text matches the
            // action a click will take.
            switch (Program.GetServiceStatus())
            {
                case "stopped":
                    statusButton.Text = Resources.Localization.StartService;
                    break;
                default:
                    statusButton.Text = Resources.Localization.StopService;
                    break;
            }
        }
    }
}
