/*
 * Holds four connection settings, the app id, key, secret and cluster, as plain strings.
 */
namespace WelreRix.Data{
    public class PusherConfiguration
    {
        public string AppId { get; set; }
        public string AppKey { get; set; }
        public string AppSecret { get; set; }
        public string Cluster { get; set; }
    }
}
