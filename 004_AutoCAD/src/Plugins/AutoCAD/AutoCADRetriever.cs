using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using System;
using System.Collections.Generic;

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
        return application.ProcessFileName.EndsWith("acad.exe", StringComparison.OrdinalIgnoreCase);
    }

    #endregion
}
