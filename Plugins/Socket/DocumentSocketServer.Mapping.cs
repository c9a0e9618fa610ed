using System;
using System.IO;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {

        /// <summary>
        /// For this one type the id must be a well-formed absolute URI, returned in Uri's canonical
        /// form; anything else gives a null path. Other types pass through unchanged.
        /// </summary>
        private static string? MapID(string id, string type)
        {
            if (type == Strings.GetString(16185))
            {
                if (Uri.IsWellFormedUriString(id, UriKind.Absolute))
                {
                    return new Uri(id).ToString();
                }
                return null;
            }
            return id;
        }

        /// <summary>
        /// One type yields the URI's local path, or null if the value is not absolute; another
        /// yields only the file name, and Path.GetFileName(null) is null.
        /// </summary>
        private static string? MapDocumentName(string? document, string type)
        {
            if (type == Strings.GetString(16134))
            {
                if (Uri.IsWellFormedUriString(document, UriKind.Absolute))
                {
                    return new Uri(document).LocalPath;
                }

                return null;
            }
            if (type == Strings.GetString(16147))
            {
                return Path.GetFileName(document);
            }
            return document;
        }
    }
}
