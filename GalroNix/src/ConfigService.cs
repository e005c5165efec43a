/*
 * Exposes the current mail and filter settings and the service status, and lets callers replace
 * the settings and send a test mail. Each setter stores the new settings in Configuration, clears
 * the remembered last-mail date, saves to disk and then starts or stops the watcher depending on
 * whether the whole configuration is complete. Status is kept as a plain string in Program and
 * read back unchanged by GetServiceStatus.
 */
namespace GalroNix
{
    class ConfigService : IConfigService
    {
        public MailSettings GetMailConfig()
        {
            return Configuration.mailConfig;
        }

        public FilterSettings GetFilterConfig()
        {
            return Configuration.filterConfig;
        }

        public bool SetMailConfig(MailSettings config)
        {
            // The last-mail date is marked invalid before saving, so the new settings are
            // persisted without it.
            Configuration.lastMailConfig.lastMailDateValid = false;
            Configuration.mailConfig = config;
            // A failed save leaves the new settings in memory but stops the watcher and reports
            // failure to the caller.
            if (!Configuration.SaveConfiguration())
            {
                Log.WriteLine("Error, code 010");
                Program.status = "idle";
                Program.StopWatcher();
                return false;
            }
            // An incomplete configuration is still a successful save: the method returns true but
            // leaves the service idle.
            if (!Configuration.IsCorrect())
            {
                Log.WriteLine("Saved mail configuration, Incomplete, Idle");
                Program.status = "idle";
                Program.StopWatcher();
                return true;
            }
            else
            {
                Log.WriteLine("Saved mail configuration, Running");
                Program.status = "running";
                Program.StartWatcher();
                return true;
            }
        }

        public bool SetFilterConfig(FilterSettings config)
        {
            // Follows the same save, validate and start or stop sequence as SetMailConfig, with
            // its own log messages.
            Configuration.lastMailConfig.lastMailDateValid = false;
            Configuration.filterConfig = config;
            if (!Configuration.SaveConfiguration())
            {
                Log.WriteLine("Error, code 011");
                Program.status = "idle";
                Program.StopWatcher();
                return false;
            }
            if (!Configuration.IsCorrect())
            {
                Log.WriteLine("Saved filter configuration, Incomplete, Idle");
                Program.status = "idle";
                Program.StopWatcher();
                return true;
            }
            else
            {
                Log.WriteLine("Saved filter configuration, Running");
                Program.status = "running";
                Program.StartWatcher();
                return true;
            }
        }

        public string GetServiceStatus()
        {
            return Program.status;
        }
        /// <summary>
        /// Goes through Mailer.SendMail, so it returns false without sending when the mail settings
        /// fail Configuration.IsMailCorrect.
        /// </summary>
        public bool SendTestMail()
        {
            return Mailer.SendMail("QUAROLIX Event Watcher Report v." + DalleRio.Versioning.Version, "QUAROLIX Event Watcher Report" + "\n\n" + "Test Email" );
        }
    }
}
