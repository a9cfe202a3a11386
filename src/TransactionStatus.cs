/*
 * Status strings for transaction steps, CEFT transfer kinds and history categories. The CEFT timer
 * selects rows whose card status is SUCCESS, whose CEFT status is PENDING or FAILED, and whose
 * type is SCHEDULED.
 */
namespace WelreRix
{
    public static class TransactionStatus
    {
        public static string PENDING { get; private set; } = "PENDING";

        public static string SUCCESS { get; private set; } = "SUCCESS";

        public static string FAILED { get; private set; } = "FAILED";

        public static string ERROR { get; private set; } = "ERROR";
    }
    public static class CEFTTransactionTypes
    {
        public static string INSTANT { get; private set; } = "INSTANT";

        public static string SCHEDULED { get; private set; } = "SCHEDULED";
    }

    /// <summary>
    /// History categories are lower-case, unlike the upper-case status codes above.
    /// </summary>
    public static class TransactionHistoryTypes
    {
        public static string CEFT { get; private set; } = "ceft";

        public static string BILL_PAYMENT { get; private set; } = "bill_payment";

        public static string THYAGA { get; private set; } = "thyaga";

        public static string ECHANNELLING { get; private set; } = "echannelling";
        public static string INSURANCE { get; private set; } = "insurance";
    }
}
