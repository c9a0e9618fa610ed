using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Shared;

namespace Plugins.AutoDeskInventor
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.PerProcess)]
    public class InventorRetriever : DocumentRetreiverBase
    {
        private const uint RpcServerCallRetryLater = 0x8001010A;

        readonly Dictionary<string, DocumentInfo> cachedDocuments = new Dictionary<string, DocumentInfo>();

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            // The comparison ignores case, so the match does not depend on how ExeNameLower is
            // cased.
            return application.ExeNameLower.Equals("AcInventorSplash.exe", StringComparison.InvariantCultureIgnoreCase);
        }

        protected override DocumentInfo GetDocumentInfo() {
            dynamic inventorApp = null;

            try
            {
                // This throws if no Inventor instance is registered as running. The exception
                // propagates, and the finally block then sees a null inventorApp.
                inventorApp = Tools.GetActiveObject("Inventor.Application");

                dynamic activeDocument = ReflectionDynamicWrapperExtension.ReflectionDynamicWrapper(inventorApp).ActiveDocument;
                dynamic fullFileName = ReflectionDynamicWrapperExtension.ReflectionDynamicWrapper(activeDocument).FullFileName;

                // A drawing with no path yields null, so no document is reported.
                if (string.IsNullOrEmpty(fullFileName))
                {
                    return null;
                }

                DocumentInfo documentInfo = new DocumentInfo();
                // For example, C:\Parts\bracket.ipt is the path, and bracket.ipt the name.
                documentInfo.DocumentPath = fullFileName;
                documentInfo.DocumentName = Path.GetFileName(fullFileName);
                return documentInfo;
            }
            finally
            {
                if (inventorApp != null)
                {
                    // Drops every runtime reference to the application object, on both return
                    // paths and on exceptions.
                    Tools.FinalReleaseComObject(inventorApp);
                }
            }
        }
    }
}
