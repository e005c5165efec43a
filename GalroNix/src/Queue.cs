/*
 * Collects event groups between timed sends and turns them into one report mail. AddToQueue merges
 * each incoming event into a group with the same hash or appends a new group, and it tracks the
 * overall date span and total event count. SendQueue runs on a timer tick: it checks the license,
 * builds the body and subject from the groups, sends them through Mailer, then clears the queue
 * and records the send time. All state is static and shared between the two methods, with no
 * locking.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace GalroNix
{
    public static class Queue
    {
        private static List<MailContent> mails = new List<MailContent>();
        /// <summary>
        /// Earliest fromDate and latest toDate across all queued events; the matching flags say
        /// whether each has been set since the last Reset.
        /// </summary>
        private static DateTime firstDate;
        private static DateTime lastDate;
        private static bool firstDateOk = false;
        private static bool lastDateOk = false;
        /// <summary>
        /// Counts every event added, merged or not, while mails.Count counts groups.
        /// </summary>
        private static int numMails = 0;

        public static int QueueSize()
        {
            return numMails;
        }

        public static void DiscardQueue()
        {
            Reset();
        }

        /// <summary>
        /// Signature matches a System.Timers elapsed handler; the queue is left untouched when the
        /// license check fails.
        /// </summary>
        public static void SendQueue(Object source, ElapsedEventArgs e)
        {
            if (!Configuration.CheckLicense(false))
            {
                Log.WriteLine("Error, code 020");
                Program.status = "license";
                Program.StopWatcher();
                return;
            }
            // With nothing queued, the send time is still recorded so the last-mail date advances
            // on every tick.
            if (mails.Count == 0)
            {
                Log.WriteLine("No events to send");
                Configuration.lastMailConfig.lastMailDate = DateTime.Now;
                Configuration.lastMailConfig.lastMailDateValid = true;
                if (!Configuration.SaveConfiguration())
                {
                    Log.WriteLine("Error, code 014");
                }
            }
            else
            {
                String machines;
                String levels;
                String logs;
                String body;
                String subject;


                levels = "";
                machines = "";
                logs = "";
                body = "";
                subject = "";




                body = "Informe QUAROLIX Event Watcher\n\n";
                if (Configuration.licenseNearToExpire)
                {
                    body = body + "<<< SU LICENCIA ESTÁ A PUNTO DE EXPIRAR >>>\nContacte con info@eventwatcher.example para más información.\n\n";
                }
                // numMails picks the wording: with one event the single event date is shown,
                // otherwise the firstDate to lastDate span and the group count.
                body = body + numMails;
                if (numMails > 1)
                {
                    if (mails.Count > 1)
                    {
                        body = body + " Eventos " + "(" + mails.Count + " Grupos) ";
                    }
                    else
                    {
                        body = body + " Eventos " + "(" + mails.Count + " Grupo) ";
                    }
                    body = body + " desde el " + firstDate.ToLongDateString() + " " + firstDate.ToLongTimeString() + " al " + lastDate.ToLongDateString() + " " + lastDate.ToLongTimeString() + "\n\n";
                }
                else
                {
                    body = body + " Evento el " + firstDate.ToLongDateString() + " " + firstDate.ToLongTimeString() + "\n\n";
                }
                body = body + "Listado de eventos: \n\n";
                foreach (MailContent mail in mails)
                {
                    // Keeps the most severe level seen, ranked Critical, Error, Warning,
                    // Information; for example Warning, Error, Information in that order ends with
                    // Error. Levels outside these four never change the result.
                    if (mail.level.Equals("Critical"))
                    {
                        levels = mail.level;
                    }
                    else if (mail.level.Equals("Error") && !levels.Equals("Critical"))
                    {
                        levels = mail.level;
                    }
                    else if (mail.level.Equals("Warning") && !levels.Equals("Critical") && !levels.Equals("Error"))
                    {
                        levels = mail.level;
                    }
                    else if (mail.level.Equals("Information") && levels.Equals(""))
                    {
                        levels = mail.level;
                    }

                    // The result is the single machine name shared by all groups, or a fixed label
                    // once two groups differ; logs are summarized the same way.
                    if (machines.Equals(""))
                    {
                        machines = mail.machine;
                    }
                    else if(!machines.Equals(mail.machine))
                    {
                        machines = "Varios Equipos";
                    }

                    if (logs.Equals(""))
                    {
                        logs = mail.log;
                    }
                    else if (!logs.Equals(mail.log))
                    {
                        logs = "Varios Registros";
                    }

                    if(mail.missed)
                    {
                        body= body + "EVENTOS PERDIDOS (Mientras el servicio estaba detenido)\n";
                    }
                    else if(mail.overflown)
                    {
                        body = body + "EVENTOS AGRUPADOS (Se superó el límite de eventos por correo)\n";
                    }
                    // Merged groups list every record index, comma-separated; a single event shows
                    // only ids[0].
                    if (mail.rep > 1)
                    {
                        body = body + mail.rep + " Eventos Agrupados desde el " + mail.fromDate.ToLongDateString() + " " + mail.fromDate.ToLongTimeString() + " al " + mail.toDate.ToLongDateString() + " " + mail.toDate.ToLongTimeString() + "\n";
                        body = body + "Índices de los eventos en el registro: ";
                        bool first = true;
                        foreach(int index in mail.ids)
                        {
                            if (!first)
                            {
                                body = body + ", ";
                            }
                            body = body + index;
                            first = false;
                        }
                        body = body + "\n";
                    }
                    else
                    {
                        body = body + "Evento el " + mail.fromDate.ToLongDateString() + " " + mail.fromDate.ToLongTimeString() + "\n";
                        body = body + "Índice del evento en el registro: " + mail.ids[0] + "\n";
                    }
                    body = body + mail.body + "\n\n";
                }
                // The summarized machine and level values fill the subject placeholders.
                subject = Configuration.mailConfig.Subject;
                subject = subject.Replace("%version%", DalleRio.Versioning.Version);
                subject = subject.Replace("%machine%", machines);
                subject = subject.Replace("%level%", levels);
                // On failure nothing is reset, so the groups stay queued and are sent with any
                // later events on the next tick.
                if (Mailer.SendMail(subject, body))
                {
                    Log.WriteLine("Mail Sended (" + mails.Count + "/" + numMails + ")");
                    Reset();
                    Configuration.lastMailConfig.lastMailDate = DateTime.Now;
                    Configuration.lastMailConfig.lastMailDateValid = true;
                    if (!Configuration.SaveConfiguration())
                    {
                        Log.WriteLine("Error, code 013");
                    }
                }
                else
                {
                    Log.WriteLine("Error, code 009");
                }
            }
        }

        /// <summary>
        /// Merges the event into an existing group with the same hash, widening that group's date
        /// range and adding the event's first id. With no match and EventGroups groups already
        /// queued, a non-missed event is rewritten into an overflow group keyed by log plus level.
        /// For example, with EventGroups 2 and two groups queued, a new Application Error event
        /// becomes an overflow group, and the next such event merges into it. Missed events never
        /// overflow.
        /// </summary>
        public static void AddToQueue(MailContent mailToAdd)
        {
            bool aggregated = false;
            foreach (MailContent mail in mails)
            {
                if (mail.hash.Equals(mailToAdd.hash))
                {
                    aggregated = true;
                    mail.rep = mail.rep + 1;
                    mail.ids.Add(mailToAdd.ids[0]);
                    if (mail.fromDate > mailToAdd.fromDate)
                    {
                        mail.fromDate = mailToAdd.fromDate;
                    }
                    if (mail.toDate < mailToAdd.toDate)
                    {
                        mail.toDate = mailToAdd.toDate;
                    }
                }
            }
            if (!aggregated)
            {
                // A new overflow group is still appended, so mails.Count can exceed EventGroups.
                if (mails.Count >= Configuration.mailConfig.EventGroups && !mailToAdd.missed)
                {
                    mailToAdd.overflown = true;
                    mailToAdd.body = "Equipo: " + mailToAdd.machine + "\nRegistro: " + mailToAdd.log + "\nNivel: " + mailToAdd.level;
                    mailToAdd.hash = mailToAdd.log + mailToAdd.level + "Overflown Event";
                }
                // This second pass is needed because the overflow rewrite changes the hash, which
                // may now match an existing overflow group.
                foreach(MailContent mail in mails)
                {
                    if (mail.hash.Equals(mailToAdd.hash))
                    {
                        aggregated = true;
                        mail.rep = mail.rep + 1;
                        mail.ids.Add(mailToAdd.ids[0]);
                        if (mail.fromDate > mailToAdd.fromDate)
                        {
                            mail.fromDate = mailToAdd.fromDate;
                        }
                        if (mail.toDate < mailToAdd.toDate)
                        {
                            mail.toDate = mailToAdd.toDate;
                        }
                    }
                }
            }
            if (!aggregated)
            {
                // A newly appended group keeps the rep value the caller supplied.
                mails.Add(mailToAdd);
            }
            // The overall span is widened for every event, including merged ones.
            if (!firstDateOk || firstDate > mailToAdd.fromDate)
            {
                firstDateOk = true;
                firstDate = mailToAdd.fromDate;
            }
            if (!lastDateOk || lastDate < mailToAdd.toDate)
            {
                lastDateOk = true;
                lastDate = mailToAdd.toDate;
            }
            numMails++;
        }
        /// <summary>
        /// Clears groups, counters and date flags; the stale dates remain but are ignored until the
        /// flags are set again.
        /// </summary>
        private static void Reset()
        {
            mails.Clear();
            firstDateOk = false;
            lastDateOk = false;
            numMails = 0;
        }

    }

}
