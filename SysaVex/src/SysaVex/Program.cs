using System;
using System.Windows.Forms;
using System.ServiceProcess;
using System.ServiceModel;
using GalroNix;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace SysaVex
{
    /// <summary>
    /// Shared static state. Every pipe call goes through one proxy, which StartPipe replaces.
    /// </summary>
    static class Program
    {
        public static ServiceControllerStatus ServiceStatus()
        {
            watcherService.Refresh();
            return watcherService.Status;
        }

        /// <summary>
        /// Calls the proxy once. On failure it rebuilds the channel and retries once, because a
        /// faulted WCF channel cannot be reused. A second failure yields null.
        /// </summary>
        public static MailSettings GetMailConfig()
        {
            MailSettings config = null;
            try
            {
                config = pipeProxy.GetMailConfig();
            }
            catch
            {
                try
                {
                    StartPipe();
                    config = pipeProxy.GetMailConfig();
                }
                catch
                {
                    config = null;
                }
            }
            return config;
        }

        /// <summary>
        /// False means either the service refused the change or the pipe could not be reached;
        /// callers cannot tell which.
        /// </summary>
        public static bool SetMailConfig(MailSettings config)
        {
            try
            {
                return pipeProxy.SetMailConfig(config);
            }
            catch
            {
                try
                {
                    StartPipe();
                    return pipeProxy.SetMailConfig(config);
                }
                catch
                {
                    return false;
                }
            }
        }

        public static FilterSettings GetFilterConfig()
        {
            FilterSettings config = null;
            try
            {
                config = pipeProxy.GetFilterConfig();
            }
            catch
            {
                try
                {
                    StartPipe();
                    config = pipeProxy.GetFilterConfig();
                }
                catch
                {
                    config = null;
                }
            }
            return config;
        }

        public static bool SetFilterConfig(FilterSettings config)
        {
            try
            {
                return pipeProxy.SetFilterConfig(config);
            }
            catch
            {
                try
                {
                    StartPipe();
                    return pipeProxy.SetFilterConfig(config);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Unknown statuses and lookup failures show as Stopped.
        /// </summary>
        public static string GetServiceStatusLocalized()
        {
            try
            {
                switch (GetServiceStatus())
                {
                    case "stopped":
                        return Resources.Localization.Stopped;
                    case "running":
                        return Resources.Localization.Running;
                    case "idle":
                        return Resources.Localization.Idle;
                    case "license":
                        return Resources.Localization.LicenseNotValid;
                    default:
                        return Resources.Localization.Stopped;
                }
            }
            catch
            {
                return Resources.Localization.Stopped;
            }
        }

        /// <summary>
        /// Returns the service's own status word: "stopped", "running", "idle" or "license".
        /// Callers compare these exact lowercase strings. If the pipe fails twice, this reports
        /// "stopped".
        /// </summary>
        public static string GetServiceStatus()
        {
            try
            {
                return pipeProxy.GetServiceStatus();
            }
            catch
            {
                try
                {
                    StartPipe();
                    return pipeProxy.GetServiceStatus();
                }
                catch
                {
                    return "stopped";
                }
            }
        }

        public static bool SendTestMail()
        {
            try
            {
                return pipeProxy.SendTestMail();
            }
            catch
            {
                try
                {
                    StartPipe();
                    return pipeProxy.SendTestMail();
                }
                catch
                {
                    return false;
                }
            }
        }

        public static void UpdateTray()
        {
            trayIcon.UpdateStatus();
        }

        /// <summary>
        /// The Service Control Manager state is checked first; the pipe status is only asked for
        /// once the process runs. The last argument picks what clicking the balloon opens:
        /// "service", "config", or nothing for "".
        /// </summary>
        public static void ShowStatus()
        {
            watcherService.Refresh();
            if (!watcherService.Status.Equals(ServiceControllerStatus.Running))
            {
                trayIcon.Balloon(Resources.Localization.NotRunningError, Resources.Localization.Error, ToolTipIcon.Error, "service");
            }
            else
            {
                String status = GetServiceStatus();
                switch (status)
                {
                    case "stopped":
                        trayIcon.Balloon(Resources.Localization.StoppedError, Resources.Localization.Warning, ToolTipIcon.Warning, "service");
                        break;
                    case "idle":
                        trayIcon.Balloon(Resources.Localization.IdleError, Resources.Localization.Warning, ToolTipIcon.Warning, "config");
                        break;
                    case "running":
                        trayIcon.Balloon(Resources.Localization.RunningInfo, Resources.Localization.Information, ToolTipIcon.Info, "config");
                        break;
                    case "license":
                        trayIcon.Balloon(Resources.Localization.LicenseInfo, Resources.Localization.Error, ToolTipIcon.Error, "config");
                        break;
                    default:
                        trayIcon.Balloon(Resources.Localization.StartingError, Resources.Localization.Warning, ToolTipIcon.Warning, "");
                        break;
                }
            }
        }

        /// <summary>
        /// Abort rather than Close, since Close on a faulted factory throws. The address must match
        /// the endpoint the service listens on.
        /// </summary>
        public static void StartPipe()
        {
            if (pipeFactory != null)
            {
                pipeFactory.Abort();
            }

            pipeFactory = new ChannelFactory<IConfigService>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/PipeConfigService"));
            pipeProxy = pipeFactory.CreateChannel();
        }

        /// <summary>
        /// Start is outside the try, so a failure to issue the start reaches the caller. A timeout
        /// is swallowed, leaving the tray and balloon unchanged.
        /// </summary>
        public static void StartService()
        {
            watcherService.Start();
            TimeSpan timeout = TimeSpan.FromSeconds(20);
            try
            {
                watcherService.WaitForStatus(ServiceControllerStatus.Running, timeout);
                // The channel is rebuilt only after the service reports Running, so calls go to
                // its current endpoint.
                StartPipe();
                ShowStatus();
                UpdateTray();
            }
            catch
            {
                //if service could not be started
            }
        }

        public static void StopService()
        {
            watcherService.Stop();
            TimeSpan timeout = TimeSpan.FromSeconds(20);
            try
            {
                watcherService.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                ShowStatus();
                UpdateTray();
            }
            catch
            {
                //if service could not be stopped
            }
        }

        static ServiceController watcherService;
        static IConfigService pipeProxy;
        static ChannelFactory<IConfigService> pipeFactory;
        static TrayIcon trayIcon;

        [STAThread]
        static void Main(string[] args)
        {
            // The installer launches the app with this argument. The app relaunches itself with no
            // arguments and exits, so the tray copy is not tied to the installer process.
            if (args.Length == 1 && args[0] == "INSTALLER")
            {
                Process.Start(Application.ExecutablePath);
            }
            else
            {
                // Gives an exiting launcher time to end, so the relaunched copy does not count it
                // as a second instance.
                Thread.Sleep(2000);

                String exeName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
                Process[] p = Process.GetProcessesByName(exeName);
                // The list includes this process, so 1 means no other copy. Any process with the
                // same file name counts.
                if (p.Length <= 1)
                {
                    watcherService = new ServiceController("GalroNixService");
                    // Reading Status throws if the service is not installed, so this works as an
                    // install check.
                    try
                    { var test = watcherService.Status; }
                    catch
                    {
                        MessageBox.Show(Resources.Localization.InstallError, Resources.Localization.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // Opened before the tray icon exists, because its constructor queries status
                    // through the pipe.
                    StartPipe();
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    using (trayIcon = new TrayIcon())
                    {
                        ShowStatus();
                        UpdateTray();
                        // Runs without a form until Application.Exit. The using block then removes
                        // the icon from the tray.
                        Application.Run();
                    }
                }
                else
                {
                    MessageBox.Show(Resources.Localization.AlreadyStartedError, Resources.Localization.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }   
            }
        }
    }
}
