using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        private static DocumentInfo? ConvertToDocument(BrowserMessage doc)
        {
            string? pt = doc.DocumentType;
            if (pt is null)
                return ConvertToFolderDoc(doc);

            string? title = doc.DocumentName ?? MapDocumentName(doc.Document, pt);
            if (title is null)
                return null;

            string? id = doc.Url ?? MapID(title, pt);

            var result = new DocumentInfo();
            result.DocumentPath = id;
            result.DocumentName = title;
            result.DocumentType = pt;
            result.DocumentGroupName = doc.DocumentGroup;

            return result;
        }
    }
}
