/*
 * User type codes. Several property names differ from their stored strings: CBSL holds DFCBSLUSER
 * and MERCHANT holds DFMERCHANT. Compare against the property's value, never its name.
 */
namespace WelreRix
{
    public static class UserTypes
    {
        public static string BACKEND { get; private set; } = "BACKEND";

        public static string EXCHANGEHOUSE { get; private set; } = "EXCHANGEHOUSE";

        public static string IPGBANK { get; private set; } = "IPGBANK";

        public static string MOBILE { get; private set; } = "MOBILE";
        
        public static string WEB { get; private set; } = "WEB";

        public static string DFBANK { get; private set; } = "DFBANK";

        public static string CBSL { get; private set; } = "DFCBSLUSER";

        /// <summary>
        /// Differs from BackendModules.MERCHANT, which holds MERCHANT.
        /// </summary>
        public static string MERCHANT { get; private set; } = "DFMERCHANT";

        public static string DFSLCUSTOMS { get; private set; } = "DFCUSTOM";

        public static string DFMINISTRY { get; private set; } = "DFMINISTRY";

        public static string AUDITOR { get; private set; } = "AUDITOR";

        public static string KYCUSER { get; private set; } = "AUDITOR";
    }
}
