using System.Runtime.InteropServices;
using Applications;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win;
using Plugins.AutoCAD;
using Plugins.AutoDeskInventor;
using Xunit;

public class CadRetrieverTests
{
    /// <summary>
    /// The handle is 1 for every window, so only the executable path tells the cases apart.
    /// </summary>
    private static ApplicationInfo Window(string executablePath) => new ApplicationInfo { ExecutablePath = executablePath, WindowHandle = 1 };

    [Fact]
    public void AutoCadReportsTheActiveDrawingOnlyForItsOwnProcess()
    {
        RunningObjectTable.Register("AutoCAD.Application", new AutoCadApplication("/drafts/floor-plan.dwg"));
        AutoCADRetriever retriever = PluginHost.Start().Retriever<AutoCADRetriever>();

        DocumentInfo document = retriever.GetDocument(Window("/opt/autocad/ACAD.EXE"));

        Assert.Equal("floor-plan.dwg", document.DocumentName);
        Assert.Equal("/drafts/floor-plan.dwg", document.DocumentPath);
        // An Inventor executable gets null from the AutoCAD retriever even though an AutoCAD
        // object is registered.
        Assert.Null(retriever.GetDocument(Window("/opt/inventor/AcInventorSplash.exe")));
    }

    [Fact]
    public void InventorReportsTheActiveDocumentAndFailsWhenNoneRuns()
    {
        InventorRetriever retriever = PluginHost.Start().Retriever<InventorRetriever>();
        ApplicationInfo window = Window("/opt/inventor/AcInventorSplash.exe");

        // The object is registered after the retriever was created, so the retriever cannot have
        // looked the application up when the plug-ins started.
        RunningObjectTable.Register("Inventor.Application", new InventorApplication("/parts/bracket.ipt"));
        DocumentInfo document = retriever.GetDocument(window);
        Assert.Equal("bracket.ipt", document.DocumentName);
        Assert.Equal("/parts/bracket.ipt", document.DocumentPath);

        // Once the object is revoked, the call throws COMException rather than returning null.
        RunningObjectTable.Revoke("Inventor.Application");
        Assert.Throws<COMException>(() => retriever.GetDocument(window));
    }
}
