/*
 * Title and body text for a notification to send.
 */
namespace WelreRix.Data
{
    public class SendNotificationData
    {
        public string Title { get; set; }
        public string Body { get; set; }
    }
}
