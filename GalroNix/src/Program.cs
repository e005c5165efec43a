using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.ServiceProcess;
using System.Timers;
using System.Threading;
using System.ServiceModel;

namespace GalroNix
{
    static class Program
    {
        private static ArrayList m_EventLogsToMonitor = new ArrayList();

        public static string status = "stopped";

        private static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]{new GalroNixService()};
            ServiceBase.Run(ServicesToRun);
        }

        private static int numMissedMails = 0;

        private static void GetMissedEvents(List<string> lognames)
        {
            numMissedMails = 0;
            if (Configuration.lastMailConfig.lastMailDateValid)
            {
                Log.WriteLine("Getting Missed Events From " + Configuration.lastMailConfig.lastMailDate.ToLongDateString() + " " + Configuration.lastMailConfig.lastMailDate.ToLongTimeString());
                foreach (String logname in lognames)
                {
                    GetMissedEventFromLog(logname);
                }
                if (numMissedMails > 1)
                {
                    Log.WriteLine(numMissedMails + " missed events");
                }
                else
                {
                    Log.WriteLine(numMissedMails + " missed event");
                }
            }
            else
            {
                int discards = Queue.QueueSize();
                if (discards > 1)
                {
                    Log.WriteLine("Discarding " + discards + " events");
                    Queue.DiscardQueue();
                }
                else if (discards > 0)
                {
                    Log.WriteLine("Discarding " + discards + " event");
                    Queue.DiscardQueue();
                }
                Configuration.lastMailConfig.lastMailDateValid = true;
                Configuration.lastMailConfig.lastMailDate = DateTime.Now;
                if (!Configuration.SaveConfiguration())
                {
                    Log.WriteLine("Error, code 017");
                }
            }
        }
        private static void GetMissedEventFromLog(String logname)
        {
            try
            {
                String query = "*[System/TimeCreated[@SystemTime >= '" + Configuration.lastMailConfig.lastMailDate.ToUniversalTime().ToString("s") + "Z']]";

                EventLogQuery eventsQuery = new EventLogQuery(logname, PathType.LogName, query);
                EventLogReader logReader = new EventLogReader(eventsQuery);

                EventRecord eventInstance = logReader.ReadEvent();
                while (eventInstance != null)
                {
                    try
                    {
                        if (Configuration.EventPassFiltersSetup(eventInstance, logname))
                        {
                            MailContent mail = new MailContent();
                            mail.missed = true;
                            mail.log = logname;
                            switch (eventInstance.Level)
                            {
                                case 1:
                                    mail.level = "Critical";
                                    break;
                                case 2:
                                    mail.level = "Error";
                                    break;
                                case 3:
                                    mail.level = "Warning";
                                    break;
                                case 4:
                                    mail.level = "Information";
                                    break;
                                default:
                                    break;
                            }
                            mail.machine = eventInstance.MachineName;
                            mail.body = "Equipo: " + mail.machine + "\nRegistro: " + logname + "\nNivel: " + mail.level;
                            mail.hash = logname + eventInstance.Level + "Missed Event";
                            mail.rep = 1;
                            mail.ids = new List<int>();
                            mail.ids.Add(Convert.ToInt32(eventInstance.RecordId));
                            mail.fromDate = Convert.ToDateTime(eventInstance.TimeCreated);
                            mail.toDate = Convert.ToDateTime(eventInstance.TimeCreated);
                            Queue.AddToQueue(mail);
                            numMissedMails++;
                        }
                    }
                    catch
                    {
                        Log.WriteLine("Error, code 015");
                    }
                    eventInstance = logReader.ReadEvent();
                }
            }
            catch
            {
                Log.WriteLine("Error, code 016");
            }
        }

        public static void StartWatcher()
        {
            StopWatcher();
            if (Configuration.CheckLicense(true))
            {
                List<string> lognames = Configuration.LogsToWatch();
                if (Configuration.mailConfig.MissedEvents)
                {
                    GetMissedEvents(lognames);
                }
                else
                {
                    Log.WriteLine("Skipping missed events");
                }

                if (mailTimer != null)
                {
                    mailTimer.Dispose();
                }
                if (firstRunTimer != null)
                {
                    firstRunTimer.Dispose();
                }
                try
                {
                    TimeSpan span = Configuration.mailConfig.InitDateTime - DateTime.Now;
                    if (span == TimeSpan.Zero)
                    {
                        FirstRunTimerWakeUp(null, null);
                    }
                    else if (span > TimeSpan.Zero)
                    {
                        Log.WriteLine("Firstrun in " + Convert.ToInt32(span.TotalMinutes) + " minutes");
                        firstRunTimer = new System.Timers.Timer();
                        firstRunTimer.Interval =span.TotalMilliseconds;
                        firstRunTimer.Elapsed += new ElapsedEventHandler(FirstRunTimerWakeUp);
                        firstRunTimer.Enabled = true;
                    }
                    else
                    {
                        do
                        {
                            Configuration.mailConfig.InitDateTime = Configuration.mailConfig.InitDateTime.AddMinutes(Configuration.mailConfig.MinutesToSend);
                            span = Configuration.mailConfig.InitDateTime - DateTime.Now;
                        }
                        while (span < TimeSpan.Zero);

                        if (span == TimeSpan.Zero)
                        {
                            FirstRunTimerWakeUp(null, null);
                        }
                        else
                        {
                            Log.WriteLine("Firstrun in " + Convert.ToInt32(span.TotalMinutes) + " minutes");
                            firstRunTimer = new System.Timers.Timer();
                            firstRunTimer.Interval = span.TotalMilliseconds;
                            firstRunTimer.Elapsed += new ElapsedEventHandler(FirstRunTimerWakeUp);
                            firstRunTimer.Enabled = true;
                        }
                    }
                }
                catch
                {

                }
                foreach (String logname in lognames)
                {
                    try
                    {
                        EventWatcher ew = new EventWatcher(logname);
                        m_EventLogsToMonitor.Add(ew);
                    }
                    catch
                    {
                        Log.WriteLine("Error, code 008");
                    }
                }


            }
            else
            {
                Log.WriteLine("Error, code 019");
                status = "license";
            }
        }

        public static void StopWatcher()
        {
            if (mailTimer != null)
            {
                mailTimer.Dispose();
            }
            if (firstRunTimer != null)
            {
                firstRunTimer.Dispose();
            }
            foreach (EventWatcher ew in m_EventLogsToMonitor)
            {
                ew.CloseLog();
            }
            m_EventLogsToMonitor.Clear();
        }

        public static void FirstRunTimerWakeUp(Object source, ElapsedEventArgs e)
        {
            Log.WriteLine("Firstrun starting, next runs every " + Configuration.mailConfig.MinutesToSend + " minutes");
            if (firstRunTimer != null)
            {
                firstRunTimer.Dispose();
            }
            Queue.SendQueue(null, null);
            if (mailTimer != null)
            {
                mailTimer.Dispose();
            }
            mailTimer = new System.Timers.Timer();
            mailTimer.Interval = Configuration.mailConfig.MinutesToSend * 60 * 1000;
            mailTimer.Elapsed += new ElapsedEventHandler(Queue.SendQueue);
            mailTimer.Enabled = true;
        }

        static System.Timers.Timer mailTimer;
        static System.Timers.Timer firstRunTimer;

    }
}
