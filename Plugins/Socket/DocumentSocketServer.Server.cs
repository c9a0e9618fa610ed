using System;
using System.Diagnostics;
using WebSocketSharp;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {

        /// <summary>
        /// Attempt n listens on base port + n, so with base P and three tries, P, P+1 and P+2 are
        /// tried.
        /// </summary>
        private int _basePort = EmbeddedData.GetInt(0);

        private WebSocketSharp.Server.WebSocketServer? _server;

        private void CreateServer()
        {
            // Called again on every timer tick; a running server is never replaced.
            if (_server != null) return;

            // For a number of tries, we grab the next port.
            for (int attempt = 0; attempt < EmbeddedData.GetInt(4); attempt++)
            {

                try
                {
                    _server = new WebSocketSharp.Server.WebSocketServer(
                        Strings.GetString(16355) + (_basePort + attempt)
                    );
                    _server.Log.Level = (LogLevel)EmbeddedData.GetInt(3);
                    // Only the log data is written; the formatted string is ignored.
                    _server.Log.Output = (e, str) =>
                    {
                        Trace.WriteLine(e.ToString());
                    };
                    _server.AddWebSocketService<DocumentExtension>(Strings.GetString(16371));

                    _server.Start();
                    Trace.TraceInformation(Strings.GetString(16351) + (_basePort + attempt));
                    // Stops at the first port that starts.
                    break;

                }
                catch (Exception e)
                {
                    Trace.WriteLine(e);
                    // Left null so the next tick retries from the base port.
                    _server = null;
                }
            }

        }
    }
}
