/*
 * Builds the tray icon's context menu once and opens each of its dialogs modally, allowing one
 * instance of each kind at a time. The static constructor creates the menu items, wires their
 * click handlers, and fixes the status item's label from the service state at that moment. Every
 * dialog follows the same pattern: if its static field is set, the existing form is raised;
 * otherwise a new form is created, its FormClosed handler clears the field, and ShowDialog runs
 * inside a using block. Exceptions from ShowDialog are discarded. Configuration and status can
 * also be opened through two public methods that follow the same steps.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using SysaVex.Resources;

namespace SysaVex
{
    internal static class ContextMenus
    {
        /// <summary>
        /// The single menu built by the static constructor, which Create hands out on every call.
        /// </summary>
        private static ContextMenuStrip contextMenu;
        /// <summary>
        /// Each form field is either null or the dialog that is currently open, and its FormClosed
        /// handler sets it back to null.
        /// </summary>
        private static QuitForm quitForm;
        private static ConfigForm configForm;
        private static StatusForm statusForm;
        private static AboutForm aboutForm;


        #region Constructor

        static ContextMenus()
        {
            // Create Main Context Menu
            contextMenu = new ContextMenuStrip();

            // Settings
            var configItem = new ToolStripMenuItem();
            configItem.Text = Localization.Configuration;
            configItem.Click += new EventHandler(configItem_Click);


            // Exit
            var quitItem = new ToolStripMenuItem();
            quitItem.Text = Localization.Quit;
            quitItem.Click += new EventHandler(quitItem_Click);

            // Status
            var statusItem = new ToolStripMenuItem();
            // The label is chosen only here, once, when the class is first used, and nothing in
            // this class changes it afterwards.
            switch (Program.GetServiceStatus())
            {
                // Only the exact lowercase string "stopped" selects the start label. Any other
                // value, including null, falls to default and selects the stop label.
                case "stopped":
                    statusItem.Text = Localization.StartService;
                    break;
                default:
                    statusItem.Text = Localization.StopService;
                    break;
            }

            statusItem.Click += new EventHandler(statusItem_Click);

            // Log file
            var logItem = new ToolStripMenuItem();
            logItem.Text = Localization.OpenLogFile;
            logItem.Click += new EventHandler(logItem_Click);

            // About
            var aboutItem = new ToolStripMenuItem();
            aboutItem.Text = Localization.About;
            aboutItem.Click += new EventHandler(aboutItem_Click);

            // Add Items
            contextMenu.Items.Add(statusItem);
            contextMenu.Items.Add(configItem);
            contextMenu.Items.Add(logItem);
            contextMenu.Items.Add(aboutItem);
            contextMenu.Items.Add(quitItem);
        }

        #endregion

        private static void aboutItem_Click(Object sender, EventArgs e)
        {
            // A non-null field means an about dialog is still open, so it is raised instead of
            // creating a second one.
            if (aboutForm != null)
            {
                aboutForm.BringToFront();
                return;
            }

            aboutForm = new AboutForm();
            aboutForm.FormClosed += new FormClosedEventHandler(aboutForm_FormClosed);
            aboutForm.StartPosition = FormStartPosition.CenterScreen;
            aboutForm.Icon = SysaVex.Properties.Resources.QUAROLIXIcon;
            aboutForm.Text = Localization.About;

            try
            {
                // Exceptions from the dialog are swallowed. The field is still cleared through
                // FormClosed when the form closes, and the form is disposed when ShowDialog returns.
                using (aboutForm)
                    aboutForm.ShowDialog();
            }
            catch
            {
                // Do nothing....
            }
        }

        private static void aboutForm_FormClosed(Object sender, FormClosedEventArgs e)
        {
            aboutForm = null;
        }

        private static void logItem_Click(Object sender, EventArgs e)
        {
            // Opens the log under the all-users application data folder, using whatever program
            // Windows associates with .txt. A log that is not there yet, or no such program, is
            // reported and leaves the tray running.
            try
            {
                System.Diagnostics.Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GalroNix\\OSCEWLog.txt"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Localization.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns the same shared instance on every call, so any two callers receive one menu.
        /// </summary>
        public static ContextMenuStrip Create()
        {
            return contextMenu;
        }

        /// <summary>
        /// Public entry point for callers outside the menu, with the same steps as
        /// configItem_Click.
        /// </summary>
        public static void configItemClick()
        {
            if (configForm != null)
            {
                configForm.BringToFront();
                return;
            }

            configForm = new ConfigForm();
            configForm.FormClosed += new FormClosedEventHandler(configForm_FormClosed);

            // If loading the settings fails, the form is closed and the field is cleared here
            // before it is ever shown, so the next click tries again from scratch.
            if (!configForm.loadConfig())
            {
                configForm.Close();
                configForm = null;
                return;
            }

            configForm.StartPosition = FormStartPosition.CenterScreen;
            configForm.Icon = SysaVex.Properties.Resources.QUAROLIXIcon;

            try
            {
                // The using block disposes the form once ShowDialog returns. By then the
                // FormClosed handler has already set the field to null.
                using (configForm)
                    configForm.ShowDialog();
            }
            catch
            {
                // Do nothing....
            }
        }

        /// <summary>
        /// The menu's click handler, which repeats configItemClick step for step.
        /// </summary>
        private static void configItem_Click(Object sender, EventArgs e)
        {
            if (configForm != null)
            {
                configForm.BringToFront();
                return;
            }

            configForm = new ConfigForm();
            configForm.FormClosed += new FormClosedEventHandler(configForm_FormClosed);

            if (!configForm.loadConfig())
            {
                configForm.Close();
                configForm = null;
                return;
            }

            configForm.StartPosition = FormStartPosition.CenterScreen;
            configForm.Icon = SysaVex.Properties.Resources.QUAROLIXIcon;

            try
            {
                using (configForm)
                    configForm.ShowDialog();
            }
            catch
            {
                // Do nothing....
            }
        }


        private static void configForm_FormClosed(Object sender, FormClosedEventArgs e)
        {
            configForm = null;
        }

        /// <summary>
        /// Unlike the configuration dialog, the quit dialog needs no loading step and is always
        /// shown.
        /// </summary>
        private static void quitItem_Click(Object sender, EventArgs e)
        {
            if (quitForm != null)
            {
                quitForm.BringToFront();
                return;
            }

            quitForm = new QuitForm();
            quitForm.FormClosed += new FormClosedEventHandler(quitForm_FormClosed);

            quitForm.StartPosition = FormStartPosition.CenterScreen;
            quitForm.Icon = SysaVex.Properties.Resources.QUAROLIXIcon;

            try
            {
                using (quitForm)
                    quitForm.ShowDialog();
            }
            catch
            {
                // Do nothing....
            }
        }

        private static void quitForm_FormClosed(Object sender, FormClosedEventArgs e)
        {
            quitForm = null;
        }

        /// <summary>
        /// Public entry point for callers outside the menu, with the same steps as
        /// statusItem_Click.
        /// </summary>
        public static void statusItemClick()
        {
            if (statusForm != null)
            {
                statusForm.BringToFront();
                return;
            }

            statusForm = new StatusForm();
            statusForm.FormClosed += new FormClosedEventHandler(statusForm_FormClosed);
            statusForm.StartPosition = FormStartPosition.CenterScreen;
            statusForm.Icon = SysaVex.Properties.Resources.QUAROLIXIcon;

            try
            {
                using (statusForm)
                    statusForm.ShowDialog();
            }
            catch
            {
                // Do nothing....
            }
        }

        private static void statusItem_Click(Object sender, EventArgs e)
        {
            if (statusForm != null)
            {
                statusForm.BringToFront();
                return;
            }

            statusForm = new StatusForm();
            statusForm.FormClosed += new FormClosedEventHandler(statusForm_FormClosed);
            statusForm.StartPosition = FormStartPosition.CenterScreen;
            statusForm.Icon = SysaVex.Properties.Resources.QUAROLIXIcon;

            try
            {
                using (statusForm)
                    statusForm.ShowDialog();
            }
            catch
            {
                // Do nothing....
            }
        }

        private static void statusForm_FormClosed(Object sender, FormClosedEventArgs e)
        {
            statusForm = null;
        }

    }
}
