using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        /// <summary>
        /// A null type goes through ConvertToFolderDoc, which sets a type and calls back here, so
        /// this recursion ends after one round.
        /// </summary>
        private static DocumentInfo? ConvertToDocument(BrowserMessage doc)
        {
            string? documentType = doc.DocumentType;
            if (documentType is null)
                return ConvertToFolderDoc(doc);

            // An explicit name wins over one derived from Document; no name at all means no
            // document.
            string? title = doc.DocumentName ?? MapDocumentName(doc.Document, documentType);
            if (title is null)
                return null;

            // Url wins; otherwise the path may still be null if MapID rejects the title.
            string? id = doc.Url ?? MapID(title, documentType);

            var result = new DocumentInfo();
            result.DocumentPath = id;
            result.DocumentName = title;
            result.DocumentType = documentType;
            result.DocumentGroupName = doc.DocumentGroup;

            return result;
        }
    }
}
