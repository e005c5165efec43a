/*
 * Owns the notification-area icon for the service. The icon's tooltip, picture and first menu
 * entry follow Program's service status. Callers must call UpdateStatus for these to change after
 * construction. Balloon shows a notification and records which action a click on it should run.
 * The balloon-click handler then passes that action to ContextMenus.
 */
using System;
using System.Windows.Forms;
using SysaVex.Resources;

namespace SysaVex
{
    class TrayIcon : IDisposable
    {
        NotifyIcon notifyIcon;
        /// <summary>
        /// Action key for the most recent balloon; each Balloon call overwrites it, and the empty
        /// start value makes a click do nothing.
        /// </summary>
        String balloonClick = "";

        public TrayIcon()
        {
            notifyIcon = new NotifyIcon()
            {
                Icon = Properties.Resources.QUAROLIXIcon,
                Text = StatusText(),
                ContextMenuStrip = ContextMenus.Create(),
                Visible = true
            };
            notifyIcon.BalloonTipClicked += this.notifyIcon_BalloonTipClicked;
        }

        public void Dispose()
        {
            notifyIcon.Dispose();
        }

        public void UpdateStatus()
        {
            notifyIcon.Text = StatusText();
            switch (Program.GetServiceStatus())
            {
                case "stopped":
                    notifyIcon.Icon = Properties.Resources.QUAROLIXIconError;
                    // Index 0 is the start/stop entry, so the menu from ContextMenus.Create must
                    // have at least one item.
                    notifyIcon.ContextMenuStrip.Items[0].Text = Localization.StartService;
                    break;
                // "license" uses the same error icon as "stopped" but offers Stop, not Start.
                case "license":
                    notifyIcon.Icon = Properties.Resources.QUAROLIXIconError;
                    notifyIcon.ContextMenuStrip.Items[0].Text = Localization.StopService;
                    break;
                case "idle":
                    notifyIcon.Icon = Properties.Resources.QUAROLIXIconWarning;
                    notifyIcon.ContextMenuStrip.Items[0].Text = Localization.StopService;
                    break;
                // Any other status, including unknown ones, gets the normal icon.
                default:
                    notifyIcon.Icon = Properties.Resources.QUAROLIXIcon;
                    notifyIcon.ContextMenuStrip.Items[0].Text = Localization.StopService;
                    break;
            }
        }

        /// <summary>
        /// NotifyIcon.Text must stay under 64 characters or the setter throws, so the text is cut
        /// there: the licence status word is longer.
        /// </summary>
        private static string StatusText()
        {
            string text = "QUAROLIX Event Watcher (" + Localization.ServiceStatus + ": " + Program.GetServiceStatusLocalized().ToUpper() + ")";
            return text.Length < 64 ? text : text.Substring(0, 63);
        }

        public void Balloon(string text, string title, ToolTipIcon icon, string click)
        {
            balloonClick = click;
            notifyIcon.BalloonTipIcon = icon;
            notifyIcon.BalloonTipText = text;
            notifyIcon.BalloonTipTitle = title;
            // Sets the icon visible again, since a balloon needs a visible icon to appear.
            notifyIcon.Visible = true;
            notifyIcon.ShowBalloonTip(3);
        }

        private void notifyIcon_BalloonTipClicked(Object sender, EventArgs e)
        {
            switch (balloonClick)
            {
                // "service" opens the status action and "config" the configuration action; any
                // other key is ignored.
                case "service":
                    ContextMenus.statusItemClick();
                    break;
                case "config":
                    ContextMenus.configItemClick();
                    break;
                default:
                    break;
            }
        }
    }
}
