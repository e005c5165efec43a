/*
 * Declares the mail settings record and the WCF contract through which they and the filter
 * settings are read and written. MailSettings is a data contract with an empty namespace, so each
 * marked field travels as a plain element. Each setter returns a Boolean, and the contract also
 * reports service status and triggers a test mail.
 */
using System;
using System.Net.Mail;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceProcess;

namespace GalroNix
{
    /// <summary>
    /// Marked both Serializable and DataContract, so binary serialization and WCF data contract
    /// serialization can each handle it.
    /// </summary>
    [Serializable, DataContract(Namespace = "")]
    public class MailSettings
    {
        [DataMember]
        public String ToEmailAddress;
        [DataMember]
        public String FromEmailAddress;
        [DataMember]
        public String FromName;
        [DataMember]
        public String SmtpServer;
        [DataMember]
        public Int32 SmtpPort;
        [DataMember]
        public Boolean SSL;
        [DataMember]
        public String User;
        [DataMember]
        public String Password;
        [DataMember]
        public Int32 MinutesToSend;
        [DataMember]
        public DateTime InitDateTime;
        [DataMember]
        public Boolean MissedEvents;
        [DataMember]
        public Int32 EventGroups;
        [DataMember]
        public String Subject;
        [DataMember]
        public String LicenseEmail;
        [DataMember]
        public String License;
    }

    [ServiceContract]
    public interface IConfigService
    {
        [OperationContract]
        MailSettings GetMailConfig();

        [OperationContract]
        FilterSettings GetFilterConfig();

        /// <summary>
        /// The Boolean result is the only signal of success or failure that callers receive.
        /// </summary>
        [OperationContract]
        Boolean SetMailConfig(MailSettings config);

        [OperationContract]
        Boolean SetFilterConfig(FilterSettings config);

        [OperationContract]
        String GetServiceStatus();

        [OperationContract]
        Boolean SendTestMail();
    }
}
