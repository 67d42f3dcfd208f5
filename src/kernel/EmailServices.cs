/*
 * Builds a MailMessage from an EntityEmail and sends it with SmtpClient. Fill puts the
 * semicolon-separated parameters into subject and body. SendAsync then adds recipients and
 * attachment files that exist on disk, and chooses how the mail is delivered. The configured
 * pickup directory is used when the client has no host. The mail's own SMTP host, when it has one,
 * switches delivery to the network.
 */
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using Entities;

namespace kernel
{
    /// <summary>
    /// Sends e-mails through System.Net.Mail (the delivery method comes from the program's .config unless the mail names an SMTP host).
    /// </summary>
    public class EmailServices
    {
        /// <summary>Replaces the %1, %2... placeholders of subject and body by the ";"-separated parameters and sends the mail.</summary>
        public async Task SendAsync(EntityEmail email, bool isHtml)
        {
            var subject = Fill(email.Subject, email.Parameters);
            var body = Fill(email.Body, email.Parameters);
            using (var message = new MailMessage())
            {
                message.From = string.IsNullOrEmpty(email.FromName) ? new MailAddress(email.FromAddress) : new MailAddress(email.FromAddress, email.FromName);
                // Recipients may be separated by ';' or ','. Empty pieces are dropped and each one
                // is trimmed, so "a@x; ,b@x" gives two addresses and a null To gives none.
                foreach (var to in (email.To ?? string.Empty).Split(new[] { ';', ',' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    message.To.Add(to.Trim());
                }
                message.Subject = subject;
                message.Body = body;
                message.IsBodyHtml = isHtml;
                message.SubjectEncoding = Encoding.UTF8;
                message.BodyEncoding = Encoding.UTF8;
                // A missing or non-existent file is skipped without error instead of failing the
                // send.
                if (!string.IsNullOrEmpty(email.Attachment) && System.IO.File.Exists(email.Attachment))
                {
                    var attachment = new Attachment(email.Attachment);
                    if (!string.IsNullOrEmpty(email.CustomAttachmentFileName))
                    {
                        attachment.Name = email.CustomAttachmentFileName;
                    }
                    message.Attachments.Add(attachment);
                }
                if (email.Attachments != null)
                {
                    foreach (var file in email.Attachments)
                    {
                        // Each entry's Key is a file path and its Value the attachment name; paths
                        // not found on disk are skipped.
                        if (System.IO.File.Exists(file.Key))
                        {
                            message.Attachments.Add(new Attachment(file.Key) { Name = file.Value });
                        }
                    }
                }
                using (var client = new SmtpClient())
                {
                    var smtp = CfgVar.Smtp;
                    // An empty Host after construction means the configuration gave no host. Only
                    // then is pickup-directory delivery applied, and the folder is created so Send
                    // does not fail on a missing directory.
                    if (smtp != null && string.IsNullOrEmpty(client.Host) && smtp.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                    {
                        client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                        client.PickupDirectoryLocation = smtp.SpecifiedPickupDirectory.PickupDirectoryLocation;
                        System.IO.Directory.CreateDirectory(client.PickupDirectoryLocation);
                    }
                    if (!string.IsNullOrEmpty(email.SmtpHost))
                    {
                        client.Host = email.SmtpHost;
                        // A non-positive port falls back to 25. This runs after the pickup branch,
                        // so a mail-level host always ends on Network delivery.
                        client.Port = email.SmtpPort > 0 ? email.SmtpPort : 25;
                        client.DeliveryMethod = SmtpDeliveryMethod.Network;
                        if (!string.IsNullOrEmpty(email.UserName))
                        {
                            client.Credentials = new NetworkCredential(email.UserName, email.Password);
                        }
                    }
                    // Send is synchronous and runs on the thread pool. The await inside both using
                    // blocks keeps client and message alive until it finishes, and a send error
                    // surfaces at the caller's await.
                    await Task.Run(() => client.Send(message));
                }
            }
        }

        static string Fill(string text, string parameters)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(parameters))
            {
                return text;
            }
            var values = parameters.Split(';');
            // Replaces from the highest index down. With eleven values, %11 and %10 go before %1;
            // otherwise %1 would turn "%10" into value one followed by "0". Placeholders past the
            // count stay as written, and "a;;c" makes %2 empty.
            for (int i = values.Length; i >= 1; i--)
            {
                text = text.Replace("%" + i, values[i - 1]);
            }
            return text;
        }
    }
}
