/*
 * Pairs a user id with a read flag for notifications.
 */
namespace WelreRix.Data{
    public class NotificationReadData
    {
        public long user_id { get; set; }
        public bool is_read { get; set; }
    }
}
