/*
 * Hands out numbers from named database sequences by calling a nextval function on the connection
 * behind the shared EF Core context. It also holds two sets of fixed names, one of prefixes and
 * one of sequences.
 */
using System.Data;
using System.Threading.Tasks;
using WelreRix.Persistance;
using Microsoft.EntityFrameworkCore;

namespace WelreRix.Services.Backend
{
    class SequenceGenerator : ISequenceGenerator
    {
        IApplicationDBContext _dbContext;
        public SequenceGenerator(IApplicationDBContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Runs the function as raw ADO.NET on the context's own connection, opening it only if it
        /// is closed; the backticks quote the function name in MySQL style.
        /// </summary>
        public async Task<long> Nextval(string seqType)
        {
            // The context must be a DbContext; otherwise the as cast yields null and this line
            // throws.
            var conn = (_dbContext as DbContext).Database.GetDbConnection();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT `nextval`(@seqType)";
                // The sequence name is passed as a parameter rather than spliced into the SQL
                // text.
                var seqParam = cmd.CreateParameter();
                seqParam.ParameterName = "@seqType";
                seqParam.Value = seqType;
                cmd.Parameters.Add(seqParam);

                if (conn.State.Equals(ConnectionState.Closed))
                    conn.Open();

                // The unboxing cast needs the function to return a 64-bit integer; any other type
                // throws InvalidCastException, and a null result throws NullReferenceException.
                long sn = (long) await cmd.ExecuteScalarAsync();
                return sn;
            }
        }

        /// <summary>
        /// Fixed strings with private setters, so only code inside this class could change them.
        /// </summary>
        public static class SequencePrefixes
        {
            public static string BILL { get; private set; } = "AP_BIL";
            public static string CARD { get; private set; } = "AP_CRD";
            public static string CEFT { get; private set; } = "AP_CFT";
            public static string THYAGA { get; private set; } = "AP_THY";
            public static string ECHANNELLING { get; private set; } = "AP_ECH";
            public static string INSURANCE { get; private set; } = "AP_INS";
        }
        
        public static class Sequences
        {
            public static string BILL_SEQUENCE { get; private set; } = "bill_sequence";
            public static string CARD_SEQUENCE { get; private set; } = "card_sequence";
            public static string CEFT_SEQUENCE { get; private set; } = "ceft_sequence";
            public static string THYAGA_SEQUENCE { get; private set; } = "thyaga_sequence";
            public static string ECHANNELLING_SEQUENCE { get; private set; } = "echannelling_sequence";
            public static string INSURANCE_SEQUENCE { get; private set; } = "insurance_sequence";
        }
    }
}
