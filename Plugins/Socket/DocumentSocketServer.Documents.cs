using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        /// <summary>
        /// Null when neither cache holds a message for the process.
        /// </summary>
        public static DocumentInfo? GetDocument(string processName, int? processId)
        {
            BrowserMessage? doc = DocByProcess(
                processName,
                processId
            );

            if (doc is not null)
            {
                return ConvertToDocument(doc);
            }
            else
                return null;
        }

        /// <summary>
        /// This writes into the cached message itself, so later lookups of it find a type set and
        /// skip this path.
        /// </summary>
        private static DocumentInfo? ConvertToFolderDoc(BrowserMessage doc)
        {
            doc.DocumentName = doc.Title;
            // This must not be null, or ConvertToDocument calls back here without end.
            doc.DocumentType = Strings.GetString(16172);

            return ConvertToDocument(doc);
        }

    }
}
