using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Logger_.NET_
{
    /// <summary>
    /// The services' log: each entry is a tag and its data (text as is, an exception with its
    /// stack, anything else as JSON), written through ASP.NET Core's logging. With console set,
    /// the entry is also printed on the console.
    /// </summary>
    public class Log
    {
        private readonly ILogger _logger;

        public Log(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("WelreRix");
        }

        public void Info(string tag, object data, bool console = false) => Write(LogLevel.Information, tag, data, console);

        public void Warning(string tag, object data, bool console = false) => Write(LogLevel.Warning, tag, data, console);

        public void Error(string tag, object data, bool console = false) => Write(LogLevel.Error, tag, data, console);

        private void Write(LogLevel level, string tag, object data, bool console)
        {
            string text = data switch
            {
                null => "",
                string s => s,
                Exception e => e.ToString(),
                _ => JsonConvert.SerializeObject(data, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore })
            };
            _logger.Log(level, "[{Tag}] {Data}", tag, text);
            if (console)
                Console.WriteLine($"{level} [{tag}] {text}");
        }
    }
}
