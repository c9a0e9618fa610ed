using Finkit.ManicTime.Shared;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }
    }
}
