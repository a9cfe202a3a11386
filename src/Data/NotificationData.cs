/*
 * A notification as shown to a user: its id, title, message, date and whether it has been read.
 */
using System;
namespace WelreRix.Data{
    public class NotificationData
    {
        public long notificationId { get; set; }
        public string title { get; set; }
        public string message { get; set; }
        public DateTime date { get; set; }
        public bool is_read { get; set; }
    }
}
