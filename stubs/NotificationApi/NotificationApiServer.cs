// Stand-in for the notification API that the server posts push notifications to (the
// NotificationAPI setting): a small web server that logs and keeps what it receives and answers as
// NotificationService reads it. Start it with
//   dotnet run --project stubs/NotificationApi -- --urls http://127.0.0.1:5081
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace NotificationApi
{
    public static class NotificationApiServer
    {
        /// <summary>
        /// Every notification received: the path it came to and its JSON body.
        /// </summary>
        public static ConcurrentQueue<(string Path, JsonNode Body)> Received { get; } = new();

        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            // A card-payment notice is answered with a BaseResponse body, which the server hands on.
            app.MapPost("/3ds-notification", async (HttpRequest request, ILogger<WebApplication> log) =>
            {
                var body = await Receive(request, log);
                return Results.Json(new { statusCode = 200, code = 0x9000, data = new { message = "Notification sent", channelID = body?["ChannelID"]?.ToString(), tranID = body?["TranID"]?.ToString() } });
            });
            app.MapPost("/sendMessage", async (HttpRequest request, ILogger<WebApplication> log) =>
                Results.Json(new { message = "Message sent", title = (await Receive(request, log))?["Title"]?.ToString() }));
            app.MapPost("/transaction-notification", async (HttpRequest request, ILogger<WebApplication> log) =>
                Results.Json(new { message = "Notification sent", tranId = (await Receive(request, log))?["tranId"]?.ToString() }));
            return app;
        }

        private static async Task<JsonNode> Receive(HttpRequest request, ILogger log)
        {
            var body = await JsonNode.ParseAsync(request.Body);
            Received.Enqueue((request.Path, body));
            log.LogInformation("{Path}: {Body}", request.Path, body?.ToJsonString());
            return body;
        }
    }

    public class Program
    {
        public static void Main(string[] args) => NotificationApiServer.Create(args).Run();
    }
}
