// Stand-in for System.Diagnostics.Eventing.Reader, which Mono lacks. It reads and watches the same
// logs as System.Diagnostics.EventLog, which under Mono is the local store named by
// MONO_EVENTLOG_TYPE=local:DIR, so both APIs see the same logs and the same events. Only the
// members that GalroNix and SysaVex call are here.
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1
    }

    public class EventLogSession : IDisposable
    {
        public IEnumerable<string> GetLogNames()
        {
            var names = new List<string>();
            foreach (EventLog log in EventLog.GetEventLogs())
            {
                names.Add(log.Log);
            }
            return names;
        }

        public void Dispose()
        {
        }
    }

    public class EventLogQuery
    {
        internal readonly string Path;
        internal readonly string Query;

        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }
    }

    /// <summary>
    /// Reads a log's entries in order. Of the XPath query language it honours the one condition
    /// that GalroNix builds, TimeCreated[@SystemTime >= '...']; any other query reads every entry.
    /// </summary>
    public class EventLogReader
    {
        private readonly EventLogEntryCollection entries;
        private readonly DateTime since = DateTime.MinValue;
        private int next;

        public EventLogReader(EventLogQuery eventQuery)
        {
            entries = new EventLog(eventQuery.Path).Entries;
            Match match = Regex.Match(eventQuery.Query ?? "", @"@SystemTime\s*>=\s*'([^']+)'");
            if (match.Success)
            {
                since = DateTime.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            }
        }

        public EventRecord ReadEvent()
        {
            while (next < entries.Count)
            {
                EventLogEntry entry = entries[next++];
                if (entry.TimeGenerated.ToUniversalTime() >= since)
                {
                    return new EventRecord(entry);
                }
            }
            return null;
        }
    }

    /// <summary>
    /// One entry of a classic log, as the new API shows it: the level numbers 1 to 4 (Critical,
    /// Error, Warning, Information), the event id without its qualifier bits, the category as task.
    /// </summary>
    public class EventRecord
    {
        private readonly EventLogEntry entry;

        internal EventRecord(EventLogEntry entry)
        {
            this.entry = entry;
        }

        public int Id
        {
            get { return (int)(entry.InstanceId & 0xFFFF); }
        }

        public byte? Level
        {
            get
            {
                switch (entry.EntryType)
                {
                    case EventLogEntryType.Error:
                        return 2;
                    case EventLogEntryType.Warning:
                        return 3;
                    case EventLogEntryType.Information:
                        return 4;
                    default:
                        return 0;
                }
            }
        }

        public string LevelDisplayName
        {
            get
            {
                switch (Level)
                {
                    case 2:
                        return "Error";
                    case 3:
                        return "Warning";
                    case 4:
                        return "Information";
                    default:
                        return null;
                }
            }
        }

        public int? Task
        {
            get { return entry.CategoryNumber; }
        }

        public string TaskDisplayName
        {
            get { return entry.Category; }
        }

        /// <summary>Classic entries carry no opcode.</summary>
        public string OpcodeDisplayName
        {
            get { return null; }
        }

        public long? RecordId
        {
            get { return entry.Index; }
        }

        public string ProviderName
        {
            get { return entry.Source; }
        }

        public string MachineName
        {
            get { return entry.MachineName; }
        }

        /// <summary>Mono's local store keeps a user name, not a SID.</summary>
        public SecurityIdentifier UserId
        {
            get { return null; }
        }

        public DateTime? TimeCreated
        {
            get { return entry.TimeGenerated; }
        }

        public string FormatDescription()
        {
            return entry.Message;
        }
    }

    public sealed class EventRecordWrittenEventArgs : EventArgs
    {
        internal EventRecordWrittenEventArgs(EventRecord record)
        {
            EventRecord = record;
        }

        public EventRecord EventRecord { get; private set; }
    }

    public class EventLogWatcher : IDisposable
    {
        private readonly EventLog log;

        public EventLogWatcher(string path)
        {
            log = new EventLog(path);
            log.EntryWritten += delegate(object sender, EntryWrittenEventArgs e)
            {
                EventHandler<EventRecordWrittenEventArgs> handler = EventRecordWritten;
                if (handler != null)
                {
                    handler(this, new EventRecordWrittenEventArgs(new EventRecord(e.Entry)));
                }
            };
        }

        public event EventHandler<EventRecordWrittenEventArgs> EventRecordWritten;

        public bool Enabled
        {
            get { return log.EnableRaisingEvents; }
            set { log.EnableRaisingEvents = value; }
        }

        public void Dispose()
        {
            log.Close();
        }
    }
}
