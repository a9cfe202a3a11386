// Stand-in for the project's e-mail client library: hands each mail to System.Net.Mail with the
// host, port, credentials and sender of EmailConfiguration. With PickupDirectory set, mails are
// written there as .eml files instead of being sent, for a machine without a mail server.
using System.Net;
using System.Net.Mail;

namespace Email
{
    public class EmailConfiguration
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string From { get; set; }
        public bool EnableSsl { get; set; }
        public string PickupDirectory { get; set; }
    }

    public class EmailManagerService
    {
        private readonly EmailConfiguration _config;

        public EmailManagerService(EmailConfiguration config)
        {
            _config = config;
        }

        public void SendEmail(string to, string subject, string htmlBody)
        {
            using var message = new MailMessage(_config.From, to, subject, htmlBody) { IsBodyHtml = true };
            using var client = new SmtpClient(_config.Host, _config.Port) { EnableSsl = _config.EnableSsl };
            if (!string.IsNullOrEmpty(_config.Username))
                client.Credentials = new NetworkCredential(_config.Username, _config.Password);
            if (!string.IsNullOrEmpty(_config.PickupDirectory))
            {
                Directory.CreateDirectory(_config.PickupDirectory);
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = Path.GetFullPath(_config.PickupDirectory);
            }
            client.Send(message);
        }
    }
}
