/*
 * String constants naming where a request came from: web or mobile.
 */
namespace WelreRix
{
    public static class RequestType
    {
        public static string WEB { get; private set; } = "WEB";
        public static string MOBILE { get; private set; } = "MOBILE";
    }
}
