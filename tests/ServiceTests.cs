/*
 * Exercises the service in this process: tests set or clear the shared static Configuration and
 * the settings file under common application data, start and stop the service through its
 * non-public OnStart and OnStop, talk to it over the net.pipe address, write entries through a
 * test event source and then check the queue, the status and the service's text log. Private
 * members are reached by reflection, so a renamed field or method makes GetField or GetMethod
 * return null and the test fails with NullReferenceException. All tests share that file, log,
 * statics and pipe address, which is why the assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using GalroNix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// The settings file and the service's text log both live here; tests delete and read the
        /// same files the service uses.
        /// </summary>
        internal static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GalroNix");
        internal static readonly string SettingsFile = Path.Combine(Folder, "OSCEWConfig.cfg");
        internal static readonly string TestLog = "GalroNixTest";
        const string TestSource = "GalroNixTestSource";

        /// <summary>
        /// CreateEventSource throws when the source is already registered, hence the check; it maps
        /// the source to TestLog once, before the class is first used.
        /// </summary>
        static ServiceTests()
        {
            if (!EventLog.SourceExists(TestSource))
            {
                EventLog.CreateEventSource(TestSource, TestLog);
            }
        }

        /// <summary>
        /// Gives an empty string while the service has written no log yet, so Contains assertions
        /// fail instead of throwing.
        /// </summary>
        internal static string LogText()
        {
            string path = Path.Combine(Folder, "OSCEWLog.txt");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>
        /// Polls at most 100 times, 100 ms apart, about ten seconds; on timeout it returns quietly
        /// and leaves the failure to the caller's assertions.
        /// </summary>
        internal static void Until(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>The licence state after a passed check: the next check is due in numHoursToCheckLicense hours.</summary>
        internal static void LicenceCheckedAt(DateTime time)
        {
            // Both are private statics of Configuration; the last test shows that 9 hours after
            // such a check an unforced check still passes, and at 10 hours it fails.
            typeof(Configuration).GetField("firstRun", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(Configuration).GetField("lastLicenseCheck", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, time);
        }

        internal static MailSettings CompleteMail()
        {
            return new MailSettings
            {
                ToEmailAddress = "admin@example.org", FromEmailAddress = "watcher@example.org", FromName = "Watcher",
                SmtpServer = "127.0.0.1", SmtpPort = 2525, User = "user", Password = "secret",
                MinutesToSend = 60, InitDateTime = DateTime.Now.AddDays(1), EventGroups = 2,
                LicenseEmail = "owner@example.org", License = "CODE-1"
            };
        }

        /// <summary>
        /// Levels 2 and 3 are Error and Warning in the Windows event level numbering; a null
        /// exclusive filter gives an empty exclusion list, not a list holding null.
        /// </summary>
        internal static FilterSettings Filters(Filter exclusive)
        {
            return new FilterSettings
            {
                inclusive_filters = new List<Filter> { new Filter { logName = TestLog, levels = new List<int> { 2, 3 } } },
                exclusive_filters = exclusive == null ? new List<Filter>() : new List<Filter> { exclusive }
            };
        }

        static void Write(string message, EventLogEntryType type, int id)
        {
            EventLog.WriteEntry(TestSource, message, type, id);
        }

        internal static void Invoke(GalroNixService service, string name, params object[] args)
        {
            // Finds only non-public instance methods, which covers the protected OnStart and
            // OnStop of the service base class.
            typeof(GalroNixService).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }

        /// <summary>Starts the service in this process with the settings file as it is.</summary>
        internal static GalroNixService Start()
        {
            var service = new GalroNixService();
            // The string array is wrapped because, passed alone, it would itself become args, an
            // empty one, and Invoke would find no argument for OnStart's parameter.
            Invoke(service, "OnStart", new object[] { new string[0] });
            return service;
        }

        static IConfigService Client()
        {
            // Same binding and address as the service's host, so this client only works while
            // Start has the host listening.
            return new ChannelFactory<IConfigService>(new GalroNix.NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/PipeConfigService")).CreateChannel();
        }

        [Fact]
        public void SettingsAreSavedEncryptedAndReadBackTrimmed()
        {
            // EventGroups 7, the custom Subject and three inclusive filters make the read-back
            // show what GetConfiguration changes: 7 becomes 3, the Subject becomes the template,
            // and A, B, C become B, C.
            Configuration.mailConfig = new MailSettings { ToEmailAddress = "to@example.org", EventGroups = 7, Subject = "mine" };
            Configuration.filterConfig = new FilterSettings
            {
                inclusive_filters = new List<Filter> { new Filter { logName = "A" }, new Filter { logName = "B" }, new Filter { logName = "C" } },
                exclusive_filters = new List<Filter>()
            };
            Configuration.lastMailConfig = new LastMailSettings { lastMailDateValid = true, lastMailDate = new DateTime(2026, 1, 2) };
            Assert.True(Configuration.SaveConfiguration());
            // The plain address must appear nowhere in the written file.
            Assert.DoesNotContain("to@example.org", File.ReadAllText(SettingsFile));

            // Nulling the statics makes the asserted values come from the file and not from what
            // was just set.
            Configuration.mailConfig = null;
            Configuration.filterConfig = null;
            Assert.True(Configuration.GetConfiguration());
            Assert.Equal("to@example.org", Configuration.mailConfig.ToEmailAddress);
            Assert.Equal(3, Configuration.mailConfig.EventGroups);
            Assert.Equal("Informe QUAROLIX Event Watcher v.%version% [%machine%][%level%]", Configuration.mailConfig.Subject);
            Assert.Equal(new[] { "B", "C" }, Configuration.filterConfig.inclusive_filters.ConvertAll(f => f.logName));
            Assert.Equal(new DateTime(2026, 1, 2), Configuration.lastMailConfig.lastMailDate);

            // A file that another program holds open can't be read now: the settings are not replaced by defaults.
            using (File.Open(SettingsFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.False(Configuration.GetConfiguration());
            }
            // The failed read leaves the values of the previous read in place.
            Assert.Equal("to@example.org", Configuration.mailConfig.ToEmailAddress);
        }

        [Fact]
        public void ServiceStartsIdleWithDefaultsServesThePipeAndStops()
        {
            // With no settings file the service must write defaults, and those leave it idle.
            File.Delete(SettingsFile);
            GalroNixService service = Start();
            try
            {
                Assert.True(File.Exists(SettingsFile));
                Assert.Equal("idle", Client().GetServiceStatus());
            }
            finally
            {
                // Stopping in finally closes the pipe host even when an assertion fails, since
                // every later Start listens on the same address.
                Invoke(service, "OnStop");
            }
            string log = LogText();
            Assert.Contains("Starting v.0.4.11.55", log);
            // LastIndexOf limits the search to this run, as the log keeps earlier runs; with no
            // Starting line it gives -1 and Substring throws.
            Assert.Contains("Error, code 012", log.Substring(log.LastIndexOf("Starting")));
            Assert.EndsWith("Stopped", log.TrimEnd());
            Assert.Equal("stopped", Program.status);

            // Settings that can be neither read nor written end the start at code 007; the stop still stops.
            File.Delete(SettingsFile);
            // A directory at the file's path makes both reading and writing the settings fail.
            Directory.CreateDirectory(SettingsFile);
            try
            {
                Invoke(Start(), "OnStop");
            }
            finally
            {
                // Removed in finally, or every later test that writes the settings would fail too.
                Directory.Delete(SettingsFile);
            }
            log = LogText();
            Assert.Contains("Error, code 007", log.Substring(log.LastIndexOf("Starting")));
            Assert.EndsWith("Stopped", log.TrimEnd());
        }

        [Fact]
        public void SettingsSetOverThePipeAreKeptAndRestartTheWatchers()
        {
            File.Delete(SettingsFile);
            GalroNixService service = Start();
            try
            {
                IConfigService client = Client();
                MailSettings mail = CompleteMail();
                // 9 is sent to see the stored value come back trimmed to 3.
                mail.EventGroups = 9;
                Assert.True(client.SetMailConfig(mail));
                // Mail settings alone don't change the status; the filters are still the defaults.
                Assert.Equal("idle", client.GetServiceStatus());
                // Complete settings restart the watchers, behind the licence check, which the stand-in refuses.
                Assert.True(client.SetFilterConfig(Filters(null)));
                Assert.Equal("license", client.GetServiceStatus());

                Assert.Equal("admin@example.org", client.GetMailConfig().ToEmailAddress);
                Assert.Equal(3, client.GetMailConfig().EventGroups);
                Assert.Equal(TestLog, client.GetFilterConfig().inclusive_filters[0].logName);
                // Reads the file the service wrote, showing that the password sent over the pipe
                // was saved.
                Configuration.GetConfiguration();
                Assert.Equal("secret", Configuration.mailConfig.Password);
            }
            finally
            {
                Invoke(service, "OnStop");
            }
        }

        [Fact]
        public void WatcherQueuesEventsThatPassTheFiltersOnly()
        {
            Configuration.mailConfig = CompleteMail();
            // The exclusion matches the inclusion's log and levels and adds id 77, so only Error
            // and Warning events with that id are dropped.
            Configuration.filterConfig = Filters(new Filter { logName = TestLog, levels = new List<int> { 2, 3 }, ids = new List<long> { 77 } });
            // Emptied first so the counts below are this test's alone.
            Queue.DiscardQueue();
            var watcher = new EventWatcher(TestLog);
            try
            {
                Write("excluded by id", EventLogEntryType.Error, 77);
                // The id that the filter names is the one shown, without the instance id's qualifier bits.
                EventLog.WriteEvent(TestSource, new EventInstance(0x4000004D, 0, EventLogEntryType.Error), "excluded by id, with qualifier bits");
                // Information is level 4, outside levels 2 and 3.
                Write("information is not included", EventLogEntryType.Information, 5);
                Write("passes", EventLogEntryType.Warning, 5);
                Until(() => Queue.QueueSize() > 0);
                // Until returns on the first queued event; the pause lets the rest arrive, so a
                // wrongly queued one would show as a count above 1.
                Thread.Sleep(500);
            }
            finally
            {
                // Closed in finally so this watcher doesn't go on queuing events written by later
                // tests.
                watcher.CloseLog();
            }
            Assert.Equal(1, Queue.QueueSize());
            // Each queued event is logged as log, level, id and source after a dashed prefix.
            Assert.Contains("----- " + TestLog + ", Warning, 5, " + TestSource, LogText());

            // The same event as a log read through the new API hands it on, with no user: it is queued all the same.
            Queue.DiscardQueue();
            // The passing Warning was written last, so it is the last entry of TestLog.
            EventLogEntry passes = new EventLog(TestLog).Entries.Cast<EventLogEntry>().Last();
            Assembly service = typeof(EventWatcher).Assembly;
            // Both event types are looked up in the service's own assembly, which defines them
            // with a non-public constructor taking an EventLogEntry; the handler is then called
            // directly with a null sender.
            object record = Activator.CreateInstance(service.GetType("System.Diagnostics.Eventing.Reader.EventRecord"), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { passes }, null);
            object args = Activator.CreateInstance(service.GetType("System.Diagnostics.Eventing.Reader.EventRecordWrittenEventArgs"), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { record }, null);
            typeof(EventWatcher).GetMethod("m_EventLogWatcher_EventRecordWritten", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(watcher, new object[] { null, args });
            Assert.Equal(1, Queue.QueueSize());
        }

        [Fact]
        public void QueueGoesOutAsOneMailWithGroupsAndOverflow()
        {
            Configuration.mailConfig = CompleteMail();
            // The placeholders are filled from the build, the events' machine and their level: the
            // one Error among Warnings gives [Error].
            Configuration.mailConfig.Subject = "Informe QUAROLIX Event Watcher v.%version% [%machine%][%level%]";
            // Fresh last-mail state, which the send must mark valid.
            Configuration.lastMailConfig = new LastMailSettings();
            Queue.DiscardQueue();
            DateTime at = new DateTime(2026, 3, 4, 5, 6, 7);
            // Five events with four hashes; the two "a" events share one and make the 2 grouped
            // events, and with EventGroups 2 the rest spill into the overflow part. Each ids list
            // holds the hash's first char converted to int, so "a" gives 97 and the mail lists
            // "97, 97".
            foreach (string hash in new[] { "a", "a", "b", "c", "d" })
            {
                Queue.AddToQueue(new MailContent
                {
                    log = TestLog, level = hash == "b" ? "Error" : "Warning", machine = "host1", body = "Event " + hash,
                    hash = hash, rep = 1, ids = new List<int> { hash[0] }, fromDate = at, toDate = at
                });
            }
            // The mail turns up as a new file in MailDir.New; listing the files first lets Except
            // pick out this send's file, and Single fails on none or several.
            string[] before = Directory.GetFiles(MailDir.New);
            LicenceCheckedAt(DateTime.Now);

            // Called directly, with null for both handler arguments.
            Queue.SendQueue(null, null);

            Assert.Equal(0, Queue.QueueSize());
            Assert.True(Configuration.lastMailConfig.lastMailDateValid);
            string mail = MailDir.Read(Directory.GetFiles(MailDir.New).Except(before).Single());
            Assert.Contains("Subject: Informe QUAROLIX Event Watcher v.0.4.11.55 [host1][Error]", mail);
            Assert.Contains("5 Eventos (3 Grupos)", mail);
            Assert.Contains("2 Eventos Agrupados", mail);
            Assert.Contains("Índices de los eventos en el registro: 97, 97", mail);
            Assert.Contains("EVENTOS AGRUPADOS (Se superó el límite de eventos por correo)", mail);
            Assert.Contains("Registro: " + TestLog + "\nNivel: Warning", mail);
        }

        [Fact]
        public void MissedEventsSinceTheLastMailAreQueuedOnStart()
        {
            Configuration.mailConfig = CompleteMail();
            Configuration.mailConfig.MissedEvents = true;
            // Events that carry no user don't match a filter by user, so this one excludes neither.
            Configuration.filterConfig = Filters(new Filter { logName = TestLog, levels = new List<int> { 2, 3 }, users = new List<string> { "nobody" } });
            Queue.DiscardQueue();
            Write("before the last mail", EventLogEntryType.Error, 5);
            // The pauses put the first event more than a second before lastMailDate and the two
            // others more than a second after it, so whole-second event times still fall on the
            // right sides.
            Thread.Sleep(1200);
            Configuration.lastMailConfig = new LastMailSettings { lastMailDateValid = true, lastMailDate = DateTime.Now };
            Thread.Sleep(1200);
            Write("missed one", EventLogEntryType.Error, 5);
            Write("missed two", EventLogEntryType.Warning, 6);

            // What Program.StartWatcher does past the licence check.
            typeof(Program).GetMethod("GetMissedEvents", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Configuration.LogsToWatch() });

            // Only the two events written after lastMailDate are queued.
            Assert.Equal(2, Queue.QueueSize());
            Assert.Contains("2 missed events", LogText());
        }

        [Fact]
        public void LicenceIsAskedWhenForcedOrDueAndTheStandInRefusesIt()
        {
            Configuration.mailConfig = CompleteMail();
            Configuration.filterConfig = Filters(null);
            // The service's private list of running watchers; its count shows whether StartWatcher
            // added any.
            var watchers = (System.Collections.ArrayList)typeof(Program).GetField("m_EventLogsToMonitor", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            int started = watchers.Count;
            // Set to running so the change to license is visible.
            Program.status = "running";

            LicenceCheckedAt(DateTime.Now);
            // Though the licence was just checked, StartWatcher asks again, gets the refusal, logs
            // code 019 and starts no watcher.
            Program.StartWatcher();
            Assert.Equal("license", Program.status);
            Assert.Equal(started, watchers.Count);
            Assert.EndsWith("Error, code 019", LogText().TrimEnd());

            // 9 hours after a check an unforced check passes without asking; at 10 hours one is
            // due and the refusal makes it false, so the interval lies between the two.
            LicenceCheckedAt(DateTime.Now.AddHours(-9));
            Assert.True(Configuration.CheckLicense(false));
            LicenceCheckedAt(DateTime.Now.AddHours(-10));
            Assert.False(Configuration.CheckLicense(false));
        }
    }
}
