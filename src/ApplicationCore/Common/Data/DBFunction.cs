namespace ApplicationCore.Common.Data
{
    /// <summary>
    /// A database function the context creates once the schema exists: its name and the SQL that
    /// (re)creates it.
    /// </summary>
    public class DBFunction
    {
        public string Name { get; set; }
        public FormattableString Function { get; set; }
    }
}
