using System;
using Finkit.ManicTime.Shared;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {

        public DocumentSocketServer()
        {
            // Both caches take the same expiry, in seconds. They are static, so building another
            // instance replaces them and drops every cached message.
            DocumentCacheById = new LruCache<int?, BrowserMessage>(
                expireAfterAccess: TimeSpan.FromSeconds(EmbeddedData.GetDouble(0))
            );
            DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(
                expireAfterAccess: TimeSpan.FromSeconds(EmbeddedData.GetDouble(0))
            );

            CreateServer();
            // Interval is in milliseconds; each tick retries CreateServer until a server is
            // running.
            System.Timers.Timer checkForLife = new System.Timers.Timer
            {
                Interval = EmbeddedData.GetDouble(1),
                AutoReset = true
            };
            checkForLife.Elapsed += Timer_Elapsed;

            checkForLife.Start();
        }
    }
}
