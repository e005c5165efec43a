/*
 * Declares the WCF service contract through which another process reads and replaces the mail and
 * filter settings, asks for the service status, and requests a test mail.
 */
using System;
using System.ServiceModel;

namespace GalroNix
{
    [ServiceContract]
    public interface IConfigService
    {
        [OperationContract]
        MailSettings GetMailConfig();

        [OperationContract]
        FilterSettings GetFilterConfig();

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
