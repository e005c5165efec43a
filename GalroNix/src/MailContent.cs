/*
 * Holds one queued group of events that share a hash, together with the span of their times, their
 * record indices and how many were merged.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace GalroNix
{
    public class MailContent
    {
        public string log = "";
        public string level = "";
        public string machine = "";
        public string body = "";
        public int rep;
        /// <summary>
        /// Key used by Queue.AddToQueue to merge events; it is rewritten to log plus level for
        /// overflow groups.
        /// </summary>
        public string hash = "";
        /// <summary>
        /// Queue.AddToQueue and SendQueue both read ids[0], so callers must supply at least one
        /// index.
        /// </summary>
        public List<int> ids;
        public DateTime fromDate;
        public DateTime toDate;
        /// <summary>
        /// Missed takes precedence over overflown when SendQueue picks a group heading.
        /// </summary>
        public bool missed = false;
        public bool overflown = false;
    }
}
