// Stands in for the online calendar service (a server elsewhere, not rebuilt): a small HTTP server on
// 127.0.0.1 that answers the calendar view request from an events file, with the events that overlap the
// requested range, and refuses a request without the bearer token that it was started with.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Office365
{
    public sealed class CalendarServer : IDisposable
    {
        private const string CalendarViewPath = "/api/v2.0/me/calendarview";
        private const string ResultKey = "value";

        private readonly HttpListener listener = new HttpListener();
        private readonly JsonArray events;
        private readonly string token;

        /// <param name="eventsFile">A JSON array of events, each as the service gives it (id, subject, start, end, ...).</param>
        /// <param name="token">The bearer token that a request must carry.</param>
        public CalendarServer(string eventsFile, string token)
        {
            events = JsonNode.Parse(File.ReadAllText(eventsFile)).AsArray();
            this.token = token;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Address = $"http://127.0.0.1:{port}/api/v2.0";
            Task.Run(Serve);
        }

        /// <summary>The service address to give the client.</summary>
        public string Address { get; }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body;
            if (request.Headers["Authorization"] != $"Bearer {token}")
            {
                context.Response.StatusCode = 401;
                body = "{\"error\":{\"code\":\"InvalidAuthenticationToken\"}}";
            }
            else if (request.Url.AbsolutePath != CalendarViewPath)
            {
                context.Response.StatusCode = 404;
                body = "{\"error\":{\"code\":\"NotFound\"}}";
            }
            else
            {
                // The client writes the range with DateTime's default text, so it is read back the same way.
                DateTime from = DateTime.Parse(request.QueryString["startDateTime"]);
                DateTime to = DateTime.Parse(request.QueryString["endDateTime"]);
                JsonNode[] overlapping = events.Where(e => Time(e, "start") < to && Time(e, "end") > from).Select(e => e.DeepClone()).ToArray();
                body = new JsonObject { [ResultKey] = new JsonArray(overlapping) }.ToJsonString();
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }

        private static DateTime Time(JsonNode calendarEvent, string edge) => DateTime.Parse((string)calendarEvent[edge]["dateTime"]);

        public void Dispose() => listener.Close();
    }
}
