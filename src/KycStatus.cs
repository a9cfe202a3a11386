/*
 * Approval states for KYC records; these are the same strings as the AuthActions states.
 */
namespace WelreRix
{
    public static class KycStatus
    {
        public static string PENDING { get; private set; } = "PENDING";

        public static string APPROVED { get; private set; } = "APPROVED";

        public static string REJECTED { get; private set; } = "REJECTED";
    }
}
