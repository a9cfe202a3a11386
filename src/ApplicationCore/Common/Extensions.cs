using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace ApplicationCore.Common.Extensions
{
    public static class DatabaseExtensions
    {
        /// <summary>
        /// Creates the database and its schema, with the seed data, when they do not exist yet.
        /// </summary>
        public static IApplicationBuilder EnsureCreated<TContext>(this IApplicationBuilder app) where TContext : BaseDBContext
        {
            using var scope = app.ApplicationServices.CreateScope();
            scope.ServiceProvider.GetRequiredService<TContext>().Database.EnsureCreated();
            return app;
        }

        /// <summary>
        /// Runs the SQL of each database function the context carries.
        /// </summary>
        public static IApplicationBuilder CreateDbFunctions<TContext>(this IApplicationBuilder app) where TContext : BaseDBContext
        {
            using var scope = app.ApplicationServices.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<TContext>();
            foreach (var function in context.Functions)
                context.Database.ExecuteSql(function.Function);
            return app;
        }
    }
}
