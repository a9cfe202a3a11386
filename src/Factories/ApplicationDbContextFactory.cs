/*
 * Creates an ApplicationDBContext for MySQL on demand from a connection string fixed at
 * construction. Through IDbContextFactory, callers get a new context each time.
 */
using WelreRix.Persistance;
using Microsoft.EntityFrameworkCore;

namespace WelreRix.Factories
{
    class ApplicationDbContextFactory : IDbContextFactory<ApplicationDBContext>
    {
        private string _conn;

        public ApplicationDbContextFactory(string conn)
        {
            this._conn = conn;
        }

        public ApplicationDBContext CreateDbContext()
        {
            var optionsBuilder = new DbContextOptionsBuilder<ApplicationDBContext>();

            // ServerVersion.AutoDetect opens a connection to read the server version, so every
            // CreateDbContext call contacts the database.
            optionsBuilder.UseMySql(this._conn, ServerVersion.AutoDetect(this._conn));

            return new ApplicationDBContext(optionsBuilder.Options);
        }
    }
}
