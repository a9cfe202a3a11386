/*
 * Upper-case string codes for three mobile platforms; match them exactly, case included.
 */
namespace WelreRix
{
    public static class MobilePlatforms
    {
        public static string ANDROID { get; private set; } = "ANDROID";

        public static string IOS { get; private set; } = "IOS";

        public static string HUAWEI { get; private set; } = "HUAWEI";

    }
}
