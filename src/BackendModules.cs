/*
 * Defines shared string codes for backend modules, pending change kinds, and approval states and
 * actions. It also defines small wrapper objects for activity types and warning levels. Each is a
 * static property with a private setter, set once by its initializer. Callers compare stored or
 * received strings against these values instead of repeating literals. Because they are properties
 * and not const fields, they cannot be used as switch case labels or attribute arguments.
 */
namespace WelreRix
{
    public static class BackendModules
    {
        public static string USER { get; private set; } = "USER";

        public static string MERCHANT { get; private set; } = "MERCHANT";

        public static string ROLE { get; private set; } = "ROLE";

        public static string BRANCH { get; private set; } = "BRANCH";

        public static string BANK { get; private set; } = "BANK";

        public static string EXCHANGE_HOUSE { get; private set; } = "EXCHANGE_HOUSE";

        public static string EXCHANGE_HOUSE_BRANCH { get; private set; } = "EXCHANGE_HOUSE_BRANCH";

        public static string IPG_PROVIDER { get; private set; } = "IPG_PROVIDER";

        public static string IPG_CURRENCY { get; private set; } = "IPG_CURRENCY";

        public static string ADVERTISEMENT { get; private set; } = "ADVERTISEMENT";

        public static string NOTIFICATION { get; private set; } = "NOTIFICATION";

        public static string NEWS { get; private set; } = "NEWS";

        public static string APPUSER { get; private set; } = "APPUSER";

        public static string APPVERSION { get; private set; } = "APPVERSION";
    }
    /// <summary>
    /// The kind of change waiting for approval. The values match the CREATE, UPDATE and DELETE
    /// activity type strings.
    /// </summary>
    public static class PendingActions
    {
        public static string CREATE { get; private set; } = "CREATE";

        public static string UPDATE { get; private set; } = "UPDATE";

        public static string DELETE { get; private set; } = "DELETE";
    }
    /// <summary>
    /// PENDING, APPROVED and REJECTED are upper-case states, while APPROVE and REJECT are
    /// lower-case action words. A state and the action leading to it are therefore different
    /// strings.
    /// </summary>
    public static class AuthActions
    {
        public static string PENDING { get; private set; } = "PENDING";

        public static string APPROVED { get; private set; } = "APPROVED";

        public static string REJECTED { get; private set; } = "REJECTED";

        public static string APPROVE { get; private set; } = "approve";

        public static string REJECT { get; private set; } = "reject";
    }

    public static class ActivityTypes
    {
        public static ActivityType VIEW { get; private set; } = new ActivityType("VIEW");

        public static ActivityType CREATE { get; private set; } = new ActivityType("CREATE");

        public static ActivityType UPDATE { get; private set; } = new ActivityType("UPDATE");

        public static ActivityType DELETE { get; private set; } = new ActivityType("DELETE");

        public static ActivityType APPROVE { get; private set; } = new ActivityType("APPROVE");

        public static ActivityType REJECT { get; private set; } = new ActivityType("REJECT");

        public static ActivityType LOGIN { get; private set; } = new ActivityType("LOGIN");

        public static ActivityType LOGOUT { get; private set; } = new ActivityType("LOGOUT");
    }

    /// <summary>
    /// Wraps one activity string in value. No equality override is defined, so two instances with
    /// the same text are unequal under ==; compare their value properties instead.
    /// </summary>
    public class ActivityType
    {
        private string _type;

        public ActivityType(string type)
        {
            value = type;
        }

        public string value
        {
            get { return _type; }
            private set { _type = value; }
        }
    }

    public static class WarningLevels
    {
        public static WarningLevel INFO { get; private set; } = new WarningLevel("INFO");

        public static WarningLevel WARNING { get; private set; } = new WarningLevel("WARNING");

        public static WarningLevel ERROR { get; private set; } = new WarningLevel("ERROR");

        public static WarningLevel DEBUG { get; private set; } = new WarningLevel("DEBUG");
    }

    /// <summary>
    /// Same shape as ActivityType, holding a log level string; compare value, not the instances.
    /// </summary>
    public class WarningLevel
    {
        private string _level;

        public WarningLevel(string level)
        {
            value = level;
        }

        public string value
        {
            get { return _level; }
            private set { _level = value; }
        }
    }
}
