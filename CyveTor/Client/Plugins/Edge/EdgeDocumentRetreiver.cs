using System.IO;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace CyveTor.Client.Plugins.Edge
{
    /// <summary>
    /// Reports the address shown in a browser window's address bar, the Edit node reached through a Pane
    /// and then a ToolBar node.
    /// </summary>
    public class EdgeDocumentRetreiver : IDocumentRetreiver
    {
        private readonly AutomationPath addressBarPath;

        public EdgeDocumentRetreiver(ILoggerFactory loggerFactory)
        {
            // Rules are matched in order going down from the window: a Pane, then a ToolBar, then
            // an Edit.
            this.addressBarPath = new AutomationPath(new[]
                                                     {
                                                         new AutomationNodeRule(ControlType.Pane),
                                                         new AutomationNodeRule(ControlType.ToolBar),
                                                         new AutomationNodeRule(ControlType.Edit)
                                                     }, loggerFactory.CreateLogger<EdgeDocumentRetreiver>());
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            if (!StringMatch.Matches(Path.GetFileNameWithoutExtension(application.ExecutablePath)))
                return null;

            // The Edit node's name is taken as the address. An empty or missing name gives no
            // document.
            string address = addressBarPath.GetNodeName(application.WindowHandle);
            if (string.IsNullOrEmpty(address))
                return null;

            // The address is both name and path, so two windows showing the same address report
            // the same document.
            return new DocumentInfo { DocumentName = address, DocumentPath = address };
        }
    }
}
