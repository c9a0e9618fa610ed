using System.Collections.Generic;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        public static Dictionary<string, string> _mapProcessNames = new Dictionary<string, string>() {
            { "iexplore", "www.microsoft.com:internet explorer" },
            { "iexplore.exe", "www.microsoft.com:internet explorer" },
            { "opera.exe", "www.microsoft.com:internet explorer"}
        };
    }

}
