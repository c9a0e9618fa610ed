using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Shared;
using System;
using System.Collections.Generic;
using System.IO;

namespace Plugins.AutoCAD;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.CacheObjectReference)]
public class AutoCADRetriever : DocumentRetreiverBase
{
    #region Fields

    private const uint ComErrorCode = 2147549450u;

    private readonly IDictionary<string, DocumentInfo> documentCache = new Dictionary<string, DocumentInfo>();

    #endregion

    #region Protected Methods

    protected override bool CheckForProcess(ApplicationInfo application)
    {
        return application.ExecutablePath.EndsWith("acad.exe", StringComparison.OrdinalIgnoreCase);
    }

    protected override DocumentInfo GetDocumentInfo()
    {
        dynamic acadApp = null;

        try
        {
            acadApp = Tools.GetActiveObject("AutoCAD.Application");

            dynamic activeDocument = ReflectionDynamicWrapperExtension.ReflectionDynamicWrapper(acadApp).ActiveDocument;
            dynamic fullName = ReflectionDynamicWrapperExtension.ReflectionDynamicWrapper(activeDocument).FullName;

            // A drawing that was never saved has no path, so no document is reported.
            if (string.IsNullOrEmpty(fullName))
            {
                return null;
            }

            DocumentInfo documentInfo = new DocumentInfo();
            documentInfo.DocumentPath = fullName;
            documentInfo.DocumentName = Path.GetFileName(fullName);
            return documentInfo;
        }
        finally
        {
            if (acadApp != null)
            {
                Tools.FinalReleaseComObject(acadApp);
            }
        }
    }

    #endregion
}
