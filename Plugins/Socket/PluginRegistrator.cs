using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Plugins;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        public static LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }
    }
    public class DocumentExtension : WebSocketSharp.Server.WebSocketBehavior
    {

        public DocumentExtension()
        {
            IgnoreExtensions = true;
        }

        protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
        {
            BrowserMessage message = JsonConvert.DeserializeObject<BrowserMessage>(
                e.Data
            );

            if (message.ProcessId is int i)
            {
                DocumentSocketServer.DocumentCacheById[i] = message;
            }
            else
            {
                // we know that this process is the documentent extension and
                // the process ID will always be wrong. We put it into the cache 
                // by process name
                DocumentSocketServer.DocumentCacheByProcessName[message.ProcessName.ToLowerInvariant()] = message;
            }

        }

        protected override void OnOpen()
        {
        }

        protected override void OnClose(WebSocketSharp.CloseEventArgs e)
        {
        }

        protected override void OnError(WebSocketSharp.ErrorEventArgs e)
        {
        }
    }

    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(
                new SocketDocumentRetreiver()
            );

            serviceRegistry.RegisterInstance<IApplicationStatusProvider>(
                new SocketStatusProvider()
            );
        }
    }

    public class SocketDocumentRetreiver : IDocumentRetreiver
    {
        private DocumentSocketServer _docSocketServer;
        public SocketDocumentRetreiver()
        {
            _docSocketServer = new DocumentSocketServer();
        }
        public DocumentInfo? GetDocument(ApplicationInfo application)
        {


            return DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
        }
    }
}
