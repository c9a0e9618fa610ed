using System;
using System.IO;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {

        private static string? MapID(string id, string type)
        {
            if (type == Strings.GetString(16185))
            {
                if (Uri.IsWellFormedUriString(id, UriKind.Absolute))
                {
                    var uri = new Uri(id);
                    return uri?.ToString();
                }
                return null;
            }
            return id;
        }

        private static string? MapDocumentName(string? pName, string type)
        {
            if (type == Strings.GetString(16134))
            {
                if (Uri.IsWellFormedUriString(pName, UriKind.Absolute))
                {
                    var uri = new Uri(pName);
                    return uri?.LocalPath;
                }

                return null;
            }
            if (type == Strings.GetString(16147))
            {
                return Path.GetFileName(pName);
            }
            return pName;
        }
    }
}
