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

        public Api Api { get; }

        public AppFactory()
        {
            var notificationApi = NotificationApi.NotificationApiServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
            notificationApi.StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("NotificationAPI", notificationApi.Urls.First());
            Environment.SetEnvironmentVariable("ConnectionStrings__ApplicationDB", Connection);
            using var connection = new MySqlConnection(Connection.Replace("Database=welrerix_test;", ""));
            connection.Open();
            new MySqlCommand("DROP DATABASE IF EXISTS welrerix_test", connection).ExecuteNonQuery();
            Api = new Api(CreateClient());
        }

        public T Get<T>(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();

        /// <summary>
        /// The id of the newest change request of a module that waits for approval.
        /// </summary>
        public long PendingChange(string module)
        {
            using var scope = Services.CreateScope();
            return Get<WelreRix.Persistance.ApplicationDBContext>(scope).ChangeRequests
                .Where(c => c.type == module && c.auth_action == "PENDING").Max(c => c.id);
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFactory>
    {
    }
}
