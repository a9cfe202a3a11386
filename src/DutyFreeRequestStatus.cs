/*
 * String constants for the states of a duty-free request; each value equals its property name, and
 * the private setters let only this class reassign them.
 */
namespace WelreRix
{
    public static class DutyFreeRequestStatus
    {
        public static string PENDING { get; private set; } = "PENDING";
        public static string APPROVED { get; private set; } = "APPROVED";
        public static string CLAIMED { get; private set; } = "CLAIMED";
        public static string REJECTED { get; private set; } = "REJECTED";
        public static string CANCELLED { get; private set; } = "CANCELLED";

    }
}
