/*
 * Holds the program's settings in shared static fields and loads and saves them as an encrypted
 * file in the common application data folder. It also decides which event log entries pass the
 * configured filters, and checks the license against a remote server. GetConfiguration must run
 * before the filter and check methods, because they read mailConfig and filterConfig directly; if
 * the file is absent or cannot be parsed, it writes defaults instead. Loading and saving both
 * clamp the settings to at most three event groups and two filters of each kind, and both reset
 * the mail subject to a fixed template. The EventPassFilters pair serves EventLogEntry entries and
 * the Setup pair serves EventRecord entries; each combines per-filter checks into an
 * include-then-exclude decision, while CheckLicense limits how often CheckRemoteLicense contacts
 * the server.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Net;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Management;

namespace GalroNix
{
    /// <summary>
    /// Marked serializable because it is stored as the third object of the settings file with
    /// BinaryFormatter, and SettingsBinder admits it by type.
    /// </summary>
    [Serializable]
    public class LastMailSettings
    {
        /// <summary>
        /// The defaults set this to false and put a zero DateTime in lastMailDate.
        /// </summary>
        public Boolean lastMailDateValid;
        public DateTime lastMailDate;
    }

    public static class Configuration
    {
        /// <summary>
        /// Key and IV for the DES encryption of the settings file; GetConfiguration and
        /// SaveConfiguration must use the same bytes or the file cannot be read back.
        /// </summary>
        private const String desKey = "ABCDEFGH";
        private const String desIV = "ABCDEFGH";

        /// <summary>
        /// When false, CheckLicense returns true at once and never contacts the server.
        /// </summary>
        private const bool testLicense = true;

        /// <summary>
        /// Shared settings read by the rest of the program; they stay null until GetConfiguration
        /// or SaveDefaultConfiguration fills them.
        /// </summary>
        public static MailSettings mailConfig;
        public static FilterSettings filterConfig;
        public static LastMailSettings lastMailConfig;
        /// <summary>
        /// Set only by CheckRemoteLicense: true after a NEAR reply, false after any other outcome.
        /// </summary>
        public static bool licenseNearToExpire = false;

        /// <summary>
        /// Forces the next CheckLicense call to contact the server. CheckLicense clears it, and a
        /// remote check that throws sets it again, so a failed check is retried on the next call
        /// instead of after numHoursToCheckLicense hours.
        /// </summary>
        private static bool firstRun = true;
        private static double numHoursToCheckLicense = 10;
        private static DateTime lastLicenseCheck;
        /// <summary>
        /// Cached BIOS fingerprint, filled by the first GetBIOSID call.
        /// </summary>
        private static string fingerPrint = String.Empty;

        /// <summary>
        /// Replaces all three settings objects with defaults (three event groups, empty inclusive
        /// and exclusive filter lists, no valid last-mail date), writes them out and returns
        /// SaveConfiguration's result.
        /// </summary>
        private static bool SaveDefaultConfiguration()
        {
            mailConfig = new MailSettings();
            mailConfig.EventGroups = 3;
            mailConfig.Subject = "Informe QUAROLIX Event Watcher v.%version% [%machine%][%level%]";
            filterConfig = new FilterSettings();
            filterConfig.inclusive_filters = new List<Filter>();
            filterConfig.exclusive_filters = new List<Filter>();
            lastMailConfig = new LastMailSettings();
            lastMailConfig.lastMailDate = new DateTime();
            lastMailConfig.lastMailDateValid = false;
            return SaveConfiguration();
        }

        public static bool GetConfiguration()
        {
            try
            {
                // Creating the folder first means a missing file shows up as
                // FileNotFoundException, which leads to defaults, and not as
                // DirectoryNotFoundException, which the catch treats as a read failure and answers
                // with false.
                Directory.CreateDirectory(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "GalroNix"));
                string filePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "GalroNix\\OSCEWConfig.cfg");
                // FileMode.Open throws FileNotFoundException when the file does not exist yet, and
                // the catch turns that into a fresh default file.
                using (Stream fStream = File.Open(filePath, FileMode.Open))
                {
                    var provider = new DESCryptoServiceProvider();
                    provider.Key = Encoding.ASCII.GetBytes(desKey);
                    provider.IV = Encoding.ASCII.GetBytes(desIV);
                    using (var cryptoStream = new CryptoStream(fStream,
                        provider.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        var bFormatter = new BinaryFormatter();
                        // Any type outside SettingsBinder's list makes Deserialize throw, so such
                        // a file ends in defaults.
                        bFormatter.Binder = new SettingsBinder();
                        // The three objects are read in the order SaveConfiguration writes them;
                        // if either order changes, the casts fail and the catch overwrites the
                        // file with defaults.
                        mailConfig = (MailSettings)bFormatter.Deserialize(cryptoStream);
                        filterConfig = (FilterSettings)bFormatter.Deserialize(cryptoStream);
                        lastMailConfig = (LastMailSettings)bFormatter.Deserialize(cryptoStream);
                    }
                }

                // Clamping after loading as well as before saving cuts a file's larger values down
                // in memory: EventGroups 5 becomes 3, and a list of four inclusive filters loses
                // its first two and keeps the last two.
                if (mailConfig.EventGroups > 3) mailConfig.EventGroups = 3;

                if (filterConfig.inclusive_filters != null && filterConfig.inclusive_filters.Count > 2)
                    while (filterConfig.inclusive_filters.Count > 2) filterConfig.inclusive_filters.RemoveAt(0);
                if (filterConfig.exclusive_filters != null && filterConfig.exclusive_filters.Count > 2)
                    while (filterConfig.exclusive_filters.Count > 2) filterConfig.exclusive_filters.RemoveAt(0);

                // Any stored subject is discarded; the subject always comes from this template.
                mailConfig.Subject = "Informe QUAROLIX Event Watcher v.%version% [%machine%][%level%]";

                return true;
            }
            catch (Exception e)
            {
                Log.WriteLine("Error, code 001");   //Error getting the configuration from file
                // A file that is there but cannot be read now (held by another program) keeps its settings.
                if (e is IOException && !(e is FileNotFoundException)) return false;
                // Every other failure, such as corrupt data or a rejected type, replaces the
                // settings with defaults and rewrites the file.
                return SaveDefaultConfiguration();
            }
        }

        /// <summary>Lets the settings file name no types but the ones that it holds.</summary>
        private sealed class SettingsBinder : SerializationBinder
        {
            /// <summary>
            /// The list types must be here because the serialized settings contain them; leaving
            /// one out would make every load fail and fall back to defaults.
            /// </summary>
            private static readonly Type[] settingsTypes = { typeof(MailSettings), typeof(FilterSettings), typeof(LastMailSettings),
                typeof(Filter), typeof(List<Filter>), typeof(List<int>), typeof(List<long>), typeof(List<string>) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType returns null for a name it cannot resolve, and null is not in the
                // list, so unknown names are rejected as well.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (Array.IndexOf(settingsTypes, type) < 0)
                    throw new SerializationException("Type not allowed in the settings file: " + typeName);
                return type;
            }
        }

        public static bool SaveConfiguration()
        {
            try
            {
                // The same clamping as in GetConfiguration runs here, so the file never stores
                // more than three event groups or two filters of each kind; it changes the shared
                // objects in place, not only what is written.
                if (mailConfig.EventGroups > 3) mailConfig.EventGroups = 3;
                if (filterConfig.inclusive_filters != null && filterConfig.inclusive_filters.Count > 2)
                    while (filterConfig.inclusive_filters.Count > 2) filterConfig.inclusive_filters.RemoveAt(0);
                if (filterConfig.exclusive_filters != null && filterConfig.exclusive_filters.Count > 2)
                    while (filterConfig.exclusive_filters.Count > 2) filterConfig.exclusive_filters.RemoveAt(0);

                mailConfig.Subject = "Informe QUAROLIX Event Watcher v.%version% [%machine%][%level%]";

                Directory.CreateDirectory(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "GalroNix"));
                string filePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "GalroNix\\OSCEWConfig.cfg");
                // FileMode.Create replaces any existing file.
                using (Stream fStream = File.Open(filePath, FileMode.Create))
                {
                    var provider = new DESCryptoServiceProvider();
                    provider.Key = Encoding.ASCII.GetBytes(desKey);
                    provider.IV = Encoding.ASCII.GetBytes(desIV);
                    // The CryptoStream is disposed before the file stream, which writes the final
                    // padded DES block; reversing the nesting would cut off the end of the data.
                    using (var cryptoStream = new CryptoStream(fStream,
                        provider.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bFormatter = new BinaryFormatter();
                        // Written in the same order GetConfiguration reads them back.
                        bFormatter.Serialize(cryptoStream, mailConfig);
                        bFormatter.Serialize(cryptoStream, filterConfig);
                        bFormatter.Serialize(cryptoStream, lastMailConfig);
                    }
                }

                return true;
            }
            catch
            {
                // A null mailConfig or filterConfig, or any IO or encryption failure, ends here
                // with code 002 and false.
                Log.WriteLine("Error, code 002");   //Error saving the configuration to file
                return false;
            }
        }

        /// <summary>
        /// Returns false when no configuration is loaded, when any required mail field is an empty
        /// string, or when MinutesToSend is zero.
        /// </summary>
        public static bool IsMailCorrect()
        {
            if (mailConfig == null || mailConfig.FromEmailAddress == "" || mailConfig.Password == "" ||
                mailConfig.SmtpServer == "" || mailConfig.ToEmailAddress == "" || mailConfig.User == "" ||
                mailConfig.MinutesToSend == 0)
                return false;
            return true;
        }

        /// <summary>
        /// The service is ready only if mail and license fields are set, at least one inclusive
        /// filter exists, and at least one of those filters names a log present on this machine;
        /// the first such match returns true.
        /// </summary>
        public static bool IsCorrect()
        {
            if (!IsMailCorrect()) return false;                 //Check that the mail is configured correctly
            if (mailConfig.License == null || mailConfig.License == "") return false;
            if (mailConfig.LicenseEmail == null || mailConfig.LicenseEmail == "") return false;
            if (filterConfig == null || filterConfig.inclusive_filters == null || filterConfig.inclusive_filters.Count == 0) return false;
            foreach (Filter filter in filterConfig.inclusive_filters)
            {
                // A new session per filter lists the machine's logs; names are compared
                // case-sensitively with Equals.
                using (EventLogSession session = new EventLogSession())
                {
                    foreach (string ln in session.GetLogNames())
                    {
                        if (ln.Equals(filter.logName)) return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns each inclusive filter's log name once, in order of first appearance: filters on
        /// System, Application, System give [System, Application]. A missing configuration gives an
        /// empty list.
        /// </summary>
        public static List<String> LogsToWatch()
        {
            List<String> result = new List<string>();
            if (filterConfig != null && filterConfig.inclusive_filters != null)
            {
                foreach (Filter filter in filterConfig.inclusive_filters)
                {
                    if (!result.Contains(filter.logName))
                    {
                        result.Add(filter.logName);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Checks one EventLogEntry against one filter. The level must be in filter.levels, and
        /// each of categories, ids, sources, users and computers, when non-empty, must contain the
        /// entry's value; a null or empty list accepts everything. Each check has its own catch, so
        /// a check that throws is logged with its code, counts as passed, and the method falls
        /// through to true.
        /// </summary>
        public static bool EventPassFilter(EventLogEntry eventlog, Filter filter)
        {
            try
            {
                try
                {
                    // Levels are matched by the entry type's name to the numbers 1 to 4; audit
                    // entry types fall to the default case and are rejected.
                    switch (eventlog.EntryType.ToString())
                    {
                        case "Critical":
                            if (!filter.levels.Contains(1)) return false;
                            break;
                        case "Error":
                            if (!filter.levels.Contains(2)) return false;
                            break;
                        case "Warning":
                            if (!filter.levels.Contains(3)) return false;
                            break;
                        case "Information":
                            if (!filter.levels.Contains(4)) return false;
                            break;
                        default:
                            return false;
                    }
                }
                catch {
                    Log.WriteLine("Error, code 034");   //Exception processing eventlog level
                }

                try
                {
                    if (filter.categories != null && filter.categories.Count > 0 &&
                        !filter.categories.Contains(eventlog.CategoryNumber))
                        return false;
                }
                catch {
                    Log.WriteLine("Error, code 035");   //Exception processing eventlog category
                }

                try
                {
                    // Only the low 16 bits of InstanceId are compared: 0x40000400 gives 0x400
                    // (1024), the ID without the qualifier bits in the high word.
                    if (filter.ids != null && filter.ids.Count > 0 && !filter.ids.Contains(eventlog.InstanceId & 0xFFFF))
                        return false;
                }
                catch {
                    Log.WriteLine("Error, code 036");   //Exception processing eventlog id
                }

                try
                {
                    if (filter.sources != null && filter.sources.Count > 0 && !filter.sources.Contains(eventlog.Source))
                        return false;
                }
                catch {
                    Log.WriteLine("Error, code 037");   //Exception processing eventlog source
                }

                try
                {
                    if (filter.users != null && filter.users.Count > 0 && !filter.users.Contains(eventlog.UserName))
                        return false;
                }
                catch {
                    Log.WriteLine("Error, code 038");   //Exception processing eventlog user
                }

                try
                {
                    if (filter.computers != null && filter.computers.Count > 0 && !filter.computers.Contains(eventlog.MachineName))
                        return false;
                }
                catch {
                    Log.WriteLine("Error, code 039");   //Exception processing eventlog computer
                }
            }
            catch
            {
                Log.WriteLine("Error, code 032");   //Exception processing eventlog filter
            }

            return true;
        }

        /// <summary>
        /// Applies the same rules as EventPassFilter to an EventRecord: levels 1 to 4 map straight
        /// to filter.levels, Task stands for the category, ProviderName for the source, and UserId
        /// is compared in its string form. It has no catch, so any exception goes to the caller.
        /// </summary>
        public static bool EventPassFilterSetup(EventRecord eventlog, Filter filter)
        {
            // A record with a null level, or one outside 1 to 4, takes the default case and is
            // rejected.
            switch (eventlog.Level)
            {
                case 1:
                    if (!filter.levels.Contains(1)) return false;
                    break;
                case 2:
                    if (!filter.levels.Contains(2)) return false;
                    break;
                case 3:
                    if (!filter.levels.Contains(3)) return false;
                    break;
                case 4:
                    if (!filter.levels.Contains(4)) return false;
                    break;
                default:
                    return false;
            }

            if (filter.categories != null && filter.categories.Count > 0 &&
                !filter.categories.Contains(Convert.ToInt32(eventlog.Task)))
                return false;

            if (filter.ids != null && filter.ids.Count > 0 && !filter.ids.Contains(Convert.ToInt32(eventlog.Id)))
                return false;

            if (filter.sources != null && filter.sources.Count > 0 && !filter.sources.Contains(eventlog.ProviderName))
                return false;

            // Convert.ToString gives the SID's string form, so on this path users must hold SID
            // strings, whereas EventPassFilter compares account names.
            if (filter.users != null && filter.users.Count > 0 && !filter.users.Contains(Convert.ToString(eventlog.UserId)))
                return false;

            if (filter.computers != null && filter.computers.Count > 0 && !filter.computers.Contains(eventlog.MachineName))
                return false;

            return true;
        }

        /// <summary>
        /// Accepts an entry when at least one inclusive filter for this log passes and no exclusive
        /// filter for this log passes; with no inclusive filter for the log it returns false. An
        /// exclusive filter still has to match the level, so one with levels {2} and sources {X}
        /// drops Error entries from X only.
        /// </summary>
        public static bool EventPassFilters(EventLogEntry eventlog, string logname)
        {
            try
            {
                List<Filter> filters = new List<Filter>();
                foreach (Filter f in filterConfig.inclusive_filters)
                {
                    if (f.logName.Equals(logname)) filters.Add(f);
                }
                if (filters.Count == 0) return false;
                Boolean validFilter = false;
                foreach (Filter f in filters)
                {
                    if (EventPassFilter(eventlog, f))
                    {
                        validFilter = true;
                        break;
                    }
                }
                if (!validFilter) return false;
                List<Filter> exclude = new List<Filter>();
                foreach (Filter f in filterConfig.exclusive_filters)
                {
                    if (f.logName.Equals(logname)) exclude.Add(f);
                }
                foreach (Filter f in exclude)
                {
                    if (EventPassFilter(eventlog, f)) return false;
                }
            }
            catch
            {
                // Any exception here, including one from a null filter list, is logged as code 033
                // and the entry is accepted.
                Log.WriteLine("Error, code 033");   //Exception processing eventlog
            }

            return true;
        }

        /// <summary>
        /// Same include-then-exclude rule for EventRecord, through EventPassFilterSetup; there is
        /// no catch, so exceptions reach the EventLogWatcher handler.
        /// </summary>
        public static bool EventPassFiltersSetup(EventRecord eventlog, string logname)
        {
            List<Filter> filters = new List<Filter>();
            foreach (Filter f in filterConfig.inclusive_filters)
            {
                if (f.logName.Equals(logname)) filters.Add(f);
            }
            if (filters.Count == 0) return false;
            Boolean validFilter = false;
            foreach (Filter f in filters)
            {
                if (EventPassFilterSetup(eventlog, f))
                {
                    validFilter = true;
                    break;
                }
            }
            if (!validFilter) return false;
            List<Filter> exclude = new List<Filter>();
            foreach (Filter f in filterConfig.exclusive_filters)
            {
                if (f.logName.Equals(logname)) exclude.Add(f);
            }
            foreach (Filter f in exclude)
            {
                if (EventPassFilterSetup(eventlog, f)) return false;
            }

            return true;
        }

        /// <summary>
        /// Contacts the server on the first call, when forced, or once numHoursToCheckLicense hours
        /// have passed, and returns true between checks. With the last check at 08:00, a call at
        /// 17:59 returns true without contacting the server, while a call at 18:00 checks.
        /// </summary>
        public static bool CheckLicense(bool force = false)
        {
            if (testLicense && (force || firstRun || (DateTime.Now - lastLicenseCheck).TotalHours >= numHoursToCheckLicense))
            {
                firstRun = false;
                lastLicenseCheck = DateTime.Now;
                return CheckRemoteLicense();
            }
            return true;
        }

        /// <summary>
        /// Posts the license email, license key and BIOS fingerprint as form fields and compares
        /// the reply with lowercase MD5 hex strings. The hash of NEAR sets licenseNearToExpire and
        /// returns true, the hash of OK returns true, and any other reply returns false. An
        /// exception is logged as code 018, sets firstRun so the next CheckLicense call retries,
        /// and returns true.
        /// </summary>
        public static bool CheckRemoteLicense()
        {
            try
            {
                string url = "http://license.example/license.php";
                WebClient client = new WebClient();
                NameValueCollection vals = new NameValueCollection();
                vals["license1"] = mailConfig.LicenseEmail;
                vals["license2"] = mailConfig.License;
                vals["license3"] = GetBIOSID();
                byte[] response = client.UploadValues(url, "POST", vals);
                string responseString = Encoding.UTF8.GetString(response);
                client.Dispose();
                if (responseString.Equals(CalculateMD5("NEAR")))
                {
                    licenseNearToExpire = true;
                    return true;
                }
                else if (!responseString.Equals(CalculateMD5("OK")))
                {
                    licenseNearToExpire = false;
                    return false;
                }
            }
            catch
            {
                firstRun = true;
                Log.WriteLine("Error, code 018");
            }
            licenseNearToExpire = false;
            return true;
        }

        /// <summary>
        /// Returns the MD5 of the input's ASCII bytes as 32 lowercase hex characters, two per byte
        /// via x2, the form the license reply is compared against.
        /// </summary>
        private static string CalculateMD5(string input)
        {
            // step 1, calculate MD5 hash from input
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the given property of the first WMI instance whose value converts to a string;
        /// an instance whose property is null or throws is skipped, and the result stays empty when
        /// none yields a value.
        /// </summary>
        private static string identifier(string wmiClass, string wmiProperty)
        {
            string result = "";
            System.Management.ManagementClass mc = new System.Management.ManagementClass(wmiClass);
            System.Management.ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (result == "")
                {
                    try
                    {
                        result = mo[wmiProperty].ToString();
                        break;
                    }
                    catch
                    {
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Concatenates six Win32_BIOS properties and hashes them, caching the result; an MD5 hex
        /// string is never empty, so the WMI queries run only on the first call.
        /// </summary>
        private static string GetBIOSID()
        {
            if (String.IsNullOrEmpty(fingerPrint))
                fingerPrint = CalculateMD5(identifier("Win32_BIOS", "Manufacturer") + identifier("Win32_BIOS", "SMBIOSBIOSVersion") + identifier("Win32_BIOS", "IdentificationCode") + identifier("Win32_BIOS", "SerialNumber") + identifier("Win32_BIOS", "ReleaseDate") + identifier("Win32_BIOS", "Version"));

            return fingerPrint;
        }
    }
}
