// Stand-in for System.ServiceProcess.ServiceController, whose Mono version throws
// NotImplementedException on Linux. It plays the Windows service manager for the one service that
// the tray controls, over Debian's mono-service: the service is GalroNix.exe beside this program,
// run with the lock file /tmp/<service name>.lock, which holds its pid while it runs. It passes on
// this program's environment (MONO_IOMAP, MONO_EVENTLOG_TYPE), starts the licence server stand-in
// license_server.py beside it and points the service's http_proxy at that server.
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace SysaVex
{
    class ServiceController
    {
        private const ulong SigTermCaught = 1UL << 14;
        private const int LicensePort = 18080;
        private readonly string directory = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string lockFile;

        public ServiceController(string name)
        {
            lockFile = Path.Combine(Path.GetTempPath(), name + ".lock");
        }

        /// <summary>
        /// Running once mono-service waits for SIGTERM, which it starts to do when OnStart has
        /// returned; StartPending before. Throws, as for a service that is not installed, when
        /// GalroNix.exe is missing.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (!File.Exists(Path.Combine(directory, "GalroNix.exe")))
                {
                    throw new InvalidOperationException("Service GalroNix.exe was not found in " + directory);
                }
                string status = "/proc/" + LockedPid() + "/status";
                if (!File.Exists(status))
                {
                    return ServiceControllerStatus.Stopped;
                }
                foreach (string line in File.ReadAllLines(status))
                {
                    if (line.StartsWith("SigCgt:") && (Convert.ToUInt64(line.Substring(7).Trim(), 16) & SigTermCaught) != 0)
                    {
                        return ServiceControllerStatus.Running;
                    }
                }
                return ServiceControllerStatus.StartPending;
            }
        }

        /// <summary>Status is read afresh on each call, so there is nothing to refresh.</summary>
        public void Refresh()
        {
        }

        public void Start()
        {
            // A second copy of the licence server finds its port taken and ends.
            Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(directory, "license_server.py") + "\" " + LicensePort) { UseShellExecute = false }).Dispose();
            var service = new ProcessStartInfo("mono-service", "\"-l:" + lockFile + "\" \"-d:" + directory + "\" GalroNix.exe") { UseShellExecute = false };
            service.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + LicensePort;
            Run(service);
        }

        /// <summary>mono-service runs OnStop on SIGTERM, then ends and removes the lock file.</summary>
        public void Stop()
        {
            int pid = LockedPid();
            if (pid == 0)
            {
                throw new InvalidOperationException("The service has not been started.");
            }
            Run(new ProcessStartInfo("kill", "-TERM " + pid) { UseShellExecute = false });
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > end)
                {
                    throw new System.ServiceProcess.TimeoutException("The service did not reach " + desiredStatus + " in time.");
                }
                Thread.Sleep(200);
            }
        }

        private int LockedPid()
        {
            try
            {
                return int.Parse(File.ReadAllText(lockFile).Trim());
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private static void Run(ProcessStartInfo command)
        {
            using (Process process = Process.Start(command))
            {
                process.WaitForExit();
            }
        }
    }
}
