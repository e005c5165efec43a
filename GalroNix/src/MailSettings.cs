/*
 * Holds the SMTP connection, sender, recipient and report options, serialized with DataContract as
 * part of the saved configuration.
 */
using System;
using System.Runtime.Serialization;

namespace GalroNix
{
    [Serializable]
    [DataContract(Namespace = "")]
    public class MailSettings
    {
        [DataMember]
        public string ToEmailAddress;
        [DataMember]
        public string FromEmailAddress;
        [DataMember]
        public string FromName;
        /// <summary>
        /// Mailer.SendMail passes server, port, SSL flag, user and password straight into
        /// SmtpClient.
        /// </summary>
        [DataMember]
        public string SmtpServer;
        [DataMember]
        public int SmtpPort;
        [DataMember]
        public bool SSL;
        [DataMember]
        public string User;
        [DataMember]
        public string Password;
        [DataMember]
        public int MinutesToSend;
        [DataMember]
        public System.DateTime InitDateTime;
        [DataMember]
        public bool MissedEvents;
        /// <summary>
        /// Queue.AddToQueue uses this as the number of groups after which new non-missed events are
        /// folded into overflow groups.
        /// </summary>
        [DataMember]
        public int EventGroups;
        /// <summary>
        /// Template for the report subject; Queue.SendQueue replaces %version%, %machine% and
        /// %level% in it.
        /// </summary>
        [DataMember]
        public string Subject;
        [DataMember]
        public string LicenseEmail;
        [DataMember]
        public string License;

    }
}
