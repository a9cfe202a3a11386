/*
 * String codes for KYC kinds and user profile kinds; values are compared exactly as written,
 * including TEMPORY's spelling.
 */
namespace WelreRix
{
    public static class KycType
    {
        public static string ORIGINAL { get; private set; } = "ORIGINAL";

        public static string DUTYFREE { get; private set; } = "DUTYFREE";
    }

    public static class UserType
    {
        public static string DFPROFILE { get; private set; } = "DFPROFILE";

        public static string TEMPORY { get; private set; } = "TEMPORY";
    }
}
