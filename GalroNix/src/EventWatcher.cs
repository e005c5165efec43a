/*
 * Watches one named event log and turns each new entry that passes the configured filters into a
 * MailContent handed to Queue.AddToQueue. The constructor first confirms that the log exists. It
 * then uses the classic EventLog notification when the log is a classic one, and EventLogWatcher
 * otherwise, so only one of the two handlers is ever wired for an instance. Each handler calls the
 * Configuration filter methods for its own path and fills the same MailContent fields, and
 * CloseLog releases whichever source was opened.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;

namespace GalroNix
{
    class EventWatcher
    {
        private EventLog m_EventLog;
        private EventLogWatcher m_EventLogWatcher;
        /// <summary>
        /// True when the log is served through m_EventLog; otherwise m_EventLogWatcher is used.
        /// Only the chosen one is created.
        /// </summary>
        private bool legacy;
        private string m_EventLogName = "";
        /// <summary>
        /// Stays false when the log is missing; then neither source is created and CloseLog does
        /// nothing.
        /// </summary>
        private bool validName;

        public EventWatcher(String logName)
        {
            //Setup logs
            m_EventLogName = logName;

            //Test if this log exists
            using (EventLogSession session = new EventLogSession())
            {
                // Names are compared case-sensitively, so the configured name must match the
                // system's spelling exactly.
                foreach (string ln in session.GetLogNames())
                {
                    if (m_EventLogName.Equals(ln))
                    {
                        validName = true;
                        break;
                    }
                }
            }
            if (!validName)
            {
                Log.WriteLine("Error, code 003");   //Configured log not found
                // Returning here leaves the instance inert: no handler is wired, so it never
                // queues anything.
                return;
            }

            //If log is tradicional use event tradicional method, else user new method
            legacy = false;
            // A log that EventLog.GetEventLogs also lists takes the classic path, whose entries
            // carry the EntryType, Category and InstanceId that EventPassFilters reads; other logs
            // go through EventLogWatcher.
            foreach (EventLog el in EventLog.GetEventLogs())
            {
                if (m_EventLogName.Equals(el.Log))
                {
                    legacy = true;
                    break;
                }   
            }


            if (!legacy)
            {
                m_EventLogWatcher = new EventLogWatcher(logName);
                // The handler is attached before Enabled is set, so records raised once watching
                // starts reach it.
                m_EventLogWatcher.EventRecordWritten += new EventHandler<EventRecordWrittenEventArgs>(m_EventLogWatcher_EventRecordWritten);
                m_EventLogWatcher.Enabled = true;
            }
            else
            {
                m_EventLog = new EventLog(logName);
                m_EventLog.EntryWritten += new System.Diagnostics.EntryWrittenEventHandler(m_EventLog_EntryWritten);
                m_EventLog.EnableRaisingEvents = true;                                      //Turn on the log notification event
            }
        }

        /// <summary>
        /// Runs for each new record on the EventLogWatcher path; records that fail the filters are
        /// ignored, and any exception in the method is logged as code 004 and the record is
        /// dropped.
        /// </summary>
        private void m_EventLogWatcher_EventRecordWritten(object sender, EventRecordWrittenEventArgs e)
        {
            try
            {

                if (Configuration.EventPassFiltersSetup(e.EventRecord, m_EventLogName))
                {
                    // Resolve User ID
                    string user_name;
                    try
                    {
                        // Translates the SID to an account name; a null UserId or an unmappable
                        // SID falls back to the SID string, which is empty for null.
                        user_name = new SecurityIdentifier(e.EventRecord.UserId.ToString()).Translate(typeof(NTAccount)).ToString();
                    }
                    catch
                    {
                        user_name = Convert.ToString(e.EventRecord.UserId);
                    }

                    //Send mail
                    MailContent content = new MailContent();
                    content.body = "Equipo: " + e.EventRecord.MachineName + 
                        "\nRegistro: " + m_EventLogName + 
                        "\nNivel: " + e.EventRecord.LevelDisplayName + 
                        "\nUsuario: " + user_name + 
                        "\nID: " + e.EventRecord.Id + 
                        "\nOrigen: " + e.EventRecord.ProviderName + 
                        "\nTarea: " + e.EventRecord.TaskDisplayName + 
                        "\nCódigo Operación: " + e.EventRecord.OpcodeDisplayName + 
                        "\nMensaje: " + e.EventRecord.FormatDescription();
                    content.log = m_EventLogName;
                    // Every record that reaches here has a level from 1 to 4, because
                    // EventPassFiltersSetup rejects all other levels, so content.level is always
                    // set.
                    switch (e.EventRecord.Level)
                    {
                        case 1: 
                            content.level = "Critical"; 
                            break;
                        case 2: 
                            content.level = "Error"; 
                            break;
                        case 3: 
                            content.level = "Warning"; 
                            break;
                        case 4: 
                            content.level = "Information"; 
                            break;
                    }

                    content.machine = e.EventRecord.MachineName;
                    // Joins the fields that describe the event but leaves out the record ID and
                    // time, so two records that differ only in those give the same string.
                    content.hash = m_EventLogName + 
                        e.EventRecord.LevelDisplayName +
                        e.EventRecord.MachineName +
                        user_name +
                        e.EventRecord.Id +
                        e.EventRecord.TaskDisplayName +
                        e.EventRecord.OpcodeDisplayName + 
                        e.EventRecord.FormatDescription();
                    // Each content starts as a single occurrence whose ID list and date range
                    // cover only this record.
                    content.rep = 1;
                    content.ids = new List<int>();
                    // A RecordId above int.MaxValue throws OverflowException here, which the outer
                    // catch logs as code 004, and the record is dropped.
                    content.ids.Add(Convert.ToInt32(e.EventRecord.RecordId));
                    // Convert.ToDateTime turns a null TimeCreated into DateTime.MinValue.
                    content.fromDate = Convert.ToDateTime(e.EventRecord.TimeCreated);
                    content.toDate = Convert.ToDateTime(e.EventRecord.TimeCreated);

                    Queue.AddToQueue(content);

                    Log.WriteLine("----- " + m_EventLogName + ", " + e.EventRecord.LevelDisplayName + ", " + e.EventRecord.Id+", " + e.EventRecord.ProviderName);
                }
            }
            catch 
            {
                Log.WriteLine("Error, code 004");   //Exception writing the log entry
            }
        }

        /// <summary>
        /// Does nothing for an instance whose log was not found; otherwise it stops and releases
        /// the source chosen in the constructor.
        /// </summary>
        public void CloseLog()
        {
            if (validName)
            {
                if (legacy)
                    m_EventLog.Close();
                else
                {
                    m_EventLogWatcher.Enabled = false;
                    m_EventLogWatcher.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs for each new entry on the classic path. Each field is appended in its own try, so
        /// one unreadable property is logged with its code and the rest of the body is kept.
        /// </summary>
        public void m_EventLog_EntryWritten(object sender, EntryWrittenEventArgs e)
        {
            try
            {
                if (Configuration.EventPassFilters(e.Entry, m_EventLogName))
                {
                    //Send mail
                    MailContent content = new MailContent();
                    content.body = "";

                    try
                    {
                        content.body += "Equipo: " + e.Entry.MachineName + "\n";
                        content.machine = e.Entry.MachineName;
                    }
                    catch
                    {
                        Log.WriteLine("Error, code 021");   //Exception parsing evenlog
                    }

                    try
                    {
                        content.body += "Registro: " + m_EventLogName + "\n";
                    }
                    catch
                    {
                        Log.WriteLine("Error, code 022");   //Exception parsing evenlog
                    }

                    try
                    {
                        content.body += "Nivel: " + e.Entry.EntryType.ToString() + "\n";
                        content.level = e.Entry.EntryType.ToString();
                    }
                    catch
                    {
                        Log.WriteLine("Error, code 023");   //Exception parsing evenlog
                    }

                    try
                    {
                        content.body += "Usuario: " + e.Entry.UserName + "\n";
                    }
                    catch
                    {
                        Log.WriteLine("Error, code 024");   //Exception parsing evenlog
                    }

                    try
                    {
                        content.body += "ID: " + e.Entry.InstanceId + "\n";
                    }
                    catch
                    {
                        Log.WriteLine("Error, code 025");   //Exception parsing evenlog
                    }

                    try
                    {
                        content.body += "Origen: " + e.Entry.Source + "\n";
                    }
                    catch
                    {
                        Log.WriteLine("Error, code 026");   //Exception parsing evenlog
                    }

                    try
                    {
                        content.body += "Categoría: " + e.Entry.Category + "\n";
                    }
                    catch
                    {
                        Log.WriteLine("Error, code 027");   //Exception parsing evenlog
                    }

                    try
                    {
                        content.body += "Mensaje: " + e.Entry.Message;
                    }
                    catch
                    {
                        Log.WriteLine("Error, code 028");   //Exception parsing evenlog
                    }

                    content.log = m_EventLogName;
                    // Unlike the fields above, the hash is built outside a try, so a property that
                    // throws here sends control to the outer catch (code 005) and nothing is
                    // queued.
                    content.hash = m_EventLogName + e.Entry.EntryType.ToString() + e.Entry.MachineName + e.Entry.UserName + e.Entry.InstanceId.ToString() + e.Entry.Message;
                    content.rep = 1;
                    content.ids = new List<int>();
                    // The entry's Index within its log serves as the ID for this occurrence.
                    content.ids.Add(e.Entry.Index);

                    try
                    {
                        content.fromDate = e.Entry.TimeGenerated;
                        content.toDate = e.Entry.TimeGenerated;
                    }
                    catch
                    {
                        Log.WriteLine("Error, code 029");   //Exception parsing evenlog
                    }

                    try
                    {
                        Queue.AddToQueue(content);
                    }
                    catch
                    {
                        Log.WriteLine("Error, code 030");   //Exception parsing evenlog
                    }
                    try
                    {
                        Log.WriteLine("----- " + m_EventLogName + ", " + e.Entry.EntryType + ", " + e.Entry.InstanceId + ", " + e.Entry.Source);
                    }
                    catch {
                        Log.WriteLine("Error, code 031");   //Exception parsing evenlog
                    }
                }
            }
            catch
            {
                Log.WriteLine("Error, code 005");   //Exception writing the log entry
            }
        }
    }
}
