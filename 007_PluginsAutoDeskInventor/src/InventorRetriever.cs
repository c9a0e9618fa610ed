using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;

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

        private DocumentInfo GetDocumentInfo() {
            dynamic inventorApp = null;

            try
            {
                // This throws if no Inventor instance is registered as running. The exception
                // propagates, and the finally block then sees a null inventorApp.
                inventorApp = Marshal.GetActiveObject("Inventor.Application");

                dynamic activeDocument = ReflectionDynamicWrapperExtension.ReflectionDynamicWrapper(inventorApp).ActiveDocument;
                dynamic fullFileName = ReflectionDynamicWrapperExtension.ReflectionDynamicWrapper(activeDocument).FullFileName;

                // A drawing with no path yields null, so no document is reported.
                if (string.IsNullOrEmpty(fullFileName))
                {
                    return null;
                }

                DocumentInfo documentInfo = new DocumentInfo();
                // For example, C:\Parts\bracket.ipt gives the Id bracket.ipt, while the Title
                // keeps the full path.
                documentInfo.Id = (string)Path.GetFileName(fullFileName);
                documentInfo.Title = (string)fullFileName;
                return documentInfo;
            }
            finally
            {
                if (inventorApp != null)
                {
                    // Drops every runtime reference to the application object, on both return
                    // paths and on exceptions.
                    Marshal.FinalReleaseComObject(inventorApp);
                }
            }
        }
    }
}
