/*
 * Sends a single plain-text mail using the SMTP settings in Configuration.mailConfig. Any
 * exception during message construction or sending is caught, logged and turned into a false
 * result, so callers only see success or failure.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Net;

namespace GalroNix
{
    class Mailer
    {

        public static bool SendMail(String subject, String body)
        {
            // Settings that fail this check skip sending entirely and return false without
            // logging.
            if (Configuration.IsMailCorrect())
            {
                try
                {

                    SmtpClient client = new SmtpClient(Configuration.mailConfig.SmtpServer, Configuration.mailConfig.SmtpPort);
                    client.EnableSsl = Configuration.mailConfig.SSL;
                    System.Net.Mail.MailAddress from = new System.Net.Mail.MailAddress(Configuration.mailConfig.FromEmailAddress, Configuration.mailConfig.FromName);
                    System.Net.Mail.MailAddress to = new System.Net.Mail.MailAddress(Configuration.mailConfig.ToEmailAddress);

                    System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage(from, to);
                    message.Body = body;
                    message.Subject = subject;

                    // The credential is always attached, with an empty domain, even when user and
                    // password are blank.
                    System.Net.NetworkCredential credential = new System.Net.NetworkCredential(Configuration.mailConfig.User, Configuration.mailConfig.Password, "");
                    client.Credentials = credential;

                    // The using blocks dispose both the message and the client once Send returns
                    // or throws.
                    using (client)
                    using (message)
                        client.Send(message);
                    return true;
                }
                catch
                {
                    Log.WriteLine("Error, code 006");
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
