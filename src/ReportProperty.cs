/*
 * Shapes for report cells and columns, each carrying a type string. The header, value and dataKey
 * members are typed object, so the type string is what tells a reader how to treat them.
 */
namespace WelreRix
{
    class DataProperty
    {
        public string type { get; set; }
        public object header { get; set; }
        public object value { get; set; }
    }

    class ReportItem
    {
        public string type { get; set; }
        public object dataKey { get; set; }
        public object header { get; set; }
    }

    /// <summary>
    /// Column value kinds; DOUBLE marks numeric data.
    /// </summary>
    public static class ReportItemTypes
    {
        public static string STRING { get; private set; } = "STRING";

        public static string DOUBLE { get; private set; } = "DOUBLE";
    }

    public static class CRPropertyTypes
    {
        public static string STRING { get; private set; } = "STRING";

        public static string STRING_ARRAY { get; private set; } = "STRING_ARRAY";

        public static string IMAGE { get; private set; } = "IMAGE";

        public static string IMAGE_ARRAY { get; private set; } = "IMAGE_ARRAY";
    }
}
