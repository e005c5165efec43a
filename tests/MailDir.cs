using System;
using System.IO;
using System.Text;

namespace Tests
{
    /// <summary>The maildir that .ci/run's aiosmtpd writes each received mail into.</summary>
    static class MailDir
    {
        internal static readonly string New = Path.Combine(Environment.GetEnvironmentVariable("GALRONIX_MAILDIR") ?? "/tmp/galronix-mail", "new");

        /// <summary>The headers, then the body decoded from the base64 that Mono's SmtpClient sends.</summary>
        internal static string Read(string path)
        {
            string text = File.ReadAllText(path).Replace("\r\n", "\n");
            int split = text.IndexOf("\n\n");
            string headers = text.Substring(0, split), body = text.Substring(split + 2);
            if (headers.Contains("Content-Transfer-Encoding: base64"))
            {
                body = Encoding.UTF8.GetString(Convert.FromBase64String(body));
            }
            return headers + "\n\n" + body;
        }
    }
}
