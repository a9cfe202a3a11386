using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using Xunit;

namespace WelreRix.Tests
{
    /// <summary>
    /// The real program on a fresh test database of the local MariaDB (the one .ci/run sets up).
    /// </summary>
    public class AppFactory : WebApplicationFactory<Program>
    {
        public const string Connection = "Server=127.0.0.1;Port=3306;Database=welrerix_test;User=welrerix;Password=welrerix-dev;AllowUserVariables=True";

        public AppFactory()
        {
            Environment.SetEnvironmentVariable("ConnectionStrings__ApplicationDB", Connection);
            using var connection = new MySqlConnection(Connection.Replace("Database=welrerix_test;", ""));
            connection.Open();
            new MySqlCommand("DROP DATABASE IF EXISTS welrerix_test", connection).ExecuteNonQuery();
        }

        public T Get<T>(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFactory>
    {
    }
}
