/*
 * A small fixed-size dialog with a centred message and two buttons, laid out in designer code and
 * then relabelled from the localized resources; Enter presses Quit and Escape presses Cancel.
 */
using System;
using System.Windows.Forms;

namespace SysaVex
{
    /// <summary>
    /// Asks before the tray ends. Quit ends the message loop, and Main's using block then removes
    /// the icon; Cancel only closes the dialog.
    /// </summary>
    public class QuitForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label confirmLabel;
        private System.Windows.Forms.Button quitButton;
        private System.Windows.Forms.Button cancelButton;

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
            this.confirmLabel = new System.Windows.Forms.Label();
            this.quitButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // confirmLabel
            // 
            this.confirmLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.confirmLabel.Location = new System.Drawing.Point(0, 0);
            this.confirmLabel.Name = "confirmLabel";
            this.confirmLabel.Size = new System.Drawing.Size(260, 40);
            this.confirmLabel.TabIndex = 0;
            this.confirmLabel.Text = "label1";
            this.confirmLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // quitButton
            // 
            this.quitButton.Location = new System.Drawing.Point(45, 48);
            this.quitButton.Name = "quitButton";
            this.quitButton.Size = new System.Drawing.Size(75, 23);
            this.quitButton.TabIndex = 1;
            this.quitButton.Text = "Quit";
            this.quitButton.UseVisualStyleBackColor = true;
            this.quitButton.Click += new System.EventHandler(this.quitButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(140, 48);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // QuitForm
            // 
            this.AcceptButton = this.quitButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(260, 83);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.quitButton);
            this.Controls.Add(this.confirmLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "QuitForm";
            this.Text = "Quit";
            this.ResumeLayout(false);

        }

        public QuitForm()
        {
            InitializeComponent();
            // Must run after InitializeComponent, which creates the controls, and replaces
            // designer placeholders such as label1.
            this.Text = Resources.Localization.Quit;
            this.confirmLabel.Text = Resources.Localization.ConfirmQuit;
            this.quitButton.Text = Resources.Localization.Quit;
            this.cancelButton.Text = Resources.Localization.Cancel;
        }

        private void quitButton_Click(object sender, EventArgs e)
        {
            this.Close();
            Application.Exit();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
