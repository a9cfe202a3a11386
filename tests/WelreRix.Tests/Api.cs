/*
 * Wraps an HttpClient for the tests: Post sends a JSON POST, with a bearer token when one is
 * given, and splits the reply into HTTP status, the body's code and its data; SignIn uses Post to
 * get a back-office token for later calls.
 */
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelreRix.Tests
{
    /// <summary>
    /// Calls the API as the back office and the app do: a JSON POST, with a token where one is given.
    /// </summary>
    public class Api
    {
        private readonly HttpClient _client;

        public Api(HttpClient client)
        {
            _client = client;
        }

        public record Reply(int Status, int Code, JToken Data);

        public async Task<Reply> Post(string path, object body = null, string token = null, string raw = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path);
            // raw takes precedence over body, so a test can send a body that is not serialized
            // from an object; with neither, the request has no content.
            if (body != null || raw != null)
                request.Content = new StringContent(raw ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var response = await _client.SendAsync(request);
            string text = await response.Content.ReadAsStringAsync();
            // A reply that is not a JSON object ends the test with the path, the status and only
            // the first line of the text.
            if (!text.StartsWith("{"))
                throw new HttpRequestException($"{path}: {(int)response.StatusCode} {text.Split('\n')[0]}");
            var json = JObject.Parse(text);
            // A body without a code field gives Code 0.
            return new Reply((int)response.StatusCode, (int?)json["code"] ?? 0, json["data"]);
        }

        public async Task<string> SignIn(string username = "superadmin", string password = "123456")
        {
            var reply = await Post("/api/backend/auth/sign-in", new { Username = username, Password = password });
            return (string)reply.Data["token"];
        }
    }
}
